/*
 * Resuscitation status codes, marked for data contract and ProtoBuf serialization: -1 not known, 0
 * full, 1 none, 2 modified.
 */
namespace Zentevik.iX.MobilePhysioData
{
    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileResuscitationStatusValues {
        
        /// <summary>
        /// As Full is 0, a default or unset value reads as Full, not Unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Full = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoResuscitation = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ModifiedResuscitation = 2,

        // Names other callers use for the values above; not part of the contract.
        Dnr = NoResuscitation,
        /// <summary>
        /// Modified equals ModifiedResuscitation, 2, and Dnr above equals NoResuscitation, 1.
        /// </summary>
        Modified = ModifiedResuscitation
    }
    
}
