using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile alert levels
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileAlertTypes
    {
        /// <summary>
        /// The numbers go into the serialized contracts, so any reordering changes what the readers
        /// get.
        /// </summary>
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        Red = 0,
        [EnumMember]
        Yellow = 1,
        [EnumMember]
        ShortYellow = 2,
        [EnumMember]
        SevereCyan = 3,
        [EnumMember]
        Cyan = 4,
        [EnumMember]
        SilentCyan = 5,
        [EnumMember]
        White = 6,

        // Names other callers use for the values above; not part of the contract.
        CautionYellow = Yellow,
        CautionYellowLimits = ShortYellow,
        InformationBlue = Cyan,
        InformationBlueAlerting = SevereCyan,
        InformationBlueConfiguration = SilentCyan,
        LowPriority = Cyan,
        Green = White,
        matNone = Unknown        
    }
}
