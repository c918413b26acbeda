/*
 * Carries a request for settings and converts it to and from a SettingsRequest element. It holds a
 * request id, a session key, a request type, a mobile platform and a dictionary of device
 * settings. Platform and request type travel as numeric attributes on the root. Each device
 * setting becomes a Setting element under DeviceSettings, with its key as a numeric Type attribute
 * and its value as text. FromXml reads the root attributes first, then the child elements in any
 * order, skipping unknown ones. The session key is part of the XML, yet IsEncrypted is false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventSettingsRequest : IXmlEventMessage
    {
        #region Constants

        private const double Version = 2.0;

        #endregion Constants

        #region Constructors

        public EventSettingsRequest()
        {
        }

        public EventSettingsRequest(string requestId)
        {
            _requestId = requestId;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;
        private string _sessionKey = string.Empty;
        private SettingsRequestType _settingsRequestType;
        /// <summary>
        /// Stays Unknown when the platform attribute is missing or cannot be parsed.
        /// </summary>
        private MobileDeviceTypes _platform = MobileDeviceTypes.Unknown;
        /// <summary>
        /// FromXml adds parsed settings into whatever dictionary this field holds, so replacing it
        /// through DeviceSettings before a read changes where the results land.
        /// </summary>
        private DeviceSettingsToValueDictionary _deviceSettings = new DeviceSettingsToValueDictionary();


        #endregion Private Members

        #region Public Members

        #region Public Property RequestType

        public SettingsRequestType RequestType
        {
            get { return _settingsRequestType; }
            set { _settingsRequestType = value; }
        }

        #endregion Public Property RequestType

        #region Public Property DeviceSettings

        public DeviceSettingsToValueDictionary DeviceSettings
        {
            get { return _deviceSettings; }
            set { _deviceSettings = value; }
        }

        #endregion

        #region Public Property Platform

        public MobileDeviceTypes Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        #endregion

        #endregion Public Members

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.SettingsRequest; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return _sessionKey; }
            set { _sessionKey = value; }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }

        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("SettingsRequest");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));
            // Enums are written as short values, so a platform of 2 yields platform="2"; FromXml
            // parses them back as short.
            writer.WriteAttributeString("platform", ((short)_platform).ToString());
            writer.WriteAttributeString("Type", ((short)_settingsRequestType).ToString());

            writer.WriteElementString("RequestId", _requestId);
            writer.WriteElementString("SessionKey", _sessionKey);

            writer.WriteStartElement("DeviceSettings");
            // Entries are written in the dictionary's enumeration order. An empty dictionary still
            // produces a DeviceSettings element, which XmlWriter closes as <DeviceSettings />, the
            // case FromXml handles with IsEmptyElement.
            foreach (KeyValuePair<DeviceSettings, string> setting in _deviceSettings)
            {
                writer.WriteStartElement("Setting");                
                writer.WriteAttributeString("Type", ((short)setting.Key).ToString());
                writer.WriteString(setting.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        } // end of ToXml

        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            short platform;
            // Root attributes must be read here, while the reader is on the start tag, because
            // ReadStartElement moves past them.
            if (short.TryParse(reader.GetAttribute("platform"), NumberStyles.Integer, CultureInfo.InvariantCulture, out platform))
            {
                _platform = (MobileDeviceTypes)platform;
            }
            short requestType;
            if (short.TryParse(reader.GetAttribute("Type"), NumberStyles.Integer, CultureInfo.InvariantCulture, out requestType))
            {
                _settingsRequestType = (SettingsRequestType) requestType;
            }

            // A self-closing <SettingsRequest/> has no end tag, so after ReadStartElement the
            // method returns with only the root attributes applied.
            bool isEmptyRequest = reader.IsEmptyElement;
            reader.ReadStartElement("SettingsRequest");
            if (isEmptyRequest)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "SessionKey":
                        _sessionKey = reader.ReadElementContentAsString();
                        break;
                    case "DeviceSettings":
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("DeviceSettings");
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // A Setting element without a Type attribute is stored under
                                // Unknown.
                                var deviceSetting = Model.DeviceSettings.Unknown;
                                var type = reader.GetAttribute("Type");
                                if (!string.IsNullOrEmpty(type))
                                {
                                    // short.Parse throws on non-numeric text. Type="7" maps to the
                                    // DeviceSettings value 7.
                                    deviceSetting = (DeviceSettings)short.Parse(type);
                                }
                                var value = reader.ReadElementContentAsString();
                                // Because this is an indexer assignment, a repeated Type
                                // overwrites the earlier value: two Setting elements with Type="7"
                                // keep only the second value.
                                _deviceSettings[deviceSetting] = value;
                            }
                            // Consumes the </DeviceSettings> end tag that stopped the inner loop.
                            reader.Read();
                        }
                        else
                        {
                            reader.Skip();
                        }
                        break;
                    default:
                        reader.Skip();
                        break;
                }

            }
            reader.ReadEndElement();

        } // end of FromXml

        #endregion IXmlConvertible Members
    } // end of EventSettingsRequest
} // end of CareEvent.EventCommunication.Model
