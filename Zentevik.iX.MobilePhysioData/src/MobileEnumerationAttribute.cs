namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Represents an enumeration attribute in the mobile platform
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileEnumerationAttribute : IMobileAttribute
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
            // Only an exact runtime type match counts, so a subclass is never equal to this type.
            // The cast below relies on this check. A null argument throws here rather than
            // returning false.
            if (attribute.GetType() != this.GetType())
            {
                return false;
            }

            MobileEnumerationAttribute otherEnumerationAttribute = (MobileEnumerationAttribute)attribute;

            // Every compared field must match. Id and VisualGridList are not compared, so two
            // attributes with different ids but the same display data are equal.
            if (otherEnumerationAttribute.PhysioId.Equals(PhysioId))
            {
                // String Equals is called on the other object's value, so a null Label or
                // UnitLabel on the argument throws, while a null on this side only yields false.
                if (otherEnumerationAttribute.Label.Equals(Label))
                {
                    if (otherEnumerationAttribute.UnitLabel.Equals(UnitLabel))
                    {
                        // Color equality compares the value and also how the color was made, so a
                        // named color and the same ARGB value built with FromArgb are not equal.
                        if (otherEnumerationAttribute.Color.Equals(Color))
                        {
                            if (otherEnumerationAttribute.IsManual.Equals(IsManual))
                            {
                                if (otherEnumerationAttribute.ValuePhysioId.Equals(ValuePhysioId))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets or sets the unit label of the enumerationAttribute.
        /// </summary>
        /// <value>the unit label associated with the physioId.</value>
        [DataMember]
        [ProtoMember(4)]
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
        [ProtoMember(5)]
        public Color Color
        {
            get { return this._color; }
            set { this._color = value; }
        }

        /// <summary>
        /// Gets or sets whether this EnumerationAttribute is manually entered.
        /// </summary>
        /// <value>Whether or not this attribute is manually entered</value>
        [DataMember]
        [ProtoMember(6)]
        public bool IsManual
        {
            get { return this._isManual; }
            set { this._isManual = value; }
        }

        /// <summary>
        /// Gets or sets the physioId of the underlying enumeration value being annotated.
        /// </summary>
        /// <value>The value's physioId</value>
        [DataMember]
        [ProtoMember(7)]
        public uint ValuePhysioId
        {
            get { return this._valuePhysioId; }
            set { this._valuePhysioId = value; }
        }

        /// <summary>
        /// Gets or sets the annotation visual grid entries describing the color coding scheme for this attribute.
        /// </summary>
        /// <value>A list of annotation visual grid  entries.</value>
        [DataMember]
        [ProtoMember(8)]
        public List<MobileVisualGridEntry> VisualGridList
        {
            get { return this._visualGridList; }
            set { this._visualGridList = value; }
        }

        #region Private Members
        
        private uint _physioId;
        /// <summary>
        /// An Empty id is the default until one is assigned.
        /// </summary>
        private System.Guid _id = Guid.Empty;
        private string _label = string.Empty;
        private System.Drawing.Color _color;
        private string _unitLabel = string.Empty;
        private bool _isManual;
        private uint _valuePhysioId;

        /// <summary>
        /// Starts as an empty list so readers can enumerate without a null check, unless a setter
        /// or deserializer replaces it with null.
        /// </summary>
        private List<MobileVisualGridEntry> _visualGridList = new List<MobileVisualGridEntry>();

        #endregion
    }
}
