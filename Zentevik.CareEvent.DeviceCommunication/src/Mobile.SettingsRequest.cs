using System;
using System.Globalization;
using System.Xml;
using CareEvent.EventCommunication.Model;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Request for settings
    /// </summary>
    public class MobileSettingsRequest : IMobileDeviceRequest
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
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Session Key
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        /// <summary>
        /// Device ID
        /// </summary>
        public string DeviceId { get; set; } = string.Empty;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSettingsRequest() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSettingsRequest(String requestId, String sessionKey)
        {
            // DeviceId is not set here; FromXml sets it separately after construction.
            RequestId = requestId;
            SessionKey = sessionKey;
        }

        #endregion

        #region XML Serialization

        /// <summary>
        /// Serializes the request as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        public Boolean ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            // DeviceId travels as an attribute of the root, not as a child element, and FromXml
            // reads it from there.
            writer.WriteAttributeString("DeviceId", DeviceId);

            // Elements
            writer.WriteElementString("RequestId", RequestId);
            writer.WriteElementString("SessionKey", SessionKey);

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the request from XML
        /// </summary>
        /// <returns>The request retrieved from the XML</returns>
        public static MobileSettingsRequest FromXml(XmlReader reader)
        {
            // NOTE: family dataobjects need to have same implementation

            String requestId = string.Empty;
            String sessionKey = string.Empty;

            reader.MoveToContent();
            // The attribute must be read while the reader is still on the root element, before the
            // loop below moves off it; missing means empty.
            string deviceId = EventXmlParseHelper.GetStringAttribute(reader, nameof(DeviceId), string.Empty);
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                // Elements are matched by name in any order; unknown ones are stepped into rather
                // than skipped.
                switch (reader.Name)
                {
                    case "RequestId":
                        requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        sessionKey = reader.ReadElementContentAsString();
                        break;
                    default:
                        reader.Read();
                        break;
                }
            }

            // A missing RequestId or SessionKey leaves an empty string.
            var result = new MobileSettingsRequest(requestId, sessionKey) {DeviceId = deviceId};
            return result;
        }

        #endregion

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            get { return MobileDeviceRequests.SettingsRequest; }
        }

        #endregion
    }
}
