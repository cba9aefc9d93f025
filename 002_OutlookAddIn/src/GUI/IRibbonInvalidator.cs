/*
 * Invalidates ribbon controls for an Inspector or an Explorer context, so their state is queried
 * again.
 */
namespace OutlookAddIn.GUI
{
    public interface IRibbonInvalidator
    {
        void InvalidateInspectorRibbonControls(object pContext);

        void InvalidateExplorerRibbonControls(object pContext);
    }
}
