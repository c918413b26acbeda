namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile caliper measurement.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileCaliperMeasurement
    {
        #region Properties

        /// <summary>
        /// Gets or sets the mobile caliper measurement type.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public MobileCaliperMeasurementTypes CaliperMeasurementType { get; set; } = MobileCaliperMeasurementTypes.Unknown;

        /// <summary>
        /// Gets or sets the duration of the mobile caliper measurement.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public double CaliperDuration { get; set; } = double.MinValue;

        /// <summary>
        /// Gets or sets the start sequence of the mobile caliper measurement.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public ulong StartSequence { get; set; }

        /// <summary>
        /// Gets or sets the end sequence of the mobile caliper measurement.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public ulong EndSequence { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile caliper measurement is equal to current mobile caliper measurement.
        /// </summary>
        /// <param name="mobileCaliperMeasurement">An object to compare with this object.</param>
        /// <returns>Returns true if the specified mobile caliper measurement is equal to the current mobile caliper measurement, otherwise false.</returns>
        public bool IsEqual(MobileCaliperMeasurement mobileCaliperMeasurement)
        {
            // CaliperDuration uses double.Equals, which matches exact values only; it also treats
            // NaN as equal to NaN. A null argument throws.
            if (mobileCaliperMeasurement.CaliperMeasurementType.Equals(CaliperMeasurementType)
                && mobileCaliperMeasurement.CaliperDuration.Equals(CaliperDuration)
                && mobileCaliperMeasurement.StartSequence.Equals(StartSequence)
                && mobileCaliperMeasurement.EndSequence.Equals(EndSequence))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
