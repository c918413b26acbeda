namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Drawing;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Represents a numeric attribute in the mobile platform
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileNumericAttribute : IMobileAttribute
    {
        /// <summary>
        /// Gets or sets the id associated with the attribute.
        /// </summary>
        /// <value>THe id associated with the attribute</value>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets the physioId of this attribute.
        /// </summary>
        /// <value>THe physioId associated with the attribute</value>
        [DataMember]
        [ProtoMember(2)]
        public uint PhysioId
        {
            get { return this._physioId; }
            set { this._physioId = value; }
        }

        /// <summary>
        /// Gets or sets the label associated with the physioId of the attribute.
        /// </summary>
        /// <value>THe label associated with the PhysioId</value>
        [DataMember]
        [ProtoMember(3)]
        public string Label
        {
            get { return this._label; }
            set { this._label = value; }
        }

        /// <summary>
        /// Determines if the underlying physioId is equal 
        /// </summary>
        /// <param name="attribute">attribute to compare</param>
        /// <returns>true if the physioIds are the same, false otherwise.</returns>
        public bool IsEqual(IMobileAttribute attribute)
        {
            // Requires the exact same runtime type, so other attribute kinds are never equal. A
            // null argument throws.
            if (attribute.GetType() != this.GetType())
            {
                return false;
            }

            MobileNumericAttribute otherNumericAttribute = (MobileNumericAttribute)attribute;

            // Id and NumericLimits are not compared, so attributes with different ids or limits
            // but the same display fields are equal.
            if (otherNumericAttribute.PhysioId.Equals(PhysioId))
            {
                // Equals is called on the argument's strings, so a null Label or UnitLabel on the
                // argument throws.
                if (otherNumericAttribute.Label.Equals(Label))
                {
                    if (otherNumericAttribute.UnitLabel.Equals(UnitLabel))
                    {
                        // Color equality also compares how the color was made, so a named color
                        // does not equal the same ARGB value built with FromArgb.
                        if (otherNumericAttribute.Color.Equals(Color))
                        {
                            if (otherNumericAttribute.Scale.Equals(Scale))
                            {
                                if (otherNumericAttribute.MaxValues.Equals(MaxValues))
                                {
                                    if (otherNumericAttribute.IsManual.Equals(IsManual))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the maximum number of values of the numericAttribute stored in the object model.
        /// </summary>
        /// <value>the maximum number of values of the numeric</value>
        [DataMember]
        [ProtoMember(4)]
        public short MaxValues
        {
            get { return this._maxValues; }
            set { this._maxValues = value; }
        }

        /// <summary>
        /// Gets or sets the list of limits for this NumericAttribute
        /// </summary>
        /// <value>A list of MobileNumericLimit</value>
        [DataMember]
        [ProtoMember(5)]
        public MobileNumericLimitList NumericLimits
        {
            get { return this._numericLimits; }
            set { this._numericLimits = value; }
        }

        /// <summary>
        /// Gets or sets the unit label of the numericAttribute.
        /// </summary>
        /// <value>the unit label associated with the physioId and numeric.</value>
        [DataMember]
        [ProtoMember(6)]
        public string UnitLabel
        {
            get { return this._unitLabel; }
            set { this._unitLabel = value; }
        }

        /// <summary>
        /// Gets or sets the color of the attribute.
        /// </summary>
        /// <value>THe color of the attribute.</value>
        [DataMember]
        [ProtoMember(7)]
        public Color Color
        {
            get { return this._color; }
            set { this._color = value; }
        }

        /// <summary>
        /// Gets or sets whether this NumericAttribute is manually entered.
        /// </summary>
        /// <value>Whether or not this attribute is manually entered</value>
        [DataMember]
        [ProtoMember(8)]
        public bool IsManual
        {
            get { return this._isManual; }
            set { this._isManual = value; }
        }

        /// <summary>
        /// Gets or sets the scale factor associated with the data point.
        /// </summary>
        /// <value>The scale factor associated with this object.</value>
        [DataMember]
        [ProtoMember(9)]
        public ushort Scale
        {
            get { return this._scale; }
            set { this._scale = value; }
        }
        #region Private Members
        private Guid _id = Guid.Empty;
        private uint _physioId;
        /// <summary>
        /// Defaults to keeping one value, the latest.
        /// </summary>
        private short _maxValues = 1;
        private string _label = string.Empty;
        private string _unitLabel = string.Empty;
        /// <summary>
        /// The default Color is Empty. It is serialized as ARGB 0, which is written as "0" in the
        /// exports.
        /// </summary>
        private System.Drawing.Color _color;
        private bool _isManual;
        private ushort _scale;

        /// <summary>
        /// Starts empty so the exports can enumerate the limits without a null check.
        /// </summary>
        private MobileNumericLimitList _numericLimits = new MobileNumericLimitList();

        #endregion
    }
}
