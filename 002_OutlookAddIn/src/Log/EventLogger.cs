/*
 * Writes error entries to the Windows Application event log under a fixed source name. It falls
 * back to the log4net logger when the source could not be registered or a write fails. The static
 * constructor registers the source once per process. In the fallback path, messages written before
 * Logger.Load has set Logger.Log are dropped.
 */
using System;
using System.Diagnostics;
using OutlookAddIn.Log;

namespace OutlookAddIn.Log
{
    public static class EventLogger
    {
        #region Data Members
        private const String EVENT_LOG_SOURCE = "EFT Outlook Add-in";
        private const String EVENT_LOG_NAME = "Application";
        /// <summary>
        /// Set only after the source exists or has been created; it stays false if registration
        /// threw, which sends every later write to the file logger.
        /// </summary>
        private static bool _configured = false;
        #endregion

        #region Constructors
        static EventLogger()
        {
            try
            {
                if (!EventLog.SourceExists(EVENT_LOG_SOURCE))
                {
                    // Creating an event source can throw, for example without enough rights; the
                    // catch below then leaves the logger in fallback mode.
                    EventLog.CreateEventSource(EVENT_LOG_SOURCE, EVENT_LOG_NAME);
                }
                _configured = true;
            }
            catch (Exception e)
            {
                LogToFile("Error setting up event log logger", e);
            }
        }
        #endregion

        #region Methods

        public static void WriteEntry(String pMessage, Exception pException)
        {
            String errorMsg = String.Empty;

            // pException must not be null here. Its message and stack trace are always included;
            // the inner exception adds only its message, and only when one is present.
            if (pException.InnerException != null)
            {
                errorMsg = String.Format("Error Message \"{0}\", Exception Message \"{1}\", Inner Exception Message \"{2}\", Stack Trace \"{3}\"", pMessage, pException.Message, pException.InnerException.Message, pException.StackTrace);
            }
            else
            {
                errorMsg = String.Format("Error Message \"{0}\", Exception Message \"{1}\", Stack Trace \"{2}\"", pMessage, pException.Message, pException.StackTrace);
            }

            WriteMessage(errorMsg);
        }

        public static void WriteEntry(String pMessage)
        {
            WriteMessage(pMessage);
        }

        #region Private functions

        private static void WriteMessage(String pMessage)
        {
            try
            {
                if (_configured)
                {
                    // Every entry is recorded with the Error type, whatever the message says.
                    EventLog.WriteEntry(EVENT_LOG_SOURCE, pMessage, EventLogEntryType.Error);
                }
                else
                {
                    LogToFile(pMessage);
                }
            }
            catch (Exception e)
            {
                LogToFile("Error writing to event log", e);
            }
        }

        private static void LogToFile(String pMessage, Exception pException)
        {
            // Logger.Log stays null until Logger.Load runs, so earlier messages are discarded.
            if (Logger.Log != null)
            {
                Logger.Log.Error(pMessage, pException);
            }
        }

        private static void LogToFile(String pMessage)
        {
            if (Logger.Log != null)
            {
                Logger.Log.Error(pMessage);
            }
        }
        #endregion

        #endregion
    }
}
