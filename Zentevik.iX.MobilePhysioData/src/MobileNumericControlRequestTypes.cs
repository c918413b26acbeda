namespace Zentevik.iX.MobilePhysioData
{
    using System.Runtime.Serialization;
    using ProtoBuf;


    /// <summary>
    /// Whether a control request reads a value or carries it out.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileNumericControlRequestTypes
    {

        /// <summary>
        /// Minus one for an unrecognised request; Get is the zero default.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Get = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Invoke = 1,

        /// <summary>
        /// Asks for every control of the bed rather than those of one numeric.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 2,

        // Names other callers use for the values above; not part of the contract.
        mncrtGetControls = Get,
        ListStartStopControls = Get,
        mncrtInvokeAction = Invoke
    }
}
