using System;

namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A server endpoint and the kind of server behind it. Two infos are equal when type, host
    /// (ignoring case) and port are equal.
    /// </summary>
    public class ConnectionInfo
    {
        public ConnectionInfoType ConnectionType { get; set; } = ConnectionInfoType.None;

        public string Hostname { get; set; } = string.Empty;

        public int Port { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ConnectionInfo other &&
                   ConnectionType == other.ConnectionType &&
                   string.Equals(Hostname, other.Hostname, StringComparison.OrdinalIgnoreCase) &&
                   Port == other.Port;
        }

        public override int GetHashCode()
        {
            var hostHash = Hostname == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Hostname);
            return ((int)ConnectionType * 397 ^ hostHash) * 397 ^ Port;
        }
    }
}
