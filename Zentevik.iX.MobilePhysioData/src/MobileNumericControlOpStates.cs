/*
 * Operating state codes for numeric controls, marked for data contract and ProtoBuf serialization:
 * -1 not known, then disabled, enabled and not available as 0 to 2.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileNumericControlOpStates
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enabled = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAvailable = 2,

        // Names other callers use for the values above; not part of the contract.
        On = Enabled,
        /// <summary>
        /// On above and OK both equal Enabled, 1. ToString on 1 may give any of the three names, so
        /// compare values rather than strings.
        /// </summary>
        OK = Enabled
    }
}
