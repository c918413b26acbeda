/*
 * Gives every protocol message its number, running from PingRequest 1 to ChangePasswordResponse 49
 * without gaps. Enum.Parse accepts any alias, so an XML root named LogReply and one named
 * ServiceLogResponse both give 39.
 */
namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// The messages of the event protocol. An XML message is known by its root element, which is
    /// parsed as a member name, and a JSON message by its numeric "Type" property, so the numbers
    /// are part of the protocol and must not change. Several names stand for one message; they
    /// share its value.
    /// </summary>
    public enum EventMessages
    {
        /// <summary>
        /// There is no member 0, so default(EventMessages) names no message, and a cast of 0 or of
        /// any number above 49 is not a defined value (Enum.IsDefined gives false).
        /// </summary>
        PingRequest = 1,
        EventPingRequest = PingRequest,

        PingResponse = 2,
        PingReply = PingResponse,
        EventPingResponse = PingResponse,

        LockdownAccessRequest = 3,
        EventLockdownAccessRequest = LockdownAccessRequest,

        LockdownAccessResponse = 4,
        EventLockdownAccessResponse = LockdownAccessResponse,

        SettingsRequest = 5,

        SettingsResponse = 6,
        SettingsReply = SettingsResponse,
        EventSettingsResponse = SettingsResponse,

        AuthenticationRequest = 7,
        LockdownAuthenticationRequest = AuthenticationRequest,

        AuthenticationResponse = 8,
        LockdownAuthenticationResponse = AuthenticationResponse,

        UserSettingsUpdate = 9,
        SettingsUpdate = UserSettingsUpdate,

        UserSettingsResponse = 10,

        /// <summary>
        /// Event, EventInfoXml, Alarm and FetchEventResponse are one value, 11. Enum.ToString of 11
        /// returns only one of these names and .NET leaves unspecified which, so text written from
        /// a value may differ from the name that was parsed.
        /// </summary>
        Event = 11,
        EventInfoXml = Event,
        Alarm = Event,
        FetchEventResponse = Event,

        EventStatusUpdate = 12,
        StatusUpdate = EventStatusUpdate,

        EventStatusResponse = 13,
        StatusReply = EventStatusResponse,

        GenericRequest = 14,
        Generic = GenericRequest,

        TopologyResponse = 15,
        NetworkTopologyResponse = TopologyResponse,

        UnitInfoResponse = 16,
        GetUnitsResponse = UnitInfoResponse,

        BedInfoResponse = 17,
        GetBedsResponse = BedInfoResponse,

        GroupDetailsResponse = 18,
        CareGroupDetailsResponse = GroupDetailsResponse,

        EventSyncList = 19,
        ResyncEventsResponse = EventSyncList,
        SyncEventsResponse = EventSyncList,

        MessageSyncList = 20,
        ResyncChatMessagesResponse = MessageSyncList,
        SyncMessagesResponse = MessageSyncList,

        GetMyAssignmentsRequest = 21,
        MyAssignmentsRequest = GetMyAssignmentsRequest,
        AssignmentRequest = GetMyAssignmentsRequest,

        GetMyAssignmentsResponse = 22,
        MyAssignmentsResponse = GetMyAssignmentsResponse,

        GetAvailableDelegatesRequest = 23,
        GetDelegatesRequest = GetAvailableDelegatesRequest,
        GetAvailableDelegates = GetAvailableDelegatesRequest,

        GetAvailableDelegatesResponse = 24,
        GetDelegatesResponse = GetAvailableDelegatesResponse,

        GetUsersRequest = 25,

        GetUsersResponse = 26,

        GetProviderNoteLocationsRequest = 27,
        ProviderNoteLocationsRequest = GetProviderNoteLocationsRequest,

        GetProviderNoteLocationsResponse = 28,
        ProviderNoteLocationsResponse = GetProviderNoteLocationsResponse,

        PatientEventsRequest = 29,

        PatientEventsResponse = 30,

        Message = 31,
        Chat = Message,
        ChatMessage = Message,
        ChatMessageRequest = Message,

        MessageStatusUpdate = 32,
        ChatStatus = MessageStatusUpdate,
        ChatMessageUpdate = MessageStatusUpdate,

        /// <summary>
        /// Error and ErrorResponse are both 33, so an error reply maps to one value under either
        /// name.
        /// </summary>
        ErrorResponse = 33,
        Error = ErrorResponse,

        AudioSyncRequest = 34,

        AudioSyncResponse = 35,

        GetAudioFileRequest = 36,

        GetAudioFileResponse = 37,

        ServiceLogRequest = 38,
        LogRequest = ServiceLogRequest,
        UploadLogRequest = ServiceLogRequest,

        ServiceLogResponse = 39,
        LogReply = ServiceLogResponse,
        LogResponse = ServiceLogResponse,

        StaffAssignmentsGetRequest = 40,

        StaffAssignmentsUpdateRequest = 41,

        StaffAssignmentsClearRequest = 42,

        StaffAssignmentsResponse = 43,

        LocationSettingsGetRequest = 44,

        LocationSettingsResponse = 45,

        NeolookVideoGetRequest = 46,

        NeolookVideoResponse = 47,

        ChangePasswordRequest = 48,

        /// <summary>
        /// A new message needs a number above 49; reusing a number makes the new name an alias of
        /// the old message.
        /// </summary>
        ChangePasswordResponse = 49
    }
}
