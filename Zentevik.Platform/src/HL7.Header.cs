/*
 * Holds the parsed MSH segment of a message. That covers the five encoding characters, the MSH-3
 * to MSH-20 fields and any later ones. HL7Field, HL7SubField and HL7Segment objects built with
 * this header read their separators from it when they print themselves. HL7Decoder.ParseHeader
 * fills it by setting the separators first and then assigning freshly parsed fields, and ToString
 * writes it back out as an MSH line.
 */
using System.Text;


namespace Zentevik.Platform
{
    //MSH         |^~\&|ZENTEVIK^00147800FDCA^EUI-64|HOSP1||IXREPORT|NMD^N02^NMD_N02||SU^S11^MDC_SUIT|477157|P|1.0|<cr>
    //SFT         |Zentevik Medical Systems^50^Intellivue Collect^78654321 ff^A.06.27^ACC SW Revision^MAC Address:::^TCP/IP Address: >cr>
    //

    //SU^S11^MDC_SUIT         |10001||10181^MDC_SAT_O2_TYPE_ACQ_MANUAL_SCAN^MDC||161.4+10000^MDC_ATTR_V_ARTIFACT_FAULT_USAGE^MDC|1|<cr>
    //NTE|||<Configuration changed><cr>
    public class HL7Header
    {
        /// <summary>
        /// These defaults are the usual HL7 encoding characters. ParseHeader overwrites only those
        /// the MSH encoding field supplies, so "MSH|^~|" sets the component and repetition
        /// separators and keeps the defaults for the escape and subcomponent characters.
        /// </summary>
        private char _fieldSeparator = '|';
        private char _componentSeparator = '^';
        private char _repetitionSeparator = '~';
        /// <summary>
        /// HL7Decoder.ParseComponent builds its escape sequences, such as \F\, from this character.
        /// </summary>
        private char _escapeChar = '\\';
        private char _subComponentSeparator = '&';
        /// <summary>
        /// Every field starts as the shared HL7Field.Empty instance. ParseHeader assigns a new
        /// HL7Field rather than changing it, and PeekHl7MessageMshCharacterSetField compares
        /// CharacterSet to Empty by reference to learn whether MSH-18 was present.
        /// </summary>
        private HL7Field _sendingApplication = HL7Field.Empty;
        private HL7Field _sendingFacility = HL7Field.Empty;
        private HL7Field _receivingApplication = HL7Field.Empty;
        private HL7Field _receivingFacility = HL7Field.Empty;
        private HL7Field _dateTimeOfMessage = HL7Field.Empty;
        private HL7Field _security = HL7Field.Empty;
        private HL7Field _messageType = HL7Field.Empty;
        private HL7Field _messageControlID = HL7Field.Empty;
        private HL7Field _processingID = HL7Field.Empty;
        private HL7Field _versionID = HL7Field.Empty;
        private HL7Field _sequenceNumber = HL7Field.Empty;
        private HL7Field _continuationPointer = HL7Field.Empty;
        private HL7Field _acceptAcknowledgementType = HL7Field.Empty;
        private HL7Field _applicationAcknowledgementType = HL7Field.Empty;
        private HL7Field _countryCode = HL7Field.Empty;        
        private HL7Field _characterSet = HL7Field.Empty;
        private HL7Field _principalLanguageOfMessage = HL7Field.Empty;
        private HL7Field _alternateCharSetHandling = HL7Field.Empty;
        /// <summary>
        /// Holds fields after MSH-20 in order. ParseHeader adds one per extra piece, including
        /// empty ones.
        /// </summary>
        private readonly HL7FieldDefaultList _extras = new HL7FieldDefaultList();

        public HL7Header()
        {
            //De-serialization
        }
        /// <summary>
        /// This one instance is used by the parameterless constructors of HL7Field, HL7SubField,
        /// HL7Segment and HL7Message. Because the setters are public, changing it would change the
        /// separators of all those objects.
        /// </summary>
        private static readonly HL7Header _empty = new HL7Header();
        public static HL7Header Empty
        {
            get
            {
                return _empty;
            }
        }

