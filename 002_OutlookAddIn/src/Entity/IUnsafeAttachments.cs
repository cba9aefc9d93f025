/*
 * Handles unsafe attachments in the collection passed to SetAttachments. It renames one, restores
 * them, and checks for the unsafe state or the name suffix. RevertDisplayName edits its ref string
 * in place.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Service;

namespace OutlookAddIn.Entity
{
    public interface IUnsafeAttachments
    {
        void SetAttachments(IAttachments pAttachments);

        void Rename(Attachment pAttachment);

        void Restore();

        bool IsUnsafeAttachment(Attachment pAttachment);

        bool HasSuffix(Attachment pAttachment);

        void RevertDisplayName(ref string pDisplayName);
    }
}
