namespace Zentevik.CareTouch.InfoObjects
{
    /// <summary>
    /// A user name and password; a new instance holds empty ones.
    /// </summary>
    public class UserCredentials
    {
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;
    }
}
