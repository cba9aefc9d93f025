using System;
using System.Drawing;
using System.Windows.Forms;
using OutlookAddIn.Log;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// A fixed dialog laid out top to bottom: the message, any controls a subclass adds, then the
    /// buttons. Show displays it modally over the active Outlook window on the add-in's UI thread,
    /// whichever thread calls it.
    /// </summary>
    public abstract class AbstractMessageBox : Form
    {
        private readonly Application _application;
        private readonly FlowLayoutPanel _pnlLayout;
        private readonly FlowLayoutPanel _pnlButtons;
        private readonly Label _lblMessage;

        protected AbstractMessageBox(Application pApplication, string pCaption, string pMessage)
        {
            _application = pApplication;

            this.Text = pCaption;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            _lblMessage = new Label { AutoSize = true, MaximumSize = new Size(420, 0), Margin = new Padding(3, 3, 3, 12), Text = pMessage };
            _pnlButtons = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Anchor = AnchorStyles.Right };
            _pnlLayout = new FlowLayoutPanel
            {
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                Padding = new Padding(12)
            };

            _pnlLayout.Controls.Add(_lblMessage);
            _pnlLayout.Controls.Add(_pnlButtons);
            this.Controls.Add(_pnlLayout);
        }

        public void SetMessage(string pMessage)
        {
            _lblMessage.Text = pMessage;
        }

        /// <summary>
        /// Returns Cancel when the dialog is closed without a button.
        /// </summary>
        public new DialogResult Show()
        {
            DialogResult result = DialogResult.Cancel;

            ThisAddIn.SyncContext.Send(a => result = this.ShowDialog(GetOwnerWindow()), null);

            return result;
        }

        /// <summary>
        /// Adds a control between the message and the buttons.
        /// </summary>
        protected void AddBodyControl(Control pControl)
        {
            _pnlLayout.Controls.Add(pControl);
            _pnlLayout.Controls.SetChildIndex(_pnlButtons, _pnlLayout.Controls.Count - 1);
        }

        /// <summary>
        /// Buttons are placed left to right in the order they are added.
        /// </summary>
        protected Button AddButton(string pText, DialogResult pDialogResult)
        {
            var button = new Button { Text = pText, DialogResult = pDialogResult };
            _pnlButtons.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// The active inspector or explorer; null, for an unowned dialog, when its window cannot be
        /// found.
        /// </summary>
        private IWin32Window GetOwnerWindow()
        {
            try
            {
                return ActiveMailItem.GetActiveWindow(_application.ActiveWindow());
            }
            catch (Exception e)
            {
                Logger.Log.Debug("Finding the owner window of a dialog", e);
                return null;
            }
        }
    }
}
