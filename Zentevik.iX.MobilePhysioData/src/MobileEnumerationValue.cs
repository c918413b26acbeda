namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// An MobileEnumerationValue is a subset of the full EnumerationValue model
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileEnumerationValue
    {
        /// <summary>
        /// Gets or sets the Value of the enumeration value
        /// </summary>
        /// <value>The Value of the enumeration value</value>
        [DataMember]
        [ProtoMember(2)]
        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        /// <summary>
        /// Gets or sets the description of the EnumerationValue 
        /// </summary>
        /// <value>the description of the EnumerationValue </value>
        [DataMember]
        [ProtoMember(4)]
        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        /// <summary>
        ///  Gets or sets the image associated with this EnumerationValue.
        /// </summary>
        /// <value>the image associated with this enumeration value</value>
        [DataMember]
        [ProtoMember(3)]
        public string Image
        {
            get { return this._image; }
            set { this._image = value; }
        }

        /// <summary>
        /// Gets or sets the unitCode for this enumeration value
        /// </summary>
        /// <value>the unit code for this enumeration value as a uint.</value>
        [DataMember]
        [ProtoMember(5)]
        public uint UnitCode
        {
            get { return this._unitCode; }
            set { this._unitCode = value; }
        }

        /// <summary>
        /// Gets or sets the categoryIndex for this enumeration value
        /// </summary>
        /// <value>the category of this enumeration value</value>
        [DataMember]
        [ProtoMember(6)]
        public ushort CategoryIndex
        {
            get { return this._categoryIndex; }
            set { this._categoryIndex = value; }
        }

        /// <summary>
        /// Gets or sets the MobileValidityTypes of the enumeration value
        /// </summary>
        /// <value>Enum indicating the validity of the enumeration value</value>
        [DataMember]
        [ProtoMember(7)]
        public MobileValidityTypes Validity
        {
            get { return this._validity; }
            set { this._validity = value; }
        }

        /// <summary>
        /// Gets or sets the physioId 
        /// </summary>
        /// <value>The physioId of the enumeration value</value>
        [DataMember]
        [ProtoMember(1)]
        public uint PhysioId
        {
            get { return this._physioId; }
            set { this._physioId = value; }
        }

        /// <summary>
        /// Gets or sets value indicating whether or not the enumeration value is ongoing.
        /// </summary>
        /// <value>true if the value is ongoing, false otherwise.</value>
        [DataMember]
        [ProtoMember(8)]
        public bool IsOngoing
        {
            get { return this._isOngoing; }
            set { this._isOngoing = value; }
        }

        /// <summary>
        /// Determines if this MobileEnumerationValue is equal to the one passed
        /// </summary>
        /// <param name="enumerationValue">The object model to compare to</param>
        /// <returns>true if the models are equal, false otherwise</returns>
        public bool IsEqual(MobileEnumerationValue enumerationValue)
        {
            // CategoryIndex is not compared, so values that differ only in category are equal.
            if (enumerationValue.PhysioId.Equals(PhysioId))
            {
                // Equals is called on the argument's strings, so a null Value, Image or
                // Description on the argument throws. The fields default to empty strings to avoid
                // this.
                if (enumerationValue.Value.Equals(Value))
                {
                    if (enumerationValue.Image.Equals(Image))
                    {
                        if (enumerationValue.Description.Equals(Description))
                        {
                            if (enumerationValue.UnitCode.Equals(UnitCode))
                            {
                                if (enumerationValue.Validity.Equals(Validity))
                                {
                                    if (enumerationValue.IsOngoing.Equals(IsOngoing))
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

        #region Private Members
        private uint _physioId;
        private string _value = string.Empty;
        private string _description = string.Empty;
        private string _image = string.Empty;
        private uint _unitCode;
        /// <summary>
        /// Unknown is the validity until one is set, so an unset value never compares equal to a
        /// valid one.
        /// </summary>
        private MobileValidityTypes _validity = MobileValidityTypes.Unknown;
        private bool _isOngoing;
        private ushort _categoryIndex;        

        #endregion
    }
}
