/*
 * Monitoring mode codes, marked for data contract and ProtoBuf serialization. -1 is not known and
 * 0 to 8 are the modes, each one a separate value rather than a combinable flag.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileMonitoringStates {
        
        /// <summary>
        /// Since Monitoring, not Unknown, is 0, default(MobileMonitoringStates) reads as
        /// Monitoring, so a field that was never set looks like an active monitoring state.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Monitoring = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Demo = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Config = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Service = 3,
        
        /// <summary>
        /// Codes 4 to 8 follow on from 3 with no gaps, so the values cover -1 to 8 continuously.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AED = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Defib = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Sync = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TCPacePause = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TCPacing = 8,

        // Names other callers use for the values above; not part of the contract.
        Undefined = Unknown
    }
}
