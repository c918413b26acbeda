namespace Zentevik.CareTouch.Android
{
    /// <summary>
    /// Keys of the extras and arguments that the screens hand each other.
    /// </summary>
    public static class IntentKeys
    {
        /// <summary>
        /// The screen's arguments object, serialized as JSON.
        /// </summary>
        public const string JsonSerializedArguments = "IntentKeys.JsonSerializedArguments";
    }
}
