/*
 * Describes a connection target by URI and credentials, identified by a Guid that is random unless
 * the caller passes one to the constructor.
 */
using System;
using System.ComponentModel;

namespace Zentevik.Platform
{
    [Serializable]
    public class NetworkConnection
    {
        private readonly Guid _id = Guid.NewGuid();

        public NetworkConnection(Guid id)
        {
            _id = id;
        }

        public NetworkConnection()
        {
        }

        [Browsable(false)]
        public Guid Id { get => _id; }

        public Uri Uri { get; set; }

        public string UserName { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;
    }
}
