/*
 * ECG lead placement scheme codes, marked for data contract and ProtoBuf serialization. -1 is the
 * not-known value, and 0 to 2 are the three known schemes.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileEcgLeadPlacements {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Standard = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Easi = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Hexad = 2,

        // Names other callers use for the values above; not part of the contract.
        MobileEcgLeadPlacements_Unknown = Unknown,
        MobileEcgLeadPlacements_Easi = Easi,
        /// <summary>
        /// MobileEcgLeadPlacements_Inverse carries Hexad's value 2, so the two compare equal.
        /// </summary>
        MobileEcgLeadPlacements_Inverse = Hexad
    }
    
}
