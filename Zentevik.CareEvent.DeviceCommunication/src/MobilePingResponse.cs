using System;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// MobilePingResponse defines an implementation for a Mobile Ping response message.
    /// </summary>
    public class MobilePingResponse:IMobileDeviceResponse
    {
        /// <summary>
        /// Version of the messages 
        /// </summary>
        public const double Version = 1.0;
        /// <summary>
        /// The mobile protocol Version used 
        /// </summary>
        public double V { get; set; } = Version;
        /// <summary>
        /// A guid representing the request Id for the original Ping request
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        public MobilePingResponse() { }

        public MobilePingResponse(string requestId)
        {
            RequestId = requestId;
        }

        /// <summary>
        /// Creates an XML message for the Mobile Ping response
        /// </summary>
        /// <returns>An XML message</returns>
        public bool ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(Type.ToString());
            writer.WriteAttributeString("v", Version.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", RequestId);
            writer.WriteEndElement();
            return true;
        }
        /// <summary>
        /// Parses an XML for a Mobile Ping response.
        /// </summary>
        /// <param name="reader"></param>
        public static MobilePingResponse FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            // Only the start tag of the root is consumed, and its name is not checked.
            reader.ReadStartElement();//read top level element

            // RequestId must be the first child element, otherwise ReadElementString throws.
            var requestId = reader.ReadElementString("RequestId");

            MobilePingResponse pingResponse = new MobilePingResponse(requestId);
            return pingResponse;
        }
        #region public properties
        /// <summary>
        /// Returns the response type for the Mobile Ping response.
        /// </summary>
        public MobileDeviceResponses Type { get { return MobileDeviceResponses.PingResponse; } }

        #endregion
    }
}
