/*
 * Forwards requests to refresh inspector or explorer ribbon controls to the add-in's global
 * ribbon, so callers need no reference to the add-in.
 */
namespace OutlookAddIn.GUI
{
    internal class RibbonInvalidator : IRibbonInvalidator
    {
        public void InvalidateInspectorRibbonControls(object pContext)
        {
            Globals.ThisAddIn.Ribbon.InvalidateInspectorControls(pContext);
        }

        public void InvalidateExplorerRibbonControls(object pContext)
        {
            Globals.ThisAddIn.Ribbon.InvalidateExplorerControls(pContext);
        }
    }
}
