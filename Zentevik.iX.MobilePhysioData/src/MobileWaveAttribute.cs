/*
 * Holds the settings for one channel of a wave: its identity, label, channel number, color,
 * display scale, calibration bounds and type, edge frequencies, unit, source device, ECG lead
 * placement and filter type. Each property is both a DataMember and a ProtoMember with a fixed tag
 * from 1 to 21, so the same object can go through data contract or protobuf serialization. IsEqual
 * compares all twenty content properties one by one, so it answers whether two attributes describe
 * the same channel setup.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Runtime.Serialization;
using ProtoBuf;

namespace Zentevik.iX.MobilePhysioData
{
    /// <summary>
    /// Describes one channel of a wave, and segments refer to it by Id.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    public class MobileWaveAttribute : IMobileAttribute
    {
        /// <summary>
        /// Starts as Guid.Empty. Because IsEqual ignores it, matching attributes by Id and matching
        /// them by content can give different answers.
        /// </summary>
        private Guid _id = Guid.Empty;

        /// <summary>
        /// Protobuf readers match fields by these tag numbers, so changing a tag breaks reading
        /// data that was already serialized.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id { get => _id; set => _id = value; }

        private uint _physioId;

        [DataMember]
        [ProtoMember(2)]
        public uint PhysioId { get => _physioId; set => _physioId = value; }

        /// <summary>
        /// Starts empty rather than null, because IsEqual calls Equals on the argument's Label and
        /// would throw if that Label were null; UnitLabel follows the same rule.
        /// </summary>
        private string _label = string.Empty;

        [DataMember]
        [ProtoMember(3)]
        public string Label { get => _label; set => _label = value; }

        /// <summary>
        /// Id is left out of the comparison, so two attributes with different Ids but the same
        /// settings count as equal.
        /// </summary>
        public bool IsEqual(IMobileAttribute attribute)
        {
            // An attribute of a different concrete type is never equal, even when it shares Id,
            // PhysioId and Label.
            if (attribute.GetType() != this.GetType()) return false;
            // This cast cannot fail, because the exact type was matched above. A null argument has
            // already thrown at GetType before this line.
            MobileWaveAttribute waveAttribute = (MobileWaveAttribute)attribute;

            // Equals on float treats NaN as equal to NaN, so two unset edge frequencies or
            // calibration bounds compare as equal.
            return waveAttribute.PhysioId.Equals(PhysioId) &&
                   waveAttribute.Label.Equals(Label) &&
                   waveAttribute.CalibrationAbsLower.Equals(CalibrationAbsLower) &&
                   waveAttribute.CalibrationAbsUpper.Equals(CalibrationAbsUpper) &&
                   waveAttribute.CalibrationScaledLower.Equals(CalibrationScaledLower) &&
                   waveAttribute.CalibrationScaledUpper.Equals(CalibrationScaledUpper) &&
                   waveAttribute.CalibrationType.Equals(CalibrationType) &&
                   waveAttribute.Channel.Equals(Channel) &&
                   waveAttribute.Color.Equals(Color) &&
                   waveAttribute.EcgLeadPlacement.Equals(EcgLeadPlacement) &&
                   waveAttribute.EdgeFrequencyLow.Equals(EdgeFrequencyLow) &&
                   waveAttribute.EdgeFrequencyHigh.Equals(EdgeFrequencyHigh) &&
                   waveAttribute.IsDerived.Equals(IsDerived) &&
                   waveAttribute.IsSlowWave.Equals(IsSlowWave) &&
                   waveAttribute.ScaleLower.Equals(ScaleLower) &&
                   waveAttribute.ScaleUpper.Equals(ScaleUpper) &&
                   waveAttribute.UnitCode.Equals(UnitCode) &&
                   waveAttribute.UnitLabel.Equals(UnitLabel) &&
                   waveAttribute.SourceDeviceId.Equals(SourceDeviceId) &&
                   string.Equals(waveAttribute.FilterType, FilterType);
        }

        private ushort _channel;

        [DataMember]
        [ProtoMember(4)]
        public ushort Channel { get => _channel; set => _channel = value; }

        private bool _isSlowWave;

        [DataMember]
        [ProtoMember(5)]
        public bool IsSlowWave { get => _isSlowWave; set => _isSlowWave = value; }

        private bool _isDerived;

        [DataMember]
        [ProtoMember(6)]
        public bool IsDerived { get => _isDerived; set => _isDerived = value; }

        /// <summary>
        /// Color.Equals from System.Drawing also compares how the color was created. A named color
        /// and the same ARGB value made with FromArgb therefore make IsEqual return false.
        /// </summary>
        private Color _color;

        [DataMember]
        [ProtoMember(7)]
        public Color Color { get => _color; set => _color = value; }

        /// <summary>
        /// NaN marks an edge frequency that was never set, so 0 stays a valid value.
        /// </summary>
        private float _edgeFrequencyLow = float.NaN;

        [DataMember]
        [ProtoMember(8)]
        public float EdgeFrequencyLow { get => _edgeFrequencyLow; set => _edgeFrequencyLow = value; }

        private float _edgeFrequencyHigh = float.NaN;

        [DataMember]
        [ProtoMember(9)]
        public float EdgeFrequencyHigh { get => _edgeFrequencyHigh; set => _edgeFrequencyHigh = value; }

        private ushort _scaleLower;

        [DataMember]
        [ProtoMember(10)]
        public ushort ScaleLower { get => _scaleLower; set => _scaleLower = value; }

        private ushort _scaleUpper;

        [DataMember]
        [ProtoMember(11)]
        public ushort ScaleUpper { get => _scaleUpper; set => _scaleUpper = value; }

        private ushort _calibrationScaledLower;

        [DataMember]
        [ProtoMember(12)]
        public ushort CalibrationScaledLower { get => _calibrationScaledLower; set => _calibrationScaledLower = value; }

        private ushort _calibrationScaledUpper;

        [DataMember]
        [ProtoMember(13)]
        public ushort CalibrationScaledUpper { get => _calibrationScaledUpper; set => _calibrationScaledUpper = value; }
        
        /// <summary>
        /// NaN marks a calibration bound that was never set.
        /// </summary>
        private float _calibrationAbsLower = float.NaN;

        [DataMember]
        [ProtoMember(14)]
        public float CalibrationAbsLower { get => _calibrationAbsLower; set => _calibrationAbsLower = value; }

        private float _calibrationAbsUpper = float.NaN;

        [DataMember]
        [ProtoMember(15)]
        public float CalibrationAbsUpper { get => _calibrationAbsUpper; set => _calibrationAbsUpper = value; }

        /// <summary>
        /// No initializer, so a new attribute gets the zero value Bar rather than Unknown (-1).
        /// </summary>
        private MobileCalibrationTypes _calibrationType;

        [DataMember]
        [ProtoMember(16)]
        public MobileCalibrationTypes CalibrationType { get => _calibrationType; set => _calibrationType = value; }

        private string _unitLabel = string.Empty;

        [DataMember]
        [ProtoMember(17)]
        public string UnitLabel { get => _unitLabel; set => _unitLabel = value; }

        private uint _unitCode;

        [DataMember]
        [ProtoMember(18)]
        public uint UnitCode { get => _unitCode; set => _unitCode = value; }
        
        /// <summary>
        /// Part of the IsEqual comparison, so identical settings reported by two different devices
        /// count as different.
        /// </summary>
        private Guid _sourceDeviceId = Guid.Empty;

        [DataMember]
        [ProtoMember(19)]
        public Guid SourceDeviceId { get => _sourceDeviceId; set => _sourceDeviceId = value; }

        /// <summary>
        /// Set to Unknown explicitly, unlike CalibrationType, which falls back to its zero value.
        /// </summary>
        private MobileEcgLeadPlacements _ecgLeadPlacement = MobileEcgLeadPlacements.Unknown;

        [DataMember]
        [ProtoMember(20)]
        public MobileEcgLeadPlacements EcgLeadPlacement { get => _ecgLeadPlacement; set => _ecgLeadPlacement = value; }
        
        /// <summary>
        /// IsEqual compares this with the static string.Equals, so a null on either side does not
        /// throw, and two nulls count as equal.
        /// </summary>
        [DataMember]
        [ProtoMember(21)]
        public string FilterType { get; set; } = string.Empty;
    }
}
