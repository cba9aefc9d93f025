/*
 * A view of one package with a progress meter. Package is set-only, and the view can be updated,
 * shown or hidden, and disposed.
 */
using OutlookAddIn.Entity;

namespace OutlookAddIn.GUI.UserControls
{
    public interface IPackageView
    {
        PackageProgressMeter ProgressMeter { get; }

        IPackage Package { set; }

        void DisposeControl();

        void UpdateView();

        void DisposeView();

        void DisplayView(bool pDisplay);
    }
}
