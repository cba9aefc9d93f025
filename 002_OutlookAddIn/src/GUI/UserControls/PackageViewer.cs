/*
 * Keeps a locked list of package views and mirrors it into a scrolling panel, while counting which
 * displayed packages have a failed transmission. CreateView only adds a view to the list.
 * DisplayView then adds the view to the panel or removes it, and DisposeView or RemoveAllViews
 * drop it from both and dispose it. Panel changes are marshalled to the control's thread, and
 * count changes reach listeners through the add-in's SynchronizationContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using OutlookAddIn.Entity;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;

namespace OutlookAddIn.GUI.UserControls
{
    /// <summary>
    /// The status task pane's content: the general status on top, the transfers header, and one
    /// PackageView per package below. Views are created, shown and disposed on the control's own
    /// thread, whichever thread asks.
    /// </summary>
    public class PackageViewer : UserControl, IPackageViewer
    {
        private readonly GeneralStatus _generalStatus;
        private readonly TransferStatus _transferStatus;
        private readonly Panel _pnlPackageViews;
        /// <summary>
        /// Holds every view created and not yet disposed, whether shown or not. FindView searches
        /// only this list, so DisplayView does nothing for a package until CreateView has run for
        /// it.
        /// </summary>
        private readonly List<PackageView> _packageViews = new List<PackageView>();
        /// <summary>
        /// GUIDs of the displayed packages whose transmission failed; its Count is the number
        /// reported in TransmissionErrorEventArgs.
        /// </summary>
        private readonly HashSet<string> _transmissionErrors = new HashSet<string>();

        private readonly IPackageStore _packageStore;
        private readonly IAddinSettings _addinSettings;
        private readonly IFolderManager _folderManager;
        private readonly IEntityFactory _entityFactory;
        private readonly IOutlookMessageBox _outlookMessageBox;

        public AbstractTheme OfficeTheme { get; private set; }

        public event EventHandler TransmissionErrorCountUpdated;

        public PackageViewer(IAddinState pAddinState, IPackageStore pPackageStore, IAddinSettings pAddinSettings,
            IFolderManager pFolderManager, IEntityFactory pEntityFactory, IOutlookMessageBox pOutlookMessageBox)
        {
            _packageStore = pPackageStore;
            _addinSettings = pAddinSettings;
            _folderManager = pFolderManager;
            _entityFactory = pEntityFactory;
            _outlookMessageBox = pOutlookMessageBox;

            _generalStatus = new GeneralStatus(pAddinState) { Dock = DockStyle.Top };
            _transferStatus = new TransferStatus { Dock = DockStyle.Top };
            _pnlPackageViews = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

            // Docking runs from the last control added to the first, so the status ends on top.
            this.Controls.Add(_pnlPackageViews);
            this.Controls.Add(_transferStatus);
            this.Controls.Add(_generalStatus);
            this.Name = "PackageViewer";

            // Created after the child controls so the theme reaches them at once.
            OfficeTheme = CreateOfficeTheme();
        }

        public void UpdateGeneralStatus()
        {
            _generalStatus.UpdateGeneralStatus();
        }

        /// <summary>
        /// The view is not displayed until DisplayView adds it.
        /// </summary>
        public IPackageView CreateView(IPackage pPackage)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks until the view has been built on the control's thread and then
                // returns it, so the control is not created on a worker thread.
                return (IPackageView)this.Invoke(new Func<IPackage, IPackageView>(CreateView), pPackage);
            }

            var packageView = new PackageView(pPackage, _packageStore, _addinSettings, this, _folderManager, _entityFactory, _outlookMessageBox)
            {
                Dock = DockStyle.Top
            };

            // Locked because FindView and RemoveAllViews may read the list from other threads at
            // the same time.
            lock (_packageViews)
            {
                _packageViews.Add(packageView);
            }

            return packageView;
        }

        /// <summary>
        /// Views are named after their package's GUID.
        /// </summary>
        public IPackageView FindView(IPackage pPackage)
        {
            lock (_packageViews)
            {
                return _packageViews.FirstOrDefault(view => view.Name == pPackage.GUID);
            }
        }

        public void DisplayView(IPackage pPackage, bool pAdd)
        {
            var packageView = FindView(pPackage) as PackageView;

            if (packageView != null)
            {
                // This runs before the panel change is queued. Adding a failed package records its
                // GUID, while hiding it, or adding one without an error, removes the GUID. Showing
                // the same failed package twice leaves the set unchanged and raises no event.
                UpdateTransmissionErrors(pPackage.GUID, pAdd && pPackage.TransmissionError);
                RunOnControlThread(() =>
                {
                    // The Contains check keeps a repeated display request from adding the view a
                    // second time.
                    if (pAdd && !_pnlPackageViews.Controls.Contains(packageView))
                    {
                        _pnlPackageViews.Controls.Add(packageView);
                    }
                    else if (!pAdd)
                    {
                        _pnlPackageViews.Controls.Remove(packageView);
                    }
                });
            }
        }

        public void DisposeView(IPackageView pPackageView)
        {
            var packageView = pPackageView as PackageView;

            lock (_packageViews)
            {
                // Dropped from the list first, so FindView stops returning the view before its
                // control is disposed on the UI thread.
                _packageViews.Remove(packageView);
            }

            UpdateTransmissionErrors(packageView.Name, false);

            RunOnControlThread(() =>
            {
                _pnlPackageViews.Controls.Remove(packageView);
                packageView.DisposeControl();
            });
        }

        public void RemoveAllViews()
        {
            PackageView[] packageViews;

            lock (_packageViews)
            {
                // A copy is iterated because DisposeView removes each view from the list under the
                // same lock; enumerating the list itself would fail once it changed.
                packageViews = _packageViews.ToArray();
            }

            foreach (var packageView in packageViews)
            {
                DisposeView(packageView);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OfficeTheme?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Counts the shown packages whose transmission failed (a view's name is its package's
        /// GUID) and tells the ribbon when the count changes.
        /// </summary>
        private void UpdateTransmissionErrors(string pGuid, bool pTransmissionError)
        {
            int count;

            lock (_transmissionErrors)
            {
                // Add or Remove returns false when the set is already in the wanted state, so
                // nothing changed and no event is raised.
                if (!(pTransmissionError ? _transmissionErrors.Add(pGuid) : _transmissionErrors.Remove(pGuid)))
                {
                    return;
                }

                // Read inside the lock so each posted event carries the count right after its own
                // change, for example 2 after a second failed package is shown.
                count = _transmissionErrors.Count;
            }

            // Post queues the event on the UI thread without waiting, so no handler runs while the
            // lock is held or on the calling thread.
            ThisAddIn.SyncContext.Post(a => TransmissionErrorCountUpdated?.Invoke(this, new TransmissionErrorEventArgs(count)), null);
        }

        /// <summary>
        /// Calls from other threads are queued to the control's thread in the order they arrive.
        /// </summary>
        private void RunOnControlThread(MethodInvoker pAction)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(pAction);
                return;
            }

            pAction();
        }

        private AbstractTheme CreateOfficeTheme()
        {
            // Outlook 2016 and every later version share one theme, 2013 gets its own, and every
            // other version falls back to the 2010 theme.
            if (ThisAddIn.OutlookMajorVersion >= (int)OUTLOOK_VERSION.OUTLOOK_2016)
            {
                return new Outlook2016Theme(this);
            }

            if (ThisAddIn.OutlookMajorVersion == (int)OUTLOOK_VERSION.OUTLOOK_2013)
            {
                return new Outlook2013Theme(this);
            }

            return new Outlook2010Theme(this);
        }
    }
}
