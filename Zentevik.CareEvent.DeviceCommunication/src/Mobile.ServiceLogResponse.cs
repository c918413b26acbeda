using System;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Response for transmitting mobile app diagnostics to the back-end
    /// </summary>
    public class MobileServiceLogResponse : IMobileDeviceResponse
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        #region IMobileDeviceResponse Members

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileServiceLogResponse() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileServiceLogResponse(String requestId)
        {
            // Stored as given; a null argument is kept as null.
            RequestId = requestId;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the response as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        // ReSharper disable once UnusedMethodReturnValue.Global - data objects need to expose to facilitate testing
        public Boolean ToXml(XmlWriter writer)
        {
            // Root element name comes from the enum member name, which FromXml does not check.
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // Elements
            writer.WriteElementString("RequestId", RequestId);

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the response from XML
        /// </summary>
        /// <param name="reader">The XML input reader</param>
        /// <returns>The response retrieved from the XML</returns>
        public static MobileServiceLogResponse FromXml(XmlReader reader)
        {
            // NOTE: family dataobjects need to have same implementation

            reader.MoveToContent();

            // Element
            reader.ReadStartElement();

            // Request ID
            String requestId = reader.ReadElementString("RequestId");

            // Unlike the request reader, this one needs RequestId as the first child of the root
            // and fails on any other order.
            var result = new MobileServiceLogResponse(requestId);

            return result;
        }

        #endregion

        #region IMobileDeviceResponse Members

        /// <summary>
        /// Response type (always)
        /// </summary>
        public MobileDeviceResponses Type
        {
            get { return MobileDeviceResponses.ServiceLogResponse; }
        }

        #endregion
    }
}
