/*
 * Equipment state codes, marked for data contract and ProtoBuf serialization. -1 means not known
 * and 0 to 3 are the known states.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileEquipmentStates {
        
        /// <summary>
        /// Unknown is -1 rather than 0, so default(MobileEquipmentStates) is Ok and a field that
        /// was never set reads as Ok.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standby = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoneAssigned = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAvailable = 3,

        // Names other callers use for the values above; not part of the contract.
        None = Unknown,
        /// <summary>
        /// Undefined, like None above, equals -1. mesBusy below equals NotAvailable, 3.
        /// </summary>
        Undefined = Unknown,
        mesReady = Ok,
        mesBusy = NotAvailable
    }
    
}
