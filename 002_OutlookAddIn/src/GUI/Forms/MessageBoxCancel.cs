using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// A wait message with only a Cancel button; the caller hides it when the work is done.
    /// </summary>
    public class MessageBoxCancel : AbstractMessageBox
    {
        public MessageBoxCancel(Application pApplication)
            : base(pApplication, string.Empty, string.Empty)
        {
            this.CancelButton = AddButton("Cancel", DialogResult.Cancel);
        }

        public void SetCaption(string pCaption)
        {
            this.Text = pCaption;
        }

        /// <summary>
        /// Hiding the dialog ends its ShowDialog, as on Windows; Mono would keep its modal loop
        /// running behind the hidden form.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (!this.Visible && this.Modal && this.DialogResult == DialogResult.None)
                this.DialogResult = DialogResult.Cancel;
        }
    }
}
