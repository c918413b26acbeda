/*
 * Carries the reply to a settings request and converts it to and from a SettingsResponse element
 * stamped with version 2.0. It holds the echoed request id plus two dictionaries, one of event
 * management settings and one of device settings. ToXml writes each dictionary as its own
 * container of Setting elements, with the key as a numeric Type attribute and the value as text.
 * FromXml reads RequestId, Settings and DeviceSettings in any order, adds entries to the
 * dictionaries this instance holds, and skips unknown children. No session key is carried and the
 * message is never encrypted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    public class EventSettingsResponse : IXmlEventMessage
    {
        #region Constants

        private const double Version = 2.0;

        #endregion Constants

        #region Constructors

        public EventSettingsResponse()
        {
        }

        public EventSettingsResponse(string requestId, EventManagementSettingsToValueDictionary settings, DeviceSettingsToValueDictionary deviceSettings)
        {
            _requestId = requestId;
            // The passed dictionaries replace the defaults, and FromXml adds into whichever
            // dictionaries the instance then holds.
            _settings = settings;
            _deviceSettings = deviceSettings;
        }

        #endregion Constructors

        #region Private Members

        private string _requestId = string.Empty;
        /// <summary>
        /// Readonly, so only the constructor can swap this dictionary, and FromXml fills it in
        /// place.
        /// </summary>
        private readonly EventManagementSettingsToValueDictionary _settings = new EventManagementSettingsToValueDictionary();
        private readonly DeviceSettingsToValueDictionary _deviceSettings = new DeviceSettingsToValueDictionary();

        #endregion Private Members

        #region Public Members

        #region Public Property Settings

        public EventManagementSettingsToValueDictionary Settings
        {
            get { return _settings; }
        }

        #endregion

        #region Public Property DeviceSettings

        public DeviceSettingsToValueDictionary DeviceSettings
        {
            get { return _deviceSettings; }
        }

        #endregion

        #endregion Public Members

        #region IEventMessage Members

        public EventMessages Type
        {
            get { return EventMessages.SettingsResponse; }
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string SessionKey
        {
            get { return string.Empty; }
            set { }
        }

        public bool IsEncrypted
        {
            get { return false; }
        }
        #endregion IEventMessage Members

        #region IXmlConvertible Members

        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement("SettingsResponse");
            writer.WriteAttributeString("v", Version.ToString("F1", CultureInfo.InvariantCulture));

            writer.WriteElementString("RequestId", _requestId);

            // Both containers are always written, even when empty. XmlWriter then emits them
            // self-closed, which FromXml handles through IsEmptyElement.
            writer.WriteStartElement("Settings");
            foreach (KeyValuePair<EventManagementSettings, string> setting in _settings)
            {
                writer.WriteStartElement("Setting");
                // The key is written as its short value, so setting 12 yields Type="12".
                writer.WriteAttributeString("Type", ((short)setting.Key).ToString());
                writer.WriteString(setting.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("DeviceSettings");
            foreach (KeyValuePair<DeviceSettings, string> deviceSetting in _deviceSettings)
            {
                writer.WriteStartElement("Setting");
                writer.WriteAttributeString("Type", ((short)deviceSetting.Key).ToString());
                writer.WriteString(deviceSetting.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        } // end of ToXml


        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();

            reader.ReadStartElement("SettingsResponse");

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case "RequestId":
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case "Settings":
                        // A self-closing <Settings/> has no end tag, so Skip moves past it instead
                        // of entering the inner loop.
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("Settings");
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // A setting without a Type attribute lands under the Unknown key,
                                // and a repeated key keeps the last value read.
                                var setting = EventManagementSettings.Unknown;
                                var type = reader.GetAttribute("Type");
                                if (!string.IsNullOrEmpty(type))
                                {
                                    setting = (EventManagementSettings)short.Parse(type);
                                }
                                var value = reader.ReadElementContentAsString();
                                _settings[setting] = value;
                            }
                            // Consumes the </Settings> end tag that ended the inner loop.
                            reader.Read();
                        }
                        else
                        {
                            reader.Skip();
                        }
                        break;
                    case "DeviceSettings":
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("DeviceSettings");
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Same rules as the Settings block: a missing Type maps to
                                // Unknown, a non-numeric Type throws, and the last duplicate wins.
                                var setting = Model.DeviceSettings.Unknown;
                                var type = reader.GetAttribute("Type");
                                if (!string.IsNullOrEmpty(type))
                                {
                                    setting = (DeviceSettings) short.Parse(type);
                                }
                                var value = reader.ReadElementContentAsString();
                                _deviceSettings[setting] = value;
                            }
                            // Consumes the </DeviceSettings> end tag.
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

    } // end of EventSettingsResponse
} // end of CareEvent.EventCommunication.Model
