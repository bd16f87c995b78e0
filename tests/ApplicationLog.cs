using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The Application event log, kept by mono in a folder of its own for the tests.
    /// </summary>
    public static class ApplicationLog
    {
        static ApplicationLog()
        {
            var folder = Path.Combine(Path.GetTempPath(), "edgebrowser-tests-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
        }

        public static void Clear()
        {
            if (EventLog.Exists("Application"))
            {
                new EventLog("Application").Clear();
            }
        }

        /// <summary>Each entry as "EntryType: message".</summary>
        public static string[] Entries()
        {
            if (!EventLog.Exists("Application"))
            {
                return new string[0];
            }
            return new EventLog("Application").Entries.Cast<EventLogEntry>()
                .Select(e => e.EntryType + ": " + e.Message).ToArray();
        }
    }
}
