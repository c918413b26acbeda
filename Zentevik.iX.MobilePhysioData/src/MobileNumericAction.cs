namespace Zentevik.iX.MobilePhysioData
{
    using System;
    using System.Runtime.Serialization;
    using ProtoBuf;

    /// <summary>
    /// An MobileNumericAction specifies an action to perform on behalf of a numeric control
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContract]
    [Serializable]
    public class MobileNumericAction
    {
        /// <summary>
        /// Gets or sets the id of the control on behalf on which the action will be performed
        /// </summary>
        /// <value>THe ID of the control</value>
        [DataMember]
        [ProtoMember(1)]
        public string ControlId { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the type of limit the action should affects
        /// </summary>
        /// <value>Type of limit action affects</value>
        [DataMember]
        [ProtoMember(2)]
        public MobileNumericControlLimitTypes LimitType { get; set; } = MobileNumericControlLimitTypes.Unknown;

        /// <summary>
        /// Gets or sets the value of the field that should be updated should be updated - based on the control type
        /// </summary>
        /// <value>Value of the field update</value>
        [DataMember]
        [ProtoMember(3)]
        public string UpdatedValue { get; set; } = string.Empty;
    }
}
