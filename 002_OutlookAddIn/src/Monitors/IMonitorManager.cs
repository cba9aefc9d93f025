/*
 * Holds the Sent Items and Outbox monitors, reports whether they were set up properly, and handles
 * the case when they were not.
 */
using System;

namespace OutlookAddIn.Monitors
{
    public interface IMonitorManager : IDisposable
    {
        ISentItemMonitor[] SentItemMonitors { get; }

        IOutboxMonitor[] OutboxMonitors { get; }

        bool ProperlyInitialized();

        void HandleImproperInitialization();
    }
}
