namespace Zentevik.Platform.Android
{
    /// <summary>
    /// How a dialog was dismissed. Names for the same outcome share one value.
    /// </summary>
    public enum DialogDismissStatuses
    {
        Unknown = 0,

        Normal = 1,
        Success = Normal,
        Completed = Normal,
        Dismissed = Normal,

        Cancel = 2,
        Cancelled = Cancel,

        OnBackButtonPressed = 3,

        Error = 4,
        Failed = Error,
        Failure = Error,

        ConnectionFailed = 5,

        Timeout = 6,
        NoServerResponse = Timeout,
    }
}
