using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// A Yes / No question with a link under the message that runs the caller's handler.
    /// </summary>
    public class MessageBoxYesNoLink : AbstractMessageBox
    {
        private readonly LinkLabel _lnkAction;

        public MessageBoxYesNoLink(Application pApplication, string pCaption, string pMessage)
            : base(pApplication, pCaption, pMessage)
        {
            _lnkAction = new LinkLabel { AutoSize = true, Visible = false };
            AddBodyControl(_lnkAction);

            this.AcceptButton = AddButton("Yes", DialogResult.Yes);
            this.CancelButton = AddButton("No", DialogResult.No);
        }

        /// <summary>
        /// Enter then no longer answers Yes; only a click does.
        /// </summary>
        public void DisableSubmitViaEnterKey()
        {
            this.AcceptButton = null;
        }

        public void SetLinkLabel(string pText, LinkLabelLinkClickedEventHandler pLinkClicked)
        {
            _lnkAction.Text = pText;
            _lnkAction.LinkClicked += pLinkClicked;
            _lnkAction.Visible = true;
        }
    }
}
