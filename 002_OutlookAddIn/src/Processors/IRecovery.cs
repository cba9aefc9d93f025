using System;

namespace OutlookAddIn.Processors
{
    /// <summary>
    /// Resumes interrupted package transfers; dispose it to stop the recovery timer.
    /// </summary>
    public interface IRecovery : IDisposable
    {
    }
}
