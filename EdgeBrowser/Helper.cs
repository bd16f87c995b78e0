using System;
using System.Diagnostics;
using System.Linq;

namespace CommonHelper
{
    public static class Helper
    {
        private const string EventSource = "EdgeBrowser";

        /// <summary>
        /// Writes to the Application event log; information entries only with full logging, warnings
        /// and errors always.
        /// </summary>
        public static void WriteToApplicationLog(string message, EventLogEntryType type, bool fullLogging)
        {
            if (type == EventLogEntryType.Information && !fullLogging)
            {
                return;
            }
            if (!EventLog.SourceExists(EventSource))
            {
                EventLog.CreateEventSource(EventSource, "Application");
            }
            EventLog.WriteEntry(EventSource, message, type);
        }

        /// <summary>
        /// Lists the object's public properties, one "Name: value" a line.
        /// </summary>
        public static string GetPropertiesAsString(object obj)
        {
            return string.Join(Environment.NewLine, obj.GetType().GetProperties()
                .Select(p => p.Name + ": " + p.GetValue(obj, null)));
        }
    }
}
