using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData {

    /// <summary>
    /// Enum for mobile calibration types
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileCalibrationTypes
    {
        /// <summary>
        /// GetXml writes the number of this value, so changing a value changes the XML output.
        /// </summary>
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        Bar = 0,
        [EnumMember]
        Stair = 1,

        // Names other callers use for the values above; not part of the contract.
        MobileCalibrationTypes_WaveCalibration = Bar,
        MobileCalibrationTypes_StaircaseCalibration = Stair
    }
}
