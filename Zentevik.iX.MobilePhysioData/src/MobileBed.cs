namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile bed.
    /// <para /> BedLabel = This is the bed label as configured for the hospital network.
    /// This uses different naming convention and can therefore be longer than in three character used for Mobile.
    /// 
    /// <para /> MobileBedLabel = this is the label that is set in Mobile Application.
    /// Since BedLabel could be longer than three characters set by Mobile server would not be able to encode it so user would have to set it him-self.
    /// This could be used as an identification if needed instead of the Fixed BedLabel.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileBed
    {
        // Fields
        string _id = string.Empty;
        string _bedLabel = string.Empty;
        /// <summary>
        /// Non-null by default so IsEqual can read Status.Value; the setter can still put null
        /// here.
        /// </summary>
        MobileEnumStringPair<MobileBedStates> _status = new MobileEnumStringPair<MobileBedStates>();
        string _mobileBedLabel = string.Empty;

        #region Properties

        /// <summary>
        /// Gets or sets the mobile bed identifier.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public string Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets or sets a label for the bed. This is the bed label as configured for the hospital network.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public string Label
        {
            get => _bedLabel;
            set => _bedLabel = value;
        }

        /// <summary>
        /// Gets or sets a pair that contains a gateway bed status and its associated
        /// string that the user will see.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public MobileEnumStringPair<MobileBedStates> Status
        {
            get => _status;
            set => _status = value;
        }

        /// <summary>
        /// Gets or sets a label for the bed, short version, can be changed by user.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public string MobileBedLabel
        {
            get => _mobileBedLabel;
            set => _mobileBedLabel = value;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile bed is equal to current mobile bed.
        /// </summary>
        /// <param name="bed">An object to compare with this object.</param>
        /// <returns>Returns true if the specified bed is equal to the current bed, otherwise false.</returns>
        public bool IsEqual(MobileBed bed)
        {
            // Only Status.Value is compared, not the display string paired with it. A null
            // argument or a null Status on either bed throws.
            return bed.Id == _id && bed._bedLabel == _bedLabel && bed.Status.Value == _status.Value && bed._mobileBedLabel == _mobileBedLabel;
        }

        /// <summary>
        /// The label shown for the bed: MobileBedLabel, or Label when there is none.
        /// </summary>
        public string GetDisplayBedLabel()
        {
            return string.IsNullOrEmpty(_mobileBedLabel) ? _bedLabel : _mobileBedLabel;
        }

        #endregion
    }
}
