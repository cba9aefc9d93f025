/*
 * A progress meter for an existing bar that owns its own PackageBytesTally and reads its ratio
 * from it. Its colours come from the viewer's Office theme, with a black background when there is
 * no theme.
 */
using System.Windows.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;

namespace OutlookAddIn.GUI
{
    public sealed class PackageProgressMeter : AbstractProgressMeter
    {
        public PackageBytesTally BytesTally { get; private set; }


        public PackageProgressMeter (ProgressBar pProgressBar, IAddinSettings pAddinSettings, IPackageViewer pPackageViewer) : base(pProgressBar,
            pAddinSettings)
        {
            // Exposed so the code doing the transfer can update the counts; the meter only reads
            // them.
            BytesTally = new PackageBytesTally();

            AbstractTheme theme = pPackageViewer.OfficeTheme;

            // Black is only the fallback; a theme, when present, overrides both colours.
            _progressMeterCtrl.BackColor = System.Drawing.Color.Black;

            if (theme != null)
            {
                _progressMeterCtrl.ForeColor = theme.ThemeProgressMeterForeColor;
                _progressMeterCtrl.BackColor = theme.ThemeProgressMeterBackColor;
            }
        }


        protected override void GetProgressMeterData (out decimal dividend, out decimal divisor)
        {
            dividend = BytesTally.BytesTransferred;
            divisor = BytesTally.TotalBytes;
        }
    }
}
