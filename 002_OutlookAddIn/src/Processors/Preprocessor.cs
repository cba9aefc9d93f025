/*
 * Runs the pre-send pipeline for one outgoing Outlook mail item. It first decides whether the
 * email is managed at all, and unmanaged emails get their attachments restored and are sent as
 * ordinary mail. For a managed email it creates a local package folder and copies the attachments
 * into it on a BackgroundWorker. When started from InitiateProcessing, that worker thread then
 * asks the server to initiate a workspace, uploads the package, commits the workspace and hands
 * the package to the postprocessor. Each stage records its state through UpdatePackageState, which
 * also refreshes the view and serializes the package. Code that must run on the add-in's
 * synchronization context is marshalled there with a blocking Send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.Processors;
using OutlookAddIn.Service;
using OutlookAddIn.Service.DTO.Workspace;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.Processors
{
    /// <summary>
    /// Preprocessor class. An instance of this class handles pre-send operations 
    /// for one email item. It creates a local package, persists the attachments into it
    /// in the background, initiates a workspace on the server, uploads the package
    /// and commits the workspace.
    /// </summary>
    public sealed class Preprocessor : AbstractProcessor, IPreprocessor
    {
        /// <summary>
        /// Dialog built once in the constructor and reused for every server-unavailable prompt. Its
        /// AskAgain value is read after each Show.
        /// </summary>
        private readonly MessageBoxYesNoCheck _mbServerUnavailable;
        private readonly IAddinSettings _addinSettings;
        private readonly IServerPolicy _serverPolicy;
        private readonly IClientPolicy _clientPolicy;
        private readonly IAddinState _addinState;
        private readonly IPackageViewer _packageViewer;
        private readonly IHttpService _httpService;
        private readonly IDisplayStatus _displayStatus;
        private readonly IPostprocessor _postProcessor;
        private readonly ISendOptions _sendOptions;
        private readonly IOutlookMessageBox _outlookMessageBox;

        /// <summary>
        /// The base constructor receives the package store, entity factory and Outlook application,
        /// which this class uses as _packageStore, _entityFactory and _application.
        /// </summary>
        public Preprocessor(Outlook.Application pApplication, IAddinSettings pAddinSettings, IServerPolicy pServerPolicy, IClientPolicy pClientPolicy, IAddinState pAddinState,
            IPackageViewer pPackageViewer, IHttpService pHttpService, IDisplayStatus pDisplayStatus, IPostprocessor pPostProcessor, ISendOptions pSendOptions, 
            IEntityFactory pEntityFactory, IOutlookMessageBox pOutlookMessageBox, IPackageStore pPackageStore) : base(pPackageStore, pEntityFactory, pApplication)
        {
            _addinState = pAddinState;
            _addinSettings = pAddinSettings;
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _packageViewer = pPackageViewer;
            _httpService = pHttpService;
            _displayStatus = pDisplayStatus;
            _postProcessor = pPostProcessor;
            _sendOptions = pSendOptions;
            _outlookMessageBox = pOutlookMessageBox;
            // The add-in's display name fills the placeholder in the resource text.
            String messageText = String.Format(Resources.Processors.Preprocessor.ServerUnavailableMessage, "EFT Outlook Add-in");
            _mbServerUnavailable = new MessageBoxYesNoCheck(pApplication, Resources.Processors.Preprocessor.ServerUnavailableCaption, messageText, true);
        }

        /// <summary>
        /// This is the starting point for processing an email item that is being sent.
        /// </summary>
        public void InitiateProcessing(Outlook.MailItem pMailItem)
        {
            // These are declared outside the try so the catch can pass whatever was created before
            // a failure. Both are still null if the exception comes before CreatePackageFolder.
            DirectoryInfo packageFolder = null;
            IPackage package = null;

            try
            {
                IEmail email = _entityFactory.CreateEmail(pMailItem);
                // The process tag is cleared and the item saved before anything else, so the
                // stored item no longer carries the tag even if a later step throws.
                email.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);
                email.Save();

                // Settings recorded for this email through the send options take priority. Without
                // them, defaults are built from the client policy.
                IPackageSettings packageSettings = _sendOptions.GetPackageSettingsForEmail(email) ?? new PackageSettings(_clientPolicy);

                // Only the server value FORCE_NOT_SECURE overrides a request to secure the body.
                // Every other policy value leaves the package setting as chosen.
                if (packageSettings.SecureMessageBody && _serverPolicy.Settings.SecureMessageBody == SECURE_MESSAGE_BODY_POLICY.FORCE_NOT_SECURE)
                {
                    packageSettings.SecureMessageBody = false;
                }

                // An ignored email has no package yet, so null is passed. Its attachments are
                // restored and it is sent unmanaged.
                if (IgnoreEmail(email, packageSettings))
                {
                    HandleEmailNotManaged(email, null);
                    return;
                }

                // The folder is created first because its Name becomes the package GUID written
                // onto the email in CreateLocalPackage.
                packageFolder = _packageStore.CreatePackageFolder();
                package = CreateLocalPackage(email, packageFolder, packageSettings);
                // Returns as soon as the worker is started. From then on, failures are handled
                // inside PersistAttachmentsWorker_DoWork, not by the catch below.
                PersistAttachmentsAsync(package, packageFolder, email.MailItem);
            }
            catch (Exception ex)
            {
                HandleProcessingFailure(pMailItem, packageFolder, package, ex);
            }
        }

        /// <summary>
        /// Reads, on the calling thread, the session's MAPIOBJECT, the item's EntryID and its
        /// parent folder's StoreID. It then passes these with the package and email to a
        /// BackgroundWorker whose DoWork does the rest.
        /// </summary>
        public void PersistAttachmentsAsync(IPackage pPackage, DirectoryInfo pPackageFolder, Outlook.MailItem pMailItem)
        {
            // The worker gets its own IEmail from CreateEmail, and the worker's finally block
            // releases that wrapper's MailItem.
            IEmail email = _entityFactory.CreateEmail(pMailItem);

            // Both using blocks end as soon as RunWorkerAsync returns, usually before the worker
            // has run. The worker therefore depends only on the values read into
            // persistFilesParams.
            using (var nameSpaceCleaner = _application.Session.WithComCleanup())
            using (var mailItemParentFolder = ((Outlook.MAPIFolder)email.MailItem.Parent).WithComCleanup())
            {
                var persistFilesParams = new PersistAttachmentsParams(pPackageFolder, nameSpaceCleaner.Resource.MAPIOBJECT, email.MailItem.EntryID, mailItemParentFolder.Resource.StoreID, pPackage, email);
                
                // No RunWorkerCompleted handler is attached, so every outcome, errors included, is
                // dealt with inside PersistAttachmentsWorker_DoWork.
                var persistFilesWorker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = false
                };
                persistFilesWorker.DoWork += PersistAttachmentsWorker_DoWork;
                persistFilesWorker.RunWorkerAsync(persistFilesParams);
            }
        }

        /// <summary>
        /// Builds a WorkspaceInitiateRequest from the package settings and server policy, sends it,
        /// and on success stores the returned workspace and continues with UploadPackage.
        /// </summary>
        public void InitiateWorkspace(IPackage pPackage, IEmail pEmail)
        {
            UpdatePackageState(pPackage, PACKAGE_STATE.PENDING_WORKSPACE_INITIATE);
            // The view is shown before any early return, so the user sees the pending state even
            // when the server cannot be reached.
            pPackage.View.DisplayView(true);

            // Connectivity is tested before the disabled state. A disconnected add-in therefore
            // follows the server-unavailable behaviour even when it is also disabled.
            if (!_addinState.IsConnected())
            {
                HandleServerUnavailable(pEmail, pPackage);
                return;
            }

            if (_addinState.IsDisabled())
            {
                HandleEmailNotManaged(pEmail, pPackage);
                return;
            }

            // Policy can only switch authentication on. A package that asks for authentication
            // keeps it even when policy does not require it.
            if (_serverPolicy.Settings.AuthenticationRequired)
            {
                pPackage.Settings.AuthenticationRequired = true;
            }

            // Both expirations are converted to seconds so that different units can be compared.
            // Example: server 7 days and package 30 days gives the server's 7 days. Package 2 days
            // gives the package's 2 days.
            WorkspaceExpiration expiration;
            long serverExpirationInSeconds = DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit,
                                                                                  _serverPolicy.Settings.Expiration);
            long requestedExpirationInSeconds = DateUtils.ConvertExpirationToSeconds(pPackage.Settings.ExpirationUnit,
                                                                                     pPackage.Settings.Expiration);
            // The server's expiration is used for MAX_ALLOWED, for an unset unit (the enum's
            // default value), or for a request longer than the server allows.
            if (pPackage.Settings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED ||
                pPackage.Settings.ExpirationUnit == default(EXPIRATION_UNIT) ||
                requestedExpirationInSeconds > serverExpirationInSeconds)
            {
                expiration = new WorkspaceExpiration(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
            }
            else
            {
                expiration = new WorkspaceExpiration(pPackage.Settings.ExpirationUnit, pPackage.Settings.Expiration);
            }

            var notifyPeriod = pPackage.Settings.NotificationFrequency;
            var workspaceNotifications = new WorkspaceNotifications();
            workspaceNotifications.SetNotifyPeriod(notifyPeriod);

            // A blank or whitespace-only subject is replaced by the resource text, so the request
            // never carries an empty subject.
            string subject = !string.IsNullOrWhiteSpace(pPackage.Subject)
                                 ? pPackage.Subject
                                 : Resources.Processors.Preprocessor.NoSubject;

            // SingleUse is set only for the IMMEDIATELY unit. Anonymous is the inverse of
            // AuthenticationRequired after the policy override above. The full plain-text body is
            // sent, together with the SecureMessageBody flag.
            var initiateRequest = new WorkspaceInitiateRequest
            {
                Type = WorkspaceInitiateRequest.WorkspaceTypeTransactional,
                From = pPackage.Sender.EmailAddress,
                Subject = subject,
                Message = pEmail.MailItem.Body, 
                SecureMessageBody = pPackage.Settings.SecureMessageBody,
                Expiration = expiration,
                SingleUse = pPackage.Settings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY,
                Anonymous = !pPackage.Settings.AuthenticationRequired,
                Notifications = workspaceNotifications,
            };

            // Each expanded recipient, set earlier in CriteriaMet, becomes a participant with its
            // address and recipient type.
            pPackage.ExpandedRecipients.ToList().ForEach(r =>
            {
                var participant = new WorkspaceParticipant(r.EmailAddress, r.Type);
                initiateRequest.Participants.Add(participant);
            });

            // Files is still null when no attachment was persisted. An empty array lets the rename
            // and the loop run over zero files, so the request lists none.
            if (pPackage.Files == null)
            {
                pPackage.Files = new PackageFile[] { };
            }

            // Called before the names are copied, so the request carries the names as they stand
            // after this renaming.
            pPackage.RenamePackageFilesWithSameName();

            foreach (var file in pPackage.Files)
            {
                var workspaceFile = new WorkspaceFile { Name = file.Name };
                initiateRequest.Files.Add(workspaceFile);
            }

            var webResult = _httpService.TwsInitiate(initiateRequest);
            // Conflict and Forbidden are handled before the generic handler. They reset the email,
            // show their own warning with any server error detail, and do not set
            // TransmissionError.
            if (webResult.StatusCode == HttpStatusCode.Conflict)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);
                string conflictMessage = String.Format(Resources.Processors.Preprocessor.TwsInitiateConflictMessage, "EFT Outlook Add-in");
                conflictMessage = AppendEftError(conflictMessage, webResult);
                _outlookMessageBox.ShowModal(conflictMessage, Resources.Processors.Preprocessor.TwsInitiateCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (webResult.StatusCode == HttpStatusCode.Forbidden)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);
                string forbiddenMessage = AppendEftError(Resources.Processors.Preprocessor.TwsInitiateForbiddenMessage, webResult);
                _outlookMessageBox.ShowModal(forbiddenMessage, Resources.Processors.Preprocessor.TwsInitiateCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Any other status goes through HandleWebRequestResult, which either allows a retry,
            // resets the email, or lets the pipeline continue.
            if (!HandleWebRequestResult(webResult, pEmail, pPackage))
            {
                return;
            }

            // The workspace is stored and saved before the upload starts, so the serialized
            // package already holds it when UploadPackage and CommitWorkspace run.
            pPackage.Workspace = webResult.Response;
            pPackage.Serialize();

            UploadPackage(pPackage, pEmail);
        }

        public void UploadPackage(IPackage pPackage, IEmail pEmail)
        {
            // A package uploaded PACKAGE_FAULT_LIMIT times is not uploaded again: it is left
            // unrecoverable, for the user to recover its email.
            if (pPackage.UploadAttempts >= PACKAGE_FAULT_LIMIT)
            {
                UpdatePackageState(pPackage, PACKAGE_STATE.PACKAGE_UNRECOVERABLE);
                return;
            }

            // The attempt is counted and saved, through UpdatePackageState, before the upload. A
            // call that throws still counts toward PACKAGE_FAULT_LIMIT.
            pPackage.UploadAttempts++;
            UpdatePackageState(pPackage, PACKAGE_STATE.PENDING_PACKAGE_UPLOAD);

            var webResult = _httpService.UploadPackage(pPackage);
            // An entity-too-large response resets the email and tells the user. It is not treated
            // as recoverable, so it is not retried.
            if (webResult.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);

                _outlookMessageBox.ShowModal(Resources.Processors.Preprocessor.RequestEntityTooLargeMessage, Resources.Processors.Preprocessor.FileUploadCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            if (!HandleWebRequestResult(webResult, pEmail, pPackage))
                return;

            CommitWorkspace(pPackage, pEmail);
        }

        /// <summary>
        /// Moves the package to commit, takes the workspace GUID as the package ID, picks the
        /// server's email templates, commits, and on success hands the package to the
        /// postprocessor.
        /// </summary>
        public void CommitWorkspace(IPackage pPackage, IEmail pEmail)
        {
            UpdatePackageState(pPackage, PACKAGE_STATE.PENDING_WORKSPACE_COMMIT);
            var sharedId = pPackage.Workspace.GetWorkspaceGuid();
            pPackage.ID = sharedId;

            // The template pair depends on whether the body is secured. It is saved with the
            // package when the state changes to PENDING_EMAIL_DELIVERY below.
            if (pPackage.Settings.SecureMessageBody)
            {
                pPackage.TemplateText = _serverPolicy.Settings.EmailTemplateTextWithSecureMB;
                pPackage.TemplateHtml = _serverPolicy.Settings.EmailTemplateHtmlWithSecureMB;
            }
            else
            {
                pPackage.TemplateText = _serverPolicy.Settings.EmailTemplateText;
                pPackage.TemplateHtml = _serverPolicy.Settings.EmailTemplateHtml;
            }

            var webResult = _httpService.TwsCommit(sharedId);
            if (!HandleWebRequestResult(webResult, pEmail, pPackage))
                return;

            var postProcessCallback = new SendOrPostCallback(a =>
            {
                _postProcessor.PackageTransferComplete(pPackage);
            });

            // The delivery state is saved before the handoff, so the package already records it
            // while the postprocessor runs.
            UpdatePackageState(pPackage, PACKAGE_STATE.PENDING_EMAIL_DELIVERY);

            // Send blocks the worker thread until PackageTransferComplete has run on the add-in's
            // synchronization context.
            ThisAddIn.SyncContext.Send(postProcessCallback, null);
        }

        /// <summary>
        /// Returns true when Restore succeeds. On any exception it resets the email, shows either
        /// the web-services-disabled message or the restore failure with the exception text, and
        /// returns false.
        /// </summary>
        public bool RestoreAttachments(Outlook.MailItem pMailItem, IEmail pEmail, IPackage pPackage)
        {
            bool result = true;

            try
            {
                pEmail.Attachments.Restore();
            }
            catch(Exception e)
            {
                result = false;

                // The mail item is passed by ref, but this method's caller still holds its own
                // reference and does not see any replacement.
                ResetEmail(ref pMailItem, pPackage, _application);

                if(_addinState.WebServicesUnavailable())
                {
                    _outlookMessageBox.ShowModal(Resources.Processors.Preprocessor.WebServicesDisabledMessage, Resources.Processors.Preprocessor.WebServicesDisabledCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    string badRestoreMessage = String.Format(Resources.Processors.Preprocessor.AttachmentRestoreFailedMessage, e.Message);
                    _outlookMessageBox.ShowModal(badRestoreMessage, Resources.Processors.Preprocessor.AttachmentRestoreFailedCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the folder name onto the email as its package GUID and saves the email before
        /// building the package. This ties the stored email to its folder.
        /// </summary>
        private IPackage CreateLocalPackage(IEmail pEmail, DirectoryInfo pPackageFolder, IPackageSettings pPackageSettings)
        {
            pEmail.Properties.CreateProperty(Entity.Properties.PackageGuidTag, pPackageFolder.Name);
            pEmail.Save();

            var package = _entityFactory.CreatePackage(pEmail, pPackageFolder, pPackageSettings, _packageViewer);
            package.InUse = true;
            UpdatePackageState(package, PACKAGE_STATE.PENDING_FILE_PERSISTENCE);
            // The package is registered with the store only after its state has been set and
            // saved.
            _packageStore.AddPackageFolder(pPackageFolder, package);

            return package;
        }

        /// <summary>
        /// Runs on the BackgroundWorker's thread. Holding a lock on the package folder's
        /// DirectoryInfo keeps out any other code that locks that same instance while the package
        /// is being built.
        /// </summary>
        private void PersistAttachmentsWorker_DoWork(object pSender, DoWorkEventArgs pEventArgs)
        {
            var persistParams = pEventArgs.Argument as PersistAttachmentsParams;
            var packageFolder = persistParams.PackageFolder;
            var package = persistParams.Package;
            var email = persistParams.Email;

            lock (packageFolder)
            {
                try
                {
                    package.InUse = false;
                    package.Serialize();

                    // Attachments are persisted before CriteriaMet, because the criteria depend on
                    // surrogate attachments and on the package Size filled in here.
                    PersistAttachments(persistParams);

                    // When CriteriaMet is false, it has already restored and sent the email or
                    // reset it, so nothing more happens here.
                    if (CriteriaMet(email, package))
                    {
                        InitiateWorkspace(package, email);
                    }
                }
                catch (COMException e)
                {
                    // A COM error with the code checked here is only logged: no reset and no
                    // dialog. The package keeps the last state it reached. Other COM errors and
                    // all other exceptions go to HandleProcessingFailure.
                    if (e.ErrorCode == unchecked((int)0x8000FFFF))
                    {
                        Logger.Log.Error("E_UNEXPECTED COM exception occurred, recovery thread will retry", e);
                    }
                    else
                    {
                        HandleProcessingFailure(email.MailItem, packageFolder, package, e);
                    }
                }
                catch (Exception e2)
                {
                    HandleProcessingFailure(email.MailItem, packageFolder, package, e2);
                }
                finally
                {
                    // Runs on every path, so the worker's reference to the mail item is released
                    // even after a failure. Later code in this worker must not touch
                    // email.MailItem.
                    email.MailItem.ReleaseComObject();
                }
            }
        }

        /// <summary>
        /// Persist fills two lists: the package files written to the folder and the indexes of
        /// embedded attachments. These are then copied onto the package.
        /// </summary>
        private void PersistAttachments(PersistAttachmentsParams persistParams)
        {
            IEmail email = persistParams.Email;
            IPackage package = persistParams.Package;
            DirectoryInfo packageFolder = persistParams.PackageFolder;
            string mailItemEntryId = persistParams.MailItemEntryId;
            string mailItemStoreId = persistParams.MailItemStoreId;
            object sessionMapiObject = persistParams.SessionMapiObject;

            List<PackageFile> persistedFiles = new List<PackageFile>();
            List<int> embeddedAttachmentIndexes = new List<int>();

            email.Attachments.Persist(package, packageFolder, mailItemEntryId, mailItemStoreId, sessionMapiObject, persistedFiles, embeddedAttachmentIndexes);

            // Files is replaced only when at least one file was persisted. Otherwise it is left as
            // it was, null for a new package.
            if (persistedFiles.Count > 0)
            {
                package.Files = new PackageFile[persistedFiles.Count];

                // Size is added to, not reset. Example: files of 3 MB and 5 MB raise Size by 8 MB.
                for (int i = 0; i < persistedFiles.Count; i++)
                {
                    package.Files[i] = persistedFiles[i];
                    package.Size += package.Files[i].Size;
                }

                email.Attachments.CopyFilesBelowSurrogateThreshold(persistedFiles, packageFolder);
            }

            // Called whether or not any files were persisted.
            _packageStore.LockPackageFiles(package);

            // The embedded indexes are assigned only when there is at least one.
            if (embeddedAttachmentIndexes.Count > 0)
            {
                package.EmbeddedAttachmentIndexes = embeddedAttachmentIndexes.ToArray();
            }
        }

        /// <summary>
        /// The lambda runs on the add-in's synchronization context and sets the captured locals.
        /// These are read after the blocking Send returns. True only when the email needs managing
        /// and ValidPackage accepts it.
        /// </summary>
        private bool CriteriaMet(IEmail pEmail, IPackage pPackage)
        {
            bool validPackage = false;
            bool metCriteria = false;

            var preProcessCallback = new SendOrPostCallback(a =>
            {
                // The limit is in megabytes, so 10 becomes 10485760 bytes. A limit of 0 turns the
                // size test off.
                int maxMsgSize = _serverPolicy.Settings.MessageSizeLimitInMegabytes * 1024 * 1024;
                // One condition is enough to manage the email. Example: with a 10 MB limit, a 12
                // MB package is managed even without any surrogate attachment or secure body.
                metCriteria = pEmail.Attachments.HasSurrogate() || pPackage.Settings.SecureMessageBody
                              || (maxMsgSize > 0 && pPackage.Size > maxMsgSize);

                // An email that does not need managing is restored and sent unmanaged. Sender and
                // recipients are then never set.
                if (!metCriteria)
                {
                    HandleEmailNotManaged(pEmail, pPackage);
                    return;
                }

                pPackage.SetExpandedRecipients(pEmail);
                pPackage.SetSender(pEmail);
                validPackage = ValidPackage(pEmail, pPackage, metCriteria);
            });

            ThisAddIn.SyncContext.Send(preProcessCallback, null);

            return metCriteria && validPackage;
        }

        /// <summary>
        /// The state is set, the view refreshed, then the package serialized, so the saved state
        /// always matches the view.
        /// </summary>
        private void UpdatePackageState(IPackage pPackage, PACKAGE_STATE pPackageStatus)
        {
            pPackage.State = pPackageStatus;
            pPackage.View.UpdateView();
            pPackage.Serialize();
        }

        private bool HandleWebRequestResult<T>(HttpServiceResult<T> pResult, IEmail pEmail, IPackage pPackage)
        {
            // A recoverable result returns false but does not reset the email, so the package
            // keeps its state, saved with its transmission error for the recovery to retry.
            if (pResult.IsRecoverable())
            {
                pPackage.TransmissionError = true;
                pPackage.Serialize();
                return false;
            }

            // A non-recoverable failure resets the email and shows the server's error detail. The
            // pipeline stops here.
            if (!pResult.Success)
            {
                Logger.Log.Error("Could not complete web request");

                var mailItem = pEmail.MailItem;
                ResetEmail(ref mailItem, pPackage, _application);
                string message = AppendEftError(Resources.Processors.Preprocessor.WebRequestErrorMessage, pResult);
                _outlookMessageBox.ShowModal(message, Resources.Processors.Preprocessor.WebRequestErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The null-conditional chains allow a null result or null error info. Each part is added
        /// after a blank line, and only when present.
        /// </summary>
        private string AppendEftError<T>(string pMessage, HttpServiceResult<T> pServiceResult)
        {
            var resultMessage = pServiceResult?.EftErrorInfo?.ResultMessage;
            var errorItems = pServiceResult?.EftErrorInfo?.ErrorItems;
            var errorItemsContainEmails = pServiceResult?.EftErrorInfo?.ErrorItemsContainEmails();

            if (!(string.IsNullOrWhiteSpace(resultMessage)))
            {
                pMessage += Environment.NewLine + Environment.NewLine;
                pMessage += string.Format(Resources.Processors.Preprocessor.EftErrorMessage, resultMessage);
            }

            // The disallowed-recipients line is added only when the error info says its items
            // contain email addresses. The items are joined with commas.
            if (errorItemsContainEmails.HasValue && errorItemsContainEmails.Value)
            {
                pMessage += Environment.NewLine + Environment.NewLine;
                pMessage += $"{Resources.Processors.Preprocessor.RecipientsDisallowed} {string.Join(", ", errorItems)}";
            }

            return pMessage;
        }

        /// <summary>
        /// Logs the exception, then handles it on the add-in's synchronization context, blocking
        /// until that finishes. Any exception thrown while handling falls through to
        /// LastResortExceptionHandler.
        /// </summary>
        private void HandleProcessingFailure(Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder, IPackage pPackage, Exception pException)
        {
            Logger.Log.Error("A processing exception has occurred; attempting to handle it", pException);

            var preProcessCallback = new SendOrPostCallback(a =>
            {
                try {
                    // The specialized check runs first because it may show its own dialog. The
                    // email is reset either way, and the general prompt appears only when no
                    // specialized handling fired.
                    bool specializedHandlingFired = SpecializedExceptionHandler.ServerObjectCountExceeded(pException, _outlookMessageBox);
                    ResetEmail(ref pMailItem, pPackage, _application);
                    if (!specializedHandlingFired)
                    {
                        HandleGeneralPreprocessingFailure(pMailItem, pPackageFolder, pPackage, pException);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error("Handling preprocessing failure", e);
                    SpecializedExceptionHandler.LastResortExceptionHandler(pPackage, _outlookMessageBox);
                }
            });

            ThisAddIn.SyncContext.Send(preProcessCallback, null);
        }

        /// <summary>
        /// Tells the user preprocessing failed. Depending on server policy it offers to send the
        /// email unmanaged, and does so with no package when the user answers Yes.
        /// </summary>
        private void HandleGeneralPreprocessingFailure(Outlook.MailItem pMailItem, DirectoryInfo pPackageFolder, IPackage pPackage, Exception pException)
        {
            //prompt to send regular email since it can't be sent managed
            string promptForRestoredEmailMessage = Resources.Processors.Preprocessor.PreprocessingFailureMessage;
            MessageBoxButtons msgBoxBtns = MessageBoxButtons.OK;
            string specificMessage = string.Empty;

            Logger.Log.Error(string.Format("Preprocessing email with subject \"{0}\"", pMailItem.Subject), pException);

            // Only a MemberAccessException puts its message, in parentheses, into the dialog text.
            // Otherwise the second placeholder stays empty.
            if (pException is MemberAccessException)
            {
                specificMessage = string.Format("({0}) ", pException.Message);
            }

            // When the server policy is SEND, the dialog has only OK, never returns Yes, and the
            // email stays reset. Any other value adds the question and Yes/No buttons.
            if (_serverPolicy.Settings.ServerUnavailableBehavior != SERVER_UNAVAILABLE.SEND)
            {
                promptForRestoredEmailMessage = string.Format("{0}  {1}", promptForRestoredEmailMessage, Resources.Processors.Preprocessor.PreprocessingFailureMessageBoxMessage);
                msgBoxBtns = MessageBoxButtons.YesNo;
            }

            if (_outlookMessageBox.ShowModal(
                string.Format(promptForRestoredEmailMessage, "EFT Outlook Add-in", specificMessage),
                Resources.Processors.Preprocessor.PreprocessingFailureCaption,
                msgBoxBtns,
                MessageBoxIcon.Stop) == DialogResult.Yes)
            {
                IEmail email = _entityFactory.CreateEmail(pMailItem);
 
                HandleEmailNotManaged(email, null);
            }
        }

        /// <summary>
        /// An email is ignored when the add-in is disabled, when the client policy has not been
        /// applied, or when the body is rich text.
        /// </summary>
        private bool IgnoreEmail(IEmail pEmail, IPackageSettings pPackageSettings)
        {
            if (_addinState.IsDisabled() || !_clientPolicy.PolicyApplied)
            {
                Logger.Log.Info("Not processing email since the addin is disabled");
                return true;
            }
            if (pEmail.Body.GetFormat() == Outlook.OlBodyFormat.olFormatRichText)
            {
                Logger.Log.Info("Not processing rich-text message");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs three checks in order, and the first one that fails decides the outcome. Missing
        /// files always fail. Modified files are left to the user. Finally, the email format must
        /// be acceptable.
        /// </summary>
        private bool ValidPackage(IEmail pEmail, IPackage pPackage, bool pMetCriteria)
        {
            bool result = true;
            Outlook.MailItem mailItem = pEmail.MailItem;

            string[] missingFiles;
            // Missing files reset the email and return false without offering a choice.
            if (!(pPackage.VerifyFilesExist(out missingFiles)))
            {
                var missingFilesString = string.Join(", ", missingFiles);

                _outlookMessageBox.ShowModal(string.Format(Resources.Processors.Preprocessor.AttachmentsMissingMessage, missingFilesString),
                    Resources.Processors.Preprocessor.AttachmentsMissingCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ResetEmail(ref mailItem, pPackage, _application);

                result = false;
            }
            else if (!(pPackage.VerifyFilesUnmodified(pEmail, out missingFiles)))
            {
                var modifiedFilesString = string.Join(", ", missingFiles);

                var choice = _outlookMessageBox.ShowModal(string.Format(Resources.Processors.Preprocessor.AttachmentsModifiedMessage, modifiedFilesString),
                    Resources.Processors.Preprocessor.AttachmentsModifiedCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                // Answering No removes the last-modified property from the attachments before the
                // email is reset. Yes keeps the package as it is.
                if (choice == DialogResult.No)
                {
                    pEmail.Attachments.RemoveProperty(SurrogateAttachments.LastModifiedPropertySchemaName);
                }

                result = (choice == DialogResult.Yes);
                if (!result)
                {
                    ResetEmail(ref mailItem, pPackage, _application);
                }
            }
            else if (!(pPackage.AcceptableEmailFormat(pMetCriteria)))
            {
               string msg = string.Format(Resources.Processors.Preprocessor.MessageInRichText, "EFT Outlook Add-in");
               _outlookMessageBox.ShowModal(msg, Resources.Processors.Preprocessor.MessageInRichTextCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);

               ResetEmail(ref mailItem, pPackage, _application);

               result = false;
            }

            return result;
        }

        private void HandleServerUnavailable(IEmail pEmail, IPackage pPackage)
        {
            // With the PROMPT behaviour the dialog below sets ignoreEmail. With QUEUE nothing
            // happens, so the email is neither sent nor reset.
            bool ignoreEmail = _clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.SEND;
            // Only PROMPT shows the dialog. SEND goes straight to HandleIgnoredEmail.
            bool promptUser = _clientPolicy.Settings.ServerUnavailableBehavior == SERVER_UNAVAILABLE.PROMPT;

            if (promptUser)
            {
                DisplayServerUnavailableDialog(ref ignoreEmail);
            }

            if (ignoreEmail)
            {
                HandleIgnoredEmail(pEmail, pPackage, promptUser);
            }
        }

        /// <summary>
        /// When the email fits the size limit, it is restored and sent unmanaged. Otherwise it is
        /// only logged, and the user is told only if the dialog was shown. The email itself is left
        /// as it is.
        /// </summary>
        private void HandleIgnoredEmail(IEmail pEmail, IPackage pPackage, bool pPromptUser)
        {
            if (!(MessageSizeExceedsLimit(pEmail, pPackage)))
            {
                HandleEmailNotManaged(pEmail, pPackage);
            }
            else
            {
                Logger.Log.Info("Message size too large to send without EFT");

                if (pPromptUser)
                {
                    string messageText = String.Format(Resources.Processors.Preprocessor.AttachmentSizeExceededMessage, "EFT Outlook Add-in");

                    _outlookMessageBox.ShowModal(messageText, Resources.Processors.Preprocessor.AttachmentSizeExceededCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// The stored send options are removed first, so the email loses its package settings on
        /// every path through here.
        /// </summary>
        private void HandleEmailNotManaged(IEmail pEmail, IPackage pPackage)
        {
            _sendOptions.RemovePackageSettingsForEmail(pEmail);

            // A rich-text body with surrogate attachments is reset and the user warned, without
            // any attempt to restore attachments.
            if (pEmail.Body.GetFormat() == Outlook.OlBodyFormat.olFormatRichText && pEmail.Attachments.HasSurrogate())
            {
                HandleDisallowedRichTextMessage(pEmail.MailItem, pPackage);
                return;
            }

            // When the restore fails, RestoreAttachments has already reset the email and informed
            // the user.
            if (RestoreAttachments(pEmail.MailItem, pEmail, pPackage))
            {
                HandleRestoredEmail(pEmail, pPackage);
            }
        }

        private void HandleDisallowedRichTextMessage(Outlook.MailItem pMailItem, IPackage pPackage)
        {
            ResetEmail(ref pMailItem, pPackage, _application);
            string msg = string.Format(Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentMessage, "EFT Outlook Add-in");
            _outlookMessageBox.ShowModal(msg, Resources.Processors.Preprocessor.RtfEmailWithSurrogateAttachmentCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Marks the email as ignored and removes its process and package tags. It saves before the
        /// package is removed and the email sent, so the sent item carries the new tags.
        /// </summary>
        private void HandleRestoredEmail(IEmail pEmail, IPackage pPackage)
        {
            pEmail.Properties.CreateProperty(Entity.Properties.IgnoreEmailTag, "true");
            pEmail.Properties.RemoveProperty(Entity.Properties.ProcessEmailTag);
            pEmail.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);
            pEmail.Save();

            RemovePackage(pPackage);

            SendEmail(pEmail, pPackage);
        }

        /// <summary>
        /// Returns false when the limit is 0. Otherwise it compares the mail item's size plus the
        /// surrogate file sizes with the limit. Example: a 20 MB limit is 20971520 bytes, so a 1 MB
        /// item with 25 MB of surrogates exceeds it.
        /// </summary>
        private bool MessageSizeExceedsLimit(IEmail pEmail, IPackage pPackage)
        {
            if (_serverPolicy.Settings.MessageSizeLimitInMegabytes == 0)
            {
                return false;
            }

            long cumulativeSizeOfSurrogates = GetAggregateSurrogateSize(pPackage);

            long maxMessageSizeAllowed = GetMaxMessageSize();

            return ((pEmail.MailItem.Size + cumulativeSizeOfSurrogates) > maxMessageSizeAllowed);
        }

        private long GetMaxMessageSize()
        {
            return (_serverPolicy.Settings.MessageSizeLimitInMegabytes * 1024 * 1024);
        }

        private long GetAggregateSurrogateSize(IPackage pPackage)
        {
            // Counts files that are or were surrogates. A null Files array gives 0.
            return ((from file in (pPackage.Files ?? new PackageFile[0]) where (file.IsSurrogate || file.WasSurrogate) select file.Size).Sum());
        }

        /// <summary>
        /// The out value is true only for Yes.
        /// </summary>
        private void DisplayServerUnavailableDialog(ref bool pIgnoreEmail)
        {
            DialogResult result = _mbServerUnavailable.Show();
            bool checkBoxValue = _mbServerUnavailable.AskAgain();

            pIgnoreEmail = (result == DialogResult.Yes);

            // The choice is saved to the client policy only when the dialog was not cancelled and
            // AskAgain returned false. Yes is saved as SEND and anything else as QUEUE.
            if (DialogResult.Cancel != result && !checkBoxValue)
            {
                SERVER_UNAVAILABLE selectedChoice = (result == DialogResult.Yes) ? SERVER_UNAVAILABLE.SEND : SERVER_UNAVAILABLE.QUEUE;
                _clientPolicy.Settings.ServerUnavailableBehavior = selectedChoice;
                _clientPolicy.Serialize();
            }
        }

        /// <summary>
        /// Only a COM error with the code checked below resets the email. Other COM errors are
        /// caught with no further action, and non-COM exceptions reach the caller.
        /// </summary>
        private void SendEmail(IEmail pEmail, IPackage pPackage)
        {
            Outlook.MailItem mailItem = pEmail.MailItem;

            try
            {
                pEmail.Send();
            }
            catch (COMException e)
            {
                if (e.ErrorCode == unchecked((int)0x80004004))
                {
                    ResetEmail(ref mailItem, pPackage, _application);
                }
            }
        }
    }
}
