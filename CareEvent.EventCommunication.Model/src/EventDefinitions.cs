/*
 * Holds the element and attribute names, flag texts, the date pattern, the message size limit,
 * ports, timeouts, storage durations and priority levels shared by the XML message code.
 * EventXmlParseHelper writes and reads attributes through these constants, so a writer and its
 * matching reader only agree while both use the same constant or constants with equal values. Many
 * constants repeat one string, such as Type, Id, Name, Label or Text. They are told apart only by
 * the element they sit on.
 */
using System;


namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Names and limits shared by both ends of the XML protocol. Element and attribute names are
    /// compared as exact strings, so renaming any value breaks messages exchanged with peers that
    /// still use the old name.
    /// </summary>
    public sealed class EventDefinitions
    {
        /// <summary>
        /// Readers parse dates with ParseExact against this same pattern, so writer and reader must
        /// always share it. FFFFFFF drops trailing zero fractions, and zzz keeps the offset, so
        /// "2020-01-02T03:04:05.5+01:00" round-trips with its offset intact.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz";
        public const string MessageVersion = "v";
        /// <summary>
        /// Fixed-point format with one decimal, so 2 is written as "2.0".
        /// </summary>
        public const string VersionFormat = "F1";

        public const string ClientVersion = "ClientVersion";
        public const string ServerVersion = "ServerVersion";

        public const string RequestId = "RequestId";
        public const string SessionKey = "SessionKey";

        public const string ResultTag = "Result";
        /// <summary>
        /// Same string as EventText and TextTag. A reader looking for Text must already know which
        /// element it is on.
        /// </summary>
        public const string ResultText = "Text";
        public const string ResultCode = "ResultCode";

        /// <summary>
        /// WriteShallowEvent opens this element, and ReadShallowEvent passes the name to
        /// ReadStartElement, which throws XmlException if the current element has a different name.
        /// </summary>
        public const string EventInfo = "Event";
        public const string ReportOnly = "ShouldReportOnly";
        /// <summary>
        /// WriteShallowEvent stores the event's own id under Id ("Id"), not under this name.
        /// </summary>
        public const string EventId = "EventId";
        public const string AlertId = "AlertId";
        public const string EventHeader = "Header";
        public const string EventText = "Text";
        /// <summary>
        /// Holds EventTime on Event elements, formatted with DateTimeFormat. A default
        /// DateTimeOffset is left out and reads back as the default.
        /// </summary>
        public const string EventDateTime = "DateTime";
        /// <summary>
        /// Carries ReceiveDate. Like DateTime, it goes through ParseExact when read, so text in any
        /// other layout throws.
        /// </summary>
        public const string EventReceiveTime = "ReceiveTime";
        /// <summary>
        /// Written as the enum's integer. Because -1 is the omission default, a severity of -1 is
        /// not written and still reads back as -1.
        /// </summary>
        public const string EventSeverity = "Severity";
        /// <summary>
        /// Sent as a plain integer. The values 0, 1 and 2 all differ from the -1 default, so each
        /// is written. A missing Priority reads as -1.
        /// </summary>
        public const string EventPriority = "Priority";
        public const string EventKind = "Kind";
        public const string EventSubtypeId = "SubtypeId";

        public const string EventSource = "Source";
        public const string EventCode = "Code";

        public const string EventLocation = "Location";
        /// <summary>
        /// Several constants share the value "Type". They only mean different things because of the
        /// element they appear on.
        /// </summary>
        public const string Type = "Type";
        /// <summary>
        /// Element for one bed inside a Zone. Its label and patient data sit in attributes, and its
        /// children are Alias and Role elements.
        /// </summary>
        public const string BedLocation = "Bed";
        /// <summary>
        /// Same value as AssignedLocationLabel. ParseBedLocation reads Bed labels under this name
        /// while WriteInstitution writes them under that one, so the two must stay equal. On Event
        /// elements it holds the Location text.
        /// </summary>
        public const string BedLabel = "Label";
        /// <summary>
        /// Used both as the Zone element name in layouts and as an attribute name on Event
        /// elements.
        /// </summary>
        public const string EventZone = "Zone";
        public const string EventZoneAssignments = "Assignments";
        /// <summary>
        /// Element name for a role member. GetUsersResponseUser uses the same string.
        /// </summary>
        public const string EventUser = "User";
        /// <summary>
        /// Both the top element of a layout and an attribute on Event elements.
        /// </summary>
        public const string EventInstitution = "Institution";

        public const string EventStatus = "Status";
        public const string EventOrigin = "Origin";
        public const string EventProduct = "Product";
        public const string EventVendor = "Vendor";
        public const string EventDeviceInternalName = "DeviceInternalName";
        public const string EventDeviceDisplayName = "DeviceDisplayName";
        /// <summary>
        /// Written as the integer of the device type enum, with -1 as the omitted default.
        /// </summary>
        public const string DeviceType = "DeviceType";

        public const string EventOperator = "Operator";

        public const string EventPatientIds = "PatientIds";
        public const string PatientIdType = "Type";
        /// <summary>
        /// The Bed element's patient id attribute uses this name, so it is written and read as
        /// "Id", not as PatientUniqueId ("PatientId").
        /// </summary>
        public const string PatientId = "Id";

        public const string EventDetails = "EventDetails";
        public const string EventAdditionalText = "AdditionalText";
        public const string EventImages = "Images";
        public const string EventImage = "Image";
        public const string EventImageData = "Data";
        public const string LayoutFormat = "LayoutFormat";
        public const string ScrollCenter = "ScrollCenter";
        public const string OverlayImages = "OverlayImages";
        public const string OverlayImage = "OverlayImage";

        public const string EventActions = "Actions";
        /// <summary>
        /// Attribute on each Action element holding the action enum as an integer. The element's
        /// text is the action value.
        /// </summary>
        public const string EventActionType = "Type";
        /// <summary>
        /// Action children are only written when notification data is requested, and the reader
        /// keeps one value per action type.
        /// </summary>
        public const string EventAction = "Action";
        public const string EventRingtone = "Ringtone";
        public const string Loops = "Loops";

        /// <summary>
        /// Written with a default of 0, so a zero duration is absent on the wire. A missing
        /// attribute reads as 0, not as DefaultVibrateDuration.
        /// </summary>
        public const string EventVibrateDuration = "VibrateDuration";

        public const string IsCurrent = "IsCurrent";
        public const string IsActive = "IsActive";
        public const string IsAssigned = "IsAssigned";
        public const string CanEscalate = "CanEscalate";

        //Lockdown
        public const string GenericRequest = "GenericRequest";
        public const string PingRequest = "PingRequest";
        public const string PingResponse = "PingResponse";

        public const string LockdownAccessRequest = "LockdownAccessRequest";
        public const string LockdownAccessResponse = "LockdownAccessResponse";

        //Lifeline security 
        public const string VendorName = "VendorName";
        public const string ChallengeKey = "Challenge";

        public const string SettingsRequest = "SettingsRequest";
        /// <summary>
        /// Lower case, unlike most names here. XML names are case-sensitive, so "Platform" would
        /// not match.
        /// </summary>
        public const string SettingsPlatform = "platform";

        public const string SettingsResponse = "SettingsResponse";

        public const string SettingsTag = "Settings";
        public const string SettingTag = "Setting";
        public const string DeviceSettingsTag = "DeviceSettings";
        public const string SettingType = "Type";

        public const string EventUserSettingsUpdate = "UserSettingsUpdate";
        public const string EventUserSettingsResponse = "UserSettingsResponse";

        public const string EventStatusUpdate = "EventStatusUpdate";
        public const string EventStatusResponse = "EventStatusResponse";
        public const string Domain = "Domain";
        public const string Username = "Username";
        public const string AuthenticationRequest = "AuthenticationRequest";
        public const string LoginTag = "Login";
        /// <summary>
        /// The wire value is spelled "IsManaualLogin", and peers match it exactly. Correcting the
        /// spelling here would stop logins from being recognised.
        /// </summary>
        public const string IsManualLogin = "IsManaualLogin";
        public const string Password = "Password";
        public const string DeviceInfo = "DeviceInfo";
        /// <summary>
        /// Shares the value "Id" with Id and PatientId. They differ only by the enclosing element.
        /// </summary>
        public const string PhoneId = "Id";
        public const string PhoneOS = "OS";
        public const string PhoneModel = "Model";
        public const string PhoneNumber = "Phone";
        public const string PushNotificationToken = "PushToken";
        public const string AuthenticationResponse = "AuthenticationResponse";
        public const string CurrentSequenceId = "CurrentSeqId";
        /// <summary>
        /// Attribute on User and Delegate elements holding the status enum as an integer. A missing
        /// attribute reads as -1.
        /// </summary>
        public const string UserStatus = "UserStatus";
        public const string UserPermissions = "UserPermissions";
        /// <summary>
        /// Boolean attribute whose default is true in both helpers, so only a disconnected user
        /// gets IsConnected="0".
        /// </summary>
        public const string UserIsConnected = "IsConnected";

        public const string ServiceLogRequest = "ServiceLogRequest";
        public const string ServiceLogs = "Logs";
        public const string ServiceLog = "Log";
        public const string ServiceLogDateTime = "DateTime";
        public const string ServiceLogResponse = "ServiceLogResponse";

        public const string GetMyAssignmentsRequest = "GetMyAssignmentsRequest";
        public const string GetMyAssignmentsResponse = "GetMyAssignmentsResponse";
        public const string TopologyResponse = "TopologyResponse";
        public const string UnitInfoResponse = "UnitInfoResponse";
        public const string BedInfoResponse = "BedInfoResponse";
        public const string MessageSyncList = "MessageSyncList";
        public const string GroupDetailsResponse = "GroupDetailsResponse";

        public const string LocationAssignments = "LocationAssignments";
        public const string AssignedInstitution = "Institution";
        /// <summary>
        /// Attribute on Institution elements. It equals EventAliasName, which lets
        /// ParseInstitutions read institution aliases under this name.
        /// </summary>
        public const string EventInstitutionName = "Name";
        public const string AssignedZone = "Zone";
        /// <summary>
        /// Read by ParseEventZone and written by WriteInstitution for Zone elements.
        /// </summary>
        public const string EventZoneName = "Name";
        public const string AssignedLocation = "Location";
        public const string AssignedLocationLabel = "Label";
        /// <summary>
        /// Appears on both Bed and Event elements. A missing value reads as an empty string.
        /// </summary>
        public const string AssignedLocationMobileLabel = "MobileLabel";

        public const string ZoneAssignments = "ZoneAssignments";
        public const string Aliases = "Aliases";
        /// <summary>
        /// A one-letter element name, distinct from EventAlias ("Alias") used in institution
        /// layouts.
        /// </summary>
        public const string Alias = "A";
        /// <summary>
        /// Child element for institution, zone and bed aliases alike. Bed aliases also carry
        /// Number, the others only Name.
        /// </summary>
        public const string EventAlias = "Alias";
        public const string EventAliasName = "Name";

        public const string GetProviderNoteLocationsRequest = "GetProviderNoteLocationsRequest";
        public const string GetProviderNoteLocationsResponse = "GetProviderNoteLocationsResponse";
        public const string EventLocations = "Locations";

        public const string GetAvailableDelegatesRequest = "GetAvailableDelegatesRequest";
        public const string GetAvailableDelegatesResponse = "GetAvailableDelegatesResponse";
        public const string EventDelegates = "Delegates";
        /// <summary>
        /// Delegate elements carry a DelegatorId attribute plus the same user attributes as User
        /// elements.
        /// </summary>
        public const string EventDelegate = "Delegate";
        public const string EventDelegator = "Delegator";
        public const string EventDelegationStatus = "DelegationStatus";
        public const string DelegateDisplayName = "DisplayName";

        public const string EventErrorResponse = "ErrorResponse";

        public const string PatientDisplayName = "PatientDisplayName";
        /// <summary>
        /// Its value "PatientId" differs from the constant named PatientId, whose value is "Id".
        /// </summary>
        public const string PatientUniqueId = "PatientId";
        public const string StayId = "StayId";
        public const string SourcePatientId = "SourcePatientId";
        /// <summary>
        /// Bed attribute holding the patient's display name.
        /// </summary>
        public const string PatientName = "PatientName";

        public const string AllowDelay = "AllowDelay";

        public const string Roles = "Roles";
        /// <summary>
        /// Role elements may sit under a Zone or a Bed, and hold User and Delegate children.
        /// </summary>
        public const string Role = "Role";
        /// <summary>
        /// Read as a Guid and used as the key into the role's delegate dictionary. A missing
        /// attribute gives Guid.Empty.
        /// </summary>
        public const string DelegatorId = "DelegatorId";
        /// <summary>
        /// A missing name reads as an empty string, and an empty name is not written.
        /// </summary>
        public const string RoleName = "Name";

        public const string AudioSyncRequest = "AudioSyncRequest";
        public const string AudioSyncResponse = "AudioSyncResponse";
        public const string EventRingtones = "Ringtones";
        public const string RingtoneName = "Name";

        public const string GetAudioFileRequest = "GetAudioFileRequest";
        public const string GetAudioFileResponse = "GetAudioFileResponse";
        /// <summary>
        /// On Event elements this is only written when notification data is included. Otherwise it
        /// reads as Guid.Empty.
        /// </summary>
        public const string RingtoneId = "RingtoneId";

        //Messages
        public const string Message = "Message";

        public const string MessageIds = "MessageIds";
        public const string MessageId = "MessageId";
        /// <summary>
        /// Guid attribute on Message elements. Guid.Empty is both the write default and the read
        /// fallback.
        /// </summary>
        public const string SenderId = "SenderId";
        /// <summary>
        /// Holds a chat message's ConversationId.
        /// </summary>
        public const string GroupId = "GroupId";

        public const string SenderName = "SenderName";
        public const string RecipientIds = "RecipientIds";
        public const string RecipientId = "RecipientId";
        /// <summary>
        /// Empty child of Message that carries one recipient Guid under Id.
        /// </summary>
        public const string Recipient = "Recipient";

        public const string MessageStatus = "Status";
        /// <summary>
        /// Formatted with DateTimeFormat, so it must parse back with the same pattern.
        /// </summary>
        public const string MessageDate = "Date";
        /// <summary>
        /// Same string as the Message element name. Here it names the attribute that holds the
        /// message text.
        /// </summary>
        public const string MessageString = "Message";

        public const string MessageContent = "Content";
        /// <summary>
        /// Content type enum as an integer, reading as -1 when missing.
        /// </summary>
        public const string MessageContentType = "Type";

        public const string MessageStatusUpdate = "MessageStatusUpdate";
        public const string MessageUpdateStatus = "Status";
        public const string SingleMessageUpdate = "SingleMsgUpdate";

        public const string GetUsersRequest = "GetUsersRequest";
        public const string GetUsersResponse = "GetUsersResponse";

        public const string GetUsersRequestType = "Request";
        public const string GetUsersResponseUsers = "Users";
        public const string GetUsersResponseUser = "User";

        public const string UserIds = "UserIds";
        public const string UserId = "UserId";
        /// <summary>
        /// Also the value of DelegateDisplayName.
        /// </summary>
        public const string UserDisplayName = "DisplayName";
        /// <summary>
        /// Shared by Bed, bed Alias and User elements.
        /// </summary>
        public const string Number = "Number";
        public const string PrimaryId = "PrimaryId";
        /// <summary>
        /// Written through the DateTimeOffset overload, so a birth date carries the full
        /// DateTimeFormat text, time and offset included.
        /// </summary>
        public const string PatientDob = "DOB";
        public const string UserAssignments = "Assignments";

        public const string ReminderType = "ReminderType";
        public const string EventSyncList = "EventSyncList";
        public const string UpdateTime = "UpdateTime";
        /// <summary>
        /// Long attribute on events and messages. -1 is both the omission default on write and the
        /// fallback on read.
        /// </summary>
        public const string SequenceId = "SeqId";
        /// <summary>
        /// Holds LastUpdateSequenceId for events.
        /// </summary>
        public const string LastSequenceId = "LastSeqId";
        /// <summary>
        /// Flags written as an integer. ReadShallowEvent treats a missing value (-1) as a reason to
        /// keep the initial properties.
        /// </summary>
        public const string Properties = "Properties";
        public const string LogType = "LogType";

        public const string ExcludedFeatures = "ExcludedFeatures";

        public const string PatientEventsRequest = "PatientEventsRequest";
        public const string PatientEventsResponse = "PatientEventsResponse";
        public const string EventFilters = "EventFilters";

        /// <summary>
        /// Generic identifier attribute used for events, messages, users, delegates and recipients.
        /// </summary>
        public const string Id = "Id";
        public const string Label = "Label";
        /// <summary>
        /// "X" is a format specifier, not an element name.
        /// </summary>
        public const string Hex = "X";
        public const string BasePhysioId = "BasePhysioId";
        public const string PhysioId = "PhysioId";
        public const string DisplayValue = "DisplayValue";
        public const string Value = "Value";
        public const string Color = "Color";

        /// <summary>
        /// Numeric flags are sent as "0" and "1" rather than "true" and "false", matching how the
        /// boolean helpers write and read them.
        /// </summary>
        public const string Zero = "0";
        public const string One = "1";
        public const string TimeSeparator = ":";

        public const string Numerics = "Numerics";
        public const string Numeric = "Numeric";
        public const string UnitLabel = "UnitLabel";
        public const string IsAperiodic = "IsAperiodic";
        public const string AperiodicTime = "AperiodicTime";

        public const string MaxValues = "MaxValues";
        public const string Scale = "Scale";

        public const string NumericElements = "NumericElements";
        public const string NumericElement = "NumericElement";

        public const string LowerLimit = "LowerLimit";
        public const string UpperLimit = "UpperLimit";

        public const string Validity = "Validity";

        public const string AlarmingOff = "AlarmingOff";

        /// <summary>
        /// 12 * 1024 * 1024 = 12,582,912 bytes.
        /// </summary>
        public const Int32 MaxAcceptedMessageSize = 12 * 1024 * 1024; //12MB

        public const Int32 DefaultServerPort = 5280;

        public const int DefaultPatientMonitoringPort = 9101;

        public const Int32 ConnectSendSocketTimeout = 8000; //8 Seconds

        /// <summary>
        /// Derived from the socket timeout so that the popup waits longer than a connect attempt:
        /// 8000 + 7000 = 15000 ms. Changing ConnectSendSocketTimeout shifts this value with it.
        /// </summary>
        public const Int32 EstablishConnectionPopupTimeout = ConnectSendSocketTimeout + 7000; //15 seconds

        /// <summary>
        /// 60 * 1000 = 60,000 ms, twelve times ServerActionResponseTimeout.
        /// </summary>
        public const Int32 DownloadRingtoneTimeout = 60 * 1000; //60 seconds

        /// <summary>
        /// Milliseconds, like the other timeouts here.
        /// </summary>
        public const Int32 ServerActionResponseTimeout = 5000;

        /// <summary>
        /// 2 * 1000 = 2000 ms, eight times DefaultVibrateDurationOnCall.
        /// </summary>
        public const Int32 DefaultVibrateDuration = 2 * 1000; //2000ms

        public const Int32 DefaultVibrateDurationOnCall = 250; //250 ms

        /// <summary>
        /// The storage durations are in hours, not milliseconds like the timeouts above.
        /// </summary>
        public const Int32 EventStorageDuration = 12; //12 hours

        public const Int32 LogStorageDuration = 12; //12 hours

        /// <summary>
        /// 48 hours is four times EventStorageDuration and LogStorageDuration.
        /// </summary>
        public const Int32 ChatMessageStorageDuration = 48; //48 hours


        /// <summary>
        /// The priorities form an ordered range from 0 to 2, and code may compare them numerically.
        /// Keep new values inside that order.
        /// </summary>
        public const Int32 EventPriorityLow = 0; //Lowest = 0, LowerBound
        public const Int32 EventPriorityNormal = 1; //Normal = 1
        /// <summary>
        /// All three differ from the -1 default of the integer attribute writer, so even Low (0) is
        /// sent.
        /// </summary>
        public const Int32 EventPriorityHigh = 2; //Highest = 2

        public const string GetAlarmFullDetailsRequest = "GetAlarmFullDetailsRequest";
        public const string GetPatientReviewEventDetailsRequest = "GetPatientReviewEventDetailsRequest";
        public const string GenericRequestGetEventDetails = "GenericRequestGetEventDetails";
        public const string GlobalSettingsRequest = "GlobalSettingsRequest";

        /// <summary>
        /// Names for a separate message format that nests under EmerginMessage/Emergin. Its
        /// lowercase attribute names ("version", "type", "height", "width", "depth") are
        /// case-sensitive on the wire.
        /// </summary>
        public const string EmerginMessageTag = "EmerginMessage";
        public const string EmerginTag = "Emergin";
        public const string EmerginVersion = "version";
        public const string FunctionTag = "Function";
        /// <summary>
        /// Ends in a capital ID, unlike MessageId ("MessageId"). Since XML names are
        /// case-sensitive, the two never match each other.
        /// </summary>
        public const string MessageIdTag = "MessageID";
        public const string CommandTag = "Command";
        public const string SourceIdTag = "SourceID";
        public const string TextTag = "Text";
        public const string SensitivityTag = "Sensitivity";
        public const string TimestampTag = "TimeStamp";
        public const string GuestTag = "GuestName";
        public const string ParametersTag = "Parameters";
        public const string GuestLocationTag = "GuestPhysicalLocation";
        public const string DestinationListTag = "DestinationList";
        public const string DestinationIdTag = "DestinationID";
        public const string ImageListTag = "ImageList";
        /// <summary>
        /// Same strings as EventImage and EventImageData, so the image list here reuses the names
        /// of the event image elements.
        /// </summary>
        public const string ImageTag = "Image";
        public const string ImageDataTag = "Data";

        public const string ImageTypeTag = "type";
        public const string ImageHeightTag = "height";
        public const string ImageWidthTag = "width";
        public const string ImageDepthTag = "depth";

        public const string CipImageType = "CIP";

        public const string ResetCommand = "Reset";
        public const string SetCommand = "Set";

        public const string CallbackTag = "Callback";
        /// <summary>
        /// Lowercase "type", like ImageTypeTag, not the capitalised Type used elsewhere.
        /// </summary>
        public const string CallbackTypeTag = "type";
        public const string CallbackPrimaryTag = "Primary";

        public const string GetSystemStatusCommandRequest = "GetSystemStatus";
        public const string GetDevicesCommandRequest = "GetDevices";

        public const string ReturnCodeTag = "ReturnCode";
        public const string DeviceListTag = "DeviceList";

        /// <summary>
        /// Ends in capital ID, while DeviceType and other names use mixed case.
        /// </summary>
        public const string DeviceIdTag = "DeviceID";
        public const string SystemType = "Type";
        public const string SystemStatus = "SystemStatus";
        public const string SystemTag = "System";
        public const string SystemAddress = "Address";
        public const string SystemLevel = "Level";


        /// <summary>
        /// The value "Pin" is the device PIN attribute name.
        /// </summary>
        public const string DevicePin = "Pin";
    }
}
