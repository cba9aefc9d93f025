/*
 * Watches one mail item being composed: on construction it sets the sending account and subscribes
 * to the item's AttachmentAdd event, and Dispose removes that subscription. Each added attachment,
 * unless the add-in is disabled or the attachment is a surrogate, is first checked against the
 * per-mail attachment limit; over the limit it is deleted, with one warning shown per editor. If
 * the unsafe-attachment setting is on, an unsafe attachment then prompts the user to rename it or
 * have it deleted. The handler releases the attachment's COM object after every event.
 */
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.GUI;
using InspectorButtons = OutlookAddIn.Resources.GUI.InspectorButtons;
using OutlookAddIn.Settings;
using System;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using OutlookAddIn.GUI;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace OutlookAddIn.Entity
{
    public partial class EmailEditor : IEmailEditor, IDisposable
    {
        private readonly Outlook.Application _application;
        private readonly Settings.IAddinSettings _addinSettings;
        private readonly IAddinState _addinState;
        private readonly IOutlookMessageBox _outlookMessageBox;
        private readonly IEntityFactory _entityFactory;
        /// <summary>
        /// Read once at construction, so later settings changes do not affect this editor.
        /// </summary>
        private readonly bool _performUnsafeAttachmentCheck;

        private bool _exceededAttachmentLimit;
        private bool _inlineResponse;

        protected Outlook.MailItem _mailItem;
        protected readonly IEmail _email;

        /// <summary>
        /// Sets the sending account at once and watches the mail for added attachments until
        /// Dispose.
        /// </summary>
        public EmailEditor(Outlook.Application pApplication, Outlook.MailItem pMailItem, Settings.IAddinSettings pAddinSettings,
            IAddinState pAddinState, IOutlookMessageBox pOutlookMessageBox, IEntityFactory pEntityFactory, bool pInlineResponse)
        {
            _application = pApplication;
            _mailItem = pMailItem;
            _addinSettings = pAddinSettings;
            _addinState = pAddinState;
            _outlookMessageBox = pOutlookMessageBox;
            _entityFactory = pEntityFactory;
            _inlineResponse = pInlineResponse;
            _performUnsafeAttachmentCheck = PerformUnsafeAttachmentCheck();

            // With a null mail item, _email stays null and no handler is attached, so the handler,
            // which needs _email, never runs.
            if (_mailItem != null)
            {
                _email = _entityFactory.CreateEmail(_mailItem);
                SetSendUsingAccountProperty();
                ((Outlook.ItemEvents_10_Event)_mailItem).AttachmentAdd += MailItem_AttachmentAdd;
            }
        }

        public void Dispose()
        {
            if (_mailItem != null)
            {
                ((Outlook.ItemEvents_10_Event)_mailItem).AttachmentAdd -= MailItem_AttachmentAdd;
                // Clearing the field makes a second Dispose do nothing.
                _mailItem = null;
            }
        }

        private void MailItem_AttachmentAdd(Outlook.Attachment pAttachment)
        {
            // The && order matters: ExceedsAttachmentCount deletes attachments and shows a dialog,
            // and it runs even when the unsafe check is off because that flag is tested last.
            if (!_addinState.IsDisabled()
                && !pAttachment.DisplayName.EndsWith(SurrogateAttachments.Suffix)
                && !ExceedsAttachmentCount(pAttachment)
                && _performUnsafeAttachmentCheck)
            {
                HandleUnsafeAttachment(pAttachment);
            }

            // The attachment's COM object is released whether or not the checks ran.
            if (Marshal.IsComObject(pAttachment))
                Marshal.FinalReleaseComObject(pAttachment);
        }

        private bool ExceedsAttachmentCount(Outlook.Attachment pAttachment)
        {
            // The count already includes the attachment just added; with a limit of 10, the
            // eleventh attachment gives a count of 11 and is removed.
            using (var lAttachments = _mailItem.Attachments.WithComCleanup())
            {
                if (lAttachments.Resource.Count <= AddinSettings.MaxAttachmentsPerEmail)
                {
                    return false;
                }

                // After the first warning, every further excess attachment is deleted silently,
                // because nothing in this class resets the flag.
                if (_exceededAttachmentLimit)
                {
                    pAttachment.Delete();
                    return true;
                }

                _outlookMessageBox.ShowModal(
                    string.Format(InspectorButtons.MaxAttachmentsExceededMessage, "EFT Outlook Add-in"),
                    InspectorButtons.MaxAttachmentsExceededCaption,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);

                _exceededAttachmentLimit = true;
                pAttachment.Delete();
                return true;
            }
        }

        private void HandleUnsafeAttachment(Outlook.Attachment pAttachment)
        {
            if (pAttachment.DisplayName.EndsWith(SurrogateAttachments.Suffix)
                || !_email.Attachments.IsUnsafeAttachment(pAttachment))
            {
                return;
            }

            _email.Save();

            var lMessage = string.Format(Resources.Entity.EmailEditor.RenamingUnsafeAttachmentMessage, pAttachment.DisplayName);
            lMessage = string.Format("{0} {1}", lMessage, string.Format(Resources.Entity.EmailEditor.AvoidRenamingUnsafeAttachmentsPrompt, "EFT Outlook Add-in"));

            // OK renames the attachment; Cancel or closing the dialog deletes it.
            if (_outlookMessageBox.ShowModal(
                	lMessage,
                    Resources.Entity.EmailEditor.RenamingUnsafeAttachmentCaption,
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Asterisk) == DialogResult.OK)
            {
                _email.Attachments.RenameUnsafeAttachment(pAttachment);
            }
            else
            {
                pAttachment.Delete();
            }
        }

        private void SetSendUsingAccountProperty()
        {
            try
            {
                var lSendUsingAccount = _entityFactory.CreateSendUsingAccount(_mailItem);

                // The factory may return null, in which case no account is set.
                lSendUsingAccount?.SetAccount();
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Info("Setting SendUsingAccount property", ex);
            }
        }

        private bool PerformUnsafeAttachmentCheck()
        {
            return _addinSettings.UnsafeAttachmentCheck;
        }
    }
}
