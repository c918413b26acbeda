/*
 * Holds the sub-components of one HL7 component and renders them back to text, joined by the
 * sub-component separator of the header it was built with. A component made without a header uses
 * HL7Header.Empty.
 */
using System.Text;


namespace Zentevik.Platform
{
    /// <summary>
    /// One component of a repetition: its sub-components, unescaped, joined using the
    /// sub-component separator of its header.
    /// </summary>
    public class HL7Component
    {
        private readonly HL7Header _header;
        private readonly DefaultStringList _subComponents = new DefaultStringList();

        public HL7Component()
        {
            _header = HL7Header.Empty;
        }

        public HL7Component(HL7Header header)
        {
            _header = header;
        }

        public DefaultStringList SubComponents
        {
            get
            {
                return _subComponents;
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The first sub-component is written with no leading separator; with separator & the
            // sub-components A and B give A&B. Index 0 is read even when the list is empty, so
            // what an empty component renders depends on DefaultStringList's indexer.
            sb.Append(_subComponents[0]);
            for (int i = 1; i < _subComponents.Count; i++)
            {
                sb.AppendFormat("{0}{1}", _header.SubComponentSeparator, _subComponents[i]);
            }

            return sb.ToString();
        }
    }
}
