using System.Text;


namespace Zentevik.Platform
{
    //NOTES:
    //1.  Some fields (MSH-18, PID-11, NK1-4, OBX-7,17, ORC-4,12,13,14,15,16,19,23,25,26,34, OBR-15,16,17,18,28,32) may repeat. 
    //2.	The iX hospital remarks is sent as OBR|...|49|<cr>NTE..  in TAS_01_012_IX_Interface_TestCaseResults.xls folder. 
    //      That is used for the mid-test (when OBX fields might not be present).
    //3.  The scan paused is sent as OBR|...|78|. Cancelled is sent as OBR|...|79

    public class HL7Field
    {
        public const string FieldSeparator = "|";
        public const string RepetitionSeparator = "~";

        private readonly HL7Header _header;
        private readonly HL7SubFieldDefaultList _elements = new HL7SubFieldDefaultList();

        public HL7Field()
        {
            _header = HL7Header.Empty;
        }

        public HL7Field(HL7Header header)
        {
            _header = header;
        }

        /// <summary>
        /// Shared instance that header properties start with; callers compare against it by
        /// reference to tell that a field was never set.
        /// </summary>
        private static readonly HL7Field _empty = new HL7Field();

        public static HL7Field Empty
        {
            get
            {
                return _empty;
            }
        }

        public HL7SubFieldDefaultList SubFields
        {
            get
            {
                return _elements;
            }
        }

        /// <summary>
        /// Throws when the field has no repetitions. Fields built by the decoder always have at
        /// least one.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(_elements[0].ToString());
            for (int i = 1; i < _elements.Count; i++)
            {
                sb.AppendFormat("{0}{1}", _header.RepetitionSeparator, _elements[i]);
            }

            return sb.ToString();
        }
    }
}
