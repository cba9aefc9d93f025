namespace OutlookAddIn.GUI
{
    // Provide a string for display in a GUI
    public interface IDisplayStatus
    {
        string GetDisplayStatus();
    }
}
