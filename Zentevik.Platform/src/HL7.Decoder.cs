/*
 * Turns raw HL7 text into HL7Message objects. A buffer is cut into frames on the end delimiter,
 * and each frame loses its start and end markers and is split on carriage returns into segments.
 * The MSH segment is parsed first because its separators and escape character drive all later
 * splitting. Each segment is then split into fields, repetitions, components and subcomponents in
 * that order, and escape sequences are undone only at the last level. Framing problems become
 * flags in Errors instead of exceptions.
 */
using System;
using System.Text.RegularExpressions;


namespace Zentevik.Platform
{
    public static class HL7Decoder
    {
        /// <summary>
        /// The character right after "MSH" becomes the field separator. The next field supplies up
        /// to four encoding characters in the order component, repetition, escape, subcomponent,
        /// and any not supplied keeps its default. Text of one to three characters throws, which
        /// Decode catches.
        /// </summary>
        private static HL7Header ParseHeader(string headerSegmentText)
        {
            HL7Header header = new HL7Header();

            if (string.IsNullOrEmpty(headerSegmentText))
            {
                return header;
            }

            header.FieldSeparator = headerSegmentText[3];

            // fields[0] is the encoding field, so fields[i] is MSH-(i+2). "MSH|^~\&|APP|FAC" gives
            // "^~\&", "APP" and "FAC", so SendingApplication is "APP" (MSH-3).
            string[] fields = headerSegmentText.Substring(4).Split(header.FieldSeparator);

            if (fields.Length == 0)
                return header;

            // Separators are set before any field is parsed, because ParseField reads them from
            // this header.
            if (fields[0].Length > 0)
                header.ComponentSeparator = fields[0][0];
            if (fields[0].Length > 1)
                header.RepetitionSeparator = fields[0][1];
            if (fields[0].Length > 2)
                header.EscapeChar = fields[0][2];
            if (fields[0].Length > 3)
                header.SubComponentSeparator = fields[0][3];

            // Indexes 1 to 18 fill MSH-3 to MSH-20. Later pieces, even empty ones, go to Extras in
            // order.
            for (int i = 1; i < fields.Length; i++)
            {
                switch (i)
                {
                    case 1:
                        header.SendingApplication = ParseField(header, fields[i]);
                        break;
                    case 2:
                        header.SendingFacility = ParseField(header, fields[i]);
                        break;
                    case 3:
                        header.ReceivingApplication = ParseField(header, fields[i]);
                        break;
                    case 4:
                        header.ReceivingFacility = ParseField(header, fields[i]);
                        break;
                    case 5:
                        header.DateTimeOfMessage = ParseField(header, fields[i]);
                        break;
                    case 6:
                        header.Security = ParseField(header, fields[i]);
                        break;
                    case 7:
                        header.MessageType = ParseField(header, fields[i]);
                        break;
                    case 8:
                        header.MessageControlID = ParseField(header, fields[i]);
                        break;
                    case 9:
                        header.ProcessingID = ParseField(header, fields[i]);
                        break;
                    case 10:
                        header.VersionID = ParseField(header, fields[i]);
                        break;
                    case 11:
                        header.SequenceNumber = ParseField(header, fields[i]);
                        break;
                    case 12:
                        header.ContinuationPointer = ParseField(header, fields[i]);
                        break;
                    case 13:
                        header.AcceptAcknowledgementType = ParseField(header, fields[i]);
                        break;
                    case 14:
                        header.ApplicationAcknowledgementType = ParseField(header, fields[i]);
                        break;
                    case 15:
                        header.CountryCode = ParseField(header, fields[i]);
                        break;
                    case 16:
                        header.CharacterSet = ParseField(header, fields[i]);
                        break;
                    case 17:
                        header.PrincipalLanguageOfMessage = ParseField(header, fields[i]);
                        break;
                    case 18:
                        header.AlternateCharSetHandling = ParseField(header, fields[i]);
                        break;
                    default:
                        header.Extras.Add(ParseField(header, fields[i]));
                        break;
                }
            }

            return header;
        }

        /// <summary>
        /// The first piece is the segment type, so Fields[0] holds the text after the first
        /// separator. Decode sends MSH through here too, where Fields[0] is the encoding characters
        /// run through the same splitting.
        /// </summary>
        private static HL7Segment ParseSegment(HL7Header header, string segmentText)
        {
            HL7Segment segment = new HL7Segment(header);

            string[] fields = segmentText.Split(header.FieldSeparator);
            segment.Type = fields[0];

            for (int i = 1; i < fields.Length; i++)
            {
                segment.Fields.Add(ParseField(header, fields[i]));
            }

            return segment;
        }

