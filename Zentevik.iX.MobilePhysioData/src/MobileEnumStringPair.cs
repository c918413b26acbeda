/*
 * Pairs a value of any type T, such as an enum member, with the text to show for it, in a form
 * DataContract and protobuf-net serializers can write; the parameterless constructor leaves Value
 * at default(T) and DisplayValue empty.
 */
using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    public class MobileEnumStringPair<T>
    {
        private T _value;
        private string _displayValue = string.Empty;


        public MobileEnumStringPair(T value, string displayValue)
        {
            _value = value;
            _displayValue = displayValue;
        }

        public MobileEnumStringPair()
        {
        }

        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public T Value
        {
            get => _value;
            set => _value = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public string DisplayValue
        {
            get => _displayValue;
            set => _displayValue = value;
        }
    }
}
