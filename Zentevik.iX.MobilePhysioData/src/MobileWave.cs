/*
 * Holds one wave metric, its attributes and a list of timed sample segments, and turns it into
 * JSON or XML text. ToJson and GetXml walk the same data in the same order: Id, BasePhysioId, each
 * attribute's fields, then each segment's time, sample period, hex-encoded samples, unavailable
 * and invalid index ranges and pace pulse values, using the shared element-name constants as keys.
 * GetCachedXml builds the XML once under a lock and returns that string on later calls, and
 * ShallowCopy empties the cache on its copy so the copy builds its own.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public partial class MobileWave : IMobileMetric
    {
        /// <summary>
        /// Backing fields start at Guid.Empty, or zero for BasePhysioId, so a wave built without
        /// setting them still serializes and writes those defaults.
        /// </summary>
        private Guid _id = Guid.Empty;

        /// <summary>
        /// ProtoMember tags 1 to 6 identify the fields in protobuf data; renumbering or reusing a
        /// tag makes previously written data load into the wrong property.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id { get => _id; set => _id = value; }

        private uint _basePhysioId;

        [DataMember]
        [ProtoMember(2)]
        public uint BasePhysioId { get => _basePhysioId; set => _basePhysioId = value; }

        public bool IsEqual(IMobileMetric metric)
        {
            return false;
        }

        /// <summary>
        /// Created eagerly so GetAttributes, ToJson and GetXml can enumerate a new wave without a
        /// null check; the WaveAttributes setter can still replace it, including with null, which
        /// makes those enumerations throw.
        /// </summary>
        private MobileWaveAttributeList _waveAttributes = new MobileWaveAttributeList();
        /// <summary>
        /// Returns the same list object as WaveAttributes, not a copy, so changes made through
        /// either are seen by both.
        /// </summary>
        public IEnumerable<IMobileAttribute> GetAttributes () { return WaveAttributes; }


        [DataMember]
        [ProtoMember(3)]
        public MobileWaveAttributeList WaveAttributes { get => _waveAttributes; set => _waveAttributes = value; }


        /// <summary>
        /// Same eager creation as the attribute list; both writers enumerate it directly.
        /// </summary>
        private MobileWaveSegmentList _waveSegments = new MobileWaveSegmentList();

        [DataMember]
        [ProtoMember(4)]
        public MobileWaveSegmentList WaveSegments { get => _waveSegments; set => _waveSegments = value; }
        
        /// <summary>
        /// Carried by the DataContract and protobuf serializers only; neither ToJson nor GetXml
        /// writes AlignedNumericId or SourceDeviceId.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public Guid AlignedNumericId { get; set; } = Guid.Empty;
        
        private Guid _sourceDeviceId = Guid.Empty;

        [DataMember]
        [ProtoMember(6)]
        public Guid SourceDeviceId { get => _sourceDeviceId; set => _sourceDeviceId = value; }

        /// <summary>
        /// MemberwiseClone copies field references, so the copy shares the attribute list, the
        /// segment list and the _lock object with the original; changing a segment through one is
        /// seen by the other.
        /// </summary>
        public MobileWave ShallowCopy()
        {
            MobileWave result = (MobileWave)MemberwiseClone();
            // Emptying the cache makes the copy's first GetCachedXml call build XML from its own
            // state, instead of returning text the original cached before properties on the copy
            // were replaced.
            result._cachedXml = string.Empty;

            return result;
        }

        /// <summary>
        /// Builds a JSON object with the same keys and nesting as GetXml's elements, except that
        /// the attribute and segment arrays sit directly under the singular keys "WaveAttribute"
        /// and "WaveSegment" with no wrapper, and every number and flag is written as a JSON
        /// string.
        /// </summary>
        public string ToJson()
        {
            StringBuilder builder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(builder);

            // Disposing the writer at the end of the using block flushes it; builder is read only
            // after that, so the returned text is complete.
            using (JsonWriter writer = new JsonTextWriter(stringWriter))
            {
                writer.WriteStartObject();

                // Id and BasePhysioId are written first, as strings; a uint's ToString output has
                // no separators or sign, so it does not vary by culture.
                writer.WritePropertyName(MobileWave.IdElement);
                writer.WriteValue(Id.ToString());

                writer.WritePropertyName(MobileWave.BasePhysioIdElement);
                writer.WriteValue(BasePhysioId.ToString());
                writer.WritePropertyName(MobileWave.WaveAttributeElement);
                writer.WriteStartArray();
                foreach (MobileWaveAttribute attribute in WaveAttributes)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(MobileWave.IdElement);
                    writer.WriteValue(attribute.Id.ToString());

                    writer.WritePropertyName(MobileWave.PhysioIdElement);
                    writer.WriteValue(attribute.PhysioId.ToString());

                    writer.WritePropertyName(MobileWave.LabelElement);
                    writer.WriteValue(attribute.Label);

                    writer.WritePropertyName(MobileWave.ColorElement);
                    // ToArgb packs alpha, red, green and blue into one int, and "X" prints it as
                    // uppercase hex without padding: opaque red 0xFFFF0000 gives "FFFF0000", while
                    // a fully transparent green 0x0000FF00 gives just "FF00".
                    writer.WriteValue(attribute.Color.ToArgb().ToString("X"));

                    writer.WritePropertyName(MobileWave.ChannelElement);
                    writer.WriteValue(attribute.Channel.ToString());

                    writer.WritePropertyName(MobileWave.IsSlowWaveElement);
                    // Booleans become the strings "1" and "0" rather than JSON true and false,
                    // matching the XML text.
                    writer.WriteValue(attribute.IsSlowWave ? MobileWave.One : MobileWave.Zero);

                    writer.WritePropertyName(MobileWave.IsDerivedElement);
                    writer.WriteValue(attribute.IsDerived ? MobileWave.One : MobileWave.Zero);

                    writer.WritePropertyName(MobileWave.CalibrationScaledLowerElement);
                    writer.WriteValue(attribute.CalibrationScaledLower.ToString());

                    writer.WritePropertyName(MobileWave.CalibrationScaledUpperElement);
                    writer.WriteValue(attribute.CalibrationScaledUpper.ToString());

                    writer.WritePropertyName(MobileWave.CalibrationAbsLowerElement);
                    writer.WriteValue(attribute.CalibrationAbsLower.ToString());

                    writer.WritePropertyName(MobileWave.CalibrationAbsUpperElement);
                    writer.WriteValue(attribute.CalibrationAbsUpper.ToString());

                    writer.WritePropertyName(MobileWave.CalibrationTypeElement);
                    writer.WriteValue(attribute.CalibrationType.ToString());

                    writer.WritePropertyName(MobileWave.UnitLabelElement);
                    writer.WriteValue(attribute.UnitLabel);

                    writer.WritePropertyName(MobileWave.UnitCodeElement);
                    writer.WriteValue(attribute.UnitCode.ToString());

                    writer.WritePropertyName(MobileWave.ScaleLowerElement);
                    writer.WriteValue(attribute.ScaleLower.ToString());

                    writer.WritePropertyName(MobileWave.ScaleUpperElement);
                    writer.WriteValue(attribute.ScaleUpper.ToString());

                    writer.WritePropertyName(MobileWave.EdgeFrequencyHighElement);
                    writer.WriteValue(attribute.EdgeFrequencyHigh.ToString());

                    writer.WritePropertyName(MobileWave.EdgeFrequencyLowElement);
                    writer.WriteValue(attribute.EdgeFrequencyLow.ToString());

                    writer.WritePropertyName(MobileWave.EcgLeadPlacementElement);
                    writer.WriteValue(attribute.EcgLeadPlacement.ToString());
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WritePropertyName(MobileWave.WaveSegmentElement);
                writer.WriteStartArray();
                // write out the segments
                foreach (MobileWaveSegment segment in WaveSegments)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName(MobileWave.AttributeIdElement);
                    writer.WriteValue(segment.AttributeId.ToString());

                    writer.WritePropertyName(MobileWave.TimeElement);
                    // The custom format with InvariantCulture keeps the text independent of the
                    // machine culture; FFFFFFF drops trailing zero fraction digits and zzz adds
                    // the offset, so 12:00:00.5 at +01:00 ends in T12:00:00.5+01:00.
                    writer.WriteValue(segment.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));

                    writer.WritePropertyName(MobileWave.SamplePeriodElement);
                    writer.WriteValue(segment.SamplePeriod.ToString());

                    string hexString = string.Empty;
                    // An empty sample array leaves hexString as "", so the property is still
                    // written.
                    if (segment.WaveSamples.Samples.Length != 0)
                    {
                        // Two bytes per ushort sample: 250 samples need a 500-byte buffer, and
                        // BlockCopy's count is in bytes, not elements.
                        byte[] bytes = new Byte[segment.WaveSamples.Samples.Length * sizeof(ushort)];
                        // BlockCopy copies raw memory, so each sample's bytes come out in the
                        // machine's byte order; on a little-endian machine samples 0x0102 and
                        // 0x00FF give bytes 02 01 FF 00.
                        Buffer.BlockCopy(segment.WaveSamples.Samples, 0, bytes, 0, bytes.Length);
                        // BitConverter.ToString joins uppercase hex pairs with dashes,
                        // "02-01-FF-00", and removing them yields "0201FF00", four hex characters
                        // per sample.
                        hexString = BitConverter.ToString(bytes).Replace("-", string.Empty);
                    }

                    writer.WritePropertyName(MobileWave.WaveSamplesElement);
                    writer.WriteValue(hexString.ToString());

                    // write out the Unavailable samples
                    writer.WritePropertyName(MobileWave.UnavailableSamplesElement);
                    writer.WriteStartArray();
                    // Each range becomes an object holding a nested SampleRange object with Start
                    // and Stop strings, mirroring the SampleRange element in GetXml; an empty list
                    // gives an empty array.
                    foreach (MobileIndexPair pair in segment.UnavailableSamples)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(MobileWave.SampleRangeElement);
                        writer.WriteStartObject();

                        writer.WritePropertyName(MobileWave.StartElement);
                        writer.WriteValue(pair.Start.ToString());

                        writer.WritePropertyName(MobileWave.StopElement);
                        writer.WriteValue(pair.Stop.ToString());

                        writer.WriteEndObject();

                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();

                    // now do invalids
                    writer.WritePropertyName(MobileWave.InvalidSamplesElement);
                    writer.WriteStartArray();

                    foreach (MobileIndexPair pair in segment.InvalidSamples)
                    {
                        writer.WriteStartObject();

                        writer.WritePropertyName(MobileWave.SampleRangeElement);
                        writer.WriteStartObject();

                        writer.WritePropertyName(MobileWave.StartElement);
                        writer.WriteValue(pair.Start.ToString());

                        writer.WritePropertyName(MobileWave.StopElement);
                        writer.WriteValue(pair.Stop.ToString());

                        writer.WriteEndObject();

                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();

                    // now pace pulses
                    writer.WritePropertyName(MobileWave.PacePulseSamplesElement);

                    writer.WriteStartArray();

                    // Each pace pulse value is wrapped in its own object with a single Sample key,
                    // not written as a bare array entry.
                    foreach (ushort sample in segment.PacePulseSamples)
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName(MobileWave.SampleElement);
                        writer.WriteValue(sample.ToString());

                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }

            return builder.ToString();
        }

        #region Xml
        /// <summary>
        /// Element names shared by GetXml and ToJson, so renaming one changes the key in both
        /// outputs at once, and anything parsing either format must follow.
        /// </summary>
        private const string IdElement = "Id";
        private const string LabelElement = "Label";
        private const string Zero = "0";
        private const string One = "1";
        private const string TimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz";
        private const string WaveElement = "Wave";
        private const string WaveAttributesElement = "WaveAttributes";
        private const string WaveAttributeElement = "WaveAttribute";
        private const string WaveSegmentsElement = "WaveSegments";
        private const string WaveSegmentElement = "WaveSegment";
        private const string SamplePeriodElement = "SamplePeriod";
        private const string ChannelElement = "Channel";
        private const string IsSlowWaveElement = "IsSlowWave";
        private const string IsDerivedElement = "IsDerived";
        private const string CalibrationScaledLowerElement = "CalibrationScaledLower";
        private const string CalibrationScaledUpperElement = "CalibrationScaledUpper";
        private const string CalibrationAbsLowerElement = "CalibrationAbsLower";
        private const string CalibrationAbsUpperElement = "CalibrationAbsUpper";
        private const string CalibrationTypeElement = "CalibrationType";
        private const string ScaleLowerElement = "ScaleLower";
        private const string ScaleUpperElement = "ScaleUpper";
        private const string EdgeFrequencyHighElement = "EdgeFrequencyHigh";
        private const string EdgeFrequencyLowElement = "EdgeFrequencyLow";
        private const string WaveSamplesElement = "WaveSamples";
        private const string SampleElement = "Sample";
        private const string SampleRangeElement = "SampleRange";
        private const string StartElement = "Start";
        private const string StopElement = "Stop";
        private const string InvalidSamplesElement = "InvalidSamples";
        private const string UnavailableSamplesElement = "UnavailableSamples";
        private const string PacePulseSamplesElement = "PacePulseSamples";
        private const string EcgLeadPlacementElement = "EcgLeadPlacement";
        private const string BasePhysioIdElement = "BasePhysioId";
        private const string PhysioIdElement = "PhysioId";
        private const string UnitCodeElement = "UnitCode";
        private const string UnitLabelElement = "UnitLabel";
        private const string HexElement = "X";
        private const string ColorElement = "Color";
        private const string AttributeIdElement = "AttributeId";
        private const string TimeElement = "Time";
        private const string DashElement = "-";


        /// <summary>
        /// Writes a single Wave root whose children follow the same order as ToJson: Id,
        /// BasePhysioId, a WaveAttributes wrapper with one WaveAttribute per attribute, then a
        /// WaveSegments wrapper with one WaveSegment per segment, all values as element text;
        /// declaration and indentation come from settings.
        /// </summary>
        public string GetXml(XmlWriterSettings settings)
        {
            StringBuilder builder = new StringBuilder();
            // The writer must be disposed before builder is read, because leaving the using block
            // flushes any buffered output into it.
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                writer.WriteStartElement(MobileWave.WaveElement);

                writer.WriteElementString(MobileWave.IdElement, Id.ToString());

                // set the BasePhysioId
                writer.WriteElementString(MobileWave.BasePhysioIdElement, BasePhysioId.ToString());

                // write out the attributes
                writer.WriteStartElement(MobileWave.WaveAttributesElement);
                foreach (MobileWaveAttribute attribute in WaveAttributes)
                {
                    writer.WriteStartElement(MobileWave.WaveAttributeElement);

                    writer.WriteElementString(MobileWave.IdElement, attribute.Id.ToString());

                    writer.WriteElementString(MobileWave.PhysioIdElement, attribute.PhysioId.ToString());

                    writer.WriteElementString(MobileWave.LabelElement, attribute.Label);

                    // Same unpadded uppercase ARGB hex as ToJson, for example "FFFF0000" for
                    // opaque red.
                    writer.WriteElementString(MobileWave.ColorElement, attribute.Color.ToArgb().ToString("X"));

                    writer.WriteElementString(MobileWave.ChannelElement, attribute.Channel.ToString());

                    writer.WriteElementString(MobileWave.IsSlowWaveElement, attribute.IsSlowWave ? MobileWave.One : MobileWave.Zero);

                    writer.WriteElementString(MobileWave.IsDerivedElement, attribute.IsDerived ? MobileWave.One : MobileWave.Zero);

                    writer.WriteElementString(MobileWave.CalibrationScaledLowerElement, attribute.CalibrationScaledLower.ToString());

                    writer.WriteElementString(MobileWave.CalibrationScaledUpperElement, attribute.CalibrationScaledUpper.ToString());

                    // InvariantCulture fixes the decimal separator for these absolute calibration
                    // bounds, so 0.5 stays "0.5" rather than "0,5" on a machine whose culture uses
                    // a comma.
                    writer.WriteElementString(MobileWave.CalibrationAbsLowerElement, attribute.CalibrationAbsLower.ToString(CultureInfo.InvariantCulture));

                    writer.WriteElementString(MobileWave.CalibrationAbsUpperElement, attribute.CalibrationAbsUpper.ToString(CultureInfo.InvariantCulture));

                    // Casting to short writes the value's number rather than any name, so readers
                    // must parse this element back as a number.
                    writer.WriteElementString(MobileWave.CalibrationTypeElement, ((short)attribute.CalibrationType).ToString());

                    writer.WriteElementString(MobileWave.UnitLabelElement, attribute.UnitLabel);

                    writer.WriteElementString(MobileWave.UnitCodeElement, attribute.UnitCode.ToString());

                    writer.WriteElementString(MobileWave.ScaleLowerElement, attribute.ScaleLower.ToString());

                    writer.WriteElementString(MobileWave.ScaleUpperElement, attribute.ScaleUpper.ToString());

                    // Edge frequencies also use InvariantCulture, for the same separator reason.
                    writer.WriteElementString(MobileWave.EdgeFrequencyHighElement, attribute.EdgeFrequencyHigh.ToString(CultureInfo.InvariantCulture));

                    writer.WriteElementString(MobileWave.EdgeFrequencyLowElement, attribute.EdgeFrequencyLow.ToString(CultureInfo.InvariantCulture));

                    // Written as a number through the short cast, like CalibrationType.
                    writer.WriteElementString(MobileWave.EcgLeadPlacementElement, ((short)attribute.EcgLeadPlacement).ToString());

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement(MobileWave.WaveSegmentsElement);
                // write out the segments
                foreach (MobileWaveSegment segment in WaveSegments)
                {
                    writer.WriteStartElement(MobileWave.WaveSegmentElement);

                    writer.WriteElementString(MobileWave.AttributeIdElement, segment.AttributeId.ToString());
                    // Uses the same TimeFormat and InvariantCulture as ToJson, so both outputs
                    // carry identical time text.
                    writer.WriteElementString(MobileWave.TimeElement, segment.Time.ToString(TimeFormat, CultureInfo.InvariantCulture));
                    writer.WriteElementString(MobileWave.SamplePeriodElement, segment.SamplePeriod.ToString());
                    string hexString = string.Empty;
                    // Samples are hex-encoded exactly as in ToJson: raw bytes in machine order,
                    // four hex digits per ushort, and an empty array gives an empty WaveSamples
                    // element.
                    if (segment.WaveSamples.Samples.Length != 0)
                    {
                        byte[] bytes = new Byte[segment.WaveSamples.Samples.Length * sizeof(ushort)];
                        Buffer.BlockCopy(segment.WaveSamples.Samples, 0, bytes, 0, bytes.Length);
                        hexString = BitConverter.ToString(bytes).Replace("-", string.Empty);
                    }
                    writer.WriteElementString(MobileWave.WaveSamplesElement, hexString.ToString());

                    // write out the Unavailable samples
                    writer.WriteStartElement(MobileWave.UnavailableSamplesElement);
                    // Each index range is a SampleRange element with Start and Stop children; an
                    // empty list still writes an empty UnavailableSamples element.
                    foreach (MobileIndexPair pair in segment.UnavailableSamples)
                    {
                        writer.WriteStartElement(MobileWave.SampleRangeElement);
                        writer.WriteElementString(MobileWave.StartElement, pair.Start.ToString());
                        writer.WriteElementString(MobileWave.StopElement, pair.Stop.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    // now do invalids
                    writer.WriteStartElement(MobileWave.InvalidSamplesElement);
                    foreach (MobileIndexPair pair in segment.InvalidSamples)
                    {
                        writer.WriteStartElement(MobileWave.SampleRangeElement);
                        writer.WriteElementString(MobileWave.StartElement, pair.Start.ToString());
                        writer.WriteElementString(MobileWave.StopElement, pair.Stop.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    // now pace pulses
                    writer.WriteStartElement(MobileWave.PacePulseSamplesElement);
                    // Pace pulses are a flat run of Sample elements inside PacePulseSamples.
                    foreach (ushort sample in segment.PacePulseSamples)
                    {
                        writer.WriteElementString(MobileWave.SampleElement, sample.ToString());
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                // Closes the Wave root opened first; every start element above has exactly one
                // matching end.
                writer.WriteEndElement();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Holds the XML from the first GetCachedXml call, and empty means not built yet; when a
        /// serializer skips field initializers this arrives null, which the IsNullOrEmpty check
        /// also treats as not built.
        /// </summary>
        private string _cachedXml = string.Empty;
        /// <summary>
        /// ShallowCopy shares this object, so cache access on a wave and on its copies is
        /// serialized on one lock.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Deserialization skips field initializers, so the lock object is created here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            _lock = new object();
        }

        /// <summary>
        /// Builds XML only while the cache is empty, then returns the stored string; settings
        /// passed on later calls are ignored, and changes made to the wave after the first call do
        /// not appear until a ShallowCopy starts a fresh cache.
        /// </summary>
        public string GetCachedXml(XmlWriterSettings settings)
        {
            // Locking makes concurrent first calls build the XML once; without it two threads
            // could both see an empty cache and both run GetXml.
            lock (_lock)
            {
                if (string.IsNullOrEmpty(_cachedXml))
                {
                    _cachedXml = GetXml(settings);
                }
                return _cachedXml;
            }
        }
        #endregion
    }
}
