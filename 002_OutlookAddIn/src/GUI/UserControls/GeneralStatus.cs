/*
 * Task-pane control whose label shows a status string that DisplayStatus builds from the add-in
 * state supplied at construction.
 */
using System.Windows.Forms;
using OutlookAddIn.Entity;
using System.Diagnostics;

namespace OutlookAddIn.GUI.UserControls
{
    partial class GeneralStatus : UserControl
    {
        private readonly IAddinState _addinState;

        public GeneralStatus(IAddinState pAddinState)
        {
            _addinState = pAddinState;

            this.InitializeComponent();
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it queues itself with BeginInvoke and
        /// returns before the label changes.
        /// </summary>
        public void UpdateGeneralStatus()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)this.UpdateGeneralStatus);
                return;
            }

            var displayStatus = new DisplayStatus(_addinState);
            string status = displayStatus.GetDisplayStatus();

            lblGeneralStatus.Text = status;
        }

        /// <summary>
        /// Non-string LinkData, including null, is ignored; a string is passed to Process.Start.
        /// </summary>
        private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var linkStr = e.Link.LinkData as string;
            if (linkStr != null)
            {
                System.Diagnostics.Process.Start(linkStr);
            }
        }
    }
}
