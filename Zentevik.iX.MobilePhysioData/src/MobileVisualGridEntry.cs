/*
 * Describes one labelled, coloured entry of a visual grid, tied to a high and a low category index
 * and sent by DataContract and protobuf-net.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    [Serializable]
    public class MobileVisualGridEntry
    {
        /// <summary>
        /// Both category indexes start at -1 rather than 0, and color starts as Color.Empty, until
        /// they are set.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public short CategoryIndexHigh { get; set; } = -1;

        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public short CategoryIndexLow { get; set; } = -1;

        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public Color color { get; set; } = Color.Empty;

        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public string Label { get; set; } = string.Empty;
    }
}
