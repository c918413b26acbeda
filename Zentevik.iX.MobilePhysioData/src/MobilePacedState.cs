/*
 * Pacing state codes, marked for data contract and ProtoBuf serialization: -1 not known, 0 not
 * paced, 1 paced, 2 unconfirmed.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobilePacedState {
        
        /// <summary>
        /// With NotPaced at 0, an unset value reads as NotPaced. Code that tests only for Paced and
        /// NotPaced still has 2 and -1 left to handle.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotPaced = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Paced = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unconfirmed = 2,

        // Names other callers use for the values above; not part of the contract.
        On = Paced,
        /// <summary>
        /// Off equals NotPaced, 0, and On above equals Paced, 1.
        /// </summary>
        Off = NotPaced
    }
    
}
