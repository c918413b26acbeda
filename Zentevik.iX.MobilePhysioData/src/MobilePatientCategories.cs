/*
 * Patient category codes, marked for data contract and ProtoBuf serialization: -1 not known, then
 * adult, pediatric and neonatal as 0 to 2.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobilePatientCategories {
        
        /// <summary>
        /// As Adult is 0, a default or unset value reads as Adult, not Unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Adult = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pediatric = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Neonatal = 2,
    }
}
