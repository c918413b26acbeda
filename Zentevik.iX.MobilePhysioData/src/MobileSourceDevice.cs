/*
 * Describes a data source device by id, manufacturer, model, serial number and a raw system id,
 * and nests further devices in SubSources, so one instance can stand for a whole device tree. Each
 * member is exposed to DataContract and protobuf-net under tags 1 to 6.
 */
using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    public class MobileSourceDevice
    {
        /// <summary>
        /// Has no initializer, so it stays null unless the second constructor or the setter
        /// supplies an array; the array reference is stored exactly as passed.
        /// </summary>
        private byte[] _systemId;
        private Guid _id = Guid.Empty;
        private string _manufacturer = string.Empty;
        private string _modelId = string.Empty;
        private string _serialNumber = string.Empty;
        /// <summary>
        /// Both constructors start with an empty child list, since the field initializer runs
        /// before either body; only the setter can replace it, and it accepts null.
        /// </summary>
        private MobileSourceDeviceList _subSources = new MobileSourceDeviceList();

        public MobileSourceDevice()
        {
        }

        public MobileSourceDevice(Guid id, byte[] systemId, string manufacturer, string modelId, string serialNumber)
        {
            _id = id;
            _systemId = systemId;
            _manufacturer = manufacturer;
            _modelId = modelId;
            _serialNumber = serialNumber;
        }

        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public Guid Id
        {
            get => _id;
            set => _id = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public string Manufacturer
        {
            get => _manufacturer;
            set => _manufacturer = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public string ModelId
        {
            get => _modelId;
            set => _modelId = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public string SerialNumber
        {
            get => _serialNumber;
            set => _serialNumber = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(5)]
        public byte[] SystemId
        {
            get => _systemId;
            set => _systemId = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(6)]
        public MobileSourceDeviceList SubSources
        {
            get => _subSources;
            set => _subSources = value;
        }
    }
}
