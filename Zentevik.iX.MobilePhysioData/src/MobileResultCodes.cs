/*
 * Result codes, marked for data contract and ProtoBuf serialization. Success is 0 and -1 is not
 * known. Failure codes start at 1000 and are grouped by hundreds, and related causes inside a
 * group sit a ten or a one apart, such as 1040 to 1045.
 */
namespace Zentevik.iX.MobilePhysioData
{
    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileResultCodes
    {

        /// <summary>
        /// Because Success, not Unknown, is 0, default(MobileResultCodes) reads as Success, so a
        /// result field left unset reports success.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,

        /// <summary>
        /// Codes below 1100 cover the handling of a single message. Within them the tens digit
        /// groups related causes, for example 1020 and 1021 for XML and JSON.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownMessage = 1000,

        /// <summary>
        /// The client could not handle what it received, e.g. an empty message.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnexpectedError = 1001,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnableToDecrypt = 1010,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidXml = 1020,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidJson = 1021,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidSesssionKey = 1030,

        /// <summary>
        /// 1040 to 1045 are consecutive and form one group of parameter, key and option checks.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingParameter = 1040,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidOperation = 1041,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidPublicKey = 1042,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnsupportedKeyVersion = 1043,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncorrectSerialNumber = 1044,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingCommercialOption = 1045,

        /// <summary>
        /// The 1100s concern version agreement: 1100 for an older client, 1110 for a newer client,
        /// 1120 for the message version.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClientOlderThanServer = 1100,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClientNewerThanServer = 1110,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidMessageVersion = 1120,

        /// <summary>
        /// The 1200s concern login: credentials, a required password change and a missing user.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidCredentials = 1200,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserPasswordChangeRequired = 1201,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoAssociatedUser = 1220,

        /// <summary>
        /// The 1300s cover beds and capacity limits, the 1400s session restore, and the 1500s
        /// permission and patient actions.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidBedId = 1300,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseExceeded = 1310,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ClientSubscriptionsExceeded = 1320,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TotalSubscriptionsExceeded = 1330,

        /// <summary>
        /// The server's (demo) license has expired; the client may still log in.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseExpired = 1340,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidRestoreKey = 1400,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SessionRestoreFailed = 1410,

        /// <summary>
        /// The lockdown found this client's session still open; the client carries on with it.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LockdownCommunicationSessionAlreadyOpen = 1420,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PermissionError = 1500,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        PatientNotAvailableError = 1510,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AcknowledgeAlarmFailedError = 1520,

        // Names other callers use for the values above; not part of the contract.
        OK = Success,
        /// <summary>
        /// mrcSuccess, like OK above, is 0. The three names below, together with Unknown, all equal
        /// -1.
        /// </summary>
        mrcSuccess = Success,
        Undefined = Unknown,
        Uninitialized = Unknown,
        mrcUnknown = Unknown,
        /// <summary>
        /// BadUserOrPassword and BadSiteOrPassword both equal 1200, so a switch may hold only one
        /// case among them and InvalidCredentials, because duplicate case values do not compile.
        /// </summary>
        BadUserOrPassword = InvalidCredentials,
        BadSiteOrPassword = InvalidCredentials,
        /// <summary>
        /// InvalidMessage maps to InvalidJson, 1021, and InvalidMessageResponse below maps to
        /// InvalidXml, 1020.
        /// </summary>
        InvalidMessage = InvalidJson,
        InvalidMessageResponse = InvalidXml,
        UnsupportedProtocolVersion = InvalidMessageVersion,
        /// <summary>
        /// Unavailable equals ClientOlderThanServer, 1100. NAKMismatchedProductVersion and
        /// VersionNotCompatible both equal 1110.
        /// </summary>
        Unavailable = ClientOlderThanServer,
        NAKMismatchedProductVersion = ClientNewerThanServer,
        VersionNotCompatible = ClientNewerThanServer,
        PasswordChangeRequired = UserPasswordChangeRequired,
        BedNotFound = InvalidBedId,
        /// <summary>
        /// Three aliases share PermissionError's 1500, so ToString on 1500 may give any of the four
        /// names. Log the number where the exact code matters.
        /// </summary>
        NoPermission = PermissionError,
        UserHasNoRemoteControlsInvokePermission = PermissionError,
        ResultInvalidSupervisoryTokenError = PermissionError,
        /// <summary>
        /// DEMO_EXPIRED equals LicenseExpired, 1340.
        /// </summary>
        DEMO_EXPIRED = LicenseExpired
    }
}