        /// <summary>
        /// Split always returns at least one piece, so "A~B" gives two subfields and "" or "A"
        /// gives one.
        /// </summary>
        private static HL7Field ParseField(HL7Header header, string fieldText)
        {
            HL7Field field = new HL7Field(header);

            string[] elements = fieldText.Split(header.RepetitionSeparator);

            for (int i = 0; i < elements.Length; i++)
            {
                field.SubFields.Add(ParseElement(header, elements[i]));
            }

            return field;
        }

        private static HL7SubField ParseElement(HL7Header header, string elementText)
        {
            HL7SubField element = new HL7SubField(header);

            string[] fields = elementText.Split(header.ComponentSeparator);

            for (int i = 0; i < fields.Length; i++)
            {
                element.Components.Add(ParseComponent(header, fields[i]));
            }

            return element;
        }

        /// <summary>
        /// Unescaping is done here, after all splitting, so a restored separator such as '|' stays
        /// literal text instead of cutting the value again.
        /// </summary>
        private static HL7Component ParseComponent(HL7Header header, string componentText)
        {
            HL7Component component = new HL7Component(header);

            string[] subComponents = componentText.Split(header.SubComponentSeparator);

            for (int i = 0; i < subComponents.Length; i++)
            {
                // Be sure to unescape within the sub-component, because it is the lowest
                // level unit.
                if (subComponents[i].Contains(header.EscapeChar.ToString()))
                {
                    // Unescape, so that we get readable text
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'H'), string.Empty);
                    // The \H\ and \N\ highlight markers are dropped rather than kept as raw codes.
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'N'), string.Empty);
                    // With the default header, "a\F\b" becomes "a|b" and "x\S\y" becomes "x^y".
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'F'), header.FieldSeparator.ToString());
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'S'), header.ComponentSeparator.ToString());
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'T'), header.SubComponentSeparator.ToString());
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'R'), header.RepetitionSeparator.ToString());
                    // For example, "C:\E\temp" becomes "C:\temp".
                    subComponents[i] = Replace(subComponents[i], StringHelper.Format("{0}{1}{0}", header.EscapeChar, 'E'), header.EscapeChar.ToString());
                }

                component.SubComponents.Add(subComponents[i]);
            }

            return component;
        }

        /// <summary>
        /// Backslashes are doubled because a lone backslash is a regex escape; "\F\" would end in a
        /// dangling escape and throw.
        /// </summary>
        private static string Replace(string input, string pattern, string replacement)
        {
            if (pattern.Contains(@"\"))
            {
                pattern = pattern.Replace(@"\", @"\\");
            }
            return Regex.Replace(input, pattern, replacement);
        }

        /// <summary>
        /// When the buffer lacks the leading start character or the trailing end delimiter (0x1C
        /// then CR), its last piece is taken as unfinished and handed back in partialMsg undecoded.
        /// For example, "\vMSH|A", a delimiter, then "\vMSH|B" yields one message, and partialMsg
        /// is "\vMSH|B".
        /// </summary>
        public static HL7MessageList Decode(string messagesText, out string partialMsg)
        {
            partialMsg = string.Empty;
            // Split drops the delimiter. A buffer ending in it leaves an empty last piece, which
            // the blank check below skips.
            string[] splt = messagesText.Split(new string[] { HL7Message.MessageEndDelimeter }, StringSplitOptions.None);

            if (!StringHelper.StartsWith(messagesText, HL7Message.MessageStartDelimeter) || !StringHelper.EndsWith(messagesText, HL7Message.MessageEndDelimeter))
            {
                partialMsg = splt[splt.Length - 1];
                Array.Resize(ref splt, splt.Length - 1);
            }

            HL7MessageList messages = new HL7MessageList();

            foreach (string message in splt)
            {
                if (message.Trim().Length == 0)
                {
                    continue;
                }

                // Leading whitespace, such as a line feed after the previous frame, is dropped.
                // The loop stops at the start character because '\v' itself is whitespace. The
                // blank check guarantees a non-whitespace character, so mess never becomes empty.
                string mess = message;

                // must strip preceeding spaces as well
                while (Char.IsWhiteSpace(mess[0]) &&
                       !StringHelper.StartsWith(mess, HL7Message.MessageStartDelimeter))
                {
                    mess = mess.Substring(1);
                }

                // The delimiter is appended back so Decode does not flag MissingEndChars.
                HL7Message hl7 = Decode(mess + HL7Message.MessageEndDelimeter);
                messages.Add(hl7);
            }

            return messages;
        }

        /// <summary>
        /// Flags are combined with |, so MissingStartChar and MissingEndChars, for example, can
        /// both be set. Without "MSH" anywhere, the message comes back with only RawMessage and
        /// that flag.
        /// </summary>
        public static HL7Message Decode(string rawMsg)
        {
            HL7Message msg = new HL7Message();

            msg.RawMessage = rawMsg;

            if (!StringHelper.Contains(rawMsg, HL7Message.Msh)) //must have 'MSH' header
            {
                msg.Errors |= HL7DecoderErrors.MissingHeader;
                return msg;
            }

            if (StringHelper.StartsWith(rawMsg, HL7Message.MessageStartDelimeter))
            {
                rawMsg = rawMsg.Substring(HL7Message.MessageStartDelimeter.Length);
            }
            else
            {
                msg.Errors |= HL7DecoderErrors.MissingStartChar;
            }

            if (StringHelper.EndsWith(rawMsg, HL7Message.MessageEndDelimeter))
            {
                rawMsg = rawMsg.Substring(0, rawMsg.Length - HL7Message.MessageEndDelimeter.Length);
            }
            else
            {
                msg.Errors |= HL7DecoderErrors.MissingEndChars;
            }

            try
            {
                // Segments are split on CR only; a following LF is removed by the Trim below.
                string[] segment = rawMsg.Split(HL7Message.CarriageReturn);
                if (!StringHelper.StartsWith(segment[0], HL7Message.Msh))
                {
                    msg.Errors |= HL7DecoderErrors.MissingHeader;
                    msg.Header = HL7Header.Empty;
                }

                // The header is parsed before the loop because every segment split uses these
                // separators.
                msg.Header = ParseHeader(segment[0]);
                msg.Type = msg.Header.MessageType.ToString();

                // Starting at 0 puts the MSH segment in Segments as well as in Header.
                for (int i = 0; i < segment.Length; i++)
                {
                    if (segment[i].Trim().Length == 0)
                    {
                        continue;
                    }
                    HL7Segment s = ParseSegment(msg.Header, segment[i].Trim());
                    msg.Segments.Add(s);
                }
            }
            catch (Exception)
            {
                // This is assignment, not |, so earlier flags are replaced. Segments added before
                // the failure stay.
                msg.Errors = HL7DecoderErrors.UnknownError;
            }

            return msg;
        }

        /// <summary>
        /// Check if an string starts with MSh header
        /// </summary>
        /// <param name="rawMsg"></param>
        /// <returns></returns>
        public static bool StartsWithMshHeader(string rawMsg)
        {
            // A start character alone is enough; what follows it is not checked.
            if (StringHelper.StartsWith(rawMsg, HL7Message.MessageStartDelimeter))
            {
                return true;
            }

            if (StringHelper.StartsWith(rawMsg, HL7Message.Msh))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Check if an hl7 message ends with end block
        /// </summary>
        /// <param name="rawMsg"></param>
        /// <returns></returns>
        public static bool EndsWithEndBlock(string rawMsg)
        {
            // 0x1C without the following CR gives false.
            if (StringHelper.EndsWith(rawMsg, HL7Message.MessageEndDelimeter))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// get the character set field in the MSH header of an hl7 message 
        /// </summary>
        /// <returns></returns>
        public static bool PeekHl7MessageMshCharacterSetField(string rawMsg, out string characterSet)
        {
            // Only the MSH segment is parsed. ParseHeader replaces CharacterSet only when the
            // header reaches MSH-18, so a reference comparison with the shared HL7Field.Empty
            // tells whether that field was present. A present but empty MSH-18 still returns true.
            characterSet = string.Empty;
            HL7Message msg = new HL7Message();

            msg.RawMessage = rawMsg;

            if (!StringHelper.Contains(rawMsg, HL7Message.Msh)) //must have 'MSH' header
            {
                return false;
            }

            // Unlike in Decode, a missing start character is not treated as an error here.
            if (StringHelper.StartsWith(rawMsg, HL7Message.MessageStartDelimeter))
            {
                rawMsg = rawMsg.Substring(HL7Message.MessageStartDelimeter.Length);
            }

            string[] segment = rawMsg.Split(HL7Message.CarriageReturn);

            if (segment.Length > 0)
            {
                msg.Header = ParseHeader(segment[0]);

                if (msg.Header.CharacterSet != HL7Field.Empty)
                {
                    characterSet = msg.Header.CharacterSet.ToString();
                    return true;
                }
            }

            return false;
        }


    }
}
