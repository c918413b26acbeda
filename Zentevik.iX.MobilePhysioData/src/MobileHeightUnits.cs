/*
 * Height unit codes, marked for data contract and ProtoBuf serialization: -1 not known, 0 inches,
 * 1 centimeters.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileHeightUnits
    {

        /// <summary>
        /// Because Inches is 0, a default or unset value means inches, not Unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Inches = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Centimeters = 1,
    }

}
