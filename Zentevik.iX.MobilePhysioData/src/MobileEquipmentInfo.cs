namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    #region Class Declaration
    /// <summary>
    /// An MobileEquipmentInfo represents monitoring states		
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileEquipmentInfo
    {
        /// <summary>
        /// Gets or sets the monitoring state
        /// </summary>
        /// <value>the monitoring state of the specific equipment.</value>
        [DataMember]
        [ProtoMember(1)]
        public MobileEnumStringPair<MobileMonitoringStates> MonitorState { get; set; } = new MobileEnumStringPair<MobileMonitoringStates>();

        /// <summary>
        /// Gets or sets the current status
        /// </summary>
        /// <value>the status of the specific equipment.</value>
        [DataMember]
        [ProtoMember(2)]
        public MobileEnumStringPair<MobileEquipmentStates> Status { get; set; } = new MobileEnumStringPair<MobileEquipmentStates>();

        /// <summary>
        /// Gets or sets the SignalSource for this equipment
        /// </summary>
        /// <value>the source of the signal.</value>
        [DataMember]
        [ProtoMember(3)]
        public string SignalSource { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the battery level
        /// </summary>
        /// <value>the battery level of the specific equipment.</value>
        [DataMember]
        [ProtoMember(4)]
        public Int16 BatteryLevel { get; set; } = -1;

        /// <summary>
        /// Gets or sets the label
        /// </summary>
        /// <value>the short (one word) description of the equipment</value>
        [DataMember]
        [ProtoMember(5)]
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the location of the bed
        /// </summary>
        /// <value>the location of the specific equipment.</value>
        [DataMember]
        [ProtoMember(6)]
        public MobileDeviceLocation DeviceLocation { get; set; } = new MobileDeviceLocation();

        /// <summary>
        /// Gets or sets the enumeration that describes the main icon to use for the equipment
        /// </summary>
        /// <value>The icon type of the device.</value>
        [DataMember]
        [ProtoMember(7)]
        public MobileEquipmentIconTypes IconType { get; set; } = MobileEquipmentIconTypes.UnknownDevice;

        /// <summary>
        /// Gets or sets whether the specified equipment is in the "locked" state
        /// </summary>
        /// <value>Whether the specified equipment is in the "locked" state</value>
        [DataMember]
        [ProtoMember(8)]
        public  bool IsLocked {get;set;}

        /// <summary>
        /// Determines if this MobileEquipmentInfo is equal to the one passed
        /// </summary>
        /// <param name="equipmentInfo">The object to compare to</param>
        /// <returns>true if the objects are equal, false otherwise</returns>
        public bool IsEqual(MobileEquipmentInfo equipmentInfo)
        {
            // The pairs are compared by Value only, so pairs that differ only in their string part
            // are equal. The operator == on strings treats null on both sides as equal and does
            // not throw. A null MonitorState, Status or DeviceLocation on either side throws.
            return
                equipmentInfo.MonitorState.Value == MonitorState.Value &&
                equipmentInfo.Status.Value == Status.Value &&
                equipmentInfo.SignalSource == SignalSource &&
                equipmentInfo.BatteryLevel == BatteryLevel &&
                equipmentInfo.Label == Label &&
                equipmentInfo.DeviceLocation.IsEqual(DeviceLocation) &&
                equipmentInfo.IsLocked == IsLocked &&
                equipmentInfo.IconType == IconType;
        }
        #endregion
    }
}
