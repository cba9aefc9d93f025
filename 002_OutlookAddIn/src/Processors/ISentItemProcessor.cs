/*
 * Changes a MailItem that has already been sent.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Processors
{
    public interface ISentItemProcessor
    {
        void ModifySentItem(MailItem pMailItem);
    }
}
