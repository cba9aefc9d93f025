/*
 * Reports an attachment as unsafe only when Outlook blocks opening it directly.
 */
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Entity
{
    public class UnsafeAttachmentCheck : IUnsafeAttachmentCheck
    {
        public bool IsUnsafeAttachment(Microsoft.Office.Interop.Outlook.Attachment pAttachment) 
        {
            return pAttachment.BlockLevel == OlAttachmentBlockLevel.olAttachmentBlockLevelOpen;
        }
    }
}
