/*
 * Handles ribbon clicks in an Outlook compose window, either attaching files through a file dialog
 * or toggling a per-message secure-body setting. Both attach handlers lead into
 * HandleAttachFile_Click. It builds an email entity, checks the account or the body format, opens
 * one shared multiselect dialog and passes the chosen paths to an attach strategy supplied as a
 * delegate. The advanced strategy compares the projected message size with the server limit and
 * then attaches the files natively or as surrogates. The secure-body handlers read and write
 * package settings through the supplied ISendOptions, falling back to client-policy defaults.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Office.Interop.Outlook;

using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

using OutlookAddIn.Extensions;
using OutlookAddIn.Log;

using Resources = OutlookAddIn.Resources;
using OutlookAddIn.Processors;
using OutlookAddIn.Entity;
using OutlookAddIn.Settings;

namespace OutlookAddIn.GUI
{
    public sealed class InspectorButtons
    {
        /// <summary>
        /// Bytes reserved for each remaining attachment slot when estimating how large the message
        /// could grow; GetSizeForAdditionalSurrogates multiplies it by the free slot count.
        /// </summary>
        private const int MAX_SURROGATE_ATTACHMENT_SIZE = 5128; 

        /// <summary>
        /// Common signature of AttachSurrogateFiles, AttachFilesBasic and AttachFilesAdvanced, so
        /// HandleAttachFile_Click can take any of them.
        /// </summary>
        private delegate void AttachFilesDelegate(IEmail pEmail, string[] pFilePaths);

        /// <summary>
        /// Passed for the optional COM parameters of Attachments.Add.
        /// </summary>
        private readonly object _missing = Type.Missing;
        private readonly Application _application;
        private readonly IAddinSettings _addinSettings;
        private readonly IClientPolicy _clientPolicy;
        private readonly IServerPolicy _serverPolicy;
        private readonly IAddinState _addinState;
        private readonly IOutlookMessageBox _outlookMessageBox;
        private readonly IEntityFactory _entityFactory;
        /// <summary>
        /// One dialog instance is reused for every click; its InitialDirectory is reset before each
        /// showing.
        /// </summary>
        private readonly OpenFileDialog _fileDialog;

        public InspectorButtons(Application pApplication, IAddinSettings pAddinSettings, IAddinState pAddinState, IClientPolicy pClientPolicy, IServerPolicy pServerPolicy, IOutlookMessageBox pOutlookMessageBox, IEntityFactory pEntityFactory)
        {
            _application = pApplication;
            _addinSettings = pAddinSettings;
            _addinState = pAddinState;
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _outlookMessageBox = pOutlookMessageBox;
            _entityFactory = pEntityFactory;

            // Builds a single all-files filter whose label is the localized prefix followed by the
            // pattern.
            string filterString = string.Format("{0} {1}", Resources.GUI.InspectorButtons.AttachFilesFilterPrefix, "(*.*)|*.*");
            _fileDialog = new OpenFileDialog
            {
                Filter = filterString,
                ReadOnlyChecked = false,
                Multiselect = true
            };
        }

        /// <summary>
        /// Replaces Outlook's own attach button, so the account check is skipped. Rich-text
        /// messages use plain native attaching with advanced mode off, which avoids the format
        /// warning. All other messages use the size-based strategy.
        /// </summary>
        public void btnAttachFileOverride_Click(object pContext)
        {
            try
            {
                using (var mailItem = ActiveMailItem.GetActiveMailItem(pContext, _application).WithComCleanup())
                {
                    if (MessageInRichText(mailItem.Resource))
                    {
                        HandleAttachFile_Click(AttachFilesBasic, false, true, pContext);
                    }
                    else
                    {
                        HandleAttachFile_Click(AttachFilesAdvanced, true, true, pContext);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Outlook attach file button event handler", exception);
            }
        }

        /// <summary>
        /// The add-in's own button always attaches surrogates. Advanced mode makes rich-text
        /// messages get the format warning instead of the dialog, and unsupported accounts are
        /// stopped with an error box.
        /// </summary>
        public void btnAttachFile_Click(object pContext)
        {
            try
            {
                HandleAttachFile_Click(AttachSurrogateFiles, true, false, pContext);
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Addin attach file button event handler", exception);
            }
        }

        public void SecureMessageBody_Click(object pContext, ISendOptions pSendOptions)
        {
            // When policy fixes the setting, the click changes nothing, and invalidating the
            // controls makes the ribbon redraw the button from the stored state.
            if (_serverPolicy.Settings.SecureMessageBody != SECURE_MESSAGE_BODY_POLICY.LET_USER_CHOOSE)
            {
                Globals.ThisAddIn.Ribbon.InvalidateInspectorControls(pContext);
                return;
            }

            try
            {
                var mailItem = ActiveMailItem.GetActiveMailItem(pContext, _application);
                var email = _entityFactory.CreateEmail(mailItem);
                // With no stored settings yet, client-policy defaults are created, flipped and
                // stored, so the first click creates the entry.
                var packageSettings = pSendOptions.GetPackageSettingsForEmail(email) ?? new PackageSettings(_clientPolicy);
                packageSettings.SecureMessageBody = !packageSettings.SecureMessageBody;

                pSendOptions.UpdatePackageSettingsForEmail(email, packageSettings);
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Addin secure message body button event handler", exception);
            }
        }

        public bool SecureMessageBody_GetPressed(object pContext, ISendOptions pSendOptions)
        {
            try
            {
                var mailItem = ActiveMailItem.GetActiveMailItem(pContext, _application);
                var email = _entityFactory.CreateEmail(mailItem);

                // Uses the same client-policy fallback as the click handler; any exception is
                // logged and reported as not pressed.
                return (pSendOptions.GetPackageSettingsForEmail(email) ?? new PackageSettings(_clientPolicy)).SecureMessageBody;
            }
            catch (Exception exception)
            {
                Logger.Log.Error("Addin secure message body button getPressed event handler", exception);
            }

            return false;
        }

        private void AttachSurrogateFiles(IEmail pEmail, string[] pFilePaths)
        {
            pEmail.Attachments.AttachSurrogates(pFilePaths);
        }

        private void AttachFilesBasic(IEmail pEmail, string[] pFilePaths)
        {
            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                foreach (var filePath in pFilePaths)
                {
                    attachments.Resource.Add(filePath, OlAttachmentType.olByValue, _missing, _missing);
                }
            }
        }

        private void AttachFilesAdvanced(IEmail pEmail, string[] pFilePaths)
        {
            // Worked case: 3 free slots give 3 × 5128 = 15,384 bytes; a 2,000,000-byte message
            // plus 8,000,000 bytes of files totals 10,015,384, under a 10 MB limit of 10,485,760,
            // so the files are attached natively.
            int sizeForAdditionalSurrogates = GetSizeForAdditionalSurrogates(pEmail);
            long aggregateFileSize = GetAggregateFileSize(pFilePaths);
            
            // A limit of 0 megabytes is treated as no limit, which selects native attaching.
            bool useStandardBehavior = _addinSettings.UseStandardAttachFileBehavior || _serverPolicy.Settings.MessageSizeLimitInMegabytes == 0;
            int messageSize = pEmail.MailItem.Size;
            bool addInDisabled = _addinState.IsDisabled();

            string accountType = String.Empty;
            bool outlookAccountIsSupported = pEmail.IsSupportedAccountType(out accountType);

            if (useStandardBehavior || addInDisabled || !outlookAccountIsSupported)
            {
                try
                {
                    AttachFilesBasic(pEmail, pFilePaths);
                }
                catch (COMException exception)
                {
                    Logger.Log.Warn("Attaching file", exception);
                    // Falls back to surrogates only when the add-in is enabled and the account is
                    // supported; otherwise the COM error propagates to the caller.
                    if (!addInDisabled & outlookAccountIsSupported)
                    {
                        AttachSurrogateFiles(pEmail, pFilePaths); 
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {

                // Compares bytes with bytes: the megabyte limit is converted before adding the
                // reserve for future surrogates.
                if ((messageSize  + aggregateFileSize + sizeForAdditionalSurrogates) > _serverPolicy.Settings.MessageSizeLimitInMegabytes * 1024 * 1024)
                {
                    AttachSurrogateFiles(pEmail, pFilePaths);
                }
                else
                {
                    AttachFilesBasic(pEmail, pFilePaths);
                }
            }
        }

        /// <summary>
        /// pAdvancedAttachMode turns on the rich-text check; pNativeAttachButton skips the account
        /// check.
        /// </summary>
        private void HandleAttachFile_Click(AttachFilesDelegate pAttachFileDelegate, bool pAdvancedAttachMode, bool pNativeAttachButton, object pContext)
        {
            using (var mailItem = ActiveMailItem.GetActiveMailItem(pContext, _application).WithComCleanup())
            {
                var email = _entityFactory.CreateEmail(mailItem.Resource);
                if (!pNativeAttachButton && !IsSupportedAccountType(email))
                {
                    return;
                }

                // In advanced mode a rich-text message gets only the warning, and no files are
                // attached.
                if (pAdvancedAttachMode && MessageInRichText(mailItem.Resource))
                {
                    DisplayChangeFormatDialog();
                }
                else
                {
                    LaunchOpenFileDialog(mailItem.Resource, pAttachFileDelegate, pContext);
                }

                // Saves the draft whether files were attached, the dialog was cancelled or the
                // warning was shown; only the unsupported-account return skips it.
                mailItem.Resource.Save();
            }
        }

        private bool MessageInRichText(MailItem pMailItem)
        {
            // A null mail item counts as not rich text.
            return pMailItem != null &&
                   pMailItem.BodyFormat == OlBodyFormat.olFormatRichText;
        }

        private void DisplayChangeFormatDialog()
        {
            var message = string.Format(Resources.Processors.Preprocessor.MessageInRichText, "EFT Outlook Add-in");
            _outlookMessageBox.ShowModal(message, Resources.Processors.Preprocessor.MessageInRichTextCaption,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void LaunchOpenFileDialog(MailItem pMailItem, AttachFilesDelegate pAttachFileDelegate, object pContext)
        {
            try
            {
                var email = _entityFactory.CreateEmail(pMailItem);
                var outlookWindow = ActiveMailItem.GetActiveWindow(pContext);

                _fileDialog.InitialDirectory = GetFileDialogPath();

                // The dialog is owned by the active Outlook window, and the email is saved before
                // the helper attaches anything.
                if (_fileDialog.ShowDialog(outlookWindow) == DialogResult.OK)
                {
                    email.Save();
                    LaunchOpenFileDialogHelper(email, pMailItem, _fileDialog.FileNames, pAttachFileDelegate);
                }

            }
            catch (Exception exception)
            {
                // If the specialized handler reports it handled the exception, nothing more is
                // done; otherwise the error is logged and its message shown.
                if (!SpecializedExceptionHandler.ServerObjectCountExceeded(exception, _outlookMessageBox))
                {
                    Logger.Log.Error("Attaching files with open file dialog", exception);
                    _outlookMessageBox.ShowModal(exception.Message, Resources.GUI.InspectorButtons.ErrorAttachingFilesCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void LaunchOpenFileDialogHelper(IEmail pEmail, MailItem pMailItem, string[] pFilePaths, AttachFilesDelegate pAttachFileDelegate)
        {
            using (var comWrapper = pMailItem.Attachments.WithComCleanup())
            {
                // Existing attachments count against the limit too; if the total goes over, the
                // user is told and none of the chosen files are attached.
                if (pFilePaths.Length + comWrapper.Resource.Count > AddinSettings.MaxAttachmentsPerEmail)
                {
                    var message = string.Format(Resources.GUI.InspectorButtons.MaxAttachmentsExceededMessage, "EFT Outlook Add-in");
                    _outlookMessageBox.ShowModal(message, Resources.GUI.InspectorButtons.MaxAttachmentsExceededCaption,
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // The chosen directory is remembered before the strategy runs, so it persists even
                // if attaching throws.
                UpdateAttachFilePath(pFilePaths);
                pAttachFileDelegate(pEmail, pFilePaths);
            }
        }

        /// <summary>
        /// Shows an error naming the unsupported account type and returns false; returns true
        /// silently otherwise.
        /// </summary>
        private bool IsSupportedAccountType(IEmail pEmail)
        {
            string accountType = string.Empty;
            if (!pEmail.IsSupportedAccountType(out accountType))
            {
                var message = string.Format(Resources.GUI.InspectorButtons.AccountTypeNotSupportedMessage, "EFT Outlook Add-in", accountType);
                _outlookMessageBox.ShowModal(message, Resources.GUI.InspectorButtons.AccountTypeNotSupportedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Paths whose files no longer exist add nothing to the total.
        /// </summary>
        private long GetAggregateFileSize(string[] pFilePaths)
        {
            long totalSize = 0;
            foreach (var filePath in pFilePaths)
            { 
                FileInfo fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    totalSize += fileInfo.Length;
                }
            }

            return totalSize;
        }

        private int GetSizeForAdditionalSurrogates(IEmail pEmail)
        {
            int numberOfAttachments = 0;

            using (var attachments = pEmail.MailItem.Attachments.WithComCleanup())
            {
                numberOfAttachments = attachments.Resource.Count;
            }
      
            // If the mail already holds more than the maximum, this goes negative and the reserve
            // lowers the size estimate.
            int remainingAllowedAttachments = AddinSettings.MaxAttachmentsPerEmail - numberOfAttachments;
            int sizeForAdditionalSurrogates = remainingAllowedAttachments * MAX_SURROGATE_ATTACHMENT_SIZE;

            return sizeForAdditionalSurrogates;
        }

        private void UpdateAttachFilePath(string[] pFilePaths)
        {
            // Null or empty selections leave the stored directory unchanged; otherwise the first
            // file's directory is kept.
            if (pFilePaths != null && pFilePaths.Length > 0)
            {
                var path = Path.GetDirectoryName(pFilePaths[0]);
                _addinSettings.AttachFileDirPath = path;
            }
        }

        private string GetFileDialogPath()
        {
            var directoryPath = _addinSettings.AttachFileDirPath;
            // A stored path that is missing, null or no longer exists becomes an empty string,
            // leaving the start folder to the dialog's own default.
            if (!Directory.Exists(directoryPath))
            {
                directoryPath = String.Empty;
            }

            return directoryPath;
        }
    }
}
