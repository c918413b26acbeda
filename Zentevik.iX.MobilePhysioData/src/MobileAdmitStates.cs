/*
 * Admission states used in mobile data, with Unknown at -1; protobuf-net writes the numbers and
 * DataContract writes the EnumMember names, so neither may change.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile admit states
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileAdmitStates
    {
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        NotAdmitted = 0,
        [EnumMember]
        Admitted = 1,
        [EnumMember]
        Discharged = 2
    }
}
