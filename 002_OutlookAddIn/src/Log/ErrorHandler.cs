/*
 * Sends error reports to the Windows event log but suppresses repeats. After the first entry is
 * written, only errors whose exception message contains "network" get through.
 */
using System;
using log4net.Core;

namespace OutlookAddIn.Log
{
    internal class ErrorHandler : IErrorHandler
    {
        private const string NETWORK_ERROR = "network";
        private bool _loggedInitialError;

        public ErrorHandler()
        {
            _loggedInitialError = false;
        }

        public void Error(string pMessage)
        {
            LogToEventLog(pMessage, null);
        }

        public void Error(string pMessage, Exception pException)
        {
            LogToEventLog(pMessage, pException);
        }

        /// <summary>
        /// The code is appended as text, e.g. "Upload failed Error Code " followed by the code's
        /// name.
        /// </summary>
        public void Error(string pMessage, Exception pException, ErrorCode pErrorCode)
        {
            string message = String.Format("{0} Error Code {1}", pMessage, pErrorCode);
            LogToEventLog(message, pException);
        }

        private void LogToEventLog(string pMessage, Exception pException)
        {
            // Trace: the first call logs and sets the flag, and a later plain error is dropped. An
            // exception whose message contains "Network timeout" is logged, because the match
            // ignores case, and it clears the flag, so the next error of any kind is also logged.
            if (!_loggedInitialError || (pException != null && pException.Message.ToLower().Contains(NETWORK_ERROR)))
            {
                if (pException != null)
                {  
                    EventLogger.WriteEntry(pMessage, pException);
                }
                else
                {
                    EventLogger.WriteEntry(pMessage);
                }
                _loggedInitialError = pException != null && pException.Message.ToLower().Contains(NETWORK_ERROR) ? false : true;
            }
        }
    }
}
