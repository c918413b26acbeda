/*
 * Holds one run of wave samples tied to an attribute by AttributeId: a start time, a sample
 * period, the raw ushort samples, index ranges marked unavailable or invalid, a list of pace pulse
 * values and a sequence number. MobileWave's ToJson and GetXml write every property except
 * Sequence, while the DataContract and protobuf serializers carry all eight.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public class MobileWaveSegment
    {
        private Guid _attributeId = Guid.Empty;

        [DataMember]
        [ProtoMember(1)]
        public Guid AttributeId { get => _attributeId; set => _attributeId = value; }

        /// <summary>
        /// Defaults to DateTimeOffset.MinValue until set; its offset is zero, so the writers' zzz
        /// part prints +00:00 for an unset time.
        /// </summary>
        private DateTimeOffset _time = DateTimeOffset.MinValue;

        [DataMember]
        [ProtoMember(2)]
        public DateTimeOffset Time { get => _time; set => _time = value; }

        private ushort _samplePeriod;

        [DataMember]
        [ProtoMember(3)]
        public ushort SamplePeriod { get => _samplePeriod; set => _samplePeriod = value; }
      
        /// <summary>
        /// The collections are created up front so a new segment serializes with empty lists;
        /// ToJson and GetXml read them directly, so assigning null through a setter makes those
        /// methods throw NullReferenceException.
        /// </summary>
        private MobileUshortCollection _waveSamples = new MobileUshortCollection();

        [DataMember]
        [ProtoMember(4)]
        public MobileUshortCollection WaveSamples { get => _waveSamples; set => _waveSamples = value; }

        private MobileIndexPairList _unavailableSamples = new MobileIndexPairList();

        [DataMember]
        [ProtoMember(5)]
        public MobileIndexPairList UnavailableSamples { get => _unavailableSamples; set => _unavailableSamples = value; }

        private MobileIndexPairList _invalidSamples = new MobileIndexPairList();

        [DataMember]
        [ProtoMember(6)]
        public MobileIndexPairList InvalidSamples { get => _invalidSamples; set => _invalidSamples = value; }

        /// <summary>
        /// Stored in _pacedPulses but exposed to every serializer and both writers as
        /// PacePulseSamples, with ProtoMember tag 7.
        /// </summary>
        private List<ushort> _pacedPulses = new List<UInt16>();

        [DataMember]
        [ProtoMember(7)]
        public List<ushort> PacePulseSamples { get => _pacedPulses; set => _pacedPulses = value; }

        /// <summary>
        /// Tag 8 follows the other seven; reusing or renumbering any tag here misreads previously
        /// written protobuf data.
        /// </summary>
        private ulong _sequence;

        [DataMember]
        [ProtoMember(8)]
        public ulong Sequence { get => _sequence; set => _sequence = value; }
    }
}
