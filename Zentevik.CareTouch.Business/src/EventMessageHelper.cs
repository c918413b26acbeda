/*
 * Static helpers that read event-management settings, format times, and group zones and users for
 * display. They also build chat messages, provider-note and disconnect events and status-update
 * requests, and filter patient location lists. Most settings readers look up one key in
 * EventSettingsResponse.Settings and treat the text "0" as off, falling back to a fixed default
 * when the key is missing or cannot be parsed. The zone-ordering methods put the current user's
 * zones first and then the rest in alphanumeric order. The conversation helpers read the signed-in
 * user from AuthenticationMgr.Instance, so the results depend on who is logged in when they are
 * called. FilterLocations narrows a unit-to-patient map as the filter text grows, and
 * CreateMemberwiseCopy gives it fresh patient lists, so removals never reach the full list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using CareEvent.EventCommunication.Client;
using CareEvent.EventCommunication.Model;
using Zentevik.CareTouch.Business.Resources.Resx;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.MobilePhysioData;
using Zentevik.Platform;
using Xamarin.Essentials;

namespace Zentevik.CareTouch.Business
{
    public sealed class EventMessageHelper
    {
        /// <summary>
        /// Stamped as Vendor on every provider note built by CreateProviderNoteEvent.
        /// </summary>
        private const string VendorName = "Zentevik";
        /// <summary>
        /// Stamped as Product on every provider note built by CreateProviderNoteEvent.
        /// </summary>
        private const string ProductName = "Care Assist";
        /// <summary>
        /// 12-hour clock with seconds; 14:05:09 becomes "2:05:09" plus the culture's PM designator.
        /// </summary>
        private const string DateTimeFormat12 = "h:mm:ss tt";
        /// <summary>
        /// 24-hour clock with an unpadded hour, so 09:05:07 becomes "9:05:07".
        /// </summary>
        private const string DateTimeFormat24 = "H:mm:ss";
        private const string DateTimeFormatSimple12 = "h:mm tt";
        private const string DateTimeFormatSimple24 = "H:mm";
        /// <summary>
        /// Uses a zero-padded hour, unlike the H:mm format, so 09:05 becomes "09:05" rather than
        /// "9:05".
        /// </summary>
        private const string AperiodicTimeFormat = "HH:mm";
        private const string Zero = "0";
        /// <summary>
        /// Returned by GetLastAudioVersion when the setting is missing or is not a plain unsigned
        /// integer.
        /// </summary>
        private const int DefaultAudioVersion = 1;
        /// <summary>
        /// Placed between names by GetUserDisplayNamesString, but not after the last name.
        /// </summary>
        public const string UserDisplayNameSeparator = "; ";
        
        public static bool IsPasswordRequired(EventSettingsResponse settings)
        {
            string passwordRequiredStr;
            // Only an explicit "0" for the kiosk-mode key turns the password off; a missing key or
            // any other value keeps it required.
            if (settings.Settings.TryGetValue(EventManagementSettings.KioskMode, out passwordRequiredStr) && StringHelper.IsEqual("0", passwordRequiredStr))
            {
                return false;
            }

            return true;
        }

        public static bool IsAutoRemoveEndedEvents(EventSettingsResponse settings)
        {
            string autoRemoveEndedStr;
            // A missing key gives false, and a present key gives true unless its value is exactly
            // "0".
            if (settings.Settings.TryGetValue(EventManagementSettings.AutoRemoveHandledConsumedCallCancelled, out autoRemoveEndedStr))
            {
                if (!StringHelper.IsEqual("0", autoRemoveEndedStr))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public static bool IsAutoWakeupDevice(EventSettingsResponse settings)
        {
            string val;
            // True only when the key exists and its value is not "0"; a missing key means off.
            if (settings.Settings.TryGetValue(EventManagementSettings.AutoWakeupNotificationPopup, out val) && !StringHelper.IsEqual("0", val))
            {
                return true;
            }

            return false;
        }

        public static bool IsBypassLockScreen(EventSettingsResponse settings)
        {
            string val;
            if (settings.Settings.TryGetValue(EventManagementSettings.BypassLockScreen, out val) && !StringHelper.IsEqual("0", val))
            {
                return true;
            }

            return false;
        }

        public static bool IsSmallNotificationPopup(EventSettingsResponse settings)
        {
            string val;
            if (settings.Settings.TryGetValue(EventManagementSettings.SmallNotificationPopup, out val) && !StringHelper.IsEqual("0", val))
            {
                return true;
            }

            return false;
        }

        public static int GetLastAudioVersion(EventSettingsResponse settings)
        {
            string lastAudioVersion;
            int audioVersion;
            // NumberStyles.None accepts digits only, so "3" gives 3, while " 3", "+3" or "-1" fail
            // to parse and give the default of 1.
            if (settings.Settings.TryGetValue(EventManagementSettings.LastAudioVersion, out lastAudioVersion) && int.TryParse(lastAudioVersion, NumberStyles.None, CultureInfo.InvariantCulture, out audioVersion))
            {
                return audioVersion;
            }

            return DefaultAudioVersion;
        }

        public static bool IsContinuousDisconnectTone(EventSettingsResponse settings)
        {
            string isContinuousString;
            // This reads the same key as GetDisconnectTone, and a stored "0" is what counts as
            // continuous here.
            if (settings.Settings.TryGetValue(EventManagementSettings.DisconnectTones, out isContinuousString) && StringHelper.IsEqual("0", isContinuousString))
            {
                return true;
            }

            return false;
        }

        public static DisconnectTones GetDisconnectTone(EventSettingsResponse settings)
        {
            string isContinuousString;
            short disconnectTone;
            // Any value that parses as a short with digits only is cast straight to the enum; a
            // missing key or a failed parse gives DisconnectTones.One.
            if (settings.Settings.TryGetValue(EventManagementSettings.DisconnectTones, out isContinuousString) && short.TryParse(isContinuousString, NumberStyles.None, CultureInfo.InvariantCulture, out disconnectTone))
            {
                return (DisconnectTones)disconnectTone;
            }

            return DisconnectTones.One;
        }

        public static bool IsAutoCloseHandledEvents(EventSettingsResponse settings)
        {
            string autoCloseHandledEvents;
            // Behaves the same way as IsAutoRemoveEndedEvents: a missing key means false, and any
            // value other than "0" means true.
            if (settings.Settings.TryGetValue(EventManagementSettings.AutoCloseHandledEvents, out autoCloseHandledEvents))
            {
                if (!StringHelper.IsEqual("0", autoCloseHandledEvents))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        public static string GetCallbackIntentAction(EventSettingsResponse settings)
        {
            string callbackIntentAction;
            // Returns the raw setting text, or an empty string when the key is absent, so callers
            // can test for empty instead of null.
            if (settings.Settings.TryGetValue(EventManagementSettings.CallbackNumberIntentAction, out callbackIntentAction))
            {
                return callbackIntentAction;
            }

            return string.Empty;
        }

        public static string GetCallbackPrefixString(EventSettingsResponse settings, MobileDeviceTypes deviceType = MobileDeviceTypes.WIET)
        {
            // Only the WIET device type reads the WIET prefix key; every other device type reads
            // the WIPT key.
            var key = deviceType == MobileDeviceTypes.WIET ? EventManagementSettings.CallbackNumberPrefixStringWIET : EventManagementSettings.CallbackNumberPrefixStringWIPT;
            string prefixString;
            if (settings.Settings.TryGetValue(key, out prefixString))
            {
                return prefixString;
            }

            return string.Empty;
        }

        public static string GetFormattedTimeString(EventInfo eventInfo, IFormatProvider culture, bool isMilitaryTime = false)
        {
            // DateTimeOffset.DateTime gives the clock time as recorded at the event's own offset,
            // with no conversion to the device's local time.
            return GetFormattedTimeString(eventInfo.EventTime.DateTime, culture, isMilitaryTime);
        }

        public static string GetFormattedTimeString(DateTime datetime, IFormatProvider culture, bool isMilitaryTime = false)
        {
            if (isMilitaryTime)
            {
                return datetime.ToString(DateTimeFormat24, culture);
            }

            return datetime.ToString(DateTimeFormat12, culture);
        }

        public static string GetSimpleFormattedTimeString(DateTime datetime, IFormatProvider culture, bool isMilitaryTime = false)
        {
            if (isMilitaryTime)
            {
                return datetime.ToString(DateTimeFormatSimple24, culture);
            }

            return datetime.ToString(DateTimeFormatSimple12, culture);
        }

        public static string GetFormatedTimeStringWithDay(DateTime datetime, IFormatProvider culture, bool isMilitaryTime = false)
        {
            // "ddd" is the culture's abbreviated day name, so the result looks like "Tue 2:05:09
            // PM" in a culture that uses those names.
            var day = datetime.ToString("ddd", culture);
            var time = GetFormattedTimeString(datetime, culture, isMilitaryTime);
            return string.Format("{0} {1}", day, time);
        }

        public static string GetFormattedShortDate(DateTime dateTime, CultureInfo culture)
        {
            // Uses the short date pattern of the culture that is passed in, so the same date can
            // read as day-first or month-first.
            return dateTime.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }

        public static string GetFormattedAperiodTime(DateTime dateTime, IFormatProvider culture)
        {
            return dateTime.ToString(AperiodicTimeFormat, culture);
        }

        public static OrderedDictionary<EventZone, string> GetOrderedZonesWithInstitution(EventInstitutionList institutions)
        {
            // Flattens every zone of every institution into pairs of zone and institution name
            // before sorting, so a zone name that appears under two institutions gives two
            // entries.
            var tempList = new List<KeyValuePair<EventZone, string>>();

            foreach (var institution in institutions)
            {
                foreach (var zone in institution.Zones)
                {
                    tempList.Add(new KeyValuePair<EventZone, string>(zone, institution.Name));
                }
            }


            // Assigned zones come first: if x is assigned and y is not, y.IsAssigned is false and
            // the comparer returns -1. An assigned "Z" therefore sorts ahead of an unassigned "A",
            // and within each group the names are compared alphanumerically.
            tempList.Sort((x, y) =>
            {
                if (y.Key.IsAssigned != x.Key.IsAssigned)
                {
                    return y.Key.IsAssigned ? 1 : -1;
                }

                return StringHelper.AlphaNumericCompare(x.Key.Name, y.Key.Name);
            });

            var zoneDictionary = new OrderedDictionary<EventZone, string>();
            // Entries are added in sorted order, so the dictionary's order is the display order.
            tempList.ForEach((x) => zoneDictionary.Add(x.Key, x.Value));

            return zoneDictionary;
        }

        public static EventZoneList GetZonesForInstitutionList(EventInstitutionList intitutions)
        {
            var zoneList = new EventZoneList();
            foreach (var institution in intitutions)
            {
                zoneList.AddRange(institution.Zones);
            }

            return zoneList;
        }

        public static GuidList GetConversationGroup(ChatMessage message, bool includeCurrentUser = true)
        {
            // The sender comes first, then the recipients in message order; the result is not
            // deduplicated.
            var conversationGroup = new GuidList();
            conversationGroup.Add(message.SenderId);
            conversationGroup.AddRange(message.Recipients);

            if (!includeCurrentUser)
            {
                // Only the signed-in user's id is removed, and only when includeCurrentUser is
                // false.
                conversationGroup.Remove(AuthenticationMgr.Instance.UserId);
            }

            return conversationGroup;
        }

        /// <summary>
        /// Groups users other than the current user by the pair of zone name and institution name.
        /// Zones the current user is also assigned to come first, in alphanumeric order, followed
        /// by the remaining zones in alphanumeric order. The current user never appears in any user
        /// list.
        /// </summary>
        public static OrderedDictionary<ExtendedEventZone, EventUserList> OrderByInstitutionsAndZones(ICollection<EventUser> users, Guid currentUserId)
        {
            var allZones = new List<KeyValuePair<ExtendedEventZone, EventUserList>>();
            ExtendedEventZone extendedZone = null;
            var currentUserZones = new List<ExtendedEventZone>();

            foreach (var user in users)
            {
                // The current user's zones are only recorded here for ordering. They are not added
                // to allZones, so a zone held only by the current user does not appear in the
                // result.
                if (user.Id == currentUserId)
                {
                    foreach (var institution in user.Assignments)
                    {
                        foreach (var eventZone in institution.Zones)
                        {
                            extendedZone = new ExtendedEventZone(eventZone.Name);
                            extendedZone.InstitutionName = institution.Name;
                            currentUserZones.Add(extendedZone);
                        }
                    }

                    continue;
                }

                foreach (var institution in user.Assignments)
                {
                    foreach (var zone in institution.Zones)
                    {
                        extendedZone = new ExtendedEventZone(zone.Name);
                        extendedZone.InstitutionName = institution.Name;
                        // The lookup matches on both zone and institution name, so equally named
                        // zones in different institutions stay separate.
                        var matchingObject = allZones.Find(x => StringHelper.IsEqual(x.Key.Name, zone.Name) && StringHelper.IsEqual(x.Key.InstitutionName, institution.Name));
                        // List.Find returns the default pair when nothing matches, and comparing
                        // against that default is how a new zone is detected.
                        if (matchingObject.Equals(default(KeyValuePair<ExtendedEventZone, EventUserList>)))
                        {
                            allZones.Add(new KeyValuePair<ExtendedEventZone, EventUserList>(extendedZone, new EventUserList { user }));
                        }
                        else
                        {
                            // The user is appended to the list already held for that zone, so each
                            // zone collects all of its users across the loop.
                            matchingObject.Value.Add(user);
                        }
                    }
                }
            }

            currentUserZones.Sort((x, y) => { return StringHelper.AlphaNumericCompare(x.Name, y.Name); });

            allZones.Sort((x, y) =>
            {
                return StringHelper.AlphaNumericCompare(x.Key.Name, y.Key.Name);
            });

            var sortedList = new OrderedDictionary<ExtendedEventZone, EventUserList>();

            foreach (var zone in currentUserZones)
            {
                // Moves the matching zone to the output and removes it from allZones, so the final
                // loop adds only zones that were not already placed.
                var index = allZones.FindIndex(x => StringHelper.IsEqual(x.Key.InstitutionName, zone.InstitutionName) && StringHelper.IsEqual(x.Key.Name, zone.Name));
                if (index != -1)
                {
                    sortedList.Add(allZones[index]);
                    allZones.RemoveAt(index);
                }
            }

            foreach (var item in allZones)
            {
                sortedList.Add(item);
            }

            return sortedList;
        }

        /// <summary>
        /// Works like OrderByInstitutionsAndZones but matches zones by name alone, so equally named
        /// zones from different institutions merge into one entry. The first EventZone object seen
        /// for a name becomes its key.
        /// </summary>
        public static OrderedDictionary<EventZone, EventUserList> OrderByZones(ICollection<EventUser> users, Guid currentUserId)
        {
            var allZones = new List<KeyValuePair<EventZone, EventUserList>>();
            var currentUserZones = new StringList();

            foreach (var user in users)
            {
                if (user.Id == currentUserId)
                {
                    foreach (var institution in user.Assignments)
                    {
                        foreach (var eventZone in institution.Zones)
                        {
                            currentUserZones.Add(eventZone.Name);
                        }
                    }

                    continue;
                }

                foreach (var institution in user.Assignments)
                {
                    foreach (var zone in institution.Zones)
                    {
                        // Matching here ignores the institution, so a user assigned to zone "A" in
                        // two institutions is added to the same "A" list twice.
                        var matchingObject = allZones.Find(x => StringHelper.IsEqual(x.Key.Name, zone.Name));
                        if (matchingObject.Equals(default(KeyValuePair<EventZone, EventUserList>)))
                        {
                            allZones.Add(new KeyValuePair<EventZone, EventUserList>(zone, new EventUserList { user }));
                        }
                        else
                        {
                            matchingObject.Value.Add(user);
                        }
                    }
                }
            }

            currentUserZones.Sort((x, y) =>
            {
                return StringHelper.AlphaNumericCompare(x, y);
            });

            allZones.Sort((x, y) =>
            {
                return StringHelper.AlphaNumericCompare(x.Key.Name, y.Key.Name);
            });

            var sortedList = new OrderedDictionary<EventZone, EventUserList>();

            foreach (var zoneName in currentUserZones)
            {
                // Each of the current user's zone names pulls at most one entry forward, and a
                // repeated name finds nothing the second time because the entry has already been
                // removed.
                var index = allZones.FindIndex(x => StringHelper.IsEqual(x.Key.Name, zoneName));
                if (index != -1)
                {
                    sortedList.Add(allZones[index]);
                    allZones.RemoveAt(index);
                }
            }

            foreach (var item in allZones)
            {
                sortedList.Add(item);
            }

            return sortedList;
        }

        public static string GetUsersInConversationDisplayName(ChatMessage message)
        {
            // Builds a new list so the message's own Recipients are not changed by the removal
            // that follows in GetUserDisplayNamesInConversation.
            var conversationUserList = new GuidList();
            conversationUserList.Add(message.SenderId);
            conversationUserList.AddRange(message.Recipients);
            return GetUsersInConversationDisplayName(conversationUserList);
        }

        public static string GetUsersInConversationDisplayName(GuidList conversationGroupId)
        {
            return GetUserDisplayNamesString(GetUserDisplayNamesInConversation(conversationGroupId));
        }

        /// <summary>
        /// Removes the signed-in user's id from the list passed in, so the caller's list is
        /// changed, then looks up the remaining ids through CareTouchProvider and returns their
        /// display names.
        /// </summary>
        public static StringList GetUserDisplayNamesInConversation(GuidList conversationGroupIdList)
        {
            // Remove the current user from the list
            conversationGroupIdList.Remove(AuthenticationMgr.Instance.UserId);

            var selectedUsers = CareTouchProvider.Instance.GetSelectedUsers(conversationGroupIdList);

            var selectedUsersNameList = new StringList();
            foreach (var user in selectedUsers.Values)
            {
                selectedUsersNameList.Add(user.DisplayName);
            }

            return selectedUsersNameList;
        }

        public static string GetUserDisplayNamesString(IEnumerable<string> userDisplayNames)
        {
            var displayNameString = new System.Text.StringBuilder();
            int count = 0;
            // The separator goes after every name except the last; for ["Ann", "Bo", "Cy"]
            // separatorCount is 2, giving "Ann; Bo; Cy". An empty input gives -1, the loop never
            // runs, and the result is an empty string.
            int separatorCount = userDisplayNames.Count() - 1;
            foreach (var userName in userDisplayNames)
            {
                displayNameString.Append(userName);
                if (count != separatorCount)
                {
                    displayNameString.Append(UserDisplayNameSeparator);
                }

                count++;
            }

            return displayNameString.ToString();
        }

        public static bool ShouldDisplayAttachButton(EventInfo eventInfo)
        {
            // Emergency events never get the attach button, even when they are complete.
            return eventInfo.IsComplete && eventInfo.Severity != EventSeverities.Emergency;
        }

        public static string GetEventPopupHeader(EventInfo eventInfo)
        {
            // Patient note requests are titled with the patient's name; every other kind is titled
            // with its location.
            if (eventInfo.Kind == EventKinds.PatientNoteRequest)
            {
                return EventDataFormatter.GetFormattedPatientDisplayName(eventInfo);
            }
            else
            {
                return EventDataFormatter.GetFormattedLocation(eventInfo);
            }
        }

        /// <summary>
        /// When currentUserId is Guid.Empty or userDisplayName is empty, the signed-in user from
        /// AuthenticationMgr fills them in. The note itself travels as the Base64 text of the
        /// parser's binary form of the event, with the message text left empty.
        /// </summary>
        public static ChatMessage CreateProviderNoteChatMessage(Guid messageId, Guid conversationid, GuidList recipients, EventInfo providerNote, Guid currentUserId = default, string userDisplayName = "")
        {
            var dateTimeOffset = DateTimeOffset.Now;
            var chatMessage = new ChatMessage()
            {
                Id = messageId,
                ConversationId = conversationid,
                DateTime = dateTimeOffset,
                Message = string.Empty,
                Recipients = recipients
            };

            if (currentUserId == Guid.Empty)
            {
                currentUserId = AuthenticationMgr.Instance.UserId;
            }

            chatMessage.SenderId = currentUserId;
            if (string.IsNullOrEmpty(userDisplayName))
            {
                userDisplayName = AuthenticationMgr.Instance.DisplayName;
            }

            chatMessage.SenderName = userDisplayName;
            chatMessage.Status = MessageStatuses.Unknown;
            chatMessage.ContentType = MessageContentTypes.XmlObject;
            chatMessage.Content = Convert.ToBase64String(Singleton.Parser.GetEventObjectBinary(providerNote, false));
            // Records the note's event id on the message, separate from the encoded copy in
            // Content.
            chatMessage.AttachedProviderNoteId = providerNote.EventId;
            return chatMessage;
        }

        public static EventInfo CreateProviderNoteEvent(Guid providerNoteId, string institution, string zone, string location, string patientName, string note)
        {
            // Builds the note as an EventInfo stamped with the current time, so it can be encoded
            // by CreateProviderNoteChatMessage. The location is copied into both Location and
            // MobileLocation.
            var providerNote = new EventInfo();
            providerNote.EventId = providerNoteId;
            providerNote.Kind = EventKinds.ProviderNote;
            providerNote.PatientDisplayName = patientName;
            providerNote.Location = location;
            providerNote.MobileLocation = location;
            providerNote.Zone = zone;
            providerNote.Institution = institution;
            providerNote.EventTime = DateTimeOffset.Now;
            providerNote.Actions.Add(EventActions.AssigmentSample, string.Empty);
            providerNote.Vendor = VendorName;
            providerNote.Product = ProductName;
            providerNote.Text = note;
            return providerNote;
        }

        /// <summary>
        /// An empty filter restores a full copy. If the new filter extends the previous one (for
        /// example "Be" after "B"), filtering continues on the list already narrowed. Otherwise,
        /// including when the filter is unchanged, it starts again from a fresh copy of fullList.
        /// On the narrowing path the passed filteredList is changed in place, so it must be a list
        /// produced by CreateMemberwiseCopy and not fullList itself.
        /// </summary>
        public static void FilterLocations(OrderedDictionary<MobileUnit, MobilePatientList> fullList, string newFilter, string previousFilter, ref OrderedDictionary<MobileUnit, MobilePatientList> filteredList)
        {
            if (string.IsNullOrEmpty(newFilter))
            {
                filteredList = CreateMemberwiseCopy(fullList);
                return;
            }

            // When text is added always filter on the previous list. Otherwise start again from the full list.
            if (!newFilter.Contains(previousFilter) || StringHelper.IsEqual(newFilter, previousFilter))
            {
                filteredList = CreateMemberwiseCopy(fullList);
            }

            // Both loops run backwards so that RemoveAt does not shift items that have not been
            // checked yet.
            for (int i = filteredList.Count - 1; i >= 0; i--)
            {
                var list = filteredList[i].Value;
                for (int j = list.Count - 1; j >= 0; j--)
                {
                    MobilePatient pat = list[j];
                    // A patient stays if its bed label or its patient display name starts with the
                    // filter.
                    if (!StringHelper.StartsWith(pat.Bed.GetDisplayBedLabel(), newFilter)
                        && !StringHelper.StartsWith(pat.Info.DisplayName, newFilter))
                    {
                        list.RemoveAt(j);
                    }
                }

                // A unit left with no matching patients is removed entirely.
                if (list.Count == 0)
                {
                    filteredList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Copies the map with a new patient list per unit, while the unit and patient objects
        /// themselves are shared, so FilterLocations can remove entries without changing the source
        /// lists.
        /// </summary>
        public static OrderedDictionary<MobileUnit, MobilePatientList> CreateMemberwiseCopy(OrderedDictionary<MobileUnit, MobilePatientList> unitsToCopy)
        {
            var newList = new OrderedDictionary<MobileUnit, MobilePatientList>();
            foreach (var item in unitsToCopy)
            {
                var patientList = new MobilePatientList();
                patientList.AddRange(item.Value);
                newList.Add(item.Key, patientList);
            }

            return newList;
        }

        /// <summary>
        /// Same as the overload above, but the result's order follows the enumeration order of the
        /// Dictionary.
        /// </summary>
        public static OrderedDictionary<MobileUnit, MobilePatientList> CreateMemberwiseCopy(Dictionary<MobileUnit, MobilePatientList> unitsToCopy)
        {
            var newList = new OrderedDictionary<MobileUnit, MobilePatientList>();
            foreach (var item in unitsToCopy)
            {
                var patientList = new MobilePatientList();
                patientList.AddRange(item.Value);
                newList.Add(item.Key, patientList);
            }

            return newList;
        }

        /// <summary>
        /// Each call gives every unit a new Guid, so unit ids from two conversions of the same
        /// zones never match. Every location becomes a MobilePatient carrying its bed labels and
        /// the patient's name and id.
        /// </summary>
        public static OrderedDictionary<MobileUnit, MobilePatientList> ConvertToMobileModel(OrderedDictionary<EventZone, string> zonesToInstitution)
        {
            var newUnitList = new OrderedDictionary<MobileUnit, MobilePatientList>();
            foreach (var zoneAndInstitution in zonesToInstitution)
            {
                var newUnit = new MobileUnit()
                {
                    Id = Guid.NewGuid(),
                    Name = zoneAndInstitution.Key.Name,
                    InstitutionName = zoneAndInstitution.Value
                };

                MobilePatientList patients = new MobilePatientList();
                foreach (var location in zoneAndInstitution.Key.Locations)
                {
                    var newLocation = new MobilePatient();
                    newLocation.Bed.Label = location.Label;
                    newLocation.Bed.MobileBedLabel = location.MobileLabel;
                    newLocation.Info.DisplayName = location.Patient.DisplayName;
                    newLocation.Info.Id = location.Patient.PatientId;
                    patients.Add(newLocation);
                }

                newUnitList.Add(newUnit, patients);
            }

            return newUnitList;
        }

        public static EventLocationAliasList GetAllPhoneNumbers(EventLocation location)
        {
            var aliasList = new EventLocationAliasList();
            // The location's own number comes first, wrapped as an alias that uses the location's
            // label; it is skipped when empty.
            if (!string.IsNullOrEmpty(location.Number))
            {
                var newListItem = new EventLocationAlias(location.Label)
                {
                    Number = location.Number,
                };

                aliasList.Add(newListItem);
            }

            foreach (var alias in location.Aliases)
            {
                if (!string.IsNullOrEmpty(alias.Number))
                {
                    // Aliases with no number are dropped; the others are added as the same
                    // objects, not copies.
                    aliasList.Add(alias);
                }
            }

            return aliasList;
        }

        /// <summary>
        /// Collects ids from the role's users and its delegates. By default it leaves out offline
        /// users, users whose message retrieval failed, and MobilePhone devices. The filters run
        /// lazily when UnionWith enumerates, and the hash set removes ids that appear in both
        /// sources.
        /// </summary>
        public static GuidHashSet GetAllAssignedUserIds(EventRole role, bool includeStandardDevices = false, bool includeOfflineUsers = false)
        {
            var allUsers = new GuidHashSet();
            IEnumerable<EventUser> listToCheck = new EventUserList();
            listToCheck = listToCheck.Concat(role.UserList);
            listToCheck = listToCheck.Concat(role.Delegates.Values);

            if (!includeOfflineUsers)
            {
                listToCheck = listToCheck.Where(x => x.UserStatus != UserStatuses.Offline && x.UserStatus != UserStatuses.FailedMessageRetrieval);
            }

            if (!includeStandardDevices)
            {
                listToCheck = listToCheck.Where(x => x.DeviceType != MobileDeviceTypes.MobilePhone);
            }

            allUsers.UnionWith(listToCheck.Select(x => x.Id));
            return allUsers;
        }

        public static ChatConversationDetails GetConversationDetailsFromChat(ChatMessage message, Guid currentUserId)
        {
            var chatDetails = new ChatConversationDetails(currentUserId)
            {
                ConversationId = message.ConversationId
            };

            // ToDictionary throws if a recipient id appears twice. The sender is then set through
            // the indexer, so a sender who is also a recipient is overwritten rather than causing
            // a conflict.
            chatDetails.UsersInConversation = message.Recipients.ToDictionary(x => x, x => new EventUser { Id = x });
            chatDetails.UsersInConversation[message.SenderId] = new EventUser { Id = message.SenderId };
            chatDetails.IsTemporary = false;
            return chatDetails;
        }

        /// <summary>
        /// A matching conversation id is enough to decide membership. Otherwise the sets of
        /// participants other than self are compared: a temporary conversation with users {me, A,
        /// B} matches a message from A to [me, B], because both sides reduce to two ids and every
        /// id on the message side is found in the conversation.
        /// </summary>
        public static bool DoesMessageBelongToConversation(ChatConversationDetails chatDetails, ChatMessage chatMessage)
        {
            if (chatDetails.ConversationId == chatMessage.ConversationId)
            {
                return true;
            }
            else
            {
                // The conversation its part of hasn't been created yet as a convoId was never set
                // This can happen when an unreliable network is present. When we were trying to create a new conversation, but the server doesnt recieve the request
                // Instead of blindly updating the temporary convo with the returned convoid, we'll compare users
                // in our tempConversation to the users of the returned chat convo
                GuidList chatMessageConvoUsers = GetConversationGroup(chatMessage, false);

                // UsersInConvo contains the current user though. so we gotta remove that
                GuidList usersInConvoWithoutSelf = new GuidList();
                usersInConvoWithoutSelf.AddRange(chatDetails.UsersInConversation.Keys);
                usersInConvoWithoutSelf.Remove(AuthenticationMgr.Instance.UserId);

                bool belongsToConversation = chatMessageConvoUsers.Count == usersInConvoWithoutSelf.Count;
                if (belongsToConversation == true)
                {
                    // Comparing the counts first, then checking that every message user is in the
                    // conversation, makes the two lists equal as sets when neither list has
                    // repeated ids.
                    belongsToConversation = chatMessageConvoUsers.All(usersInConvoWithoutSelf.Contains);
                }

                return belongsToConversation;
            }
        }

        public static ChatMessage GetLastReceivedMessage(ChatMessageList chatMessages, Guid currentUserId)
        {
            // Looping backwards as the messages are most often sent at the end
            for (var i = chatMessages.Count - 1; i >= 0; i--)
            {
                var chatMessage = chatMessages[i];
                if (chatMessage.SenderId != currentUserId)
                {
                    return chatMessage;
                }
            }

            // Returns null when the list is empty or when every message was sent by currentUserId.
            return null;
        }

        public static IEventMessage GetMessageFromXml(string xmlMessageString)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlMessageString)))
            {
                using (var reader = XmlReader.Create(ms, Singleton.Parser.XmlReadSettings))
                {
                    // MoveToContent skips the declaration, whitespace and comments to reach the
                    // root element, whose name chooses the parser.
                    reader.MoveToContent();
                    var message = reader.Name;
                    if (message == "Message")
                    {
                        return EventXmlParseHelper.ReadShallowChatMessage(reader);
                    }
                    else if (message == "Event")
                    {
                        return EventXmlParseHelper.ReadShallowEvent(reader);
                    }
                    else
                    {
                        // Any root element other than Message or Event gives null instead of an
                        // exception.
                        return null;
                    }
                }
            }
        }

        public static EventStatusUpdate CreateEventUpdateRequest(EventActions action, Guid eventId)
        {
            // Wraps the single id in a list so that both overloads build the request in the same
            // place.
            var tempAction = action;
            GuidList eventIds = new GuidList();
            eventIds.Add(eventId);
            return CreateEventUpdateRequest(tempAction, eventIds);
        }

        public static EventStatusUpdate CreateEventUpdateRequest(EventActions action, GuidList eventIds)
        {
            // The request carries the signed-in user's username and the device name from
            // Xamarin.Essentials DeviceInfo.
            return new EventStatusUpdate() { Action = action, EventIds = eventIds, Username = AuthenticationMgr.Instance.Username, DeviceDisplayName = DeviceInfo.Name };
        }

        public static EventInfo CreateDisconnectEvent()
        {
            // Builds a telemetry event for a lost connection, marked Emergency with high priority,
            // and gives it a new id on each call so that repeated disconnects stay distinct.
            var disconnectEvent = new EventInfo(Guid.NewGuid());
            disconnectEvent.Actions.Add(EventActions.AssigmentSample, string.Empty);
            disconnectEvent.Kind = EventKinds.Telemetry;
            disconnectEvent.Text = AppResx.EventCommunicationServiceConnectionLostEventText;
            disconnectEvent.EventTime = DateTimeOffset.Now;
            disconnectEvent.Severity = EventSeverities.Emergency;
            disconnectEvent.Priority = EventDefinitions.EventPriorityHigh;
            return disconnectEvent;
        }
    }
}
