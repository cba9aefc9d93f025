/*
 * Finishes a package after its upload completes. PackageTransferComplete looks up the package's
 * email in the Outbox. If it is found, PostProcess strips the attachments and tags, and
 * SendPrivateEmails sends one personalised message per expanded recipient. The package is then
 * marked PENDING_SENT_ITEM_MODIFICATION and serialized. If no email is found, the package metadata
 * is cleaned. Any exception goes to HandlePostProcessingFailure, which resets the email to Drafts,
 * reports the error and cleans the package. The Outbox item's COM reference is released in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Autofac;
using MSOutlook = Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.GUI;
using OutlookAddIn.Resources.Processors;

namespace OutlookAddIn.Processors
{
    internal sealed class Postprocessor : AbstractProcessor, IPostprocessor
    {
        private readonly IOutlookMessageBox _outlookMessageBox = null;
        private readonly ISecurityManager _securityManager = null;
        private readonly ISendOptions _sendOptions = null;
        
        /// <summary>
        /// CTOR
        /// </summary>
        public Postprocessor(MSOutlook.Application pApplication, IPackageStore pPackageStore, IOutlookMessageBox pOutlookMessageBox, ISecurityManager pSecurityManager, ISendOptions pSendOptions, IEntityFactory pEntityFactory) :
            base(pPackageStore, pEntityFactory, pApplication)
        {
            _outlookMessageBox = pOutlookMessageBox;
            _securityManager = pSecurityManager;
            _sendOptions = pSendOptions;        }
         
        public void PackageTransferComplete(IPackage pPackage)
        {
            MailItem mailItem = null;

            try
            {
                // mailItem is filled through ref only when the lookup succeeds; it is declared
                // outside the try so the catch and finally blocks can see it.
                if (pPackage.GetCorrespondingEmailFromOutbox(ref mailItem))
                {
                    PostProcess(pPackage, mailItem);
                    pPackage.State = PACKAGE_STATE.PENDING_SENT_ITEM_MODIFICATION;
                    pPackage.View.UpdateView();
                    pPackage.Serialize();
                }
                else
                {
                    Log.Logger.Log.Info("Email for uploaded package not found, deleting metadata. " + string.Format("Package ID {0}, GUID {1}", pPackage.ID, pPackage.GUID));
                    pPackage.Clean();
                }
            }
            catch (Exception e)
            {
                // If the failure happened before the lookup filled mailItem, it is still null
                // here, and ResetEmail then only removes the package.
                HandlePostProcessingFailure(e, mailItem, pPackage);
            }
            finally
            {
                // ResetEmail's replacement of the item happens on a by-value copy inside
                // HandlePostProcessingFailure, so the reference released here is always the Outbox
                // item fetched above.
                if (mailItem != null)
                {
                    mailItem.ReleaseComObject();
                }
            }
        }

        private void HandlePostProcessingFailure(Exception pException, MailItem pMailItem, IPackage pPackage)
        {
            try
            {
                // The check runs first, and its result decides whether the generic error is logged
                // and shown below.
                bool serverObjectCountExceeded = SpecializedExceptionHandler.ServerObjectCountExceeded(pException, _outlookMessageBox);

                ResetEmail(ref pMailItem, pPackage, _application);

                if (!serverObjectCountExceeded)
                {
                    Log.Logger.Log.Error("Upload finished", pException);
                    _outlookMessageBox.ShowModal(PostProcessor.ErrorProcessingMessage, PostProcessor.ErrorProcessingCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                // The package is cleaned whether or not the error dialog was shown.
                pPackage.Clean();
            }
            catch (Exception ex)
            {
                Log.Logger.Log.Error("Handling post processing failure", ex);
                // If cleanup itself throws, the package is passed to the last-resort handler.
                SpecializedExceptionHandler.LastResortExceptionHandler(pPackage, _outlookMessageBox);
            }
        }

        private void PostProcess(IPackage pPackage, MailItem pMailItem)
        {
            IEmail newEmail = _entityFactory.CreateEmail(pMailItem);

            pPackage.View.ProgressMeter.Finish();

            newEmail.Attachments.Remove(pPackage.Settings.ManageEmbeddedAttachments, pPackage);
            // The ignore tag is set before sending; ResetEmail removes it again if processing
            // fails.
            newEmail.Properties.CreateProperty(Properties.IgnoreEmailTag, "true");
            _sendOptions.RemovePackageSettingsForEmail(newEmail);

            // This state is overwritten with PENDING_SENT_ITEM_MODIFICATION by
            // PackageTransferComplete once PostProcess returns.
            pPackage.State = PACKAGE_STATE.PENDING_EMAIL_DELIVERY;

            bool sign = false;
            bool encrypt = false;
            string encryptOrSignTag = newEmail.Properties.GetPropertyValue(Properties.EncryptOrSignTag);
            // The stored numeric tag is decoded into separate sign and encrypt flags, which
            // control copy deletion, GUID removal and package removal.
            _securityManager.GetSignedAndEncryptedStateFromNumeric(encryptOrSignTag, out sign, out encrypt);
            SendPrivateEmails(pMailItem, pPackage, sign, encrypt);
            if (sign || encrypt)
            {
                RemovePackage(pPackage);
            }

            // These tags are removed after the sends, from the wrapper of the original item, which
            // is the one sent last.
            newEmail.Properties.RemoveProperty(Properties.EncryptOrSignTag);
            newEmail.Properties.RemoveProperty(Properties.GlobalEncryptOrSignTag);
        }

        private void SendPrivateEmails(MailItem pMailItem, IPackage pPackage, bool pSigned, bool pEncrypted)
        {
            Log.Logger.Log.Info("Sending private email");
            // The recipients are materialised once so that the count and indexes stay fixed during
            // the loop.
            var expandedRecipients = pPackage.ExpandedRecipients.ToList();
            for (int i = 0; i < expandedRecipients.Count; ++i)
            {
                var recipient = expandedRecipients[i];
                MailItem sendingMailItem = pMailItem;
                // Every recipient except the last gets a copy, and the last gets the original;
                // with 3 recipients, copies are sent at i=0 and i=1 and the original at i=2.
                // Copies are deleted after submit only when the message is neither signed nor
                // encrypted.
                if (i < expandedRecipients.Count - 1)
                {
                    sendingMailItem = pMailItem.Copy() as MailItem;
                    sendingMailItem.DeleteAfterSubmit = !pSigned && !pEncrypted;
                }
                IEmail sendingEmail = _entityFactory.CreateEmail(sendingMailItem);

                // The package body is cleared on every pass while SecureMessageBody is set, so it
                // is already empty before AlterBody runs for each recipient.
                if (pPackage.Settings.SecureMessageBody)
                {
                    pPackage.EmailBody = string.Empty;
                }

                // All existing recipients are cleared so that each message goes to exactly one
                // address.
                sendingEmail.Recipients.Remove();
                sendingEmail.Recipients.Add(recipient.Rfc822Address);

                // The body and the links file are both built for this recipient's address.
                sendingEmail.Body.AlterBody(pPackage, recipient.EmailAddress, false);
                sendingEmail.Attachments.AttachLinksFile(pPackage, recipient.EmailAddress, false);


                if (pEncrypted | pSigned)
                {
                    //Remove the package specific guid off the subject line as when the reply is received the whitelisting breaks
                    sendingEmail.Properties.RemoveProperty(Properties.PackageGuidTag);
                }

                sendingEmail.Save();
                sendingMailItem.Send();

                // Only the copies are released here; the original is released by
                // PackageTransferComplete.
                if (sendingMailItem != pMailItem)
                {
                    sendingMailItem.ReleaseComObject();
                }
            }
        }
    }
}
