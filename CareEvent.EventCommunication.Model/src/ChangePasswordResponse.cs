namespace CareEvent.EventCommunication.Model
{
    /// <summary>
    /// Reply to a ChangePasswordRequest.
    /// </summary>
    public class ChangePasswordResponse : IJsonEventMessage
    {
        /// <summary>
        /// Gets or sets the ID of the client request.
        /// </summary>
        public string RequestId { get; set; } = string.Empty;

        public PasswordChangeResultCode ResultCode { get; set; } = PasswordChangeResultCode.Success;

        /// <summary>
        /// The server's explanation, shown when the code is not one the client knows.
        /// </summary>
        public string ResultText { get; set; } = string.Empty;

        /// <summary>
        /// Gets session key used for encrypting/decrypting message.
        /// </summary>
        public string SessionKey { get; set; } = string.Empty;

        public EventMessages Type { get; } = EventMessages.ChangePasswordResponse;

        public bool IsEncrypted { get { return true; } }

        /// <summary>
        /// Format version.
        /// </summary>
        public double V { get; set; } = 1.0;
    }
}
