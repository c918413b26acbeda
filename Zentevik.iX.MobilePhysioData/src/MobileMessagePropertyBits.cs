/*
 * Bit flags for message properties, combined with bitwise OR. Encryption is 1 and Json is 2, so an
 * encrypted JSON message carries 3.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    [Flags]
    public enum MobileMessagePropertyBits {
        
        /// <summary>
        /// None is 0, meaning neither property is set.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Encryption = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Json = 2,
    }
    
}
