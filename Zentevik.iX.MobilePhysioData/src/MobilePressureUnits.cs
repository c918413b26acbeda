/*
 * Pressure unit codes, marked for data contract and ProtoBuf serialization: -1 not known, 0
 * millimeters of mercury, 1 kilopascals.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobilePressureUnits
    {

        /// <summary>
        /// With MillimeterOfMercury at 0, an unset value reads as that unit rather than Unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MillimeterOfMercury = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        KiloPascal = 1,
    }
}
