namespace OutlookAddIn.Monitors
{
    /// <summary>
    /// Watches one store's Outbox for items tagged for processing.
    /// </summary>
    public interface IOutboxMonitor : IFolderMonitor
    {
    }
}
