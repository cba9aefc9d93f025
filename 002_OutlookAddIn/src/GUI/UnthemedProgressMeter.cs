/*
 * A ProgressBar that strips the visual style from its window as soon as the handle exists, by
 * calling SetWindowTheme with empty strings. Styled bars ignore ForeColor and BackColor, so
 * removing the style lets those colours show. A failure is logged and the bar stays themed.
 */
using System;
using System.Windows.Forms;
using OutlookAddIn.Log;
using static OutlookAddIn.NativeMethods;

namespace OutlookAddIn.GUI
{
    internal class UnthemedProgressMeter : ProgressBar
    {
        protected override void CreateHandle()
        {
            base.CreateHandle();

            try
            {
                SetWindowTheme(Handle, string.Empty, string.Empty);
            }
            catch (Exception e)
            {
                Logger.Log.Error("Removing theme from progress meter control", e);
            }
        }
    }
}
