/*
 * Carries a user's domain, user name, password and first and last names for DataContract and
 * protobuf-net transport, with each string empty until set.
 */
using System;
using System.Runtime.Serialization;

namespace Zentevik.iX.MobilePhysioData
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Zentevik.PMP.InfoObjects")]
    [ProtoBuf.ProtoContract]
    [Serializable]
    public class MobileUser
    {
        private string _domain = string.Empty;
        private string _userName = string.Empty;
        private string _password = string.Empty;
        private string _lastName = string.Empty;
        private string _firstName = string.Empty;

        [DataMember]
        [ProtoBuf.ProtoMember(1)]
        public string Domain
        {
            get => _domain;
            set => _domain = value;
        }

        [DataMember]
        [ProtoBuf.ProtoMember(2)]
        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(3)]
        public string Password
        {
            get => _password;
            set => _password = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(4)]
        public string LastName
        {
            get => _lastName;
            set => _lastName = value;
        }


        [DataMember]
        [ProtoBuf.ProtoMember(5)]
        public string FirstName
        {
            get => _firstName;
            set => _firstName = value;
        }

        /// <summary>
        /// Counts two users as equal when their first and last names match exactly, case included.
        /// Domain, UserName and Password are not compared, so two accounts for people with the same
        /// name compare equal. A null argument throws NullReferenceException when its FirstName is
        /// read.
        /// </summary>
        public bool IsEqual(MobileUser mobileUser)
        {
            return mobileUser.FirstName == _firstName && mobileUser.LastName == _lastName;
        }
    }
}
