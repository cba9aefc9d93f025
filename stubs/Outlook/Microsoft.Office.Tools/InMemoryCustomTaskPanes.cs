// Outlook host stand-in, not VSTO: the add-in's custom task panes. A pane keeps the add-in's
// control, title and window with its size and dock position, and raises VisibleChanged; the host
// shows the control (PaneAdded tells it of a new pane).
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools
{
    public class InMemoryCustomTaskPaneCollection : CustomTaskPaneCollection
    {
        private readonly List<InMemoryCustomTaskPane> _panes = new List<InMemoryCustomTaskPane>();

        public event Action<InMemoryCustomTaskPane> PaneAdded;

        public InMemoryCustomTaskPane[] Panes
        {
            get { lock (_panes) { return _panes.ToArray(); } }
        }

        public CustomTaskPane Add(UserControl pControl, string pTitle, object pWindow)
        {
            var pane = new InMemoryCustomTaskPane(pControl, pTitle, pWindow);
            lock (_panes) { _panes.Add(pane); }
            PaneAdded?.Invoke(pane);
            return pane;
        }
    }

    /// <summary>Hidden until made visible, docked right, as a new VSTO pane is.</summary>
    public class InMemoryCustomTaskPane : CustomTaskPane
    {
        private bool _visible;

        internal InMemoryCustomTaskPane(UserControl pControl, string pTitle, object pWindow)
        {
            Control = pControl;
            Title = pTitle;
            Window = pWindow;
            Width = 200;
            Height = 200;
            DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
        }

        public event EventHandler VisibleChanged;

        public UserControl Control { get; private set; }
        public string Title { get; private set; }

        /// <summary>The Explorer or Inspector the pane belongs to.</summary>
        public object Window { get; private set; }

        public int Width { get; set; }
        public int Height { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    VisibleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
