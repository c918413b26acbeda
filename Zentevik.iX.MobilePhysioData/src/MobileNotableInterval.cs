namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Represents an notable interval in the mobile platform
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileNotableInterval
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the associated Id
        /// </summary>
        /// <value>the associated Id</value>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id { get; set; } = Guid.Empty;

        /// <summary>
        /// Gets or sets the sequence number
        /// </summary>
        /// <value>the sequence number.</value>
        [DataMember]
        [ProtoMember(2)]
        public ulong Sequence { get; set; }
        
        /// <summary>
        /// Gets or sets the associated Comment
        /// </summary>
        /// <value>the associated Comment</value>
        [DataMember]
        [ProtoMember(3)]
        public  string Comment { get; set; }=string.Empty;

        /// <summary>
        /// Gets or sets the associated label
        /// </summary>
        /// <value>the associated label</value>
        [DataMember]
        [ProtoMember(4)]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether to this interval is discarded.
        /// </summary>
        /// <value>the value indicating if it is discarded.</value>
        [DataMember]
        [ProtoMember(5)]
        public bool IsDiscarded { get; set; } = false;

        /// <summary>
        /// Gets a value indicating the measurement
        /// </summary>
        /// <value>Gets or the measurement.</value>
        [DataMember]
        [ProtoMember(6)]
        public MobileCaliperMeasurementList CaliperMeasurements { get; set; } = new MobileCaliperMeasurementList();

        /// <summary>
        /// Determines if this MobileNotableInterval is equal to the one passed
        /// </summary>
        /// <param name="mobileNotableInterval">The object model to compare to</param>
        /// <returns>true if the models are equal, false otherwise</returns>
        public bool IsEqual(MobileNotableInterval mobileNotableInterval)
        {
            // Every scalar field must match before the measurements are compared pairwise by
            // position. A null Label or Comment on the argument throws.
            if (mobileNotableInterval.Id.Equals(Id))
            {
                if (mobileNotableInterval.Label.Equals(Label))
                {
                    if (mobileNotableInterval.Comment.Equals(Comment))
                    {
                        if (mobileNotableInterval.Sequence.Equals(Sequence))
                        {
                            if (mobileNotableInterval.IsDiscarded.Equals(IsDiscarded))
                            {
                                // Measurements in a different order, or of a different count, make
                                // the intervals unequal.
                                if (this.CaliperMeasurements.Count == mobileNotableInterval.CaliperMeasurements.Count)
                                {
                                    bool isEqual = true;

                                    for (int index = 0; index < this.CaliperMeasurements.Count; index++)
                                    {
                                        if (!mobileNotableInterval.CaliperMeasurements[index].IsEqual(
                                                this.CaliperMeasurements[index]))
                                        {
                                            isEqual = false;
                                            break;
                                        }
                                    }

                                    return isEqual;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
