using System;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Response to a MobileAssignBedsRequest, with one Result per bed
    /// </summary>
    public class MobileAssignBedsResponse : IMobileDeviceResponse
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
        /// Results for the assigned beds
        /// </summary>
        public MobileResultList Results { get; set; } = new MobileResultList();

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileAssignBedsResponse() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileAssignBedsResponse(String requestId)
        {
            RequestId = requestId;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serializes the response as XML
        /// </summary>
        /// <param name="writer">The XML output writer</param>
        /// <returns>Success flag</returns>
        public Boolean ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // Elements
            writer.WriteElementString("RequestId", RequestId);

            writer.WriteStartElement("Results");
            foreach (MobileResult result in Results)
            {
                // Result
                writer.WriteStartElement("Result");
                writer.WriteAttributeString("ResultCode", ((int)result.ResultCode).ToString());

                if (!string.IsNullOrEmpty(result.ResultText))
                {
                    writer.WriteAttributeString("Text", result.ResultText);
                }

                writer.WriteValue(result.ResultSubject);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the response from XML
        /// </summary>
        /// <returns>The response retrieved from the XML</returns>
        public static MobileAssignBedsResponse FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            // Element
            reader.ReadStartElement();

            // Request ID
            String requestId = reader.ReadElementString("RequestId");

            var result = new MobileAssignBedsResponse(requestId);

            // Takes each Result element at any depth, like MobileSubscribeToBedsResponse.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Result")
                {
                    // Throws when ResultCode is missing or not an integer.
                    MobileResultCodes resultCode = (MobileResultCodes)Int32.Parse(reader.GetAttribute("ResultCode"));
                    string resultText = reader.GetAttribute("Text");
                    string resultSubject = reader.ReadString();
                    var resultItem = new MobileResult(resultSubject, resultCode, resultText);
                    result.Results.Add(resultItem);
                }
            }

            return result;
        }

        #endregion

        #region IMobileDeviceResponse Members

        /// <summary>
        /// Response type (always)
        /// </summary>
        public MobileDeviceResponses Type
        {
            get { return MobileDeviceResponses.AssignBedsResponse; }
        }

        #endregion
    }
}
