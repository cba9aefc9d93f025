using Autofac;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Monitors;
using OutlookAddIn.Processors;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;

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

    public event System.EventHandler Startup;

    public event System.EventHandler Shutdown;

    private IInspectorManager _inspectorManager;

    /// <summary>
    /// The host hands in its application and its task pane collection; the new instance becomes
    /// Globals.ThisAddIn.
    /// </summary>
    public ThisAddIn(Microsoft.Office.Interop.Outlook.Application pApplication,
      Microsoft.Office.Tools.CustomTaskPaneCollection pCustomTaskPanes) {
      Application = pApplication;
      CustomTaskPanes = pCustomTaskPanes;
      Globals.ThisAddIn = this;
      InternalStartup();
    }

    /// <summary>
    /// The host asks for the ribbon before it starts the add-in; start-up then initialises it.
    /// </summary>
    public Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject() {
      Ribbon = new RibbonExtensibility();
      return Ribbon;
    }

    /// <summary>
    /// The host calls this on its UI thread, which must then pump messages, once the ribbon exists.
    /// </summary>
    public void OnStartup() {
      Startup?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// The host calls this on the same UI thread when it closes.
    /// </summary>
    public void OnShutdown() {
      Shutdown?.Invoke(this, System.EventArgs.Empty);
    }

    private void ThisAddIn_Startup(object sender, System.EventArgs e) {
      // Work that other threads send through this context runs on the host's UI thread.
      SyncContext = new System.Windows.Forms.WindowsFormsSynchronizationContext();
      OutlookMajorVersion = OutlookDetails.GetMajorVersion(Application.Version);
      Addin.IsValidManifestRegistrySetting();
      OutlookAddIn.Resources.Globalization.SetAssembliesResourcesLanguage(Application);

      // Settings load before the logger starts, since the log folder is one of them.
      var addinSettings = new AddinSettings();
      addinSettings.LoadAllSettings();
      OutlookAddIn.Log.Logger.Load(addinSettings);

      IContainer container = BuildContainer(addinSettings);
      RibbonInitializer.InitializeRibbon(container, Ribbon);

      IAddin addin = container.Resolve<IAddin>();
      Shutdown += addin.AddIn_Shutdown;
      addin.AddIn_Startup();
      _inspectorManager = new InspectorManager(Application.Inspectors, container.Resolve<IEntityFactory>());
    }

    private void ThisAddIn_Shutdown(object sender, System.EventArgs e) {
      _inspectorManager?.Dispose();
    }

    /// <summary>
    /// Every service the constructors ask for, one instance each, but a timer per consumer since
    /// each sets its own interval. Redemption's attachment classes are used unless the settings
    /// disable it.
    /// </summary>
    private IContainer BuildContainer(IAddinSettings pAddinSettings) {
      var builder = new ContainerBuilder();
      builder.RegisterInstance(Application).As<Microsoft.Office.Interop.Outlook.Application>();
      builder.RegisterInstance(pAddinSettings).As<IAddinSettings>();
      builder.RegisterType<WaitableTimer>().As<IWaitableTimer>().InstancePerDependency();

      if (pAddinSettings.DisableRedemption) {
        builder.RegisterType<Attachments>().As<IAttachments>().SingleInstance();
        builder.RegisterType<EmbeddedAttachments>().As<IEmbeddedAttachments>().SingleInstance();
      }
      else {
        builder.RegisterType<AttachmentsRd>().As<IAttachments>().SingleInstance();
        builder.RegisterType<EmbeddedAttachmentsRd>().As<IEmbeddedAttachments>().SingleInstance();
      }

      builder.RegisterType<Addin>().As<IAddin>().SingleInstance();
      builder.RegisterType<AddinState>().As<IAddinState>().SingleInstance();
      builder.RegisterType<ExchangeState>().As<IExchangeState>().SingleInstance();
      builder.RegisterType<ServerPolicy>().As<IServerPolicy>().SingleInstance();
      builder.RegisterType<ClientPolicy>().As<IClientPolicy>().SingleInstance();
      builder.RegisterType<PackageStore>().As<IPackageStore>().SingleInstance();
      builder.RegisterType<FileLocker>().As<IFileLocker>().SingleInstance();
      builder.RegisterType<FolderManager>().As<IFolderManager>().SingleInstance();
      builder.RegisterType<RestService>().As<IHttpService>().SingleInstance();
      builder.RegisterType<ServicePointConfig>().As<IServicePointConfig>().SingleInstance();
      builder.RegisterType<OutlookMessageBox>().As<IOutlookMessageBox>().SingleInstance();
      builder.RegisterType<RibbonInvalidator>().As<IRibbonInvalidator>().SingleInstance();
      builder.RegisterType<SendOptions>().As<ISendOptions>().SingleInstance();
      builder.RegisterType<EntityFactory>().As<IEntityFactory>().SingleInstance();
      builder.RegisterType<SecurityManager>().As<ISecurityManager>().SingleInstance();
      builder.RegisterType<PropertyAccessor>().As<IPropertyAccessor>().SingleInstance();
      builder.RegisterType<DeliveryDate>().As<IDeliveryDate>().SingleInstance();
      builder.RegisterType<SurrogateAttachments>().As<ISurrogateAttachments>().SingleInstance();
      builder.RegisterType<UnsafeAttachments>().As<IUnsafeAttachments>().SingleInstance();
      builder.RegisterType<UnsafeAttachmentCheck>().As<IUnsafeAttachmentCheck>().SingleInstance();
      builder.RegisterType<LinksAttachments>().As<ILinksAttachments>().SingleInstance();
      builder.RegisterType<Alias>().As<IAlias>().SingleInstance();
      builder.RegisterType<Properties>().As<IProperties>().SingleInstance();
      builder.RegisterType<Recipients>().As<IRecipients>().SingleInstance();
      builder.RegisterType<RecipientInfo>().As<IRecipientInfo>().SingleInstance();
      builder.RegisterType<Sender>().As<ISender>().SingleInstance();
      builder.RegisterType<Body>().As<IBody>().SingleInstance();
      builder.RegisterType<Template>().As<ITemplate>().SingleInstance();
      builder.RegisterType<DisplayStatus>().As<IDisplayStatus>().SingleInstance();
      builder.RegisterType<Preprocessor>().As<IPreprocessor>().SingleInstance();
      builder.RegisterType<Postprocessor>().As<IPostprocessor>().SingleInstance();
      builder.RegisterType<SentItemProcessor>().As<ISentItemProcessor>().SingleInstance();
      builder.RegisterType<Recovery>().As<IRecovery>().SingleInstance();
      builder.RegisterType<MonitorManager>().As<IMonitorManager>().SingleInstance();
      builder.RegisterType<PackageViewer>().As<IPackageViewer>().SingleInstance();
      builder.RegisterType<MessageOptions>().As<IMessageOptions>().SingleInstance();
      builder.RegisterType<AboutBox>().As<IAboutBox>().SingleInstance();
      return builder.Build();
    }

    private void InternalStartup() {
      Startup += ThisAddIn_Startup;
      Shutdown += ThisAddIn_Shutdown;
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
