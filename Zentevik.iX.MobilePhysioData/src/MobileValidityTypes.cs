/*
 * Validity codes for a value, marked for data contract and ProtoBuf serialization: -1 not known, 0
 * valid, 1 invalid, 2 questionable.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileValidityTypes {
        
        /// <summary>
        /// Valid is 0, so a default or unset value reads as Valid. NotAvailable below is an alias
        /// for Invalid, 1, not a separate state.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Valid = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invalid = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Questionable = 2,

        // Names other callers use for the values above; not part of the contract.
        NotAvailable = Invalid
    }
}
