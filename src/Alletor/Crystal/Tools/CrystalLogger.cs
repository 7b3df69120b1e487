/*
 * Writes log lines through System.Diagnostics.Trace under the category Event, Debug or Exception,
 * so trace listeners can tell them apart.
 */
using System;
using System.Diagnostics;

namespace Alletor.Crystal.Tools
{
    /// <summary>
    /// Writes the toolkit's log lines through System.Diagnostics.Trace.
    /// </summary>
    public static class CrystalLogger
    {
        public static void LogEvent(string message)
        {
            Trace.WriteLine(message, "Event");
        }

        public static void LogDebug(string message)
        {
            Trace.WriteLine(message, "Debug");
        }

        public static void LogException(string message, Exception ex)
        {
            // Formatting the exception uses its ToString, so its type, message and stack trace
            // follow the caller's message on the same line.
            Trace.WriteLine(String.Format("{0}: {1}", message, ex), "Exception");
        }
    }
}
