/*
 * Kinds of control a numeric can expose, as integer codes marked for data contract and ProtoBuf
 * serialization. -1 is not known and 0 to 4 are the control kinds.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileNumericControlControlTypes
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        /// <summary>
        /// Action is 0, so default(MobileNumericControlControlTypes) reads as Action. StartStop
        /// below shares this value and compares equal to it.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Action = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Toggle = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Value = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Limit = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Selection = 4,

        // Names other callers use for the values above; not part of the contract.
        StartStop = Action
    }
}
