/*
 * Holds a start and stop index as unsigned 16-bit values, each from 0 to 65535, sent by
 * DataContract and protobuf-net under tags 1 and 2.
 */
using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    public class MobileIndexPair
    {
        private ushort _start;
        private ushort _stop;


        /// <summary>
        /// Stores both values as given; nothing here checks that start is not greater than stop.
        /// </summary>
        public MobileIndexPair(ushort start, ushort stop)
        {
            _start = start;
            _stop = stop;
        }

        public MobileIndexPair()
        {
        }


        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public ushort Start
        {
            get => _start;
            set => _start = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public ushort Stop
        {
            get => _stop;
            set => _stop = value;
        }
    }
}
