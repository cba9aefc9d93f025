using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// A Yes / No / Cancel question with an optional "ask me again" check box, which starts ticked.
    /// </summary>
    public class MessageBoxYesNoCheck : AbstractMessageBox
    {
        private readonly CheckBox _chbAskAgain;

        public MessageBoxYesNoCheck(Application pApplication, string pCaption, string pMessage, bool pShowCheckBox)
            : base(pApplication, pCaption, pMessage)
        {
            _chbAskAgain = new CheckBox { AutoSize = true, Checked = true, Text = "Ask me again next time", Visible = pShowCheckBox };
            AddBodyControl(_chbAskAgain);

            this.AcceptButton = AddButton("Yes", DialogResult.Yes);
            AddButton("No", DialogResult.No);
            this.CancelButton = AddButton("Cancel", DialogResult.Cancel);
        }

        /// <summary>
        /// False once the user has unticked the check box; always true when it is not shown.
        /// </summary>
        public bool AskAgain()
        {
            return _chbAskAgain.Checked;
        }
    }
}
