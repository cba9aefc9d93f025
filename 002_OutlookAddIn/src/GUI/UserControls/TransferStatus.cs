using System.Drawing;
using System.Windows.Forms;

namespace OutlookAddIn.GUI.UserControls
{
    /// <summary>
    /// The header over the package transfer views; the theme sets its background and, because
    /// its label's name contains "Header", the label's colour.
    /// </summary>
    public class TransferStatus : UserControl
    {
        private readonly Label lblTransferStatusHeader;

        public TransferStatus()
        {
            this.lblTransferStatusHeader = new Label
            {
                Name = "lblTransferStatusHeader",
                AutoSize = true,
                BackColor = Color.Transparent,
                Font = new Font(this.Font, FontStyle.Bold),
                Location = new Point(6, 6),
                Text = "Transfers"
            };

            this.Name = "TransferStatus";
            this.Height = 26;
            this.BackgroundImage = global::OutlookAddIn.Resources.GUI.Images.TaskPaneHeaderSilver;
            this.Controls.Add(this.lblTransferStatusHeader);
        }
    }
}
