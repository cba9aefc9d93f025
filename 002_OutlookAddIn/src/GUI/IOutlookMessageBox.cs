/*
 * Shows a modal message box with message, caption, buttons and icon. It is either unparented or
 * owned by a given window, and it returns the button that was chosen.
 */
using System.Windows.Forms;

namespace OutlookAddIn.GUI
{
    public interface IOutlookMessageBox
    {
        DialogResult ShowModal(string pMessage, string pCaption, MessageBoxButtons pButtons, MessageBoxIcon pIcon);
        DialogResult ShowModal(IWin32Window pParentWindow, string pMessage, string pCaption, MessageBoxButtons pButtons, MessageBoxIcon pIcon);
    }
}
