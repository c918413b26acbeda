using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile bed states
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileBedStates
    {
        /// <summary>
        /// -1 marks a bed state that was never reported.
        /// </summary>
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        Ok = 0,
        [EnumMember]
        NotAssigned = 1,

        // Names other callers use for the values above; not part of the contract.
        None = Unknown,
        Undefined = Unknown,
        mbsOpen = Ok,
        mbsClosed = NotAssigned
    }
}
