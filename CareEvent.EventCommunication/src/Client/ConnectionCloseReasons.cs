namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Why a connection closed or could not be made.
    /// </summary>
    public enum ConnectionCloseReasons
    {
        None = 0,
        Unknown = 1,
        ConnectionClosedByRemote = 2,
        ServerNotAvailable = 3,
        UnexpectedFailure = 4,
        /// <summary>
        /// No data came from the server within two keep-alive periods.
        /// </summary>
        HeartbeatTimeout = 5,
        TimedOut = HeartbeatTimeout
    }
}
