// Outlook host stand-in, not Outlook: the Explorer and Inspector windows, without any UI of their
// own (a host draws them). The host raises the window events through these methods: ActivateWindow
// (Inspector.Activate), CloseWindow (the mail's Close, which may cancel, or Explorer.Close),
// OpenInlineResponse and CloseInlineResponse (Explorer.InlineResponse and InlineResponseClose).
// InMemoryMailItem.Display opens an inspector: NewInspector, then Activate.

namespace Microsoft.Office.Interop.Outlook
{
    public class InMemoryExplorer : Explorer
    {
        private readonly InMemoryApplication _application;

        internal InMemoryExplorer(InMemoryApplication pApplication, string pCaption)
        {
            _application = pApplication;
            Caption = pCaption;
        }

        public event ExplorerEvents_10_CloseEventHandler Close;
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;

        public string Caption { get; private set; }

        /// <summary>The mail being written in the reading pane, or null.</summary>
        public object ActiveInlineResponse { get; private set; }

        public void ActivateWindow()
        {
            _application.WindowActivated(this);
        }

        public void CloseWindow()
        {
            Close?.Invoke();
            _application.Explorers.Remove(this);
            _application.WindowClosed(this);
        }

        public void OpenInlineResponse(InMemoryMailItem pMailItem)
        {
            ActiveInlineResponse = pMailItem;
            InlineResponse?.Invoke(pMailItem);
        }

        public void CloseInlineResponse()
        {
            ActiveInlineResponse = null;
            InlineResponseClose?.Invoke();
        }
    }

    public class InMemoryExplorers : InMemoryCollection<InMemoryExplorer>, Explorers
    {
    }

    public class InMemoryInspector : Inspector
    {
        private readonly InMemoryApplication _application;
        private readonly InMemoryMailItem _mailItem;

        internal InMemoryInspector(InMemoryApplication pApplication, InMemoryMailItem pMailItem)
        {
            _application = pApplication;
            _mailItem = pMailItem;
        }

        public event InspectorEvents_10_ActivateEventHandler Activate;

        public string Caption
        {
            get { return string.Format("{0} - Message", string.IsNullOrEmpty(_mailItem.Subject) ? "Untitled" : _mailItem.Subject); }
        }

        public object CurrentItem { get { return _mailItem; } }

        public void ActivateWindow()
        {
            _application.WindowActivated(this);
            Activate?.Invoke();
        }

        /// <summary>Raises the mail's Close; returns false when a handler cancelled it.</summary>
        public bool CloseWindow()
        {
            return CloseWindow(false);
        }

        /// <summary>After a send the window closes whatever the handlers say.</summary>
        internal bool CloseWindow(bool pSent)
        {
            if (_mailItem.RaiseClose() && !pSent)
            {
                return false;
            }

            _mailItem.Inspector = null;
            _application.Inspectors.Remove(this);
            _application.WindowClosed(this);
            return true;
        }
    }

    public class InMemoryInspectors : InMemoryCollection<InMemoryInspector>, Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        internal void Open(InMemoryInspector pInspector)
        {
            Append(pInspector);
            NewInspector?.Invoke(pInspector);
        }
    }
}
