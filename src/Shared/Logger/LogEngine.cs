/*
 * Exposes one shared instance whose WriteEvent formats source, entry type, message and exception
 * into a single line and writes it to the Trace listeners.
 */
using System;
using System.Diagnostics;

namespace Quest.Shared.Logger
{
    public sealed class LogEngine
    {
        static readonly LogEngine m_instance = new LogEngine();

        public static LogEngine Instance
        {
            get { return m_instance; }
        }

        public void WriteEvent(string source, EventLogEntryType type, string message, Exception exception)
        {
            Trace.WriteLine(string.Format("{0} {1}: {2} {3}", source, type, message, exception));
        }
    }
}
