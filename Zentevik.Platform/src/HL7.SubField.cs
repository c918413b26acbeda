/*
 * Holds one repetition of an HL7 field as its ordered list of components, built by
 * HL7Decoder.ParseElement.
 */
using System.Text;


namespace Zentevik.Platform
{
    //Repetition separator (in header) separates subfields.  e.g. for MSH-3 Sending Application
    //MSH         |^~\&|ZENTEVIK^00147800FDCA^EUI-64|
    public class HL7SubField
    {
        private readonly HL7Header _header;
        private readonly HL7ComponentDefaultList _components = new HL7ComponentDefaultList();

        public HL7SubField()
        {
            _header = HL7Header.Empty;
        }

        public HL7SubField(HL7Header header)
        {
            _header = header;
        }

        private static readonly HL7SubField _empty = new HL7SubField();

        public static HL7SubField Empty
        {
            get
            {
                return _empty;
            }
        }

        public HL7ComponentDefaultList Components
        {
            get
            {
                return _components;
            }
        }

        /// <summary>
        /// Writes the first component bare and each later one after the header's component
        /// separator, so components "SU", "S11" and "MDC_SUIT" give "SU^S11^MDC_SUIT". ParseElement
        /// always adds at least one component, since Split returns at least one piece.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(_components[0]);
            for (int i = 1; i < _components.Count; i++)
            {
                sb.AppendFormat("{0}{1}", _header.ComponentSeparator, _components[i]);
            }

            return sb.ToString();
        }
    }
}
