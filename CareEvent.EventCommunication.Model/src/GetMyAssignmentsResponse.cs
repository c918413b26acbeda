/*
 * Carries a request id plus two institution trees, one for assigned locations and one for assigned
 * zones, and converts them to and from XML. ToXml writes a versioned root with RequestId,
 * LocationAssignments and ZoneAssignments, and serializes both trees through the same
 * WriteInstitutionList and WriteRoles pair. FromXml reads those three children in that fixed order
 * and rebuilds the trees through ParseInstututionList, which descends into ParseEventZone,
 * ParseEventLocation and ReadRoleNames. Each parse helper starts with the reader on its own
 * element and returns with the reader on the node after it, which is how the nested loops stay in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;


namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Communication message from RM Server to Mobile client with information of users assigned locations.
    /// </summary>
    public class GetMyAssignmentsResponse : IXmlEventMessage
    {
        /// <summary>
        /// Gets tha ID of the client request.
        /// </summary>
        public string RequestId { get { return _requestId; } }

        /// <summary>
        /// Written as the root "v" attribute with the "F1" format and the invariant culture, so 2.2
        /// becomes "2.2" on every locale; FromXml does not read it back.
        /// </summary>
        private const double Version = 2.2;
        /// <summary>
        /// Set only by the requestId constructor or by FromXml, and stays empty on an instance
        /// built with the parameterless constructor until FromXml runs.
        /// </summary>
        private string _requestId = string.Empty;

        /// <summary>
        /// Gets the Assigned Locations of the user
        /// </summary>
        public EventInstitutionList AssignedLocations { get { return _assignedLocations; } }

        /// <summary>
        /// Gets the Assigned Zones of the user
        /// </summary>
        public EventInstitutionList AssignedZones { get { return _assignedZones; } }

        /// <summary>
        /// Readonly and created empty; FromXml appends to it with AddRange instead of replacing it,
        /// so calling FromXml twice on one instance accumulates the institutions of both messages.
        /// </summary>
        private readonly EventInstitutionList _assignedLocations = new EventInstitutionList();
        /// <summary>
        /// Same ownership rule as _assignedLocations, filled from the ZoneAssignments element.
        /// </summary>
        private readonly EventInstitutionList _assignedZones = new EventInstitutionList();

        /// <summary>
        /// Emits one Institution element per entry, nesting Aliases, then each Zone with its
        /// Aliases, its Locations and finally the zone's Roles. Each Location carries Label,
        /// MobileLabel and PatientId attributes and Aliases, PatientDisplayName, PatientIds and
        /// Roles children. Only content is written: the caller supplies the surrounding
        /// LocationAssignments or ZoneAssignments element, and an empty list leaves that container
        /// empty, which FromXml recognizes through IsEmptyElement.
        /// </summary>
        private static void WriteInstitutionList(XmlWriter writer, EventInstitutionList institutions)
        {
            foreach (var institution in institutions)
            {
                writer.WriteStartElement(("Institution"));
                writer.WriteAttributeString(("Name"), institution.Name);
                writer.WriteStartElement(("Aliases"));
                foreach (var alias in institution.Aliases)
                {
                    writer.WriteElementString(("A"), alias);
                }
                // Closes Aliases, so the institution's Zone elements follow as its siblings.
                writer.WriteEndElement();
                foreach (var zone in institution.Zones)
                {
                    writer.WriteStartElement(("Zone"));
                    writer.WriteAttributeString(("Name"), zone.Name);
                    writer.WriteStartElement(("Aliases"));
                    foreach (var alias in zone.Aliases)
                    {
                        writer.WriteElementString(("A"), alias);
                    }
                    writer.WriteEndElement();
                    foreach (var location in zone.Locations)
                    {
                        writer.WriteStartElement(("Location"));
                        writer.WriteAttributeString(("Label"), location.Label);
                        writer.WriteAttributeString(("MobileLabel"), location.MobileLabel);
                        // PatientId goes through EventXmlParseHelper instead of
                        // WriteAttributeString, and ParseEventLocation reads it back with the
                        // matching GetStringAttribute helper.
                        EventXmlParseHelper.WriteAttribute(writer,("PatientId"), location.Patient.PatientId);
                        writer.WriteStartElement(("Aliases"));
                        foreach (var alias in location.AliasNames)
                        {
                            writer.WriteElementString(("A"), alias);
                        }
                        writer.WriteEndElement();
                        writer.WriteElementString(("PatientDisplayName"), location.Patient.DisplayName);
                        writer.WriteStartElement(("PatientIds"));
                        foreach (var kvp in location.Patient.PatientIds)
                        {
                            writer.WriteStartElement(("Id"));
                            // The key is written as its numeric short value, so an enum member
                            // with value 3 becomes Type="3"; ParseEventLocation casts the parsed
                            // short back to EventPatientIdentifiers.
                            writer.WriteAttributeString(("Type"), ((short)kvp.Key).ToString());
                            writer.WriteString(kvp.Value);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        WriteRoles(writer, location.RoleNames);
                        writer.WriteEndElement();
                    }
                    // The zone's roles come after all of its Location elements, still inside the
                    // Zone element.
                    WriteRoles(writer, zone.RoleNames);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Always writes a Roles element, even for an empty list, which then becomes an empty
        /// element that ReadRoleNames passes over with a single Read.
        /// </summary>
        private static void WriteRoles(XmlWriter writer, List<string> roleNames)
        {
            writer.WriteStartElement(("Roles"));
            foreach (var roleName in roleNames)
            {
                writer.WriteStartElement(("Role"));
                writer.WriteString(roleName);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Called with the reader on the first Institution inside a container and loops until it
        /// meets the container's end tag, leaving the reader there for the caller to consume. An
        /// empty container is never passed in, because FromXml checks IsEmptyElement first.
        /// </summary>
        private static EventInstitutionList ParseInstututionList(XmlReader reader)
        {
            var institutions = new EventInstitutionList();

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // The Name attribute must be read before ReadStartElement, because attributes are
                // no longer available once the reader moves into the content; a missing Name
                // becomes an empty string.
                var institution = new EventInstitution(reader.GetAttribute(("Name")) ?? string.Empty);
                // A self-closing Institution has no content, so it is added with no aliases or
                // zones and the Read below moves past it.
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement(("Institution"));
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case ("Aliases"):
                                institution.Aliases = EventInfo.ReadAliases(reader);
                                break;

                            case ("Zone"):
                                var zone = ParseEventZone(reader);
                                institution.Zones.Add(zone);
                                break;

                            default:
                                // Unknown children are skipped whole, so extra elements inside an
                                // Institution do not stop parsing.
                                reader.Skip();									// Skip unknown nodes
                                break;
                        }
                    }
                }
                institutions.Add(institution);
                // Consumes the Institution end tag, or the self-closing element itself, so the
                // loop test then sees the next Institution or the container's end tag.
                reader.Read();
            }
            return institutions;
        }

        /// <summary>
        /// Same reader contract as ParseInstututionList: it enters on a Zone element and returns on
        /// the node after it, and children may appear in any order because each is dispatched by
        /// name.
        /// </summary>
        private static EventZone ParseEventZone(XmlReader reader)
        {
            var zone = new EventZone(reader.GetAttribute(("Name")) ?? string.Empty);
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(("Zone"));
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case ("Aliases"):
                            zone.Aliases = EventInfo.ReadAliases(reader);
                            break;
                        case ("Location"):
                            var location = ParseEventLocation(reader);
                            zone.Locations.Add(location);
                            break;
                        case ("Roles"):
                            // ReadRoleNames fills zone.Roles in place instead of returning a new
                            // list.
                            ReadRoleNames(reader, zone.Roles);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            // Consumes the Zone end tag or the self-closing Zone element.
            reader.Read();
            return zone;
        }

        private static EventLocation ParseEventLocation(XmlReader reader)
        {
            // Label, PatientId and MobileLabel are attributes, so they are read while the reader
            // still sits on the Location start tag.
            var location = new EventLocation(reader.GetAttribute(("Label")) ?? string.Empty);
            location.Patient.PatientId = EventXmlParseHelper.GetStringAttribute(reader, ("PatientId"));
            location.MobileLabel = EventXmlParseHelper.GetStringAttribute(reader, ("MobileLabel"));

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(("Location"));
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case ("Aliases"):
                            location.Aliases = EventInfo.ReadLocationAliases(reader);
                            break;
                        case ("PatientDisplayName"):
                            location.Patient.DisplayName = reader.ReadElementContentAsString();
                            break;
                        case ("PatientIds"):
                            // An empty PatientIds has no children, and the Read below then steps
                            // past the element itself; for a non-empty one it consumes the end tag
                            // after the loop.
                            if (!reader.IsEmptyElement)
                            {
                                reader.ReadStartElement(("PatientIds"));
                                while (reader.NodeType != XmlNodeType.EndElement)
                                {
                                    // The Type attribute is taken before ReadElementString moves
                                    // past the Id element; a missing or non-numeric Type makes
                                    // short.Parse throw and aborts the whole FromXml call.
                                    var type = (EventPatientIdentifiers)short.Parse(reader.GetAttribute(("Type")));
                                    // ReadElementString requires the element to be named Id and
                                    // throws otherwise, so any other child inside PatientIds stops
                                    // parsing.
                                    var value = reader.ReadElementString(("Id"));
                                    location.Patient.PatientIds[type] = value;
                                }
                            }
                            reader.Read();
                            break;
                        case ("Roles"):
                            ReadRoleNames(reader, location.Roles);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            // Consumes the Location end tag or the self-closing Location element.
            reader.Read();

            return location;
        }

        /// <summary>
        /// Reads children only when the current element is a non-empty Roles, with the name
        /// compared ignoring case; in every case the final Read advances one node, past the end tag
        /// or the empty element. Each child must be a Role element, since ReadElementString("Role")
        /// throws on any other name.
        /// </summary>
        private static void ReadRoleNames(XmlReader reader, EventRoleList roles)
        {
            if (!reader.IsEmptyElement && string.Equals(reader.Name, ("Roles"), StringComparison.OrdinalIgnoreCase))
            {
                reader.ReadStartElement(("Roles"));
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var roleName = reader.ReadElementString(("Role"));
                    roles.Add(roleName);
                }
            }
            reader.Read();
        }

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public GetMyAssignmentsResponse()
        {
        }

        /// <summary>
        /// Constructor with Request id. Needed in Mobile Comm. Service for sending request id.
        /// </summary>
        /// <param name="requestId">Communication request id.</param>
        public GetMyAssignmentsResponse(string requestId)
        {
            _requestId = requestId;
        }

        /// <summary>
        /// Gets the communication message type.
        /// </summary>
        public EventMessages Type { get { return EventMessages.GetMyAssignmentsResponse; } }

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
            writer.WriteStartElement(("GetMyAssignmentsResponse"));
            writer.WriteAttributeString(("v"), Version.ToString(("F1"), CultureInfo.InvariantCulture));
            writer.WriteElementString(("RequestId"), _requestId);
            writer.WriteStartElement(("LocationAssignments"));
            WriteInstitutionList(writer, _assignedLocations);
            writer.WriteEndElement();
            writer.WriteStartElement("ZoneAssignments");
            WriteInstitutionList(writer, _assignedZones);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read class data from XML stream.
        /// When reading the class each element will read its own data.
        /// </summary>
        public void FromXml(XmlReader reader)
        {
            // MoveToContent skips a declaration, comments or whitespace so ReadStartElement finds
            // the root; the "v" attribute is not checked.
            reader.MoveToContent();
            reader.ReadStartElement(("GetMyAssignmentsResponse"));
            // Unlike the other messages' readers there is no name switch here, and
            // ReadStartElement and ReadElementString check each name, so the order RequestId,
            // LocationAssignments, ZoneAssignments is part of the format.
            _requestId = reader.ReadElementString(("RequestId"));
            // For an empty LocationAssignments the body is skipped and the Read below moves past
            // the element; otherwise ParseInstututionList leaves the reader on the end tag, which
            // that Read consumes.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(("LocationAssignments"));
                _assignedLocations.AddRange(ParseInstututionList(reader));
            }
            reader.Read();

            // Same empty-or-content handling as for LocationAssignments, this time filling the
            // zone assignments.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(("ZoneAssignments"));
                _assignedZones.AddRange(ParseInstututionList(reader));
            }
            reader.Read();

            // Consumes the root end tag, leaving the reader after the whole message.
            reader.ReadEndElement();
        }
    }
}
