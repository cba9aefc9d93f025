/*
 * Captures an outgoing Outlook email as a package: the full constructor copies subject, body,
 * recipients and store ID from the mail item and takes its identity from the package folder. Other
 * methods check the package's files, find the matching mail in Outlook folders through the folder
 * manager, and remove the package folder through the store. Package data persists as Package.xml
 * in the package folder. Serialize writes a Base64-encoded deep copy through XmlSerializer on the
 * add-in's synchronization context, and Deserialize reads it back, decodes the same fields and
 * reattaches the view, store, policy and folder manager, which are not part of the XML. Those
 * collaborators must be set, by the full constructor or by Deserialize, before any method that
 * uses them is called.
 */
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace OutlookAddIn.Entity
{
    [Serializable]
    public sealed class Package : IPackage
    {
        public static readonly decimal MaxPackageSizeInBytesAllowed = 1180591620717411303424m;

        /// <summary>
        /// Initial LinksAttachmentTemplate, with %FILE_LINK% as its placeholder; it is stored
        /// Base64-encoded like the other template fields.
        /// </summary>
        private const string DEFAULT_LINKS_ATTACHMENT_TEMPLATE = "<html><body>\r\n%FILE_LINK%<br/>\r\n</body></html>";
        private const int SERIALIZATION_BUFFER_SIZE = 1024;
        /// <summary>
        /// The full constructor writes this to Version; Deserialize does not check it.
        /// </summary>
        private const string SERIALIZATION_VERSION = "1.0";
        private static readonly string SERIALIZED_PACKAGE_FILENAME = "Package.xml";

        private delegate void DeleteServerMetadataDelegate(string pPackageId, string pGuid);

        /// <summary>
        /// These collaborators are private fields, so XmlSerializer skips them; DeserializeHelper
        /// reassigns all four after loading, and a package made with the parameterless constructor
        /// has none of them until then.
        /// </summary>
        [NonSerialized] private IPackageView _packageView;
        [NonSerialized] private IPackageStore _packageStore;
        [NonSerialized] private IClientPolicy _clientPolicy;
        [NonSerialized] private IFolderManager _folderManager;

        public PackageSettings Settings { get; set; }
        public decimal Size { get; set; }
        public int UploadAttempts { get; set; }
        public int FaultCount { get; set; }
        public bool TransmissionError { get; set; }
        public bool Recoverable { get; set; }
        public bool InUse { get; set; }
        public string LinksAttachmentTemplate { get; set; }
        public string DisplayStatus { get; set; }
        public string Version { get; set; }
        public string ID { get; set; }
        public string GUID { get; set; }
        public string Path { get; set; }
        public string Subject { get; set; }
        public string TemplateText { get; set; }
        public string TemplateHtml { get; set; }
        public string EmailBody { get; set; }
        public string To { get; set; }
        public string CarbonCopy { get; set; }
        public string BlindCarbonCopy { get; set; }
        public string StoredID { get; set; }
        public PackageFile[] Files { get; set; }
        public PACKAGE_STATE? State { get; set; }
        public Microsoft.Office.Interop.Outlook.OlBodyFormat EmailFormat { get; set; }
        public int[] EmbeddedAttachmentIndexes { get; set; }
        public Recipient[] ExpandedRecipients { get; set; }
        public Recipient Sender { get; set; }
        public global::OutlookAddIn.Service.DTO.Workspace.Workspace Workspace { get; set; }
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from emitting the view; DeserializeHelper finds or
        /// recreates it instead.
        /// </summary>
        [XmlIgnore]
        public IPackageView View { get { return _packageView; } }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while reading
        /// Package.xml.
        /// </summary>
        public Package()
        {
        }

        public Package(IEmail pEmail, DirectoryInfo pPackageFolder, IPackageSettings pSettings, IPackageStore pPackageStore, IClientPolicy pClientPolicy, IFolderManager pFolderManager, IPackageViewer pPackageViewer)
        {
            // The mail item is saved before any of its properties are read below.
            pEmail.Save();

            Version = SERIALIZATION_VERSION;
            Size = 0;
            State = PACKAGE_STATE.PENDING_FILE_PERSISTENCE;
            // The as-cast leaves Settings null if pSettings is some other IPackageSettings
            // implementation.
            Settings = pSettings as PackageSettings;
            Path = pPackageFolder.FullName;
            // The folder name becomes the GUID, and GetFolder later looks the folder up by this
            // GUID.
            GUID = pPackageFolder.Name;
            Subject = pEmail.MailItem.Subject;
            EmailBody = pEmail.Body.GetBody();
            EmailFormat = pEmail.Body.GetFormat();
            To = pEmail.MailItem.To;
            CarbonCopy = pEmail.MailItem.CC;
            BlindCarbonCopy = pEmail.MailItem.BCC;
            Recoverable = true;
            // StoredID together with GUID is what the folder-manager lookups use to find the
            // matching mail again.
            StoredID = ((Microsoft.Office.Interop.Outlook.MAPIFolder)pEmail.MailItem.Parent).StoreID;
            LinksAttachmentTemplate = DEFAULT_LINKS_ATTACHMENT_TEMPLATE;
            TemplateText = string.Empty;
            TemplateHtml = string.Empty;
            _packageView = pPackageViewer.CreateView(this);
            _packageStore = pPackageStore;
            _clientPolicy = pClientPolicy;
            _folderManager = pFolderManager;
        }

        /// <summary>
        /// The folder is removed only while the store still finds it by GUID, so a folder that is
        /// already gone is skipped.
        /// </summary>
        private void DeleteClientMetadata()
        {
            if (GetFolder() != null)
            {
                _packageStore.RemovePackageFolder(this);
            }
        }

        public void SetExpandedRecipients(IEmail pEmail)
        {
            ExpandedRecipients = pEmail.Recipients.GetEnumeratedAddresses();
        }

        public void SetSender(IEmail pEmail)
        {
            Sender = new Recipient(Microsoft.Office.Interop.Outlook.OlMailRecipientType.olOriginator, pEmail.Sender.GetEmailAddress(), pEmail.Sender.GetDisplayName());
        }

        public bool GetCorrespondingEmailFromOutbox(ref Microsoft.Office.Interop.Outlook.MailItem pMailItem)
        {
            return _folderManager.GetCorrespondingEmailFromFolder(ref pMailItem, Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderOutbox, StoredID, GUID);
        }

        public bool GetCorrespondingEmailFromFolder(ref Microsoft.Office.Interop.Outlook.MailItem pMailItem, Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder)
        {
            return _folderManager.GetCorrespondingEmailFromFolder(ref pMailItem, pDefaultFolder, StoredID, GUID);
        }

        public Microsoft.Office.Interop.Outlook.MAPIFolder GetFolderFromStore(Microsoft.Office.Interop.Outlook.OlDefaultFolders pDefaultFolder)
        {
            return _folderManager.GetFolderFromStore(pDefaultFolder, StoredID);
        }

        public DirectoryInfo GetFolder()
        {
            return _packageStore.FindPackageFolder(GUID);
        }

        /// <summary>
        /// The view is hidden and disposed before the folder is removed; _packageView still refers
        /// to the disposed view afterwards.
        /// </summary>
        public void Clean()
        {
            _packageView.DisplayView(false);
            _packageView.DisposeView();
            Logger.Log.Info($"Cleaning package metadata, package ID {ID}, GUID {GUID}");
            DeleteClientMetadata();
        }

        public void UpdateDisplayStatus()
        {
            var displayStatus = string.Empty;
            // With no State the status is empty; otherwise the enum member name, such as
            // "PENDING_FILE_PERSISTENCE", is the key into DisplayStatus.Map.
            if (State.HasValue)
            {
                displayStatus = GUI.DisplayStatus.Map[State.ToString()];                
            }
            DisplayStatus = displayStatus;
        }

        /// <summary>
        /// Checks the Valid flag each PackageFile got when it was built, not the disk now; a null
        /// Files array counts as all valid, giving true and an empty list.
        /// </summary>
        public bool VerifyFilesExist(out string[] pInvalidFileNameList)
        {
            var list = new List<string>();
            if (Files != null)
            {
                foreach (var file in Files)
                {
                    if (!file.Valid)
                    {
                        list.Add(file.Name);
                    }
                }
            }

            pInvalidFileNameList = list.ToArray();

            return list.Count == 0;
        }

        /// <summary>
        /// Only surrogate attachments are checked; returns true when none has a surrogate file
        /// written after its recorded time, and lists the display names of those that have.
        /// </summary>
        public bool VerifyFilesUnmodified(IEmail pEmail, out string[] pChangedFileNameList)
        {
            var list = new List<string>();
            // The using block disposes the attachments wrapper once the loop ends or throws.
            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                foreach (var attachment in attachments.Resource.ComLinq<Microsoft.Office.Interop.Outlook.Attachment>())
                {
                    if (pEmail.Attachments.IsSurrogate(attachment) && FileModified(pEmail, attachment))
                    {
                        list.Add(attachment.DisplayName);
                    }
                }
            }
            pChangedFileNameList = list.ToArray();
            return list.Count == 0;
        }

        /// <summary>
        /// The attachment's LastModified property holds DateTime ticks as a string; a missing or
        /// non-numeric value counts as unmodified.
        /// </summary>
        private bool FileModified(IEmail pEmail, Microsoft.Office.Interop.Outlook.Attachment pAttachment)
        {
            var fileInfo = new FileInfo(SurrogateAttachments.GetSurrogatePath(pAttachment));
            long lastModified;
            var accessor = new PropertyAccessor();
            if (accessor != null)
            {
                var lastModifiedPropertyStr = accessor.GetProperty(pAttachment, SurrogateAttachments.LastModifiedPropertySchemaName)?.ToString();
                if (lastModifiedPropertyStr != null && long.TryParse(lastModifiedPropertyStr, out lastModified))
                {
                    var lastUpdated = new DateTime(lastModified);
                    // Modified only when the surrogate file's LastWriteTime is strictly later;
                    // stored ticks T and a file written one second after T differ by 10,000,000
                    // ticks, which is greater than 0.
                    return fileInfo.LastWriteTime.Subtract(lastUpdated).Ticks > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// False only for a rich-text body when pMetCriteria is true; every other combination is
        /// acceptable.
        /// </summary>
        public bool AcceptableEmailFormat(bool pMetCriteria)
        {
            return !(EmailFormat == Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatRichText & pMetCriteria);
        }
        
        /// <summary>
        /// Names are compared case-insensitively; the first file with a name keeps it and later
        /// ones get counters from 2. Example: "a.txt", "A.TXT", "a.txt" leave the first unchanged
        /// and pass counters 2 and 3 to CreateUniqueFileName for the other two.
        /// </summary>
        public void RenamePackageFilesWithSameName()
        {
            var fileNameCounter = new Dictionary<string, int>();
            foreach (var packageFile in Files)
            {
                var lowerCaseFileName = packageFile.Name.ToLower();
                int counter;
                if (fileNameCounter.ContainsKey(lowerCaseFileName))
                {
                    // The first repeat raises the stored 1 to 2, so counter is never 1 here and
                    // the check below renames every repeat.
                    counter = ++fileNameCounter[lowerCaseFileName];
                }
                else
                {
                    counter = 0;
                }
                if (counter == 0)
                {
                    fileNameCounter.Add(lowerCaseFileName, 1);
                }
                if (counter > 1)
                {
                    packageFile.Name = IOUtils.CreateUniqueFileName(packageFile.Name, counter);
                }
            }
        }

        /// <summary>
        /// Falls back to the Path recorded at construction when the store no longer finds the
        /// folder by GUID.
        /// </summary>
        public void Serialize()
        {
            var packageFolder = GetFolder();
            if (packageFolder == null)
            {
                packageFolder = new DirectoryInfo(Path);
            }
            Serialize(packageFolder);
        }
        
        private void Serialize(DirectoryInfo pPackageFolder)
        {
            GetFolder();
            // The write happens only if the folder exists; otherwise nothing is written and
            // nothing is logged.
            SendOrPostCallback serializeCallback = delegate
            {
                if (pPackageFolder != null && Directory.Exists(pPackageFolder.FullName))
                {
                    try
                    {
                        // FileMode.Create replaces any earlier Package.xml, and FileShare.None
                        // blocks other access during the write.
                        using (var fs = new FileStream(System.IO.Path.Combine(pPackageFolder.FullName, SERIALIZED_PACKAGE_FILENAME), FileMode.Create, FileAccess.ReadWrite, FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                        {
                            this.SerializeHelper(fs);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are logged and swallowed, so callers get no sign that the file
                        // was not written.
                        Logger.Log.Error("Package serialization failed", e);
                    }
                }
            };
            // Send runs the callback on the add-in's synchronization context and blocks until it
            // finishes, so the file is complete when Serialize returns.
            ThisAddIn.SyncContext.Send(serializeCallback, null);
        }

        /// <summary>
        /// Returns true once Package.xml is read and decoded; a missing file, bad XML or a failed
        /// decode is logged and gives false.
        /// </summary>
        public static bool Deserialize(DirectoryInfo pPackageFolder, IPackageStore pPackageStore, IClientPolicy pClientPolicy, IFolderManager pFolderManager, IPackageViewer pPackageViewer, out Package pPackage)
        {
            pPackage = null;
            try
            {
                using (var fs = new FileStream(System.IO.Path.Combine(pPackageFolder.FullName, SERIALIZED_PACKAGE_FILENAME), FileMode.Open, FileAccess.Read, FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                {
                    DeserializeHelper(fs, pPackageStore, pClientPolicy, pFolderManager, pPackageViewer, out pPackage);
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Log.Error("Package deserialization failed", e);
            }
            return false;
        }

        /// <summary>
        /// Encoding runs on a deep copy so the live package keeps its plain text; the fields
        /// encoded here must match those decoded in DeserializeHelper, or reloaded values come back
        /// wrong.
        /// </summary>
        private void SerializeHelper(FileStream pStream)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Package));
            var xmlWriter = new System.Xml.XmlTextWriter(pStream, System.Text.Encoding.UTF8);
            var copy = ClassUtils.DeepCopy(this);
            if (copy.Files != null)
            {
                foreach (var packageFile in copy.Files)
                {
                    packageFile.Name = Encoding.Base64Encode(packageFile.Name);
                    packageFile.Path = Encoding.Base64Encode(packageFile.Path);
                }
            }
            copy.Subject = Encoding.Base64Encode(copy.Subject);
            copy.EmailBody = Encoding.Base64Encode(copy.EmailBody);
            copy.TemplateText = Encoding.Base64Encode(copy.TemplateText);
            copy.TemplateHtml = Encoding.Base64Encode(copy.TemplateHtml);
            copy.LinksAttachmentTemplate = Encoding.Base64Encode(copy.LinksAttachmentTemplate);
            if (copy.Workspace != null)
            {
                copy.Workspace.Base64Encode();
            }
            xmlSerializer.Serialize(xmlWriter, copy);
        }

        /// <summary>
        /// Decodes the same fields SerializeHelper encoded, then wires in the view and the other
        /// collaborators.
        /// </summary>
        private static void DeserializeHelper(FileStream pStream, IPackageStore pPackageStore, IClientPolicy pClientPolicy, IFolderManager pFolderManager, IPackageViewer pPackageViewer, out Package pPackage)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(Package));
            pPackage = (Package)xmlSerializer.Deserialize(pStream);
            pPackage.Subject = Encoding.Base64Decode(pPackage.Subject);
            pPackage.EmailBody = Encoding.Base64Decode(pPackage.EmailBody);
            pPackage.TemplateText = Encoding.Base64Decode(pPackage.TemplateText);
            pPackage.TemplateHtml = Encoding.Base64Decode(pPackage.TemplateHtml);
            pPackage.LinksAttachmentTemplate = Encoding.Base64Decode(pPackage.LinksAttachmentTemplate);
            if (pPackage.Workspace != null)
            {
                pPackage.Workspace.Base64Decode();
            }
            if (pPackage.Files != null)
            {
                foreach (var packageFile in pPackage.Files)
                {
                    packageFile.Name = Encoding.Base64Decode(packageFile.Name);
                    packageFile.Path = Encoding.Base64Decode(packageFile.Path);
                }
            }
            // An existing view for the package is reused, so a reload does not create a second
            // one; otherwise a new view is made.
            IPackageView packageView = (pPackageViewer != null) ? pPackageViewer.FindView(pPackage) : null;
            if (packageView == null)
            {
                pPackage._packageView = pPackageViewer.CreateView(pPackage);
            }
            else
            {
                pPackage._packageView = packageView;
            }
            pPackage._packageStore = pPackageStore;
            pPackage._clientPolicy = pClientPolicy;
            pPackage._folderManager = pFolderManager;
        }
    }
}
