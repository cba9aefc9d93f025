/*
 * A task-pane row for one package, showing recipient, subject, size, status and upload attempts,
 * plus a recover button shown only while the package is PACKAGE_UNRECOVERABLE. The constructor
 * fills the labels from the package, wraps the designer's progress bar in a PackageProgressMeter,
 * looks up the drafts folder of the package's store and applies the viewer's theme. UpdateView
 * refreshes the changing fields on the UI thread. Recovery starts off the UI thread, then switches
 * to the add-in's sync context to move the matching outbox email back to drafts and report the
 * outcome.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using OutlookAddIn.Entity;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using Outlook = Microsoft.Office.Interop.Outlook;
using PackageViewResources = OutlookAddIn.Resources.GUI.UserControls.PackageView;
using OutlookAddIn.Util;
using System.IO;
using System.Runtime.InteropServices;

namespace OutlookAddIn.GUI.UserControls
{
    public partial class PackageView : UserControl, IPackageView
    {
        /// <summary>
        /// Lets the recover button's handler run RecoverEmail asynchronously through the delegate's
        /// BeginInvoke.
        /// </summary>
        private delegate void RecoverEmailDelegate(IPackage pPackage);
        private readonly RecoverEmailDelegate _recoverEmailDelegate;

        /// <summary>
        /// Drafts folder of the package's own store, used as the recovery target; it is a COM
        /// object released in DisposeControl.
        /// </summary>
        private readonly Outlook.MAPIFolder _draftsFolder;

        private readonly IPackageStore _packageStore;
        private readonly IPackageViewer _packageViewer;
        private readonly IEntityFactory _entityFactory;
        private readonly IOutlookMessageBox _outlookMessageBox;

        /// <summary>
        /// Set once DisposeControl has run, even if disposing threw; UpdateView and DisposeControl
        /// both return early when it is set.
        /// </summary>
        private bool _disposed = false;

        public PackageProgressMeter ProgressMeter { get; private set; }

        /// <summary>
        /// Public setter, private getter: outside code can swap the package this view reads from
        /// but cannot read it back.
        /// </summary>
        public IPackage Package { private get; set; }

        public PackageView(IPackage pPackage, IPackageStore pPackageStore, Settings.IAddinSettings pAddinSettings, IPackageViewer pPackageViewer, IFolderManager pFolderManager, IEntityFactory pEntityFactory, IOutlookMessageBox pOutlookMessageBox)
        {
            // Must come first, because the labels it creates are written just below.
            this.InitializeComponent();

            this.lblTo.Text = pPackage.To;
            this.lblSize.Text = IOUtils.FormatFileSize(pPackage.Size, true, true);
            this.lblStatus.Text = pPackage.DisplayStatus;
            this.lblSubject.Text = pPackage.Subject;
            this.lblUploadAttempts.Text = "0";

            this.Name = pPackage.GUID;

            this.ProgressMeter = new PackageProgressMeter(this.progressBar, pAddinSettings, pPackageViewer);
            this.Package = pPackage;
            _recoverEmailDelegate = new RecoverEmailDelegate(this.RecoverEmail);

            _packageStore = pPackageStore;
            _entityFactory = pEntityFactory;
            _outlookMessageBox = pOutlookMessageBox;
            _packageViewer = pPackageViewer;

            _draftsFolder = pFolderManager.GetFolderFromStore(Outlook.OlDefaultFolders.olFolderDrafts, pPackage.StoredID);

            this.btnRecoverEmail.Visible = pPackage.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;

            ApplyTheme();
        }

        public void DisposeControl()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                // Children are disposed one by one before base.Dispose, and any exception is
                // logged as a warning instead of propagating.
                foreach (var control in this.Controls)
                {
                    ((Control)control).Dispose();
                }

                if (_draftsFolder != null)
                {
                    _draftsFolder.ReleaseComObject();
                }

                base.Dispose();
            }
            catch(Exception exc) 
            {
                Logger.Log.Warn("Disposing package view control", exc);
            }
            finally 
            {
                _disposed = true;
            }
        }

        public void UpdateView() 
        {
            if (_disposed)
            {
                return;
            }

            // The _disposed check above runs again when the queued call arrives on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(this.UpdateView));
                return;
            }

            // Refreshes DisplayStatus before lblStatus reads it.
            Package.UpdateDisplayStatus();

            this.lblUploadAttempts.Text = Package.UploadAttempts.ToString();
            this.lblSize.Text = IOUtils.FormatFileSize(Package.Size, true, true);
            this.lblStatus.Text = Package.DisplayStatus;
            this.btnRecoverEmail.Visible = Package.State == PACKAGE_STATE.PACKAGE_UNRECOVERABLE;
        }

        public void DisposeView()
        {
            _packageViewer.DisposeView(this);
        }

        public void DisplayView(bool pDisplay)
        {
            _packageViewer.DisplayView(Package, pDisplay);
        }

        private void btnRecoverEmail_Click(object sender, EventArgs e)
        {
            // Runs recovery on a pool thread so the click handler returns at once.
            _recoverEmailDelegate.BeginInvoke(this.Package, null, null);
        }

        private void RecoverEmail(IPackage pPackage)
        {
            // If no folder is found, recovery ends with no message shown.
            DirectoryInfo packageFolder = _packageStore.FindPackageFolder(pPackage.GUID);

            if (packageFolder == null) // package not on this computer, cannot recover
            {
                return;
            }

            // Recovery and cleanup both happen while holding the lock on the folder object
            // returned above.
            lock (packageFolder)
            {
                SendOrPostCallback syncTask = delegate
                {
                    RecoverEmailHelper(pPackage);
                };

                // Send blocks this pool thread until the helper has finished on the add-in's sync
                // context, so Clean runs only after the email has been moved or the message has
                // been shown.
                ThisAddIn.SyncContext.Send(syncTask, null);

                pPackage.Clean();
            }
        }

        private void RecoverEmailHelper(IPackage pPackage)
        {
            Outlook.MailItem unrecoveredEmail = null;
            string resultMessage;

            // On success the ref argument holds the outbox email; otherwise a not-recovered
            // message is shown and nothing is moved.
            if (pPackage.GetCorrespondingEmailFromOutbox(ref unrecoveredEmail))
            {
                // The moved item is wrapped for COM cleanup at the end of the using block. The
                // outbox reference is released at once, because the moved item is the one used
                // from here on.
                using (var recoveringEmail = _entityFactory.CreateEmail(unrecoveredEmail).Move(_draftsFolder).WithComCleanup())
                {
                    unrecoveredEmail.ReleaseComObject();
                
                    IEmail recoveringEmailWrapper = _entityFactory.CreateEmail(recoveringEmail.Resource);
                    // Strips the package GUID tag and reverts the delivery date on the moved
                    // email, then saves it, so the draft no longer carries those package markers.
                    recoveringEmailWrapper.Properties.RemoveProperty(Entity.Properties.PackageGuidTag);
                    recoveringEmailWrapper.DeliveryDate.Revert();
                    recoveringEmailWrapper.Save();
                }

                resultMessage = PackageViewResources.EmailMovedToDrafts;               
            }
            else
            {          
                resultMessage = PackageViewResources.EmailNotRecovered;
            }

            // The modal box is shown for both outcomes, still inside the sync-context call.
            _outlookMessageBox.ShowModal(resultMessage, PackageViewResources.RecoverEmailCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        private void ApplyTheme()
        {
            var theme = _packageViewer.OfficeTheme;

            // With no theme, the designer's colors stay as they are.
            if (theme == null)
            {
                return;
            }

            foreach (Control control in this.Controls)
            {
                // LinkLabel derives from Label, so a link label gets both the foreground color
                // here and the link color below.
                if (control is Label)
                {
                    control.ForeColor = theme.ThemeForegroundColor;
                }

                if (control is LinkLabel)
                {
                    var linklabel = (LinkLabel)control;
                    linklabel.LinkColor = theme.ThemeLinkLabelColor;
                }
            }
        }
    }
}
