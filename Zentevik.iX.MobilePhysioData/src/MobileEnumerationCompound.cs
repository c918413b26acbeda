namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// An MobileEnumerationCompound object contains enumerationAttribute specific values
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileEnumerationCompound
    {
        /// <summary>
        /// Gets or sets the id of the attribute this compound belongs to.
        /// </summary>
        /// <value>The id of the associated attribute.</value>
        [DataMember]
        [ProtoMember(1)]
        public Guid AttributeId
        {
            get { return _attributeId; }
            set { _attributeId = value; }
        }

        /// <summary>
        /// Gets or sets the time of the compound data point.
        /// </summary>
        /// <value>Time portion of the compound data.</value>
        [DataMember]
        [ProtoMember(2)]
        public DateTimeOffset Time
        {
            get { return this._time; }
            set { this._time = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this compound is aperiodic.
        /// </summary>
        /// <value>Value indicating if this compound is aperiodic.</value>
        [DataMember]
        [ProtoMember(3)]
        public bool IsAperiodic
        {
            get { return this._isAperiodic; }
            set { this._isAperiodic = value; }
        }

        /// <summary>
        /// Gets or sets the Graphical Score (GS) of the MobileEnumerationCompound object.
        /// </summary>
        /// <value>The Graphical Score of the object</value>
        [DataMember]
        [ProtoMember(4)]
        public ushort Score
        {
            get { return this._score; }
            set { this._score = value; }
        }

        /// <summary>
        /// Gets or sets the Color Of Graphical Score.
        /// </summary>
        /// <value>The color of the Graphical Score</value>
        [DataMember]
        [ProtoMember(5)]
        public int ScoreColor
        {
            get { return this._scoreColor; }
            set { this._scoreColor = value; }
        }

        /// <summary>
        /// Gets or sets the enumeration values of the MobileEnumerationCompound object.
        /// </summary>
        /// <value>The enumeration values.</value>
        [DataMember]
        [ProtoMember(6)]
        public MobileEnumerationValueList EnumerationValues
        {
            get { return this._enumerationValues; }
            set { this._enumerationValues = value; }
        }

        /// <summary>
        /// Gets or sets the data point number.
        /// </summary>
        /// <value>The sequence number of the data point.</value>
        [DataMember]
        [ProtoMember(7)]
        public ulong Sequence
        {
            get { return this._sequence; }
            set { this._sequence = value; }
        }

        #region Public Methods
        #region public methods

        /// <summary>
        /// Compares the shallow contents for equality
        /// </summary>
        /// <param name="enumerationCompound">The object  model to compare to</param>
        /// <returns>true if the models are equal, false otherwise</returns>
        public bool IsEqual(MobileEnumerationCompound enumerationCompound)
        {
            if (enumerationCompound.IsAperiodic.Equals(IsAperiodic))
            {
                // Time and Sequence are checked only when the compound is aperiodic, so periodic
                // compounds match regardless of when they were taken. The flags are already known
                // to be equal at this point, so testing the argument's flag is enough.
                if (!enumerationCompound.IsAperiodic || (enumerationCompound.Time.Equals(Time) && enumerationCompound.Sequence.Equals(Sequence)))
                {
                    if (enumerationCompound.Score.Equals(Score))
                    {
                        if (enumerationCompound.ScoreColor.Equals(ScoreColor))
                        {
                            // Values are compared by position, so the same values in a different
                            // order are not equal. A null list on either side throws here.
                            if (enumerationCompound.EnumerationValues.Count.Equals(EnumerationValues.Count))
                            {
                                bool isEqual = true;

                                for (int index = 0; index < EnumerationValues.Count; index++)
                                {
                                    // The element comparison is called on the argument's element
                                    // and given this object's element, so a null element on the
                                    // argument's side throws.
                                    if (!enumerationCompound.EnumerationValues[index].IsEqual(EnumerationValues[index]))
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

            return false;
        }

        #endregion

        #endregion

        #region Private Member Variables

        /// <summary>
        /// MinValue is the default until a time is assigned. For periodic compounds this default
        /// does not affect equality.
        /// </summary>
        private DateTimeOffset _time = System.DateTimeOffset.MinValue;
        private bool _isAperiodic;
        private Guid _attributeId = Guid.Empty;
        private ulong _sequence;
        private ushort _score;
        private int _scoreColor;
        /// <summary>
        /// Starts empty so Count and indexing in IsEqual work without a null check.
        /// </summary>
        private MobileEnumerationValueList _enumerationValues = new MobileEnumerationValueList();

        #endregion
    }
}
