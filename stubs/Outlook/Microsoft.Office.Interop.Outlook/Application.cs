// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), not the real interop
// assembly: the application, its windows and the session, with only the members the add-in calls.
// Events sit on the *Events_*_Event interfaces (Events.cs), as in the real interop assembly.
namespace Microsoft.Office.Interop.Outlook
{
    public interface Application : ApplicationEvents_11_Event
    {
        NameSpace Session { get; }
        string Version { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        /// <summary>The topmost Explorer or Inspector.</summary>
        object ActiveWindow();
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface Explorer : ExplorerEvents_10_Event
    {
        string Caption { get; }
    }

    public interface Explorers
    {
        int Count { get; }
    }

    public interface Inspector : InspectorEvents_10_Event
    {
        string Caption { get; }
        object CurrentItem { get; }
    }

    public interface Inspectors : InspectorsEvents_Event
    {
        int Count { get; }
    }
}
