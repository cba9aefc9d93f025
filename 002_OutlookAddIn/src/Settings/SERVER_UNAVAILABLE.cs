/*
 * What to do when the server is unavailable: queue, send, or prompt.
 */
namespace OutlookAddIn.Settings
{
    public enum SERVER_UNAVAILABLE
    {
        QUEUE = 0,
        SEND = 1,
        PROMPT = 2
    }
}
