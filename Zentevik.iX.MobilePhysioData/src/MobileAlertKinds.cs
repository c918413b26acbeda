/*
 * Kinds of mobile alert, from Patient to Status, with Unknown at -1; the explicit numbers fix what
 * protobuf-net writes, and EnumMember exposes each name to DataContract.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile alert kinds
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileAlertKinds
    {
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        Patient = 0,
        [EnumMember]
        Technical = 1,
        [EnumMember]
        Notification = 2,
        [EnumMember]
        Status = 3,
    }
}
