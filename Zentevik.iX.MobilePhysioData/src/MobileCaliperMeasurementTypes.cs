/*
 * Kinds of caliper measurement, PR through Pause, with Unknown at -1; the explicit values keep
 * protobuf data stable, and EnumMember lets the DataContract serializer write each member by name.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData
{
    /// <summary>
    /// Enum for type of caliper measurement
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public enum MobileCaliperMeasurementTypes
    {
        [EnumMember]
        Unknown = -1,
        [EnumMember]
        PR = 0,
        [EnumMember]
        QRS = 1,
        [EnumMember]
        QT = 2,
        [EnumMember]
        QTC = 3,
        [EnumMember]
        RR = 4,
        [EnumMember]
        Pause = 5
    }
}
