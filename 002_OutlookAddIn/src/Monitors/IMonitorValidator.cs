/*
 * Reports whether the monitor configuration is valid.
 */
namespace OutlookAddIn.Monitors
{
    public interface IMonitorValidator
    {
        bool ValidConfiguration();
    }
}
