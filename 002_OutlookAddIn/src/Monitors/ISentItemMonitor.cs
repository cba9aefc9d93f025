namespace OutlookAddIn.Monitors
{
    /// <summary>
    /// Watches one store's Sent Items folder for items that carry the package tag.
    /// </summary>
    public interface ISentItemMonitor : IFolderMonitor
    {
    }
}
