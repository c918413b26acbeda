using System;
using CareEvent.EventCommunication.Client;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Objects the whole app shares.
    /// </summary>
    public static class Singleton
    {
        /// <summary>
        /// The key the event server and the app share, a setting: the CARETOUCH_EVENT_KEY environment variable, else
        /// the development key.
        /// </summary>
        private const string DefaultEventKey = "7ABBC5294CE643153AEAF6792970C6D6E5BDBD1D5A26C5F763BEB07A3C219089";

        private static readonly Lazy<EventInfoParser> _parser = new Lazy<EventInfoParser>(() =>
        {
            var key = Environment.GetEnvironmentVariable("CARETOUCH_EVENT_KEY");
            return new EventInfoParser(string.IsNullOrEmpty(key) ? DefaultEventKey : key);
        });

        /// <summary>
        /// The parser every connection, the demo mode and the screens use to read and write event messages.
        /// </summary>
        public static EventInfoParser Parser => _parser.Value;
    }
}
