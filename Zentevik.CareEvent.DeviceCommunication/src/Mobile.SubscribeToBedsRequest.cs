using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Request for subscribing patient beds
    /// </summary>
    public class MobileSubscribeToBedsRequest : IMobileDeviceRequest
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 2.0;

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
        #endregion

        /// <summary>
        /// Gets or sets the bed subscription details.
        /// </summary>
        /// <value>List of mobile subscription info.</value>
        public List<MobileSubscriptionInfo> BedSubscriptions { get; set; } = new List<MobileSubscriptionInfo>();

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSubscribeToBedsRequest() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSubscribeToBedsRequest(String requestId, String sessionKey)
        {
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
        // ReSharper disable once UnusedMethodReturnValue.Global - data objects need to expose to facilitate testing
        public Boolean ToXml(XmlWriter writer)
        {
            // Version 2.0 is written as "2.0", since F1 with invariant culture always gives one
            // decimal with a dot.
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // Elements
            writer.WriteElementString("RequestId", RequestId);
            writer.WriteElementString("SessionKey", SessionKey);
            // The wrapper is named BedIds, but FromXml looks only for BedId children and ignores
            // the wrapper name.
            writer.WriteStartElement("BedIds");            
            foreach (MobileSubscriptionInfo info in BedSubscriptions)
            {
                writer.WriteStartElement("BedId");
                // DataTypes is written as its integer value; a flag combination stays a single
                // number.
                writer.WriteAttributeString("DataType", ((int)info.DataTypes).ToString());
                // WriteValue on a string escapes markup characters in the bed id.
                writer.WriteValue(info.BedId);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            
            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the request from XML
        /// </summary>
        /// <returns>The request retrieved from the XML</returns>
        public static MobileSubscribeToBedsRequest FromXml(XmlReader reader)
        {
            // NOTE: family dataobjects need to have same implementation

            string requestId = string.Empty;
            string sessionKey = string.Empty;
            List<MobileSubscriptionInfo> bedList = new List<MobileSubscriptionInfo>();

            reader.MoveToContent();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                // Elements are matched by name anywhere in the document, so BedId entries are
                // found at any depth.
                switch (reader.Name)
                {
                    case "RequestId":
                        requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        sessionKey = reader.ReadElementContentAsString();
                        break;

                    case "BedId":
                        // A missing DataType attribute counts as 0; a non-integer value throws
                        // FormatException.
                        var dataTypeString = reader.GetAttribute("DataType") ?? "0";
                        // GetAttribute must run before ReadElementContentAsString, which moves
                        // past the element and its attributes.
                        var types = (MobileDataFormats)int.Parse(dataTypeString);
                        var bedId = reader.ReadElementContentAsString();

                        var info = new MobileSubscriptionInfo();
                        info.BedId = bedId;
                        info.DataTypes = types;
                        // Duplicate bed ids are added twice; nothing here removes them.
                        bedList.Add(info);
                        break;
                    default:
                        reader.Read();
                        break;
                }
            }

            var result = new MobileSubscribeToBedsRequest(requestId, sessionKey);
            // The list is replaced instead of appended to, so the constructor's empty default list
            // is dropped.
            result.BedSubscriptions = bedList;
            return result;
        }

        #endregion

        #region IMobileDeviceRequest Members

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            get { return MobileDeviceRequests.SubscribeToBedsRequest; }
        }

        #endregion
    }
}
