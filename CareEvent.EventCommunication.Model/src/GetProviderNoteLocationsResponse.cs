using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;


namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Communication message from RM Server to Mobile client with Provider Note Locations for selected users.
    /// </summary>
    public class GetProviderNoteLocationsResponse : IXmlEventMessage
    {
        /// <summary>
        /// Gets tha ID of the client request.
        /// </summary>
        public string RequestId { get { return _requestId; } }

        private const double Version = 1.1;
        private string _requestId = string.Empty;
        private EventResult _result = new EventResult();
        private EventInstitutionList _locations = new EventInstitutionList();

        /// <summary>
        /// Gets or sets result of request.
        /// </summary>
        public EventResult Result { get { return _result; } set { _result = value; } }

        /// <summary>
        /// Gets or sets provider note locations of the user
        /// </summary>
        public EventInstitutionList Locations { get { return _locations; } set { _locations = value; } }

        /// <summary>
        /// Writes a reduced tree: no aliases, roles or patient ids, only labels and
        /// PatientDisplayName per Location.
        /// </summary>
        private static void WriteInstitutionList(XmlWriter writer, EventInstitutionList institutions)
        {
            foreach (var institution in institutions)
            {
                writer.WriteStartElement(("Institution"));
                writer.WriteAttributeString(("Name"), institution.Name);
                foreach (var zone in institution.Zones)
                {
                    writer.WriteStartElement(("Zone"));
                    writer.WriteAttributeString(("Name"), zone.Name);
                    foreach (var location in zone.Locations)
                    {
                        writer.WriteStartElement(("Location"));
                        writer.WriteAttributeString(("Label"), location.Label);
                        writer.WriteAttributeString(("MobileLabel"), location.MobileLabel);
                        writer.WriteElementString(("PatientDisplayName"), location.Patient.DisplayName);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Parses the shape written by WriteInstitutionList; each Location is assumed to hold
        /// PatientDisplayName as its first child.
        /// </summary>
        private static EventInstitutionList ParseInstututionList(XmlReader reader)
        {
            var institutions = new EventInstitutionList();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                var institution = new EventInstitution(reader.GetAttribute(("Name")) ?? string.Empty);
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(("Institution"));
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        var zone = new EventZone(reader.GetAttribute(("Name")) ?? string.Empty);
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(("Zone"));
                            // Zone children that are not Location elements stop the loop instead
                            // of being skipped; the outer Read then lands inside the zone.
                            while (reader.NodeType != XmlNodeType.EndElement && string.Equals(reader.Name, ("Location"), StringComparison.OrdinalIgnoreCase))
                            {
                                var location = new EventLocation(reader.GetAttribute(("Label")) ?? string.Empty);
                                location.MobileLabel = EventXmlParseHelper.GetStringAttribute(reader, ("MobileLabel"));
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement(("Location"));
                                    // ReadElementString leaves the reader on the Location end
                                    // element, which the following Read consumes.
                                    location.Patient.DisplayName = reader.ReadElementString(("PatientDisplayName"));
                                }
                                zone.Locations.Add(location);
                                reader.Read();
                            }
                        }
                        institution.Zones.Add(zone);
                        // Consumes the Zone end element or the empty Zone element.
                        reader.Read();
                    }
                }
                institutions.Add(institution);
                reader.Read();
            }
            return institutions;
        }

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public GetProviderNoteLocationsResponse()
        {
        }

        /// <summary>
        /// Constructor with Request id. Needed in Mobile Comm. Service for sending request id.
        /// </summary>
        /// <param name="requestId">Communication request id.</param>
        public GetProviderNoteLocationsResponse(string requestId)
        {
            _requestId = requestId;
        }

        /// <summary>
        /// Constructor with Request id and result of request fucntion.
        /// </summary>
        /// <param name="requestId">Communication request id.</param>
        /// <param name="result">Result of the request.</param>
        public GetProviderNoteLocationsResponse(string requestId, EventResult result)
        {
            _requestId = requestId;
            _result = result;
        }

        /// <summary>
        /// Gets the communication message type.
        /// </summary>
        public EventMessages Type { get { return EventMessages.GetProviderNoteLocationsResponse; } }

        /// <summary>
        /// Gets session key used for encrypting/decryptin message.
        /// </summary>
        public string SessionKey { get { return string.Empty; } set { } }

        /// <summary>
        /// Gets is message encrypted.
        /// If 'true' Session key will be added to message when sending outside and removed when message is received.
        /// </summary>
        public bool IsEncrypted { get { return true; } }


        /// <summary>
        /// Write class data to XML stream
        /// format version. Should be updated when DB format is changed.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartElement(("GetProviderNoteLocationsResponse"));
            writer.WriteAttributeString(("v"), Version.ToString(("F1"), CultureInfo.InvariantCulture));
            writer.WriteElementString(("RequestId"), _requestId);
            writer.WriteStartElement(("Result"));
            // The result code is written as its int value; Text is omitted when empty, and the
            // reader then stores an empty string.
            writer.WriteAttributeString(("ResultCode"), ((int)_result.Result).ToString());
            if (!string.IsNullOrEmpty(_result.ResultText))
                writer.WriteAttributeString(("Text"), _result.ResultText);
            writer.WriteString(_result.ResultSubject);
            writer.WriteEndElement();
            writer.WriteStartElement(("Locations"));
            WriteInstitutionList(writer, _locations);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read class data from XML stream.
        /// When reading the class each element will read its own data.
        /// </summary>
        public void FromXml(XmlReader reader)
        {
            reader.MoveToContent();
            reader.ReadStartElement(("GetProviderNoteLocationsResponse"));            
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.Name)
                {
                    case ("RequestId"):
                        _requestId = reader.ReadElementContentAsString();
                        break;
                    case ("Result"):
                        {
                            var result = reader.GetAttribute(("ResultCode"));
                            if (!string.IsNullOrEmpty(result))
                            {
                                // A missing or empty ResultCode keeps the previous Result value,
                                // not a reset one.
                                _result.Result = (EventResults)int.Parse(result);
                            }
                            _result.ResultText = reader.GetAttribute(("Text")) ?? string.Empty;
                            _result.ResultSubject = reader.ReadElementContentAsString();
                        }
                        break;
                    case ("Locations"):
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement(("Locations"));
                            _locations.AddRange(ParseInstututionList(reader));
                        }
                        // Consumes the Locations end element or the empty element itself.
                        reader.Read();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }
            reader.ReadEndElement();
        }
    }
}
