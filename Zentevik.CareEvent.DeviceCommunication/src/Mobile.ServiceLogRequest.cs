using System;
using System.Globalization;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Request for transmitting mobile app diagnostics to the back-end
    /// </summary>
    [Serializable]
    public class MobileServiceLogRequest : IMobileDeviceRequest
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Log message to transmit
        /// </summary>
        public String Message { get; set; } = string.Empty;

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Session Key
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;
        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileServiceLogRequest() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileServiceLogRequest(String requestId, String sessionKey, String message)
        {
            // Arguments are stored as given, so a null passed here stays null instead of the
            // empty-string default.
            RequestId = requestId;
            SessionKey = sessionKey;
            Message = message;
        }

        #endregion

        #region XML Serialization

        /// <summary>
        /// Serializes the request as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        // ReSharper disable once UnusedMethodReturnValue.Global - data objects need to expose to facilitate testing
        public Boolean ToXml(XmlWriter writer)
        {
            // The root element name is the enum member name, so renaming a MobileDeviceRequests
            // member changes the wire format.
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // Elements
            writer.WriteElementString("RequestId", RequestId);
            // Element order here does not matter to FromXml, which matches elements by name in any
            // order.
            writer.WriteElementString("SessionKey", SessionKey);
            writer.WriteElementString("Message", Message);

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the request from XML
        /// </summary>
        /// <returns>The request retrieved from the XML</returns>
        public static MobileServiceLogRequest FromXml(XmlReader reader)
        {
            // NOTE: family dataobjects need to have same implementation

            String requestId = String.Empty;
            String sessionKey = String.Empty;
            String message = String.Empty;

            // Skips the XML declaration and whitespace so the loop starts on the root element.
            reader.MoveToContent();
            while (!reader.EOF)
            {
                // Non-element nodes such as text, whitespace and end tags are stepped over one at
                // a time.
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                switch (reader.Name)
                {
                    case "RequestId":
                        // ReadElementContentAsString already moves past the end tag, so no extra
                        // Read is needed after it; an empty element gives an empty string.
                        requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        sessionKey = reader.ReadElementContentAsString();
                        break;
                    case "Message":
                        message = reader.ReadElementContentAsString();
                        break;
                    default:
                        // Unknown elements, including the root itself, are stepped into rather
                        // than skipped, so their children are still searched for known names.
                        reader.Read();
                        break;
                }
            }

            // A missing element leaves its field as an empty string; a repeated element keeps the
            // last value read.
            var result = new MobileServiceLogRequest(requestId, sessionKey, message);
            return result;
        }

        #endregion

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            get { return MobileDeviceRequests.ServiceLogRequest; }
        }

        #endregion
    }
}
