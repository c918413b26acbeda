using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile alert identity stack conflict states
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileConflictStates
    {
        /// <summary>
        /// -1 marks a conflict state that was never reported.
        /// </summary>
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        NoConflict = 0,
        [EnumMember]
        Conflict = 1,
    }
}
