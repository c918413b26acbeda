/*
 * Patient gender codes, marked for data contract and ProtoBuf serialization: -1 not known, 0
 * unspecified, 1 male, 2 female.
 */
namespace Zentevik.iX.MobilePhysioData
{
    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobilePatientGenders
    {

        /// <summary>
        /// Unknown (-1) and Unspecified (0) are distinct values, and a default or unset field reads
        /// as Unspecified.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unspecified = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Male = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Female = 2,
    }
}
