/*
 * Runs a package through the send steps for an email. It starts from a MailItem, saves attachments
 * to the package folder asynchronously, and restores attachments. It then initiates the workspace,
 * uploads the package and commits the workspace.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using System.IO;

namespace OutlookAddIn.Processors
{
    public interface IPreprocessor
    {
        void InitiateProcessing(MailItem pMailItem);
        void PersistAttachmentsAsync(IPackage pPackage, DirectoryInfo pPackageFolder, MailItem pMailItem);
        bool RestoreAttachments(MailItem pMailItem, IEmail pEmail, IPackage pPackage);
        void InitiateWorkspace(IPackage pPackage, IEmail pEmail);
        void UploadPackage(IPackage pPackage, IEmail pEmail);
        void CommitWorkspace(IPackage pPackage, IEmail pEmail);

    }
}
