/*
 * Holds one parsed segment: its type text, such as "PID", and its fields in order, where Fields[0]
 * is the text after the first field separator. ToString rebuilds the line by writing the type and
 * then each field preceded by the header's field separator.
 */
using System.Text;


namespace Zentevik.Platform
{
    public class HL7Segment
    {
        public const char SegmentSeparator = '\r';

        private string _type = string.Empty; //Segment that defines sender, receiver, controls encoding of rest of message, etc.
        private HL7FieldDefaultList _fields = new HL7FieldDefaultList();
        private readonly HL7Header _header;

        public HL7Segment()
        {
            _header = HL7Header.Empty;
        }

        public HL7Segment(HL7Header header)
        {
            _header = header;
        }

        private static readonly HL7Segment _empty = new HL7Segment();

        public static HL7Segment Empty
        {
            get
            {
                return _empty;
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

        public HL7FieldDefaultList Fields
        {
            get
            {
                return _fields;
            }
            set
            {
                _fields = value;
            }
        }

        /// <summary>
        /// The separator comes from the header given at construction, so a segment made with the
        /// parameterless constructor uses the '|' of HL7Header.Empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(_type);

            foreach (HL7Field field in _fields)
            {
                sb.AppendFormat("{0}{1}", _header.FieldSeparator, field);
            }

            return sb.ToString();
        }
    }
}
