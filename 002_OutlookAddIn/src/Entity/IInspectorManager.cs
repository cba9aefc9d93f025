using System;

namespace OutlookAddIn.Entity
{
    /// <summary>
    /// Tracks the open mail inspector windows; dispose it to stop watching for new ones.
    /// </summary>
    public interface IInspectorManager : IDisposable
    {
    }
}
