namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile composite.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileComposite
    {
        #region Fields

        Guid _id = Guid.Empty;
        DateTimeOffset _timeStamp = DateTimeOffset.MinValue;
        uint _physioId;
        uint _basePhysioId;
        string _label = string.Empty;
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the uniquely identifying identifier of the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets the timestamp of the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public DateTimeOffset TimeStamp
        {
            get => _timeStamp;
            set => _timeStamp = value;
        }

        /// <summary>
        /// Gets or sets the physio id of the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public uint PhysioId
        {
            get => _physioId;
            set => _physioId = value;
        }

        /// <summary>
        /// Gets or sets the base physio id of the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public uint BasePhysioId
        {
            get => _basePhysioId;
            set => _basePhysioId = value;
        }

        /// <summary>
        /// Gets or sets a label for the mobile composite.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        public string Label
        {
            get => _label;
            set => _label = value;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile composite is equal to current mobile composite.
        /// </summary>
        /// <param name="composite">An object to compare with this object.</param>
        /// <returns>Returns true if the specified mobile composite is equal to the current mobile composite, otherwise false.</returns>
        public bool IsEqual(MobileComposite composite)
        {
            // Nested checks stop at the first field that differs. TimeStamp uses
            // DateTimeOffset.Equals, which compares the instant only, so the same moment in
            // different offsets counts as equal. A null Label on the argument throws.
            if (composite.Id.Equals(Id))
            {
                if (composite.TimeStamp.Equals(TimeStamp))
                {
                    if (composite.PhysioId.Equals(PhysioId))
                    {
                        if (composite.BasePhysioId.Equals(BasePhysioId))
                        {
                            return composite.Label.Equals(Label);
                        }
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
