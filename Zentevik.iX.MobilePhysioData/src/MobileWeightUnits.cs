/*
 * Weight unit codes, marked for data contract and ProtoBuf serialization: -1 not known, 0 pounds,
 * 1 kilograms, 2 grams.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileWeightUnits {
        
        /// <summary>
        /// With Pounds at 0, a default or unset value reads as pounds, not Unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pounds = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Kilograms = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Grams = 2,
    }
}
