using System;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// Keys of the application settings kept in the local store.
    /// </summary>
    public enum ApplicationSettingType
    {
        LogOnUserId,
        LogInDisplayName,
        UserStatus,
        UserPermissions,
        DelegateId,
        DelegateDisplayName,
        DelegateStatus,
        DelegatorId,
        DelegatorDisplayName,
        DelegatorStatus,
        InitialSequenceId,
        DisabledFeatures,
        PasswordScreenDisplay,
        AssignmentScreenColumkCount,
        PushToken,
        AppRestarted,
        FilteredEventsIds,
        PatientMonitoring,
        SIPInfo,
        PhoneNumber
    }

    /// <summary>
    /// Which server a connection reaches. CareTouch is the event server, Mobility the patient
    /// monitoring server; Both is a host whose kind is not settled yet, so both links try it and
    /// the first lockdown answer pins CareTouch or Mobility.
    /// </summary>
    public enum ConnectionInfoType
    {
        None = 0,

        CareTouch = 1,
        DirectUnitCommunication = CareTouch,
        CareTouchAppServer = CareTouch,

        Mobility = 2,
        MobilityServer = Mobility,
        UserDefinedPhilCloud = Mobility,
        LocalArchitecture = Mobility,
        CareTouchDevice = Mobility,

        Both = 3,
        CareTransponder = Both,
        CareEventService = Both,
        Manual = Both,

        Repeater = 4,
        ProductionConnection = 5
    }

    /// <summary>
    /// How a bed sector is shown: the basic (collapsed) row or the card with vitals.
    /// </summary>
    public enum BedSectorDisplayType
    {
        Unknown = 0,
        Uninitialized = Unknown,
        Invalid = Unknown,

        Basic = 1,
        Collapsed = Basic,

        ProfileView = 2,
        Custom = ProfileView,
        Card = ProfileView,
        Expanded = ProfileView,

        Subscribed = 3
    }

    public enum EventSortType
    {
        Unknown = 0,
        None = Unknown,
        Invalid = Unknown,

        TimeDescending = 1,
        LastUpdatedLatest = TimeDescending,
        Timestamp = TimeDescending,

        TimeAscending = 2,

        Severity = 3,
        AlertState = Severity,

        Unread = 4,

        Priority = 5,
        Urgency = Priority,

        UnreadPriority = 6,
        Patient = 7,
        Room = 8
    }

    public enum EventDisplayModes
    {
        None = 0,

        AllEvents = 1,
        Completed = AllEvents,

        UnreadEvents = 2,
        Current = UnreadEvents,

        HistoricalLabResults = 3,
        Labs = HistoricalLabResults,

        ExactLocation = 4,
        PatientEvents = ExactLocation,

        // Picking an event (to attach to a message) lists all events and hands the chosen one back.
        PlessieReview = 5,
        SelectIndividualEvent = PlessieReview,

        FullScreen = 6,
        PatientLocalNotificationList = 8
    }

    /// <summary>
    /// Rows of the patient details; the bed info screen and the localized labels name them
    /// differently.
    /// </summary>
    public enum PatientDetailsKeys
    {
        Unknown = 0,

        PatientAge = 1,
        DateOfBirth = PatientAge,

        UnitLabel = 2,
        Unit = UnitLabel,

        InstitutionName = 3,
        Institution = InstitutionName,

        PatientIdSecondary = 4,
        PatientAlternateId = PatientIdSecondary,

        PatientIdEncounter = 5,
        PatientEncounterId = PatientIdEncounter,

        PatientIdLifetime = 6,
        PatientLifetimeId = PatientIdLifetime,

        PatientResuscitationStatus = 7,
        ResuscitationCode = PatientResuscitationStatus,

        PatientPacedState = 8,
        PacedMode = PatientPacedState,

        PatientGender = 9,
        Gender = PatientGender,

        PatientHeight = 10,
        Height = PatientHeight,

        PatientWeight = 11,
        Weight = PatientWeight,

        PatientOutcomeStatus = 12,
        Category = PatientOutcomeStatus,

        TransportLocation = 13,

        ScreenNotes = 14,
        ScreeningNotes = ScreenNotes
    }

    public enum AgeUnits
    {
        Unknown = 0,

        Hour = 1,

        Day = 2,
        Days = Day,

        Week = 3,
        Weeks = Week,

        Month = 4,
        Months = Month,

        Year = 5,
        Years = Year
    }

    [Flags]
    public enum DatabaseTables
    {
        Events = 1
    }

    public enum DatabaseUpdateTypes
    {
        Update = 0,
        Delete = 1
    }

    public enum DemoEventType
    {
        Default = 0,
        EventInfo = Default,

        AttachableEvent = 1,

        LabResultEvent = 2,
        LabInfo = LabResultEvent,

        ProviderNote = 3
    }

    public enum ProgressDialogDismissStatuses
    {
        None = 0,
        Dismissing = None,

        Manual = 1,
        Failure = 2,

        TimedOut = 3,
        Timeout = TimedOut,

        ReceivedResponse = 4
    }

    public enum SinglePatientViewTabs
    {
        Vitals = 0,
        Vital = Vitals,
        Events = Vitals,
        Alarms = Vitals,

        Waveform = 1,
        LiveData = Waveform,
        Liveview = Waveform,

        Information = 2,
        Info = Information,
        BedInfo = Information,
        Patient = Information,
        PatientInfo = Information,

        Video = 3,
        Neolook = Video,

        Calendar = 4
    }

    public enum LocalNotificationTypes
    {
        Chat = 0,
        TextMessageReceived = Chat,
        MissedMessageNotification = Chat,

        Labs = 1,
        LabResult = Labs,
        MissedLabResultNotification = Labs,

        VitalsEvents = 2,
        ClinicalEvent = VitalsEvents,
        Alarm = VitalsEvents,
        MissedEventNotification = VitalsEvents
    }

    /// <summary>
    /// Screens of the main activity; the navigation drawer uses the values as menu item ids.
    /// </summary>
    public enum ApplicationScreens
    {
        Bedside = 1,

        Messages = 2,
        ConversationDisplay = Messages,

        Alerts = 3,
        EventsDisplay = Alerts,

        LabsDisplay = 4,
        Spectacles = 5,
        WeSee = 6,
        Settings = 7,
        About = 8,
        TestTools = 9,
        History = 10,
        Census = 11
    }

    public enum ExpandableIndicatorIconTypes
    {
        None = 0,

        EnableExpandedView = 1,
        Expanded = EnableExpandedView,

        EnabledTopView = 2,
        NotExpanded = EnabledTopView
    }
}
