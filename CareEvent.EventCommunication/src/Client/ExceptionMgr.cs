using System;
using System.Diagnostics;

namespace CareEvent.EventCommunication.Client
{
    /// <summary>
    /// Handles exceptions that are expected and deliberately ignored.
    /// </summary>
    public static class ExceptionMgr
    {
        /// <summary>
        /// Ignores the exception, leaving only a trace of it.
        /// </summary>
        public static void Swallow(Exception ex)
        {
            Trace.WriteLine(ex);
        }
    }
}
