/*
 * Bit flags for kinds of mobile data, marked for both data contract and ProtoBuf serialization.
 * Values combine with bitwise OR, so each single member holds one distinct power of two.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    [Flags]
    public enum MobileDataFormats {
        
        /// <summary>
        /// None is 0 and sets no bit, so x &amp; None is always 0 and HasFlag(None) is true for any
        /// value.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Alerts = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Numerics = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enumerations = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Waves = 8,
        
        /// <summary>
        /// All is 1|2|4|8 = 15, every bit above. It has no EnumMember mark, so it is not itself a
        /// name in the contract.
        /// </summary>
        All = 15,
        
        /// <summary>
        /// AlertsAndNumerics is 1|2 = 3.
        /// </summary>
        AlertsAndNumerics = 3,

        // Names other callers use for the values above; not part of the contract.
        mdfNone = None,
        Wave = Waves,
        WaveSegment = Waves,
        PhysioData = All,
        ProxyInfo = AlertsAndNumerics
    }
    
}
