/*
 * Wraps one inspector window and, when it holds a mail item, reacts to that item's events for the
 * window's lifetime. The constructor creates an email editor, flags empty new mails whose security
 * flags are already set, and subscribes to item close, attachment read, attachment add and window
 * activation. On item close it unsubscribes, raises Close so the owner can drop the wrapper, then
 * disposes the editor and releases the COM references. When an attachment is added to a signed or
 * encrypted mail, it saves the original state in a custom property and clears the flags. Surrogate
 * attachments open a local file instead of the attachment.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;

using OutlookAddIn.Extensions;
using OutlookAddIn.GUI;
using OutlookAddIn.Log;

namespace OutlookAddIn.Entity
{
    public partial class OutlookInspector : IOutlookInspector
    {
        private readonly IRibbonInvalidator _ribbonInvalidator;
        private readonly IEmailEditor _emailEditor;
        private readonly ISecurityManager _securityManager;
        private readonly IEntityFactory _entityFactory;

        /// <summary>
        /// Both Window and MailItem are set to null once the item closes.
        /// </summary>
        public Outlook.Inspector Window { get; private set; }

        public Outlook.MailItem MailItem { get; private set; }

        public event EventHandler Close;

        /// <summary>
        /// Only a mail item gets an editor and the item and window events; for any other item
        /// MailItem stays null and nothing is subscribed.
        /// </summary>
        public OutlookInspector(Outlook.Inspector pInspector, IRibbonInvalidator pRibbonInvalidator, IEntityFactory pEntityFactory, ISecurityManager pSecurityManager)
        {
            Window = pInspector;
            _ribbonInvalidator = pRibbonInvalidator;
            _entityFactory = pEntityFactory;
            _securityManager = pSecurityManager;
            MailItem = pInspector.CurrentItem as Outlook.MailItem;

            if (MailItem != null)
            {
                _emailEditor = _entityFactory.CreateEmailEditor(MailItem, false);
                // Runs once, when the window opens, on a separate email wrapper; only an untouched
                // mail is inspected.
                SearchForGlobalSettings(_entityFactory.CreateEmail(MailItem));

                var itemEvents = (Outlook.ItemEvents_10_Event)MailItem;
                itemEvents.Close += OnItemClose;
                itemEvents.BeforeAttachmentRead += BeforeAttachmentRead;
                itemEvents.BeforeAttachmentAdd += MailItem_BeforeAttachmentAdd;
                ((Outlook.InspectorEvents_10_Event)Window).Activate += Inspector_Activate;
            }
        }

        private void DeregisterItemCloseEvent()
        {
            if (MailItem != null)
            {
                var itemEvents = (Outlook.ItemEvents_10_Event)MailItem;
                itemEvents.Close -= OnItemClose;
                itemEvents.BeforeAttachmentRead -= BeforeAttachmentRead;
                itemEvents.BeforeAttachmentAdd -= MailItem_BeforeAttachmentAdd;
            }
        }

        private void DeregisterInspectorActivate()
        {
            ((Outlook.InspectorEvents_10_Event)Window).Activate -= Inspector_Activate;
        }

        void Inspector_Activate()
        {
            // Accessing properties captured by closure can cause a COM exception 
            //   when the instance has been released
            try
            {
                // Refreshes this window's ribbon controls on every activation; the call is skipped
                // when there is no invalidator.
                _ribbonInvalidator?.InvalidateInspectorRibbonControls(Window);
            }
            catch (Exception e)
            {
                Logger.Log.Warn("Inspector activate", e);
            }
        }

        private void OnItemClose(ref bool cancel)
        {
            // The closure can fire off on shutdown without regard to whether 
            //   or not the instance has been released
            try
            {
                // Handlers are removed first so that later item notifications no longer reach this
                // wrapper. Close is raised while MailItem and Window are still set, so subscribers
                // can still read them.
                DeregisterItemCloseEvent();
                Close?.Invoke(this, EventArgs.Empty);

                if (MailItem != null)
                {
                    DeregisterInspectorActivate();
                    _emailEditor.Dispose();
                    MailItem.ReleaseComObject();
                }

                Window.ReleaseComObject();
                // Nulling both properties marks the wrapper as closed; any later use of Window or
                // MailItem sees null.
                MailItem = null;
                Window = null;
            }
            catch (Exception e)                
            {
                Logger.Log.Warn("Inspector close", e);
            }
        }

        private void BeforeAttachmentRead(Outlook.Attachment pAttachment, ref bool pCancel)
        {
            try
            {
                // Only names ending in the surrogate suffix are intercepted, and only when the
                // local surrogate file exists; otherwise Outlook reads the attachment normally.
                if (pAttachment.DisplayName.EndsWith(SurrogateAttachments.Suffix))
                {
                    string localPath = SurrogateAttachments.GetSurrogatePath(pAttachment);

                    if (File.Exists(localPath))
                    {
                        // Opens the file with the program the shell associates with it, then
                        // cancels Outlook's own attachment read.
                        System.Diagnostics.Process.Start(localPath);
                        pCancel = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Log.Error($"Launching attachment {pAttachment.DisplayName}", exception);
            }
        }

        private void MailItem_BeforeAttachmentAdd(Outlook.Attachment Attachment, ref bool Cancel)
        {
            Outlook.MailItem mailItem = Attachment.Parent as Outlook.MailItem;
            if (mailItem != null)
            {
                IEmail email = _entityFactory.CreateEmail(mailItem);
                bool signed = false;
                bool encrypted = false;
                // Checks the item's current flags before the attachment is added. Cancel is never
                // set, so the add always proceeds.
                _securityManager.IsSignedOrEncryptedEmail(email, out signed, out encrypted);

                if (signed || encrypted)
                {
                    // Clears both flags on the item and records the old state under
                    // EncryptOrSignTag: signed only stores "2", and signed plus encrypted stores
                    // "3".
                    _securityManager.UpdateSignedAndEncryptedProperties(email.MailItem, false, false);

                    int value = _securityManager.CreateSignedAndEncryptedNumericValue(signed, encrypted);
                    email.Properties.CreateProperty(Properties.EncryptOrSignTag, value.ToString());

                    Logger.Log.Info($"Saved state: signed {signed}, encrypted {encrypted}");
                }
            }
        }

        private void SearchForGlobalSettings(IEmail pEmail)
        {
            // Treats the item as fresh only when no sign tag exists yet and the recipients,
            // subject, body and attachments are all empty. Any flags found at that point are
            // recorded through GlobalEncryptOrSignTag.
            if (!pEmail.Properties.HasProperty(Properties.EncryptOrSignTag) &&
                (pEmail.MailItem.To == null) &&
                (pEmail.MailItem.CC == null) &&
                (pEmail.MailItem.BCC == null) &&
                (pEmail.MailItem.Attachments.Count == 0) &&
                (pEmail.MailItem.Subject == null) &&
                (pEmail.MailItem.Body == null))
            {
                bool signed = false;
                bool encrypted = false;
                _securityManager.IsSignedOrEncryptedEmail(pEmail, out signed, out encrypted);

                if (signed || encrypted)
                {
                    Logger.Log.Info($"Global encryption/signing settings were found. OAI attachments will be unable to send.");
                    pEmail.Properties.CreateProperty(Properties.GlobalEncryptOrSignTag, "true");
                }
            }
        }

    }
}