        /// <summary>
        /// Writes "MSH", the field separator, then the four encoding characters with no separator
        /// between them (MSH-2). It then writes every named field from MSH-3 to MSH-20 and the
        /// extras, each preceded by the field separator. All eighteen named fields are always
        /// written, so a header parsed from "MSH|^~\&amp;|APP" prints with seventeen more field
        /// separators after "APP".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("MSH");
            sb.Append(FieldSeparator);
            sb.Append(ComponentSeparator);
            sb.Append(RepetitionSeparator);
            sb.Append(EscapeChar);
            sb.Append(SubComponentSeparator);
            sb.AppendFormat("{0}{1}", FieldSeparator, SendingApplication);
            sb.AppendFormat("{0}{1}", FieldSeparator, SendingFacility);
            sb.AppendFormat("{0}{1}", FieldSeparator, ReceivingApplication);
            sb.AppendFormat("{0}{1}", FieldSeparator, ReceivingFacility);
            sb.AppendFormat("{0}{1}", FieldSeparator, DateTimeOfMessage);
            sb.AppendFormat("{0}{1}", FieldSeparator, Security);
            sb.AppendFormat("{0}{1}", FieldSeparator, MessageType);
            sb.AppendFormat("{0}{1}", FieldSeparator, MessageControlID);
            sb.AppendFormat("{0}{1}", FieldSeparator, ProcessingID);
            sb.AppendFormat("{0}{1}", FieldSeparator, VersionID);
            sb.AppendFormat("{0}{1}", FieldSeparator, SequenceNumber);
            sb.AppendFormat("{0}{1}", FieldSeparator, ContinuationPointer);
            sb.AppendFormat("{0}{1}", FieldSeparator, AcceptAcknowledgementType);
            sb.AppendFormat("{0}{1}", FieldSeparator, ApplicationAcknowledgementType);
            sb.AppendFormat("{0}{1}", FieldSeparator, CountryCode);            
            sb.AppendFormat("{0}{1}", FieldSeparator, CharacterSet);
            sb.AppendFormat("{0}{1}", FieldSeparator, PrincipalLanguageOfMessage);
            sb.AppendFormat("{0}{1}", FieldSeparator, AlternateCharSetHandling);

            // Extras follow MSH-20 in the order they were parsed, so their positions survive the
            // round trip.
            for (int i = 0; i < Extras.Count; i++)
            {
                sb.AppendFormat("{0}{1}", FieldSeparator, Extras[i]);
            }

            return sb.ToString();
        }

        public HL7FieldDefaultList Extras
        {
            get
            {
                return _extras;
            }
        }

        /// <summary>
        /// This is MSH-1. ParseHeader takes it from the character right after "MSH", and
        /// HL7Segment.ToString joins fields with it.
        /// </summary>
        public char FieldSeparator
        {
            get
            {
                return _fieldSeparator;
            }
            set
            {
                _fieldSeparator = value;
            }
        }

        /// <summary>
        /// This is the first encoding character. HL7Decoder.ParseElement splits on it, and
        /// HL7SubField.ToString joins with it.
        /// </summary>
        public char ComponentSeparator
        {
            get
            {
                return _componentSeparator;
            }
            set
            {
                _componentSeparator = value;
            }
        }

        /// <summary>
        /// This is the second encoding character. It splits a field into repetitions (HL7SubField
        /// objects), and HL7Field.ToString joins with it.
        /// </summary>
        public char RepetitionSeparator
        {
            get
            {
                return _repetitionSeparator;
            }
            set
            {
                _repetitionSeparator = value;
            }
        }

        /// <summary>
        /// This is the third encoding character. ParseComponent unescapes only pieces that contain
        /// it.
        /// </summary>
        public char EscapeChar
        {
            get
            {
                return _escapeChar;
            }
            set
            {
                _escapeChar = value;
            }
        }

