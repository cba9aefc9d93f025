/*
 * Forwards managed progress reports to a native reporter by calling through its function table.
 */
namespace Telemetry.c
{
    using System;

    using Telemetry;
    using Telemetry.SupportData;

    class Progress : IManagedProgressReporter
    {
        public unsafe Progress(IUnmanagedProgressReporter* unmanagedReporter)
        {
            this.unmanagedReporter = unmanagedReporter;
        }

        public unsafe void ReportProgress(string status)
        {
            // Pinning stops the garbage collector moving the string while native code reads it.
            fixed (char* s = status)
            {
                unmanagedReporter->lpVtbl->ReportProgress(unmanagedReporter, s);
            }
        }

        private unsafe IUnmanagedProgressReporter* unmanagedReporter;
    }
}
