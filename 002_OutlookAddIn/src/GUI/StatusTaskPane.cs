/*
 * Wraps an Outlook custom task pane that shows the package viewer control in an explorer window.
 * Its width, visibility, dock position and floating height are kept in the add-in settings between
 * sessions. The constructor creates the pane and applies the saved preferences at once.
 * SavePreferences writes the current values back and persists them, so changes survive only if it
 * is called.
 */
using System.Windows.Forms;
using OutlookAddIn.Settings;
using OutlookAddIn.GUI.UserControls;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.Office.Interop.Outlook;

namespace OutlookAddIn.GUI
{
    public partial class StatusTaskPane
    {
        #region Fields

        private readonly IAddinSettings _addinSettings;

        #endregion Fields

        #region Properties

        public CustomTaskPane Pane { get; private set; }

        #endregion Properties

        #region Construction

        public StatusTaskPane(IPackageViewer pPackageViewer, IAddinSettings pAddinSettings, CustomTaskPaneCollection pPaneCollection, Explorer pExplorer)
        {
            _addinSettings = pAddinSettings;

            var paneTitle = string.Format(OutlookAddIn.Resources.GUI.StatusTaskPane.TaskPaneTitle, "EFT Outlook Add-in");
            Pane = pPaneCollection.Add(pPackageViewer as UserControl, paneTitle, pExplorer);
            // Docking is limited to left, right or floating; top and bottom positions are refused.
            Pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;

            LoadPreferences();
        }

        #endregion Construction

        #region Public Methods

        public void SavePreferences()
        {
            _addinSettings.TaskPaneWidth      = Pane.Width;
            _addinSettings.TaskPaneVisible    = Pane.Visible;
            _addinSettings.TaskPaneDockPosition = (int)Pane.DockPosition;

            // Height is saved only while the pane floats, the one position in which
            // LoadPreferences restores it.
            if (Pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
            {
                _addinSettings.TaskPaneHeight = Pane.Height;
            }

            _addinSettings.SaveXmlDestinedSettings();
        }

        public void ToggleTaskPaneVisibility()
        {
            Pane.Visible = !Pane.Visible;
        }
        #endregion Public Methods

        #region Private Methods

        private void LoadPreferences()
        {
            // Right is the fallback: a negative stored value keeps it, and any other value is cast
            // directly to the enum.
            Pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            if (_addinSettings.TaskPaneDockPosition >= 0)
            {
                var taskPaneDockPosition = (MsoCTPDockPosition)_addinSettings.TaskPaneDockPosition;
                Pane.DockPosition = taskPaneDockPosition;
                if (taskPaneDockPosition == MsoCTPDockPosition.msoCTPDockPositionFloating)
                {
                    Pane.Height = _addinSettings.TaskPaneHeight;
                }
            }
            // Width and visibility are applied whatever the dock position is.
            Pane.Width      = _addinSettings.TaskPaneWidth;
            Pane.Visible    = _addinSettings.TaskPaneVisible;
        }

        #endregion Private Methods
    }
}
