/*
 * Integer codes that choose which equipment icon to show, marked for data contract and ProtoBuf
 * serialization. Values run without gaps from -1 to 26, so any integer in that range maps to
 * exactly one member.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileEquipmentIconTypes {
        
        /// <summary>
        /// UnknownDevice (-1) and UnsupportedDevice (0) are distinct. Since 0 is what
        /// default(MobileEquipmentIconTypes) gives, a field that was never set reads as
        /// UnsupportedDevice, not UnknownDevice.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownDevice = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnsupportedDevice = 0,
        
        /// <summary>
        /// Codes 1 to 4 each pair two model names under one code, so both models share a single
        /// icon value.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp20Mp30 = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp40Mp50 = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp60Mp70 = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp80Mp90 = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp2 = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mp5 = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TeleEcgOnly = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TeleEcgSp02 = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntellibridgeLan = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntellibridgeEc40 = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IntellibridgeEc80 = 11,
        
        /// <summary>
        /// Codes 12 and 13 name single sensors rather than whole devices, and they sit in the same
        /// numbering as the devices.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SpO2Sensor = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NbpSensor = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Tango = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mrx = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mx400 = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mx450Mx500 = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Mx480Mx550 = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Olympus15in = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Olympus19in = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Efficia = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MRPortal5000 = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X1Mms = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X2MmsPlus = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        X3 = 25,
        
        /// <summary>
        /// Central is the highest code, 26. The trailing comma lets a further member follow without
        /// editing this line.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Central = 26,
    }
    
}
