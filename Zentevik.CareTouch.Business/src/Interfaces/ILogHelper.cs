using CareEvent.EventCommunication.Model;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// Platform side of the logging: the device details added to a log line, the platform log and
    /// a text shown to the user.
    /// </summary>
    public interface ILogHelper
    {
        string GetFormattedLog(string message);

        void LogInternally(string msg, EventLogSeverities severity = EventLogSeverities.Information);

        void ShowTextLog(string text);
    }
}
