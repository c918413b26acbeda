using System.Collections.Generic;
using System.Text;


namespace Zentevik.Platform
{
    /*HL7 message has following format:
    * 

    Aid to Transfer or START_OF_MESSAGE.   "Send Message-block Start Character" which is Ascii code 11
    STX      START_OF_TEXT.                "Send Message-block invitation to start transmission. " Control-B, Ascii code 2
                                            Convention to be followed by devices for XTM. If a device sends an STX, it must guarantee that END_OF_TEXT is sent.   
                                                -  Do not leave out START_OF_TEXT.
    ETX	     END_OF_TEXT.                  "Send Message-block end-of-text character" which is Ascii code 3
    EOT      END_OF_TRANSMISSION.           "Send Message-block end-of-text character" which is Ascii code 4
    ENQ	     ENQUIRY.                      "Send Message-block invitation to continue communication" Control-P, Ascii code 5
    ACK	     ACKNOWLEDGE.                  "Send Message-block positive acknowledgement. The sender has detected no errors in the message. 
                                            The receiver expects the next message." Control-Q, Ascii code 16.
    NAK	     NEGATIVE_ACKNOWLEDGE.         "Send Message-block negative acknowledgement. The sender has detected errors in the message. 
                                            The receiving station should try again." Control-U, Ascii code 21.
    ETB	     END_TRANSMISSION_BLOCK.       "Send Message-block segment-end character." Control-W, Ascii code 23.
    CAN	     CANVEL.                       "Send Message-block ignore the message." Control-X, Ascii code 24.

    * 
    * For Zentevik IntelliVue information center.
    *   Msg start with StartBlock (\v), 9 segments, end with \CR (\r), EndBlock (0x1C)
    *   
    *   Current iX session data is 2313 bytes with 9 segments. It might grow larger.
    */
    public class HL7Message
    {
        public const char StartBlock = (char)0x0B;          //Start of HL7 encoded message, synonymous with MSH. (vertical tab)
        public const char EndBlock = (char)0x1C;            //End of message, followed by \r
        public const char CarriageReturn = (char)0x0D;      //Carriage return segment delimiter within the message  ("\r" new line)
        public const char LineFeed = (char)0x0A;            //Common record terminator (not used by HL7)
        public const string EscapeChar = "\\";

        /// <summary>
        /// Same character as StartBlock (0x0B), kept as a string for the prefix checks.
        /// </summary>
        public const string MessageStartDelimeter = "\v";

        /// <summary>
        /// EndBlock followed by CR, e.g. "\x1C\r"; used as the message split string.
        /// </summary>
        public static string MessageEndDelimeter
        {
            get
            {
                return _messageEndDelimeter;
            }
        }

        public const string EncodingType = "iso-8859-1";
        /// <summary>
        /// The value is two double-quote characters.
        /// </summary>
        public const string NullValue = "\"\"";

        public const string TimeSync = "NMD";
        public const string Ack = "ACK";

        public const string Msh = "MSH";        //Segment that defines sender, receiver, controls encoding of rest of message, etc.
        public const string Evn = "EVN";        //Event Type Segment that contains historical information
        public const string Pid = "PID";        //Patient Identification Segment
        public const string Msa = "MSA";        //Segment containing accept or reject condition on the receipt of a message.
        public const string Pv1 = "PV1";        //Patient Visit Segment. (But some systems send PV for this)
        public const string Mrg = "MRG";        //Segment that reflects a merge as the result of a merge person transaction.
        public const string Obr = "OBR";        //Segment that defines the service request or order to which results correspond.
        public const string Obx = "OBX";        //Segment that is used to transmit observations.
        public const string Separator = "^";


        private HL7DecoderErrors _errors;                 //0, or one or more errors detected while decoding an HL7 message
        private HL7Header _header;                        //Header has special encoding rules.
        private HL7SegmentDefaultList _segments = new HL7SegmentDefaultList();
        private string _rawMessage = string.Empty;        //Text that was decoded
        private string _type = string.Empty;

        public HL7Message()
        {
            _header = HL7Header.Empty;
        }

        public HL7Message(HL7Header header)
        {
            _header = header;
        }

        public HL7DecoderErrors Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                _errors = value;
            }
        }

        /// <summary>
        /// Success is treated as the zero "no errors" value of the flags.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return _errors != HL7DecoderErrors.Success;
            }
        }

        public string RawMessage
        {
            get
            {
                return _rawMessage;
            }
            set
            {
                _rawMessage = value;
            }
        }
        public HL7Header Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
            }
        }

        public HL7SegmentDefaultList Segments
        {
            get
            {
                return _segments;
            }
            set
            {
                _segments = value;
            }
        }

        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Returns a new list of segments whose type matches exactly, in message order; it is empty
        /// when none match. Changes to that list do not touch Segments.
        /// </summary>
        public IList<HL7Segment> this[string type]
        {
            get
            {
                HL7SegmentDefaultList segments = new HL7SegmentDefaultList();

                foreach (HL7Segment seg in _segments)
                {
                    if (seg.Type == type)
                    {
                        segments.Add(seg);
                    }
                }

                return segments;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < Segments.Count; i++)
            {
                sb.Append(Segments[i]);
                // Uses Environment.NewLine rather than CR, so this output cannot be decoded back
                // as a message.
                sb.Append(System.Environment.NewLine);   //helps debugging, not a part of the message
            }

            return sb.ToString();
        }

        /// <summary>
        /// Declared last, but static field initializers run before any static member is read, so
        /// the property never returns null.
        /// </summary>
        private static readonly string _messageEndDelimeter = HL7Message.EndBlock + HL7Message.CarriageReturn.ToString();
    }
}
