/*
 * Manages surrogate attachments in the collection passed to SetAttachments. It attaches files by
 * path, restores them, detects surrogates and name suffixes, reverts a display name in place
 * through a ref string, and removes a property by schema name.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Service;


namespace OutlookAddIn.Entity
{
    public interface ISurrogateAttachments
    {
        void SetAttachments(IAttachments pAttachments);

        void AttachFiles(IEnumerable<string> pFilePaths);

        void Restore();

        bool HasSurrogate();

        bool IsSurrogate(Attachment pAttachment);

        bool HasSuffix(Attachment pAttachment);

        void RevertDisplayName(ref string pDisplayName);

        void RemoveProperty(string pPropertySchemaName);
    }
}