        /// <summary>
        /// This is the fourth encoding character and the lowest split level, used in
        /// ParseComponent.
        /// </summary>
        public char SubComponentSeparator
        {
            get
            {
                return _subComponentSeparator;
            }
            set
            {
                _subComponentSeparator = value;
            }
        }

        /// <summary>
        /// This is MSH-3, index 1 after the encoding field in ParseHeader; for example, "APP" in
        /// "MSH|^~\&amp;|APP|FAC".
        /// </summary>
        public HL7Field SendingApplication
        {
            get
            {
                return _sendingApplication;
            }
            set
            {
                _sendingApplication = value;
            }
        }

        public HL7Field SendingFacility
        {
            get
            {
                return _sendingFacility;
            }
            set
            {
                _sendingFacility = value;
            }
        }

        public HL7Field ReceivingApplication
        {
            get
            {
                return _receivingApplication;
            }
            set
            {
                _receivingApplication = value;
            }
        }

        public HL7Field ReceivingFacility
        {
            get
            {
                return _receivingFacility;
            }
            set
            {
                _receivingFacility = value;
            }
        }

        /// <summary>
        /// This is MSH-7, kept as parsed text with no date conversion.
        /// </summary>
        public HL7Field DateTimeOfMessage
        {
            get
            {
                return _dateTimeOfMessage;
            }
            set
            {
                _dateTimeOfMessage = value;
            }
        }

        public HL7Field Security
        {
            get
            {
                return _security;
            }
            set
            {
                _security = value;
            }
        }

        /// <summary>
        /// This is MSH-9, whose text HL7Decoder.Decode copies into HL7Message.Type.
        /// </summary>
        public HL7Field MessageType
        {
            get
            {
                return _messageType;
            }
            set
            {
                _messageType = value;
            }
        }

        public HL7Field MessageControlID
        {
            get
            {
                return _messageControlID;
            }
            set
            {
                _messageControlID = value;
            }
        }

        public HL7Field ProcessingID
        {
            get
            {
                return _processingID;
            }
            set
            {
                _processingID = value;
            }
        }

        public HL7Field VersionID
        {
            get
            {
                return _versionID;
            }
            set
            {
                _versionID = value;
            }
        }

        public HL7Field SequenceNumber
        {
            get
            {
                return _sequenceNumber;
            }
            set
            {
                _sequenceNumber = value;
            }
        }

        public HL7Field ContinuationPointer
        {
            get
            {
                return _continuationPointer;
            }
            set
            {
                _continuationPointer = value;
            }
        }

        public HL7Field AcceptAcknowledgementType
        {
            get
            {
                return _acceptAcknowledgementType;
            }
            set
            {
                _acceptAcknowledgementType = value;
            }
        }

        public HL7Field ApplicationAcknowledgementType
        {
            get
            {
                return _applicationAcknowledgementType;
            }
            set
            {
                _applicationAcknowledgementType = value;
            }
        }

        public HL7Field CountryCode
        {
            get
            {
                return _countryCode;
            }
            set
            {
                _countryCode = value;
            }
        }

        /// <summary>
        /// This is MSH-18, the only field PeekHl7MessageMshCharacterSetField reads.
        /// </summary>
        public HL7Field CharacterSet
        {
            get
            {
                return _characterSet;
            }
            set
            {
                _characterSet = value;
            }
        }

        public HL7Field PrincipalLanguageOfMessage
        {
            get
            {
                return _principalLanguageOfMessage;
            }
            set
            {
                _principalLanguageOfMessage = value;
            }
        }

        /// <summary>
        /// This is MSH-20, the last named field; ParseHeader sends later ones to Extras.
        /// </summary>
        public HL7Field AlternateCharSetHandling
        {
            get
            {
                return _alternateCharSetHandling;
            }
            set
            {
                _alternateCharSetHandling = value;
            }
        }
    }
}
