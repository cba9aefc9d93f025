/*
 * Attaches a package's links file through attachments set by SetAttachments, and detects one by
 * file name.
 */
namespace OutlookAddIn.Entity
{
    using System;

    public interface ILinksAttachments
    {
        void SetAttachments(IAttachments pAttachments);
        void Attach(IPackage pPackage, String pEmailAddress, Boolean pSentItem);
        bool IsLinksAttachment(string pFileName);        
    }
}
