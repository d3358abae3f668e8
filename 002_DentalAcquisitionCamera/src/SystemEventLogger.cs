/*
 * Writes messages to the Windows Application event log under a fixed source name, and registers
 * that source if it does not exist. Errors from either step are written to the console instead of
 * being thrown.
 */
using System;
using System.Diagnostics;

namespace Dental.Acquisition.Camera
{
    public class SystemEventLogger
    {
        private static readonly string _source = "SYDAVIA GarlaZo";
        private static readonly string _log    = "Application";

        /// <summary>
        /// Meant to run before Log so the source exists; creating an event source typically needs
        /// administrator rights.
        /// </summary>
        public static void Register()
        {
            try
            {
                if (!EventLog.SourceExists(_source))
                {
                    EventLog.CreateEventSource(_source, _log);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static void Log(string message, ApplicationEventId applicationEventId, EventLogEntryType type)
        {
            try
            {
                EventLog.WriteEntry(_source, message, type, (int)applicationEventId);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
