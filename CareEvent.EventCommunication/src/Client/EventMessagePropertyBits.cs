using System;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// The flag byte that precedes every message body.
    /// </summary>
    [Flags]
    public enum EventMessagePropertyBits
    {
        None = 0,
        /// <summary>
        /// The body is encrypted with the parser's key.
        /// </summary>
        IsEncrypted = 1,
        /// <summary>
        /// The body is UTF-8 JSON; otherwise it is XML.
        /// </summary>
        IsJson = 2
    }
}
