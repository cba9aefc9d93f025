// Stand-in for Office's shared types (Microsoft.Office.Core, office.dll), not the real interop
// assembly: the ribbon interfaces, the language settings and the task-pane enumerations, with only
// the members the add-in uses and the values the real object model gives them.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        /// <summary>The Explorer or Inspector the control is shown in.</summary>
        object Context { get; }
    }

    /// <summary>
    /// Office reads the language as the indexed property LanguageID[id]; both forms the add-in
    /// writes, settings[id] and settings.LanguageID[id], are offered.
    /// </summary>
    public interface LanguageSettings
    {
        int this[MsoAppLanguageID Id] { get; }
        LanguageIdIndexer LanguageID { get; }
    }

    public interface LanguageIdIndexer
    {
        int this[MsoAppLanguageID Id] { get; }
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNoHorizontal = 2
    }
}
