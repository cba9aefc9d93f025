// Stand-in for VSTO's custom task panes (Microsoft.Office.Tools), not the real runtime: the pane
// and the add-in's pane collection, with only the members the add-in uses.
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public interface CustomTaskPane
    {
        bool Visible { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        MsoCTPDockPosition DockPosition { get; set; }
        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        event EventHandler VisibleChanged;
    }

    public interface CustomTaskPaneCollection
    {
        /// <summary>Shows the control in a new pane of the given Explorer or Inspector.</summary>
        CustomTaskPane Add(UserControl control, string title, object window);
    }
}
