/*
 * Identifies a unit within an institution by id and name, holding Guid.Empty and empty strings
 * until they are set.
 */
using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    [Serializable]
    public class MobileUnit
    {
        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public Guid Id { get; set; } = Guid.Empty;

        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public Guid InstitutionId { get; set; } = Guid.Empty;

        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public string InstitutionName { get; set; } = string.Empty;

        /// <summary>
        /// Returns Name alone, so a unit shows by its name in lists and string output, and two
        /// units with the same name look identical there.
        /// </summary>
        public override string ToString() => Name;
    }
}
