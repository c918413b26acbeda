namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile clinical notification.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileClinicalNotification
    {
        #region Properties

        /// <summary>
        /// Gets or sets the clinical notification icon.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the clinical notification description.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the clinical notification bed id.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public string BedId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the clinical notification id.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public string Id { get; set; } = string.Empty;
        #endregion
    }
}
