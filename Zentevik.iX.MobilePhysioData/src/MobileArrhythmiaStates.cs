/*
 * Whether arrhythmia is monitored, with Unknown at -1; protobuf-net stores these numbers and
 * DataContract the EnumMember names, so neither may be renumbered or renamed.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile arrhythmia monitoring states
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileArrhythmiaStates
    {
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        ArrhythmiaMonitored = 0,
        [EnumMember]
        ArrhythmiaNotMonitored = 1
    }
}
