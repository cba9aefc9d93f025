/*
 * Event data carrying a count of transmission errors, passed to the constructor and read-only
 * afterwards.
 */
using System;

namespace OutlookAddIn.Service
{
    public class TransmissionErrorEventArgs : EventArgs
    {
        #region Properties

        public int ErrorCount { get; private set; }

        #endregion

        #region Constructors

        public TransmissionErrorEventArgs(int pErrorCount)
        {
            ErrorCount = pErrorCount;
        }

        #endregion
    }
}
