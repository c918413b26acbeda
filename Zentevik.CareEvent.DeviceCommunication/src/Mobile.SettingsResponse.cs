using System;
using System.Globalization;
using System.Xml;
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Response for settings
    /// </summary>
    public class MobileSettingsResponse : IMobileDeviceResponse
    {
        /// <summary>
        /// Current version of this class
        /// </summary>
        public const double Version = 1.1;

        #region IMobileDeviceResponse Members

        /// <summary>
        /// Version
        /// </summary>
        public double V { get; set; } = Version;

        /// <summary>
        /// Request ID
        /// </summary>
        public String RequestId { get; set; } = string.Empty;

        /// <summary>
        /// Collected settings
        /// </summary>
        public MobileSettingList Settings { get; set; } = new MobileSettingList();

        #endregion

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSettingsResponse() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public MobileSettingsResponse(String requestId)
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
            writer.WriteStartElement(Type.ToString());

            // Attributes
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            // Elements
            writer.WriteElementString("RequestId", RequestId);
            // The wrapper element is always written, even when the list is empty.
            writer.WriteStartElement("Settings");
            foreach (MobileSetting setting in Settings)
            {
                writer.WriteStartElement("Setting");
                // The setting type is sent as its integer value, so renumbering MobileSettingTypes
                // breaks older readers.
                writer.WriteAttributeString("Id", ((int)setting.SettingType).ToString());
                writer.WriteValue(setting.SettingValue);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
            return true;
        }

        /// <summary>
        /// Deserializes the response from XML
        /// </summary>
        /// <param name="reader">The XML input reader</param>
        /// <returns>The response retrieved from the XML</returns>
        public static MobileSettingsResponse FromXml(XmlReader reader)
        {
            // NOTE: family dataobjects need to have same implementation

            reader.MoveToContent();

            // Element
            reader.ReadStartElement();

            // Request ID
            String requestId = reader.ReadElementString("RequestId");

            // Settings
            var result = new MobileSettingsResponse(requestId);
            // Each Read moves to the next sibling node; reading stops at the first node that is
            // not a Setting element.
            while (reader.Read())
            {
                // An empty or self-closing Settings element, or the end tag after the last
                // setting, ends the loop with what was collected so far.
                if (reader.NodeType == XmlNodeType.EndElement || reader.Name != "Setting")    // Handle self-closing states.
                    break;

                // Throws when Id is missing or not an integer; an integer with no matching enum
                // member is still cast without error.
                MobileSettingTypes settingType = (MobileSettingTypes)Int32.Parse(reader.GetAttribute("Id"));
                // ReadString leaves the reader on the end tag, which the next Read steps past.
                string settingValue = reader.ReadString();
                var setting = new MobileSetting(settingType, settingValue);
                result.Settings.Add(setting);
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
            get { return MobileDeviceResponses.SettingsResponse; }
        }

        #endregion
    }
}
