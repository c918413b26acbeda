/*
 * Limit type codes for numeric controls, marked for data contract and ProtoBuf serialization: -1
 * not known, 0 none, 1 low, 2 high.
 */
namespace Zentevik.iX.MobilePhysioData
{

    using System.Runtime.Serialization;
    using ProtoBuf;


    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoContractAttribute()]
    public enum MobileNumericControlLimitTypes
    {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LowLimit = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        HighLimit = 2,

        // Names other callers use for the values above; not part of the contract.
        Main = None,
        /// <summary>
        /// Main above and DefaultLimit both equal None, 0. A switch may therefore hold only one
        /// case label among the three, because duplicate case values do not compile.
        /// </summary>
        DefaultLimit = None
    }
}
