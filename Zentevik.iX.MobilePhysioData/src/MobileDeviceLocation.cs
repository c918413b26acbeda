namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// Class representing a mobile device location.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [Serializable]
    [ProtoContract]
    public class MobileDeviceLocation
    {
        #region Properties

        /// <summary>
        /// Gets or sets the logical location of the physio event. For example a bed location.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public string Location { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a marker that is on when the device is moving between locations.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public bool IsBoundaryArea { get; set; }

        /// <summary>
        /// Gets or sets a marker that is on when the mobile device has lost contact with the Location services.
        /// A stale location services can be normal when the device has been put aside for some time and re-appears to be in the same location.
        /// The stale indication will be removed as soon as there is a new indication from the Location server.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        public bool IsStale { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Determines whether the specified mobile device location is equal to current mobile device location.
        /// </summary>
        /// <param name="mobileDeviceLocation">An object to compare with this object.</param>
        /// <returns>Returns true if the specified mobile device location is equal to the current mobile device location, otherwise false.</returns>
        public bool IsEqual(MobileDeviceLocation mobileDeviceLocation)
        {
            // Location uses string ==, so two null locations are equal. A null argument throws.
            return mobileDeviceLocation.Location == Location && mobileDeviceLocation.IsBoundaryArea == IsBoundaryArea && mobileDeviceLocation.IsStale == IsStale;
        }

        #endregion
    }
}
