/*
 * Defines the numeric codes that identify each mobile request, response and password-change
 * outcome. The request and response classes write `Type.ToString()` as their XML root element
 * name, so renaming a member changes the wire format. Each code is declared as the previous member
 * plus one, so the values run in sequence from zero. Inserting a member shifts every member after
 * it.
 */
using Zentevik.iX.MobilePhysioData;

namespace Zentevik.CareEvent.DeviceCommunication
{
    /// <summary>
    /// Enumeration of mobile requests.
    /// </summary>
    public enum MobileDeviceRequests
    {
        /// <summary>
        /// Zero is the default of an unset field, so a request type that was never assigned reads
        /// as Unknown.
        /// </summary>
        Unknown = 0,
        LockdownAccessRequest = MobileDeviceRequests.Unknown + 1,
        SettingsRequest = MobileDeviceRequests.LockdownAccessRequest + 1,        
        AuthenticateRequest = MobileDeviceRequests.SettingsRequest + 1,
        IdentifyRequest = MobileDeviceRequests.AuthenticateRequest + 1,
        AssignBedsRequest = MobileDeviceRequests.IdentifyRequest + 1,
        GetMyBedsRequest = MobileDeviceRequests.AssignBedsRequest + 1,
        SubscribeToBedsRequest = MobileDeviceRequests.GetMyBedsRequest + 1,
        ServiceLogRequest = MobileDeviceRequests.SubscribeToBedsRequest + 1,
        PingRequest = MobileDeviceRequests.ServiceLogRequest + 1,
        RestoreSessionRequest = MobileDeviceRequests.PingRequest + 1,
        AcknowledgeAlarmRequest = MobileDeviceRequests.RestoreSessionRequest + 1,
        NumericControlsRequest = MobileDeviceRequests.AcknowledgeAlarmRequest + 1,
        /// <summary>
        /// Counting up from Unknown = 0 gives SaveWavestripRequest the value 13 and
        /// ChangePasswordRequest the value 14.
        /// </summary>
        SaveWavestripRequest = MobileDeviceRequests.NumericControlsRequest + 1,       
        ChangePasswordRequest = MobileDeviceRequests.SaveWavestripRequest + 1


    }

    /// <summary>
    /// Enumeration of mobile responses.
    /// </summary>
    public enum MobileDeviceResponses
    {
        Unknown = 0,
        LockdownAccessResponse = MobileDeviceResponses.Unknown + 1,
        SettingsResponse = MobileDeviceResponses.LockdownAccessResponse + 1,        
        AuthenticateResponse = MobileDeviceResponses.SettingsResponse + 1,
        IdentifyResponse = MobileDeviceResponses.AuthenticateResponse + 1,
        AssignBedsResponse = MobileDeviceResponses.IdentifyResponse + 1,
        GetMyBedsResponse = MobileDeviceResponses.AssignBedsResponse + 1,
        SubscribeToBedsResponse = MobileDeviceResponses.GetMyBedsResponse + 1,
        ServiceLogResponse = MobileDeviceResponses.SubscribeToBedsResponse + 1,
        /// <summary>
        /// Response kinds with no matching request begin here, so the two enums share values only
        /// up to ServiceLog (8). For example, SaveWavestripResponse is 18 while
        /// SaveWavestripRequest is 13.
        /// </summary>
        PhysioDataResponse = MobileDeviceResponses.ServiceLogResponse + 1,
        PhysioConfigResponse = MobileDeviceResponses.PhysioDataResponse + 1,
        PingResponse = MobileDeviceResponses.PhysioConfigResponse + 1,
        RestoreSessionResponse = MobileDeviceResponses.PingResponse + 1,
        ErrorResponse = MobileDeviceResponses.RestoreSessionResponse + 1,
        PatientUpdateResponse = MobileDeviceResponses.ErrorResponse + 1,
        NotificationsResponse = MobileDeviceResponses.PatientUpdateResponse + 1,
        AcknowledgeAlarmResponse = MobileDeviceResponses.NotificationsResponse + 1,
        NumericControlsResponse = MobileDeviceResponses.AcknowledgeAlarmResponse + 1,
        SaveWavestripResponse = MobileDeviceResponses.NumericControlsResponse + 1,        
        ChangePasswordResponse = MobileDeviceResponses.SaveWavestripResponse + 1
    }

    public enum MobilePasswordChangeResultCode
    { 
       /// <summary>
       /// Set explicitly to -1 so that Success gets 0, OldPasswordIncorrect 1, NewPasswordInvalid 2
       /// and CannotChangePassword 3.
       /// </summary>
       Unknown = -1,
       Success,
       OldPasswordIncorrect, 
       NewPasswordInvalid, 
       CannotChangePassword,

       // Other names callers use for the values above.
       IncorrectOriginalPassword = OldPasswordIncorrect,
       /// <summary>
       /// Aliases share the value of the name they point to, so converting the value 1 or 2 to text
       /// may return either name.
       /// </summary>
       InvalidNewPassword = NewPasswordInvalid
    }
}
