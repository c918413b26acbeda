using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    /// <summary>
    /// Sends the samples as a byte array that is built only while the object is being serialized.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    public class MobileUshortCollection
    {
        /// <summary>
        /// Guards the byte buffer and the serializer count when several serializations run at once.
        /// </summary>
        private object _serializationLock = new object();

        /// <summary>
        /// Only this field is written; Samples itself is ignored by the serializers.
        /// </summary>
        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        private byte[] _serializedData;

        private ushort[] _samples;
        /// <summary>
        /// Counts the serializations in progress, so the buffer is released only after the last one
        /// finishes.
        /// </summary>
        private int _numSerializers;

        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            lock (_serializationLock)
            {
                ++_numSerializers;
                // A serialization that is already running has built the buffer, so later ones
                // reuse it.
                if (null == _serializedData)
                {
                    // Two bytes per sample, written low byte first: 0x1234 becomes 0x34 followed
                    // by 0x12.
                    _serializedData = new byte[_samples.Length * 2];
                    for (var i = 0; i < _samples.Length; ++i)
                    {
                        // technique from BinarySerializer (.Net FCL 1.x)
                        //  maybe not the most efficient for our purposes (endianness here is implicit)
                        //  but consistent with the FCL
                        var writeIndex = i * 2;
                        var val = _samples[i];
                        _serializedData[writeIndex] = (byte) (val & 0xFF);
                        _serializedData[writeIndex + 1] = (byte) ((val & 0xFF00) >> 8);
                    }
                }
            }
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            lock (_serializationLock)
            {
                --_numSerializers;
                // The buffer is dropped only at zero, so a concurrent serialization never loses
                // data it is still writing.
                if (0 == _numSerializers)
                {
                    _serializedData = null;
                }
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Field initializers do not run when the object is read back, so the lock is set here.
            if (null == _serializationLock)
            {
                _serializationLock = new object();
            }

            // When no buffer was read, Samples keeps the value set by the constructor.
            if (null != _serializedData)
            {
                // Each sample takes two bytes, so an odd trailing byte is dropped.
                _samples = new ushort[_serializedData.Length / 2];
                for (var i = 0; i < _samples.Length; ++i)
                {
                    // technique from BinarySerializer (.Net FCL 1.x)
                    //  maybe not the most efficient for our purposes (endianness here is implicit)
                    //  but consistent with the FCL
                    _samples[i] = BitConverter.ToUInt16(_serializedData, i * 2);
                }

                // The bytes are no longer needed once they have been turned back into samples.
                _serializedData = null;
            }
        }

        /// <summary>
        /// An empty array rather than null, so serializing a new instance gives an empty buffer.
        /// </summary>
        public MobileUshortCollection()
            : this(new ushort[] { })
        {
        }

        public MobileUshortCollection(ushort[] samples)
        {
            _samples = samples;
        }

        [IgnoreDataMember]
        public ushort[] Samples
        {
            get => _samples;
            set => _samples = value;
        }
    }
}
