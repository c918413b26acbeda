/*
 * Writes log lines through System.Diagnostics.Trace. Log exposes two shared categories. Each
 * LogCategory writes lines prefixed with a level and passes its name as the trace category, while
 * TraceHelper writes plain or warning lines with no category. What actually receives the output
 * depends on the configured Trace listeners.
 */
using System;
using System.Diagnostics;

namespace Zentevik.Platform
{
    /// <summary>
    /// The platform's log categories; entries go to System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        public static readonly LogCategory Platform = new LogCategory("Platform");

        public static readonly LogCategory Exception = new LogCategory("Exception");
    }

    public class LogCategory
    {
        private readonly string _name;

        public LogCategory(string name)
        {
            _name = name;
        }

        public void Verbose(string format, params object[] args)
        {
            Write("Verbose", format, args);
        }

        public void Verbose(FormattableString message)
        {
            // The interpolated string is formatted here and passed on with null arguments. Write
            // therefore takes it as finished text, so braces inside the values are not read as
            // placeholders.
            Write("Verbose", message.ToString(), null);
        }

        public void Inform(string format, params object[] args)
        {
            Write("Inform", format, args);
        }

        public void Inform(FormattableString message)
        {
            Write("Inform", message.ToString(), null);
        }

        public void Err(string format, params object[] args)
        {
            Write("Error", format, args);
        }

        /// <summary>
        /// A message without arguments is written as it is, so braces in it need no escaping.
        /// </summary>
        private void Write(string level, string format, object[] args)
        {
            // For example, Err("Lost {0}", 7) writes "Error: Lost 7" under this category's name.
            var message = args == null || args.Length == 0 ? format : StringHelper.Format(format, args);
            Trace.WriteLine($"{level}: {message}", _name);
        }
    }

    public static class TraceHelper
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }

        public static void Warn(string message)
        {
            Trace.TraceWarning(message);
        }
    }
}
