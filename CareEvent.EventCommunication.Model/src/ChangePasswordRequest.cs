namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Asks the server to change the user's password. Encrypted, since it carries passwords.
    /// </summary>
    public class ChangePasswordRequest : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string OldPassword { get; set; } = string.Empty;

        public string NewPassword { get; set; } = string.Empty;

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.ChangePasswordRequest;

        public bool IsEncrypted { get { return true; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
