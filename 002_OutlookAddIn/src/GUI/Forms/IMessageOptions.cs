/*
 * A dialog shown modally. IsDisposed tells whether it can still be shown.
 */
using System.Windows.Forms;

namespace OutlookAddIn.GUI.Forms
{
    public interface IMessageOptions
    {
        bool IsDisposed { get; }

        DialogResult ShowDialog();
    }
}
