using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// V1.0 <AssignBedsRequest v="1.0">
    ///		<RequestId>1</RequestId>
    ///		<SessionKey>...</SessionKey>
    ///		<BedIds>
    ///			<BedId IsAssigned="1">C7E31C08-574E-4453-9A01-967720DCD001</BedId>
    ///			<BedId IsAssigned="0">CB0CA809-EC9A-4397-BBE9-50FDA61FD6BC</BedId>
    ///		</BedIds>
    /// </AssignBedsRequest>
    /// Assigns (true) or unassigns (false) the listed beds to the user.
    /// </summary>
    public class MobileAssignBedsRequest : IMobileDeviceRequest
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.0;

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        public String RequestId { get; set; } = string.Empty;

        public string SessionKey { get; set; } = string.Empty;

        /// <summary>
        /// Bed id to whether the bed is to be assigned.
        /// </summary>
        public Dictionary<string, bool> BedAssignments { get; set; } = new Dictionary<string, bool>();

        public MobileAssignBedsRequest() { }

        public MobileAssignBedsRequest(String requestId, String sessionKey)
        {
            RequestId = requestId;
            SessionKey = sessionKey;
        }

        /// <summary>
        /// Serializes the request as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        public Boolean ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(Type.ToString());
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            writer.WriteElementString("RequestId", RequestId);
            writer.WriteElementString("SessionKey", SessionKey);
            writer.WriteStartElement("BedIds");
            foreach (KeyValuePair<string, bool> assignment in BedAssignments)
            {
                writer.WriteStartElement("BedId");
                writer.WriteAttributeString("IsAssigned", assignment.Value ? "1" : "0");
                writer.WriteValue(assignment.Key);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the request from XML; elements are matched by name at any depth.
        /// </summary>
        public static MobileAssignBedsRequest FromXml(XmlReader reader)
        {
            var request = new MobileAssignBedsRequest();

            reader.MoveToContent();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }

                switch (reader.Name)
                {
                    case "RequestId":
                        request.RequestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        request.SessionKey = reader.ReadElementContentAsString();
                        break;
                    case "BedId":
                        // The attribute must be read before ReadElementContentAsString moves past it.
                        bool isAssigned = reader.GetAttribute("IsAssigned") == "1";
                        request.BedAssignments[reader.ReadElementContentAsString()] = isAssigned;
                        break;
                    default:
                        reader.Read();
                        break;
                }
            }

            return request;
        }

        /// <summary>
        /// Request type (always)
        /// </summary>
        public MobileDeviceRequests Type
        {
            get { return MobileDeviceRequests.AssignBedsRequest; }
        }
    }
}
