/*
 * Runs the steps that follow once a package's transfer has completed.
 */
using OutlookAddIn.Entity;

namespace OutlookAddIn.Processors
{
    public interface IPostprocessor
    {
        void PackageTransferComplete(IPackage pPackage);
    }
}
