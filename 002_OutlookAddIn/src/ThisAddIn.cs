namespace OutlookAddIn {
  /// <summary>
  /// The add-in object the host loads. It holds what the rest of the add-in reaches statically:
  /// the UI thread's synchronization context, the exit signal, the Outlook major version, and
  /// through Globals the host's application, task panes and the ribbon.
  /// </summary>
  public sealed partial class ThisAddIn {
    /// <summary>
    /// The add-in's UI thread context; work on Outlook objects is sent through it.
    /// </summary>
    public static System.Threading.SynchronizationContext SyncContext { get; private set; }

    /// <summary>
    /// Set once at shutdown and never reset; waiters use WaitOne(0, false) to test it.
    /// </summary>
    public static readonly System.Threading.EventWaitHandle ApplicationExiting = new System.Threading.ManualResetEvent(false);

    /// <summary>
    /// Major version of the hosting Outlook, e.g. 16 for "16.0.4266.1001".
    /// </summary>
    public static int OutlookMajorVersion { get; private set; }

    /// <summary>
    /// Raised by FireApplicationExitingEvent while the add-in's services still exist.
    /// </summary>
    public event System.EventHandler ApplicationExitingEvent;

    public Microsoft.Office.Interop.Outlook.Application Application { get; private set; }

    public Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes { get; private set; }

    public OutlookAddIn.GUI.RibbonExtensibility Ribbon { get; private set; }

    /// <summary>
    /// The host hands in its application and its task pane collection; the new instance becomes
    /// Globals.ThisAddIn.
    /// </summary>
    public ThisAddIn(Microsoft.Office.Interop.Outlook.Application pApplication,
      Microsoft.Office.Tools.CustomTaskPaneCollection pCustomTaskPanes) {
      Application = pApplication;
      CustomTaskPanes = pCustomTaskPanes;
      Globals.ThisAddIn = this;
    }

    public void FireApplicationExitingEvent() {
      ApplicationExitingEvent?.Invoke(this, System.EventArgs.Empty);
    }
  }

  /// <summary>
  /// Gives the code that is not handed the add-in object access to it.
  /// </summary>
  internal static class Globals {
    public static ThisAddIn ThisAddIn { get; internal set; }
  }
}
