/*
 * A disposable monitor bound to the store named by StoreID.
 */
using System;

namespace OutlookAddIn.Monitors
{
    public interface IFolderMonitor : IDisposable
    {
        string StoreID { get; }
    }
}
