using System;
using OutlookAddIn.Entity;

namespace OutlookAddIn.GUI.UserControls
{
    /// <summary>
    /// Task-pane host for the package views; Handle and IsHandleCreated let callers marshal work
    /// onto its UI thread.
    /// </summary>
    public interface IPackageViewer
    {
        IntPtr Handle { get; }

        bool IsHandleCreated { get; }

        AbstractTheme OfficeTheme { get; }

        /// <summary>
        /// Raised on the add-in's UI thread with a TransmissionErrorEventArgs when the number of
        /// shown packages that had a transmission error changes.
        /// </summary>
        event EventHandler TransmissionErrorCountUpdated;

        void CreateControl();

        void Dispose();

        void UpdateGeneralStatus();

        void RemoveAllViews();

        /// <summary>
        /// pAdd chooses whether the view for the package is shown or taken away.
        /// </summary>
        void DisplayView(IPackage pPackage, bool pAdd);

        void DisposeView(IPackageView pPackageView);

        IPackageView CreateView(IPackage pPackage);

        IPackageView FindView(IPackage pPackage);
    }
}
