/*
 * Numeric codes shared with the server and the UI: result codes, event actions, kinds and
 * severities, user and connection states, request types, setting ids and bit-flag filters. Many
 * members are aliases that reuse another member's value, so both names read and write the same
 * number and cannot be told apart once parsed. Several of these types are sent as numbers, so
 * renumbering a member changes what the other side receives. A switch can list only one name per
 * value; a second alias used as a case label is a duplicate-case compile error.
 */
using System;

namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Result codes of server replies. Success is 0, so a reply without a code reads as success.
    /// </summary>
    public enum EventResults
    {
        /// <summary>
        /// Unknown is -1 rather than 0 because 0 is taken by Success; EventSuccess is a second name
        /// for that 0.
        /// </summary>
        Unknown = -1,
        Success = 0,
        EventSuccess = Success,
        CredentialFailed = 1,
        ChangeRequired = 2,
        PermissionDenied = 3,
        InvalidDelegateId = 4,
        BedInfoNotFound = 5,
        MissingBed = BedInfoNotFound,
        UnitInfoNotFound = 6,
        NoLocation = 7,
        NoLicense = 8,
        LicenseExpired = 9,
        /// <summary>
        /// The client is newer than the server; the lockdown still succeeds.
        /// </summary>
        VersionNotCompatible = 1110,
        /// <summary>
        /// The server is full but still lets the client in.
        /// </summary>
        ServerMaximumCapacityExceeded = 1310
    }

    public enum PatientEventsResponseResult
    {
        /// <summary>
        /// Takes its number from EventResults.PermissionDenied, so ResultUnauthorized is 3,
        /// compares equal to that code after an int cast, and moves with it if that value changes.
        /// </summary>
        ResultUnauthorized = (int)EventResults.PermissionDenied
    }

    /// <summary>
    /// Actions offered with an event and the status updates sent about it.
    /// </summary>
    public enum EventActions
    {
        /// <summary>
        /// Unknown 0 is the default. Accepted and Read are aliases of Accept 1 and SetRead 5, so
        /// each pair carries the same number.
        /// </summary>
        Unknown = 0,
        Accept = 1,
        Accepted = Accept,
        Escalate = 2,
        Callback = 3,
        Delivered = 4,
        SetRead = 5,
        Read = SetRead,
        Display = 6,
        Play = 7,
        Snooze = 8,
        SnoozeDuration = 9,
        Fetch = 10,
        Relink = 11,
        AssigmentSample = 12,
        NavigateToNursingCommunication = 13,
        TakeSnapshot = 14,
        Acknowledged = 15,
        Cancelled = 16,
        Completed = 17,
        Ended = 18
    }

    public enum EventKinds
    {
        Unknown = 0,
        Urgent = 1,
        NonUrgent = 2,
        Communication = 3,
        LabResults = 4,
        /// <summary>
        /// Lab and LabResult both equal LabResults 4; Request equals PatientNoteRequest 7 and
        /// Message equals PersonalMessage 8.
        /// </summary>
        Lab = LabResults,
        LabResult = LabResults,
        Telemetry = 5,
        ProviderNote = 6,
        PatientNoteRequest = 7,
        Request = PatientNoteRequest,
        PersonalMessage = 8,
        Message = PersonalMessage,
        Profile = 9,
        Assignments = 10,
        DataTransmissionFailure = 11,
        MissingData = 12,
        MissingDataResult = 13
    }

    public enum EventSeverities
    {
        /// <summary>
        /// Invalid -1 lies below Unknown 0, the default. The color names are aliases: Cyan is Low
        /// 1, Yellow is Medium 2 and Red is High 3, so parsing "Red" or "High" gives the same
        /// value.
        /// </summary>
        Invalid = -1,
        Unknown = 0,
        Low = 1,
        Cyan = Low,
        LowPriority = Low,
        Medium = 2,
        Yellow = Medium,
        MediumUrgencyLevel = Medium,
        WarningPriority = Medium,
        High = 3,
        Red = High,
        HighUrgencyLevel = High,
        Critical = 4,
        SevereUrgencyLevel = Critical,
        /// <summary>
        /// Numbers 5 to 19 continue after Critical 4, so a test such as value &gt; Critical also
        /// picks every one of these.
        /// </summary>
        HighWithEscalation = 5,
        MediumWithEscalation = 6,
        Dead = 7,
        HighTimer = 8,
        MediumTimer = 9,
        LowTimer = 10,
        ManualClear = 11,
        Information = 12,
        Informational = Information,
        Advisory = 13,
        Alert = 14,
        SystemFailureMessageOnly = 15,
        Emergency = 16,
        NoAlarm = 17,
        ClinicalNotification = 18,
        NurseCall = 19
    }

    /// <summary>
    /// Same scale as EventDefinitions.EventPriorityLow .. EventPriorityHigh.
    /// </summary>
    public enum EventPriorities
    {
        /// <summary>
        /// EventDefinitions.EventPriorityHigh must be a compile-time constant convertible to int,
        /// since an enum member can only take a constant value.
        /// </summary>
        High = EventDefinitions.EventPriorityHigh
    }

    /// <summary>
    /// Flags sent as the Properties attribute of an event.
    /// </summary>
    [Flags]
    public enum EventInfoProperties
    {
        None = 0,
        /// <summary>
        /// Powers of two, so flags combine: IsActive | CanEscalate is 1 + 4 = 5, and
        /// HasFlag(IsEnded) tests the 8 bit.
        /// </summary>
        IsActive = 1,
        IsCurrent = 2,
        CanEscalate = 4,
        IsEnded = 8
    }

    /// <summary>
    /// No members, here and in the two enums below, so a value is either the default 0 or a raw
    /// number cast in.
    /// </summary>
    public enum ReminderTypes
    {
    }

    public enum EventPatientIdentifiers
    {
    }

    public enum EventValidityTypes
    {
    }

    public enum ImageLayoutFormats
    {
        NumericImage = 0,
        Fit = NumericImage,
        WavesImage = 1
    }

    /// <summary>
    /// Unknown (-1) is the raw value for "no status sent".
    /// </summary>
    public enum UserStatuses
    {
        /// <summary>
        /// No member is 0, so default(UserStatuses) names no status; Unknown -1 must be set
        /// explicitly. DND shares 2 with Busy, and five names share LoggedOff 4.
        /// </summary>
        Unknown = -1,
        Available = 1,
        Free = Available,
        Busy = 2,
        Occupied = Busy,
        DND = Busy,
        Offline = 3,
        Unavailable = Offline,
        LoggedOff = 4,
        Logoff = LoggedOff,
        LoggedOut = LoggedOff,
        NotLoggedOn = LoggedOff,
        SignOut = LoggedOff,
        FailedMessageRetrieval = 5,
        Authenticated = 6
    }

    [Flags]
    public enum UserPermissions
    {
        /// <summary>
        /// Only one bit is defined; its three names are the same flag, so value &amp;
        /// CreateProviderNote tests all of them.
        /// </summary>
        None = 0,
        CreateProviderNote = 1,
        IsProvider = CreateProviderNote,
        ProviderNoting = CreateProviderNote
    }

    public enum DelegationStatuses
    {
        /// <summary>
        /// Unknown is -1 and None is 0, so default(DelegationStatuses) is None, not Unknown.
        /// </summary>
        Unknown = -1,
        None = 0,
        Pending = 1,
        Current = 2,
        Online = Current,
        Upcoming = 3,
        Watching = 4
    }

    public enum MessageStatuses
    {
        Unknown = 0,
        Draft = 1,
        Sending = 2,
        Sent = 3,
        Delivered = 4,
        /// <summary>
        /// Received and Pending share 4 with Delivered, so once parsed a pending message cannot be
        /// told from a delivered one.
        /// </summary>
        Received = Delivered,
        Pending = Delivered,
        Read = 5,
        FailedToDeliver = 6
    }

    public enum MessageContentTypes
    {
        None = 0,
        Unknown = None,
        Default = None,
        Event = 1,
        AttachedEvent = Event,
        ProviderNote = 2,
        AttachedProviderNote = ProviderNote,
        /// <summary>
        /// XmlObject shares 2 with ProviderNote; None, Unknown and Default are all 0.
        /// </summary>
        XmlObject = ProviderNote
    }

    public enum MobileDeviceTypes
    {
        Unknown = 0,
        Android = 1,
        iOS = 2,
        SpectraLink8450 = 3,
        NurseConnect = 4,
        WIET = 5,
        MobilePhone = 6,
        StandardDevice = MobilePhone
    }

    public enum DeviceSettings
    {
        Unknown = 0,
        DeviceID = 1,
        Version = 2,
        Type = 3,
        PushToken = 4,
        Phone_Number = 5,
        PatientMonitoring = 6,
        ApplicationSettings = 7
    }

    /// <summary>
    /// Server settings, sent as Setting elements of a SettingsResponse. Timers are in seconds.
    /// </summary>
    public enum EventManagementSettings
    {
        Unknown = 0,
        KeepActiveTimer = 1,
        ServerResponseTimer = 2,
        CheckForEventInterval = 3,
        AllowRemovingButton = 4,
        AllowReassignmentButton = 5,
        MaximumNumberOfReassignments = 6,
        MobileContactURI = 7,
        AutoCloseHandledEvents = 8,
        AutoRemoveHandledConsumedCallCancelled = 9,
        AutoWakeupNotificationPopup = 10,
        SmallNotificationPopup = 11,
        BypassLockScreen = 12,
        KioskMode = 13,
        CallbackNumberIntentAction = 14,
        CallbackNumberPrefixStringWIET = 15,
        CallbackNumberPrefixStringWIPT = 16,
        DisconnectTones = 17,
        LastAudioVersion = 18,
        PatientMonitoringIP = 19,
        PatientMonitoringPort = 20
    }

    public enum SettingsRequestType
    {
        /// <summary>
        /// Read is 0, so a request whose type was never set is a read; Load is the same value, and
        /// SaveDeviceSettings the same as Write.
        /// </summary>
        Read = 0,
        Load = Read,
        Write = 1,
        SaveDeviceSettings = Write,
        LoadDeviceSettings = 2
    }

    public enum GenericRequestTypes
    {
        Unknown = 0,
        TopologyRequest = 1,
        TopologyRefreshRequest = TopologyRequest,
        UnitInfo = 2,
        RequestUnitInfo = UnitInfo,
        BedInfo = 3,
        BedLocationRequest = BedInfo,
        EventRequest = 4,
        EventDetails = EventRequest,
        GetEventDetails = EventRequest,
        GroupDetailsRequest = 5,
        GetConversationGroup = GroupDetailsRequest,
        GetConversationDetails = GroupDetailsRequest,
        GetEventsSinceSequenceId = 6,
        GetMessagesSinceSequenceId = 7,
        GetMessageDetails = 8
    }

    public enum UsersRequestTypes
    {
        Unknown = 0,
        AllUsers = 1,
        Selection = 2,
        SelectedUsers = Selection,
        GetSelectedUsers = Selection,
        /// <summary>
        /// SpecificUser and Attributes are further names for Selection 2, so all these request
        /// kinds carry one number.
        /// </summary>
        SpecificUser = Selection,
        Attributes = Selection,
        GroupUsers = 3
    }

    /// <summary>
    /// Flags of a PatientEventsRequest; None asks for every event.
    /// </summary>
    [Flags]
    public enum EventFilters
    {
        None = 0,
        /// <summary>
        /// Bits combine into one filter: RedPhysio | YellowPhysio is 1 + 4 = 5; the highest bit is
        /// Unspecified 128, so all eight together make 255.
        /// </summary>
        RedPhysio = 1,
        RedInop = 2,
        YellowPhysio = 4,
        YellowInop = 8,
        CyanMessage = 16,
        ClinicalNotification = 32,
        NurseCall = 64,
        Unspecified = 128
    }

    public enum EventLogSeverities
    {
        /// <summary>
        /// Values rise from Verbose 0 to CRITICAL 4; Info, ERROR, Major and Crash are aliases, so
        /// ERROR == Error == 3.
        /// </summary>
        Verbose = 0,
        Information = 1,
        Info = Information,
        Warning = 2,
        Error = 3,
        ERROR = Error,
        Major = Error,
        CRITICAL = 4,
        Crash = CRITICAL
    }

    public enum EventLogTypes
    {
        /// <summary>
        /// Log is 0 and is the LogType an EventLog starts with.
        /// </summary>
        Log = 0,
        App = 1,
        Alarm = 2,
        DevelopmentError = 3,
        Misc = 4,
        Portal = 5,
        Technical = 6,
        UserAction = 7
    }

    public enum DisconnectTones
    {
        Silent = 0,
        One = 1
    }

    public enum NeolookResultCode
    {
        /// <summary>
        /// Success is 0 here as in PasswordChangeResultCode and AssignmentResultCode, so the
        /// default value of all three reads as success.
        /// </summary>
        Success = 0,
        NoMatchingBed = 1,
        NeolookNotReachable = 2,
        NeolookCameraNotAvailable = 3,
        NeolookAuthenticationError = 4
    }

    public enum PasswordChangeResultCode
    {
        Success = 0,
        IncorrectOriginalPassword = 1,
        InvalidNewPassword = 2,
        CannotChangePassword = 3
    }

    public enum AssignmentResultCode
    {
        Success = 0,
        PartialFailure = 1,
        UnitFailure = 2,
        AccessError = 3,
        LicenseError = 4
    }

    /// <summary>
    /// The state of a connection as reported to its listeners. Names used for the same state share
    /// its value.
    /// </summary>
    public enum ConnectionStatuses
    {
        /// <summary>
        /// Unknown 0 is the default. Closed, ServerUnreachable and DisconnectedTimedOut are aliases
        /// of ConnectionFailed 6, not of Disconnected 5.
        /// </summary>
        Unknown = 0,
        Idle = 1,
        Connecting = 2,
        /// <summary>
        /// The connection is up and the server accepted it.
        /// </summary>
        Connected = 3,
        Open = Connected,
        Authenticated = Connected,
        Ok = Connected,
        UserLogOn = Connected,
        Pairing = Connected,
        Disconnecting = 4,
        /// <summary>
        /// An established connection was lost or closed.
        /// </summary>
        Disconnected = 5,
        ServerDisconnected = Disconnected,
        DisconnectedRetrying = Disconnected,
        NotConnected = Disconnected,
        NoConnection = Disconnected,
        /// <summary>
        /// No connection could be made.
        /// </summary>
        ConnectionFailed = 6,
        Closed = ConnectionFailed,
        Failed = ConnectionFailed,
        ServerUnreachable = ConnectionFailed,
        DisconnectedTimedOut = ConnectionFailed,
        ServerNotResponding = 7,
        ErrorEncountered = 8,
        Error = ErrorEncountered,
        Unhealthy = ErrorEncountered,
        /// <summary>
        /// AuthenticationFailed 9 also stands for DisconnectedAuthenticationFailed and
        /// ConnectionFailedUnauthorized, while Error and Unhealthy are ErrorEncountered 8.
        /// </summary>
        AuthenticationFailed = 9,
        DisconnectedAuthenticationFailed = AuthenticationFailed,
        ConnectionFailedUnauthorized = AuthenticationFailed,
        AuthenticationTimeout = 10,
        ConnectionFailedWrongCertificate = 11
    }
}
