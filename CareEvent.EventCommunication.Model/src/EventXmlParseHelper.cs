/*
 * Converts the event model to and from XML through XmlWriter and XmlReader: institutions with
 * their zones, bed locations, roles and users, plus events and chat messages. Every Parse or Read
 * method starts with the reader on its element's start tag and copies the attributes first. Only
 * for a non-empty element does it then walk the children by name until the end tag, skipping
 * anything unknown, and it ends with a Read so the caller resumes at the next sibling. The writers
 * produce the same nesting. The extension methods at the bottom work in pairs: a value equal to
 * its default is not written, and a missing or empty attribute reads back as that same default.
 * Malformed numbers, GUIDs and dates throw from the framework parsers rather than falling back to
 * the default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// All members are static and share no fields, so calls can run in any order; only the
    /// XmlReader's position links one parse step to the next.
    /// </summary>
    public static class EventXmlParseHelper
    {
        #region Institutions

        /// <summary>
        /// Builds a zone from a Zone element. Alias children give only their name, while bed
        /// location and role children go to their own parsers, each of which consumes its whole
        /// element so the loop next sees the following sibling.
        /// </summary>
        private static EventZone ParseEventZone(XmlReader reader)
        {
            // The name is read before any Read call because attributes are only reachable while
            // the reader sits on the start tag; a missing name becomes an empty string.
            var zone = new EventZone(reader.GetAttribute(EventDefinitions.EventZoneName) ?? string.Empty);

            // A self-closing zone has no content and no separate end tag, so the child loop is
            // entered only when content exists.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.EventZone);

                // Whitespace or any unrecognised node matches no case and falls to Skip, which
                // always advances the reader, so on well-formed input the loop reaches the zone's
                // end tag.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case EventDefinitions.EventAlias:
                            var aliasName = reader.GetAttribute(EventDefinitions.EventAliasName) ?? string.Empty;
                            zone.Aliases.Add(aliasName);
                            // Read steps past the alias element, which is expected to be
                            // self-closing since none of its content is used.
                            reader.Read();
                            break;

                        case EventDefinitions.BedLocation:
                            var location = ParseBedLocation(reader);
                            zone.Locations.Add(location);
                            break;
                        case EventDefinitions.Role:
                            var role = ParseEventRole(reader);
                            zone.Roles.Add(role);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            // Consumes the zone's end tag, or the self-closing element itself, leaving the reader
            // on the next sibling.
            reader.Read();

            return zone;
        }

        private static EventLocation ParseBedLocation(XmlReader reader)
        {
            var eventLocation = new EventLocation(reader.GetAttribute(EventDefinitions.BedLabel) ?? string.Empty);
            eventLocation.MobileLabel = reader.GetStringAttribute(EventDefinitions.AssignedLocationMobileLabel);
            eventLocation.Number = reader.GetAttribute(EventDefinitions.Number) ?? string.Empty;
            eventLocation.Patient.PatientId = reader.GetAttribute(EventDefinitions.PatientId) ?? string.Empty;
            eventLocation.Patient.DisplayName = reader.GetAttribute(EventDefinitions.PatientName) ?? string.Empty;
            eventLocation.Patient.PrimaryId = reader.GetAttribute(EventDefinitions.PrimaryId) ?? string.Empty;
            // A missing birth date falls back to DateTimeOffset.MinValue, whose DateTime is
            // DateTime.MinValue. WriteInstitution leaves the attribute out for exactly that value,
            // so an unknown birth date stays unknown across a write and a read.
            eventLocation.Patient.Dob = reader.GetDateAttribute(EventDefinitions.PatientDob, DateTimeOffset.MinValue).DateTime;


            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.BedLocation);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case EventDefinitions.EventAlias:
                            // Location aliases, unlike zone aliases, also carry a number, so they
                            // go through ParseLocationAlias.
                            var alias = ParseLocationAlias(reader);
                            eventLocation.Aliases.Add(alias);
                            break;

                        case EventDefinitions.Role:
                            var role = ParseEventRole(reader);
                            eventLocation.Roles.Add(role);
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            reader.Read();

            return eventLocation;
        }

        /// <summary>
        /// Reads the name and number from a self-closing alias element and steps past it with a
        /// single Read.
        /// </summary>
        private static EventLocationAlias ParseLocationAlias(XmlReader reader)
        {
            var alias = new EventLocationAlias(reader.GetAttribute(EventDefinitions.EventAliasName) ?? string.Empty);
            alias.Number = reader.GetAttribute(EventDefinitions.Number) ?? string.Empty;
            reader.Read();

            return alias;
        }

        /// <summary>
        /// Reads a Role element: the name comes from its attribute, and each child is either a
        /// plain user or a delegate; a self-closing role is returned with only its name set.
        /// </summary>
        private static EventRole ParseEventRole(XmlReader reader)
        {
            var role = new EventRole();
            role.Name = reader.GetStringAttribute(EventDefinitions.RoleName);

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.Role);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case EventDefinitions.EventUser:
                            var user = ParseEventUser(reader);
                            role.UserList.Add(user);
                            break;

                        case EventDefinitions.EventDelegate:
                            // The delegator id has to be taken before ParseEventUser, which calls
                            // Read and leaves the element, after which this attribute can no
                            // longer be reached. A missing id becomes Guid.Empty.
                            var delegatorId = reader.GetGuidAttribute(EventDefinitions.DelegatorId);
                            var delegateUser = ParseEventUser(reader);
                            role.Delegates.Add(delegatorId, delegateUser);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            reader.Read();

            return role;
        }

        /// <summary>
        /// Writes plain users first and delegates after. Each delegate is a user element that also
        /// carries the id of the user it stands in for, which is the layout ParseEventRole reads
        /// back.
        /// </summary>
        private static void WriteRole(XmlWriter writer, EventRole role)
        {
            writer.WriteStartElement(EventDefinitions.Role);

            writer.WriteAttribute(EventDefinitions.RoleName, role.Name);

            foreach (var user in role.UserList)
            {
                writer.WriteStartElement(EventDefinitions.EventUser);
                WriteUserAttributes(writer, user);
                writer.WriteEndElement();
            }

            foreach (var delegateUser in role.Delegates)
            {
                writer.WriteStartElement(EventDefinitions.EventDelegate);
                writer.WriteAttribute(EventDefinitions.DelegatorId, delegateUser.Key);

                WriteUserAttributes(writer, delegateUser.Value);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Shared by User and Delegate elements. It reads only attributes and then makes a single
        /// Read, so the element is expected to be empty. A missing status or device type becomes -1
        /// cast to the enum, matching what WriteUserAttributes leaves out.
        /// </summary>
        public static EventUser ParseEventUser(XmlReader reader)
        {
            var eventUser = new EventUser();

            eventUser.Id = reader.GetGuidAttribute(EventDefinitions.Id);
            eventUser.DisplayName = reader.GetStringAttribute(EventDefinitions.UserDisplayName);
            eventUser.UserStatus = (UserStatuses)reader.GetIntAttribute(EventDefinitions.UserStatus);
            // Example: a disconnected user is written with the attribute "0", which
            // Convert.ToInt16 turns into 0 and Convert.ToBoolean into false. A connected user has
            // no attribute and gets the default true.
            eventUser.IsConnected = reader.GetBoolAttribute(EventDefinitions.UserIsConnected);

            eventUser.Number = reader.GetStringAttribute(EventDefinitions.Number);
            eventUser.DeviceType = (MobileDeviceTypes)reader.GetIntAttribute(EventDefinitions.DeviceType);

            reader.Read();

            return eventUser;
        }

        /// <summary>
        /// Writes attributes only; the caller opens and closes the element, which lets the same
        /// attribute set serve both User and Delegate elements.
        /// </summary>
        public static void WriteUserAttributes(XmlWriter writer, EventUser user)
        {
            writer.WriteAttribute(EventDefinitions.Id, user.Id);
            writer.WriteAttribute(EventDefinitions.UserDisplayName, user.DisplayName);
            writer.WriteAttribute(EventDefinitions.UserStatus, (Int32)user.UserStatus);
            writer.WriteAttribute(EventDefinitions.UserIsConnected, user.IsConnected);

            writer.WriteAttribute(EventDefinitions.Number, user.Number);
            writer.WriteAttribute(EventDefinitions.DeviceType, (Int32)user.DeviceType);
        }

        /// <summary>
        /// Writes one Institution element per list entry, all siblings inside the writer's current
        /// element. Each nests zones, then bed locations, then aliases and roles; ParseInstitutions
        /// reads one of these elements per call.
        /// </summary>
        public static void WriteInstitution(XmlWriter writer, EventInstitutionList institutions)
        {
            foreach (var institution in institutions)
            {
                writer.WriteStartElement(EventDefinitions.EventInstitution);
                writer.WriteAttribute(EventDefinitions.EventInstitutionName, institution.Name);

                foreach (var institutionAlias in institution.Aliases)
                {
                    writer.WriteStartElement(EventDefinitions.EventAlias);
                    writer.WriteAttribute(EventDefinitions.EventAliasName, institutionAlias);
                    writer.WriteEndElement();
                }

                foreach (var zone in institution.Zones)
                {
                    writer.WriteStartElement(EventDefinitions.EventZone);
                    writer.WriteAttribute(EventDefinitions.EventZoneName, zone.Name);

                    foreach (var zoneAlias in zone.Aliases)
                    {
                        writer.WriteStartElement(EventDefinitions.EventAlias);
                        writer.WriteAttribute(EventDefinitions.EventAliasName, zoneAlias);
                        writer.WriteEndElement();
                    }

                    foreach (var location in zone.Locations)
                    {
                        writer.WriteStartElement(EventDefinitions.BedLocation);

                        writer.WriteAttribute(EventDefinitions.AssignedLocationLabel, location.Label);
                        writer.WriteAttribute(EventDefinitions.AssignedLocationMobileLabel, location.MobileLabel);
                        writer.WriteAttribute(EventDefinitions.Number, location.Number);
                        writer.WriteAttribute(EventDefinitions.PatientId, location.Patient.PatientId);
                        writer.WriteAttribute(EventDefinitions.PatientName, location.Patient.DisplayName);
                        writer.WriteAttribute(EventDefinitions.PrimaryId, location.Patient.PrimaryId);
                        // An unknown birth date, DateTime.MinValue, is left out; reading the
                        // missing attribute yields DateTime.MinValue again.
                        if (location.Patient.Dob != DateTime.MinValue)
                        {
                            // Dob is a DateTime, so it reaches the DateTimeOffset overload through
                            // the implicit conversion, which sets the offset from the value's
                            // Kind.
                            writer.WriteAttribute(EventDefinitions.PatientDob, location.Patient.Dob);
                        }

                        foreach (var locationAlias in location.Aliases)
                        {
                            writer.WriteStartElement(EventDefinitions.EventAlias);
                            writer.WriteAttribute(EventDefinitions.EventAliasName, locationAlias.Name);
                            writer.WriteAttribute(EventDefinitions.Number, locationAlias.Number);
                            writer.WriteEndElement();
                        }

                        foreach (var role in location.Roles)
                        {
                            WriteRole(writer, role);
                        }

                        writer.WriteEndElement();
                    }

                    // Zone roles are written after all locations. ParseEventZone accepts children
                    // in any order, so this order only shapes the output.
                    foreach (var zoneRole in zone.Roles)
                    {
                        WriteRole(writer, zoneRole);
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Expects to be positioned on a single Institution element and always returns a list of
        /// one. It works for both &lt;Institution/&gt; and &lt;Institution&gt;...&lt;/Institution&gt;,
        /// and leaves the reader just past the element.
        /// </summary>
        public static EventInstitutionList ParseInstitutions(XmlReader reader)
        {
            var institutions = new EventInstitutionList();
            var eventInstitution = new EventInstitution(reader.GetAttribute(EventDefinitions.EventInstitutionName) ?? string.Empty);

            // An empty element has no end tag, so ReadStartElement is only called when content
            // exists.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.EventInstitution);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    switch (reader.Name)
                    {
                        case EventDefinitions.EventAlias:
                            var aliasName = reader.GetAttribute(EventDefinitions.EventInstitutionName) ?? string.Empty;
                            eventInstitution.Aliases.Add(aliasName);
                            reader.Read();
                            break;

                        case EventDefinitions.EventZone:
                            var zone = ParseEventZone(reader);
                            eventInstitution.Zones.Add(zone);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
            }

            // Consumes the Institution end tag or the self-closing element, so the caller's loop
            // moves on to the next sibling.
            reader.Read();
            institutions.Add(eventInstitution);

            return institutions;
        }

        #endregion Institutions

        /// <summary>
        /// Writes an EventInfo element whose scalar fields are all attributes. Ringtone, vibrate
        /// duration and the Action children are added only with includeNotificationData, while
        /// ReadShallowEvent always looks for them and falls back to defaults.
        /// </summary>
        public static void WriteShallowEvent(XmlWriter writer, EventInfo eventInfo, bool includeNotificationData = false)
        {
            writer.WriteStartElement(EventDefinitions.EventInfo);

            writer.WriteAttribute(EventDefinitions.Id, eventInfo.EventId);
            writer.WriteAttribute(EventDefinitions.SequenceId, eventInfo.SequenceId);
            writer.WriteAttribute(EventDefinitions.LastSequenceId, eventInfo.LastUpdateSequenceId);
            // Properties is written as its integer value; only -1 is left out, and
            // ReadShallowEvent then keeps the initial value of EventInfoProperties.
            writer.WriteAttribute(EventDefinitions.Properties, (int)eventInfo.EventInfoProperties);
            writer.WriteAttribute(EventDefinitions.EventReceiveTime, eventInfo.ReceiveDate);
            writer.WriteAttribute(EventDefinitions.EventDateTime, eventInfo.EventTime);
            writer.WriteAttribute(EventDefinitions.EventText, eventInfo.Text);
            writer.WriteAttribute(EventDefinitions.EventHeader, eventInfo.Header);
            writer.WriteAttribute(EventDefinitions.EventSeverity, (Int32)eventInfo.Severity);
            writer.WriteAttribute(EventDefinitions.EventKind, (Int32)eventInfo.Kind);
            writer.WriteAttribute(EventDefinitions.EventInstitution, eventInfo.Institution);
            writer.WriteAttribute(EventDefinitions.EventZone, eventInfo.Zone);
            writer.WriteAttribute(EventDefinitions.BedLabel, eventInfo.Location);
            writer.WriteAttribute(EventDefinitions.AssignedLocationMobileLabel, eventInfo.MobileLocation);
            writer.WriteAttribute(EventDefinitions.EventPriority, eventInfo.Priority);

            writer.WriteAttribute(EventDefinitions.PatientDisplayName, eventInfo.PatientDisplayName);

            if (includeNotificationData)
            {
                writer.WriteAttribute(EventDefinitions.RingtoneId, eventInfo.EventRingtoneId);
                // Vibrate duration uses 0 as its default, not -1, so a zero duration is omitted
                // and reads back as 0 through the same default in ReadShallowEvent.
                writer.WriteAttribute(EventDefinitions.EventVibrateDuration, eventInfo.VibrateDuration, 0);

                foreach (var action in eventInfo.Actions)
                {
                    writer.WriteStartElement(EventDefinitions.EventAction);
                    writer.WriteAttribute(EventDefinitions.EventActionType, (Int32)action.Key);
                    // The action text becomes the element's text content, with the action type as
                    // its attribute; WriteString escapes the text.
                    writer.WriteString(action.Value);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads one EventInfo element in the layout WriteShallowEvent produces and leaves the
        /// reader just past it.
        /// </summary>
        public static EventInfo ReadShallowEvent(XmlReader reader)
        {
            // MoveToContent skips a declaration, whitespace, comments and processing instructions,
            // so this method also works on a reader that has not been advanced yet.
            reader.MoveToContent();

            var eventInfo = new EventInfo();

            eventInfo.EventId = reader.GetGuidAttribute(EventDefinitions.Id);
            eventInfo.SequenceId = reader.GetLongAttribute(EventDefinitions.SequenceId);
            eventInfo.LastUpdateSequenceId = reader.GetLongAttribute(EventDefinitions.LastSequenceId);

            var properties = reader.GetIntAttribute(EventDefinitions.Properties);

            // -1 is GetIntAttribute's default and means the attribute was absent; in that case
            // EventInfoProperties keeps its initial value instead of being set to -1.
            if (properties != -1)
            {
                eventInfo.EventInfoProperties = (EventInfoProperties)properties;
            }

            eventInfo.ReceiveDate = reader.GetDateAttribute(EventDefinitions.EventReceiveTime);
            eventInfo.EventTime = reader.GetDateAttribute(EventDefinitions.EventDateTime);
            eventInfo.Text = reader.GetStringAttribute(EventDefinitions.EventText);
            eventInfo.Header = reader.GetStringAttribute(EventDefinitions.EventHeader);
            eventInfo.Severity = (EventSeverities)reader.GetIntAttribute(EventDefinitions.EventSeverity);
            eventInfo.Kind = (EventKinds)reader.GetIntAttribute(EventDefinitions.EventKind);
            eventInfo.Institution = reader.GetStringAttribute(EventDefinitions.EventInstitution);
            eventInfo.Zone = reader.GetStringAttribute(EventDefinitions.EventZone);
            eventInfo.Location = reader.GetStringAttribute(EventDefinitions.BedLabel);
            eventInfo.MobileLocation = reader.GetStringAttribute(EventDefinitions.AssignedLocationMobileLabel);
            eventInfo.Priority = reader.GetIntAttribute(EventDefinitions.EventPriority);
            eventInfo.PatientDisplayName = reader.GetStringAttribute(EventDefinitions.PatientDisplayName);
            // Ringtone and vibrate duration are read even when the writer left them out, and then
            // come back as Guid.Empty and 0.
            eventInfo.EventRingtoneId = reader.GetGuidAttribute(EventDefinitions.RingtoneId);
            eventInfo.VibrateDuration = reader.GetIntAttribute(EventDefinitions.EventVibrateDuration, 0);

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.EventInfo);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == EventDefinitions.EventAction)
                    {
                        var actionType = (EventActions)reader.GetIntAttribute(EventDefinitions.EventActionType);
                        // ReadElementString reads the text and moves past the end tag, so continue
                        // bypasses the Skip below, which would otherwise step over the next
                        // sibling.
                        eventInfo.Actions[actionType] = reader.ReadElementString(EventDefinitions.EventAction);
                        continue;
                    }

                    reader.Skip();
                }
            }

            reader.Read();

            return eventInfo;
        }

        /// <summary>
        /// Writes a Message element with its scalar fields as attributes. Only when
        /// includeRecipients is set does it add one empty Recipient child per recipient id.
        /// </summary>
        public static void WriteShallowChatMessage(XmlWriter writer, ChatMessage msg, bool includeRecipients = false)
        {
            writer.WriteStartElement(EventDefinitions.Message);

            writer.WriteAttribute(EventDefinitions.Id, msg.Id);
            writer.WriteAttribute(EventDefinitions.SequenceId, msg.SequenceId);
            writer.WriteAttribute(EventDefinitions.GroupId, msg.ConversationId);
            writer.WriteAttribute(EventDefinitions.SenderId, msg.SenderId);
            writer.WriteAttribute(EventDefinitions.SenderName, msg.SenderName);
            writer.WriteAttribute(EventDefinitions.MessageDate, msg.DateTime);
            writer.WriteAttribute(EventDefinitions.MessageString, msg.Message);
            writer.WriteAttribute(EventDefinitions.MessageContentType, (Int32)msg.ContentType);

            if (includeRecipients)
            {
                foreach (var recipient in msg.Recipients)
                {
                    writer.WriteStartElement(EventDefinitions.Recipient);
                    writer.WriteAttribute(EventDefinitions.Id, recipient);
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a Message element in the layout WriteShallowChatMessage produces. Recipient
        /// children are collected whenever present, and any other child is skipped.
        /// </summary>
        public static ChatMessage ReadShallowChatMessage(XmlReader reader)
        {
            reader.MoveToContent();

            var chatMessage = new ChatMessage();

            chatMessage.Id = reader.GetGuidAttribute(EventDefinitions.Id);
            chatMessage.SequenceId = reader.GetLongAttribute(EventDefinitions.SequenceId);
            chatMessage.ConversationId = reader.GetGuidAttribute(EventDefinitions.GroupId);
            chatMessage.SenderId = reader.GetGuidAttribute(EventDefinitions.SenderId);
            chatMessage.SenderName = reader.GetStringAttribute(EventDefinitions.SenderName);
            chatMessage.DateTime = reader.GetDateAttribute(EventDefinitions.MessageDate);
            chatMessage.Message = reader.GetStringAttribute(EventDefinitions.MessageString);
            chatMessage.ContentType = (MessageContentTypes)reader.GetIntAttribute(EventDefinitions.MessageContentType);

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement(EventDefinitions.Message);

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.Name == EventDefinitions.Recipient)
                    {
                        var recipient = reader.GetGuidAttribute(EventDefinitions.Id);
                        chatMessage.Recipients.Add(recipient);
                        // Recipient elements are empty, so a single Read moves past each one.
                        reader.Read();
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }

            reader.Read();

            return chatMessage;
        }

        #region Extension Methods

        /// <summary>
        /// The comparison ignores case. With the default empty string, an empty value is omitted;
        /// with a custom default such as "none", the value "NONE" is omitted as well.
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, string value, string defaultValue = "")
        {
            if (!String.Equals(value, defaultValue, StringComparison.OrdinalIgnoreCase))
            {
                writer.WriteAttributeString(attribute, value);
            }
        }

        /// <summary>
        /// Example: a UserStatus of -1 is not written, and GetIntAttribute returns -1 for the
        /// missing attribute, so it round-trips; 0 or any other value is written.
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, Int32 value, Int32 defaultValue = -1)
        {
            if (value != defaultValue)
            {
                writer.WriteAttributeString(attribute, value.ToString());
            }
        }

        public static void WriteAttribute(this XmlWriter writer, string attribute, Int64 value, Int64 defaultValue = -1)
        {
            if (value != defaultValue)
            {
                writer.WriteAttributeString(attribute, value.ToString());
            }
        }

        /// <summary>
        /// The invariant culture keeps the decimal separator a period, matching GetFloatAttribute;
        /// 1.5 is written as "1.5" whatever the current culture.
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, Single value, Single defaultValue = -1f)
        {
            if (value != defaultValue)
            {
                writer.WriteAttributeString(attribute, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Booleans are encoded as "1" or "0"; with the default true, only false produces an
        /// attribute, written as "0".
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, Boolean value, Boolean defaultValue = true)
        {
            if (value != defaultValue)
            {
                writer.WriteAttributeString(attribute, Convert.ToUInt16(value).ToString());
            }
        }

        /// <summary>
        /// Guid.Empty is the default and is left out; GetGuidAttribute returns Guid.Empty for the
        /// missing attribute.
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, Guid value, Guid defaultValue = default(Guid))
        {
            if (value != defaultValue)
            {
                writer.WriteAttributeString(attribute, value.ToString());
            }
        }

        /// <summary>
        /// Formats with EventDefinitions.DateTimeFormat and the invariant culture, the same pair
        /// GetDateAttribute passes to ParseExact. default(DateTimeOffset), which equals
        /// DateTimeOffset.MinValue, is omitted.
        /// </summary>
        public static void WriteAttribute(this XmlWriter writer, string attribute, DateTimeOffset value, DateTimeOffset defaultValue = default(DateTimeOffset))
        {
            if (value != defaultValue)
            {
                var roundTripString = value.ToString(EventDefinitions.DateTimeFormat, CultureInfo.InvariantCulture);
                writer.WriteAttributeString(attribute, roundTripString);
            }
        }


        /// <summary>
        /// Only a missing attribute yields the default. An attribute that is present but empty
        /// returns the empty string, unlike the numeric readers, which treat empty as missing.
        /// </summary>
        public static string GetStringAttribute(this XmlReader reader, string attribute, string defaultValue = "")
        {
            return reader.GetAttribute(attribute) ?? defaultValue;
        }

        /// <summary>
        /// Missing and empty both give defaultValue; any other text goes to Int32.Parse, which
        /// throws FormatException or OverflowException instead of falling back.
        /// </summary>
        public static Int32 GetIntAttribute(this XmlReader reader, string attribute, Int32 defaultValue = -1)
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                return Int32.Parse(value);
            }

            return defaultValue;
        }

        public static Single GetFloatAttribute(this XmlReader reader, string attribute, Single defaultValue = -1)
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                // Parsed with the invariant culture to match the Single writer.
                return Single.Parse(value, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Same rules as GetIntAttribute for 64-bit values; sequence ids use it, so -1 stands for
        /// an absent id on both the write and read side.
        /// </summary>
        public static Int64 GetLongAttribute(this XmlReader reader, string attribute, Int64 defaultValue = -1)
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                return Int64.Parse(value);
            }

            return defaultValue;
        }

        public static Boolean GetBoolAttribute(this XmlReader reader, string attribute, Boolean defaultValue = true)
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                // The text is parsed as a 16-bit integer and any non-zero value is true, so "1"
                // and "2" are both true and "0" is false; text such as "true" throws
                // FormatException.
                return Convert.ToBoolean(Convert.ToInt16(value));
            }

            return defaultValue;
        }

        public static Guid GetGuidAttribute(this XmlReader reader, string attribute, Guid defaultValue = default(Guid))
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                // new Guid throws FormatException when the text is not in a recognised GUID
                // format.
                return new Guid(value);
            }

            return defaultValue;
        }

        public static DateTimeOffset GetDateAttribute(this XmlReader reader, string attribute, DateTimeOffset defaultValue = default(DateTimeOffset))
        {
            var value = reader.GetAttribute(attribute);

            if (!String.IsNullOrEmpty(value))
            {
                // ParseExact requires the text to match EventDefinitions.DateTimeFormat exactly;
                // any other layout throws FormatException.
                return DateTimeOffset.ParseExact(value, EventDefinitions.DateTimeFormat, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        #endregion Extension Methods
    }
}
