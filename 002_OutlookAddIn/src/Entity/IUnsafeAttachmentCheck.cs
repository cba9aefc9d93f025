/*
 * Decides whether one Outlook attachment counts as unsafe.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public interface IUnsafeAttachmentCheck
    {
        bool IsUnsafeAttachment(Attachment pAttachment);
    }
}
