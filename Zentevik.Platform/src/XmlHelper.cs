using System.Text;
using System.Xml;

namespace Zentevik.Platform
{
    /// <summary>
    /// Reader and writer settings; each property returns a new object, so callers may change it.
    /// Text is UTF-8 without a byte order mark.
    /// </summary>
    public static class XmlHelper
    {
        public static XmlWriterSettings DocumentWriterSettings
        {
            get
            {
                return new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Document,
                    Encoding = new UTF8Encoding(false)
                };
            }
        }

        /// <summary>
        /// For text appended to a document already started: no declaration, several top-level
        /// nodes allowed.
        /// </summary>
        public static XmlWriterSettings FragmentWriterSettings
        {
            get
            {
                return new XmlWriterSettings
                {
                    ConformanceLevel = ConformanceLevel.Fragment,
                    OmitXmlDeclaration = true,
                    Encoding = new UTF8Encoding(false)
                };
            }
        }

        /// <summary>
        /// For messages exchanged with servers: compact, no declaration, so an element written
        /// with these settings can be copied into another document.
        /// </summary>
        public static XmlWriterSettings InteroperabilityWriterSettings
        {
            get
            {
                return new XmlWriterSettings
                {
                    OmitXmlDeclaration = true,
                    Indent = false,
                    Encoding = new UTF8Encoding(false)
                };
            }
        }

        public static XmlReaderSettings InteroperabilityReaderSettings
        {
            get
            {
                return new XmlReaderSettings
                {
                    IgnoreWhitespace = true,
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    DtdProcessing = DtdProcessing.Prohibit
                };
            }
        }
    }
}
