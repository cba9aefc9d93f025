/*
 * Describes a package built from an email: its settings, size, files, recipients, body, templates
 * and linked workspace, plus the counters and flags for upload attempts, faults and transmission
 * errors. The nullable State holds the package's step in PACKAGE_STATE. Other members find the
 * matching MailItem in the Outbox or another default folder, check the package's files on disk,
 * refresh the status text shown in its View, and save the package through Serialize.
 */
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Settings;
using System.IO;

namespace OutlookAddIn.Entity
{
    public interface IPackage
    {
        PackageSettings Settings { get; set; }

        decimal Size { get; set; }

        int UploadAttempts { get; set; }

        int FaultCount { get; set; }

        bool TransmissionError { get; set; }

        bool Recoverable { get; set; }

        bool InUse { get; set; }

        string LinksAttachmentTemplate { get; set; }

        string DisplayStatus { get; set; }

        string Version { get; set; }

        string ID { get; set; }

        string GUID { get; set; }

        string Path { get; set; }

        string Subject { get; set; }

        string TemplateText { get; set; }

        string TemplateHtml { get; set; }

        string EmailBody { get; set; }

        string To { get; set; }

        string CarbonCopy { get; set; }

        string BlindCarbonCopy { get; set; }

        string StoredID { get; set; }

        PackageFile[] Files { get; set; }

        /// <summary>
        /// Nullable, so a package can hold no pipeline step at all.
        /// </summary>
        PACKAGE_STATE? State { get; set; }

        OlBodyFormat EmailFormat { get; set; }

        int[] EmbeddedAttachmentIndexes { get; set; }

        Recipient[] ExpandedRecipients { get; set; }

        Recipient Sender { get; set; }

        Workspace Workspace { get; set; }

        IPackageView View { get; }

        void SetExpandedRecipients(IEmail pEmail);

        void SetSender(IEmail pEmail);

        /// <summary>
        /// The bool is the result, and the found item comes back through the ref parameter, so
        /// callers must pass a variable.
        /// </summary>
        bool GetCorrespondingEmailFromOutbox(ref MailItem pMailItem);

        bool GetCorrespondingEmailFromFolder(ref MailItem pMailItem, OlDefaultFolders pDefaultFolder);

        MAPIFolder GetFolderFromStore(OlDefaultFolders pDefaultFolder);

        DirectoryInfo GetFolder();

        void Clean();

        void UpdateDisplayStatus();

        /// <summary>
        /// The out array receives the names of the files that failed the check.
        /// </summary>
        bool VerifyFilesExist(out string[] pInvalidFileNameList);

        bool VerifyFilesUnmodified(IEmail pEmail, out string[] pChangedFileNameList);

        bool AcceptableEmailFormat (bool pMetCriteria);

        void RenamePackageFilesWithSameName();

        void Serialize();
    }
}
