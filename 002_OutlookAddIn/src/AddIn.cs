/*
 * Coordinates the add-in's lifetime and its checks on outgoing mail across the injected services.
 * The constructor subscribes to exchange and add-in state changes, and each change is handled on a
 * background thread, with the ribbon refresh sent back through ThisAddIn.SyncContext.
 * AddIn_Startup attaches the ItemSend handler and starts both state timers. Each outgoing MailItem
 * is either restored from an earlier pass, when the ignore tag is present, or checked against
 * signing, secure-body, surrogate-attachment and account rules. It is then tagged for processing,
 * cancelled with a warning, or has its attachments restored. AddIn_Shutdown warns about remaining
 * packages and saves settings, then disposes the services on a worker thread while pumping
 * messages.
 */
namespace OutlookAddIn {
  public sealed class Addin : IAddin {
    /// <summary>
    /// Combined with ADDIN_OFFICE_REGISTRY_KEY_NAME, this gives the per-user key
    /// Software\Microsoft\Office\Outlook\Addins\ followed by the add-in name, which
    /// IsValidManifestRegistrySetting opens under HKEY_CURRENT_USER.
    /// </summary>
    private const string OFFICE_REGISTRY_KEY_ROOT = @"Software\Microsoft\Office\Outlook\Addins\";
    private const string ADDIN_OFFICE_REGISTRY_KEY_NAME = "EFT Outlook Add-in";
    private const string MANIFEST_REGISTRY_SETTING_NAME = "manifest";
    private const string VSTO_LOCAL_STRING = "|vstolocal";

    private readonly Microsoft.Office.Interop.Outlook.Application _application;
    private readonly OutlookAddIn.Entity.IExchangeState _exchangeState;
    private readonly OutlookAddIn.Monitors.IMonitorManager _monitorManager;

    private readonly OutlookAddIn.Entity.ISecurityManager _securityManager;
    private readonly OutlookAddIn.Processors.IPreprocessor _preprocessor;

    private readonly OutlookAddIn.Processors.IRecovery _recovery;
    private readonly OutlookAddIn.Settings.IAddinSettings _addinSettings;

    private readonly OutlookAddIn.Entity.IAddinState _addinState;
    private readonly OutlookAddIn.Settings.IServerPolicy _serverPolicy;
    private readonly OutlookAddIn.Entity.IPackageStore _packageStore;

    private readonly OutlookAddIn.GUI.UserControls.IPackageViewer _packageViewer;

    private readonly OutlookAddIn.Entity.IEntityFactory _entityFactory;
    private readonly OutlookAddIn.GUI.ISendOptions _sendOptions;
    private readonly OutlookAddIn.Service.IHttpService _httpService;
    private readonly OutlookAddIn.GUI.IRibbonInvalidator _ribbonInvalidator;
    private readonly OutlookAddIn.GUI.IOutlookMessageBox _outlookMessageBox;

    public Addin(
      Microsoft.Office.Interop.Outlook.Application pApplication,
      OutlookAddIn.Entity.IAddinState pAddinState,
      OutlookAddIn.Settings.IAddinSettings pAddinSettings,
      OutlookAddIn.Settings.IClientPolicy pClientPolicy,
      OutlookAddIn.Settings.IServerPolicy pServerPolicy,
      OutlookAddIn.Entity.IPackageStore pPackageStore,
      OutlookAddIn.GUI.UserControls.IPackageViewer pPackageViewer,
      OutlookAddIn.Entity.IExchangeState pExchangeState,
      OutlookAddIn.Processors.IPreprocessor pPreprocessor,
      OutlookAddIn.Processors.IRecovery pRecovery,
      OutlookAddIn.Monitors.IMonitorManager pMonitorManager,
      OutlookAddIn.Entity.ISecurityManager pSecurityManager,
      OutlookAddIn.Entity.IEntityFactory pEntityFactory,
      OutlookAddIn.GUI.ISendOptions pSendOptions,
      OutlookAddIn.Service.IHttpService pHttpService,
      OutlookAddIn.GUI.IRibbonInvalidator pRibbonInvalidator,
      OutlookAddIn.GUI.IOutlookMessageBox pOutlookMessageBox) {
      _application = pApplication;
      _addinState = pAddinState;
      _addinSettings = pAddinSettings;
      _serverPolicy = pServerPolicy;
      _packageStore = pPackageStore;
      _preprocessor = pPreprocessor;
      _recovery = pRecovery;
      _monitorManager = pMonitorManager;
      _securityManager = pSecurityManager;
      _exchangeState = pExchangeState;
      _packageViewer = pPackageViewer;
      _entityFactory = pEntityFactory;
      _sendOptions = pSendOptions;
      _httpService = pHttpService;
      _ribbonInvalidator = pRibbonInvalidator;
      _outlookMessageBox = pOutlookMessageBox;
      // Subscribing here, before AddIn_Startup starts the timers, means state changes raised once
      // the timers run already reach the handlers below.
      _exchangeState.StateChanged += ExchangeStateChanged;
      _addinState.StateChanged += AddinStateChanged;
      OutlookAddIn.Log.Logger.Log.Info("Addin instantiated");
    }

    /// <summary>
    /// The monitors and recovery that shutdown disposes are built with this object; a monitor
    /// missing for an account is reported here. Then hooks the pre-send checks onto Outlook's
    /// ItemSend and starts the state timers.
    /// </summary>
    public void AddIn_Startup() {
      if (!_monitorManager.ProperlyInitialized()) {
        _monitorManager.HandleImproperInitialization();
      }

      ((Microsoft.Office.Interop.Outlook.ApplicationEvents_11_Event)_application).ItemSend += Application_ItemSend;
      StartTimers();
    }

    /// <summary>
    /// The order matters: the package warning and the settings save run on the UI thread before the
    /// exit signal, and the package viewer is disposed only after the worker thread has finished.
    /// Any exception is logged and skips the remaining steps.
    /// </summary>
    public void AddIn_Shutdown(object pSender, System.EventArgs pEventArgs) {
      try {
        OutlookAddIn.Log.Logger.Log.Info("Addin shutting down");
        OutlookAddIn.Log.Logger.Log.Info("Checking if packages exist when disabled");
        CheckIfPackagesExistWhenDisabled();
        OutlookAddIn.Log.Logger.Log.Info("Saving addin settings");
        _addinSettings.SaveAllSettings();

        OutlookAddIn.Log.Logger.Log.Info("Setting ApplicationExitThreadEvent");
        // Signals other code waiting on the exit event before the services it might still be using
        // are disposed on the shutdown thread.
        ThisAddIn.ApplicationExiting.Set();
        OnApplicationExit(null);

        System.Threading.Thread ShutdownThread = new(ShutdownTasks);
        ShutdownThread.Start();
        WaitForShutdownThread(ShutdownThread);

        OutlookAddIn.Log.Logger.Log.Info("Disposing of package viewer control");
        _packageViewer.Dispose();

        OutlookAddIn.Log.Logger.Log.Info("Addin shut down");
      }
      catch (System.Exception exc) {
        OutlookAddIn.Log.Logger.Log.Error("Error shutting down", exc);
      }
    }

    /// <summary>
    /// Joins in 100 ms slices and calls DoEvents between them, so the UI thread keeps processing
    /// messages while it waits. Work that blocks on it, such as the ribbon invalidation sent
    /// through ThisAddIn.SyncContext, can still complete. A thread that finishes after about 350 ms
    /// logs iterations 1 to 3 and is joined on the fourth call; the counter only feeds the log.
    /// </summary>
    private void WaitForShutdownThread(System.Threading.Thread pShutdownThread) {
      int iteration = 1;

      while (!pShutdownThread.Join(100)) {
        OutlookAddIn.Log.Logger.Log.Debug($"Shutdown thread join iteration {iteration}");
        System.Windows.Forms.Application.DoEvents();
        ++iteration;
      }
    }

    /// <summary>
    /// Runs on the worker thread started by AddIn_Shutdown. Monitors and recovery are disposed
    /// first, then the exchange state and server policy, and the send options map is serialized
    /// last.
    /// </summary>
    private void ShutdownTasks() {
      // Dispose monitors

      OutlookAddIn.Log.Logger.Log.Info("Disposing monitors");
      _monitorManager.Dispose();

      OutlookAddIn.Log.Logger.Log.Info("Disposing recovery system");
      _recovery.Dispose();

      // Dispose timers

      OutlookAddIn.Log.Logger.Log.Info("Disposing exchange state timer");
      _exchangeState.Dispose();

      OutlookAddIn.Log.Logger.Log.Info("Disposing policy timer");
      _serverPolicy.Dispose();

      // Serialize the send options map

      OutlookAddIn.Log.Logger.Log.Info("Serializing send options map");
      _sendOptions.Serialize();
    }

    /// <summary>
    /// Static, so it can run without an Addin instance. CreateSubKey opens the key for writing, or
    /// creates it if absent. The method returns false only when the helper had to rewrite the
    /// manifest value. A missing key, an empty value, or an exception (which is written to the
    /// event log) leaves the result true.
    /// </summary>
    public static bool IsValidManifestRegistrySetting() {
      string keyName = string.Format(@"{0}{1}", OFFICE_REGISTRY_KEY_ROOT, ADDIN_OFFICE_REGISTRY_KEY_NAME);
      bool ret = true;

      try {
        Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName);

        if (key != null) {
          ret = IsValidManifestRegistrySettingHelper(key);
          key.Close();
        }
      }
      catch (System.Exception exc) {
        OutlookAddIn.Log.EventLogger.WriteEntry("Error validating the addin's manifest registry setting", exc);
      }

      return ret;
    }

    /// <summary>
    /// The comparison trims and lowercases first, so "A.VSTO|VSTOLOCAL " counts as valid. A value
    /// of "C:\dir\a.vsto" is rewritten to "C:\dir\a.vsto|vstolocal", the user is told, and false is
    /// returned. An empty or missing value is left untouched.
    /// </summary>
    private static bool IsValidManifestRegistrySettingHelper(Microsoft.Win32.RegistryKey pRegKey) {
      string manifestValue = pRegKey.GetValue(MANIFEST_REGISTRY_SETTING_NAME, string.Empty).ToString();

      if (!string.IsNullOrEmpty(manifestValue) && !manifestValue.Trim().ToLower().EndsWith(VSTO_LOCAL_STRING)) {
        manifestValue = manifestValue.Trim() + VSTO_LOCAL_STRING;
        pRegKey.SetValue(MANIFEST_REGISTRY_SETTING_NAME, manifestValue);

        System.Windows.Forms.MessageBox.Show(
          string.Format(OutlookAddIn.Resources.Addin.ManifestRegistrySettingIncorrectMessage,
          ADDIN_OFFICE_REGISTRY_KEY_NAME, pRegKey.ToString(), MANIFEST_REGISTRY_SETTING_NAME),
          OutlookAddIn.Resources.Addin.ManifestRegistrySettingIncorrectCaption);

        return false;
      }

      return true;
    }

    /// <summary>
    /// BeginInvoke queues the update on a thread-pool thread so the thread raising StateChanged
    /// returns at once; the work is in AddinStateChangedAsync.
    /// </summary>
    private void AddinStateChanged(object sender, System.EventArgs e) {
      System.Windows.Forms.MethodInvoker StateChanged = AddinStateChangedAsync;
      StateChanged.BeginInvoke(null, null);
    }

    /// <summary>
    /// The server is asked for API versions only after a reconnect. A version mismatch is only
    /// logged, and the policy is fetched only when there is no mismatch and the add-in is
    /// connected.
    /// </summary>
    private void AddinStateChangedAsync() {
      _packageViewer.UpdateGeneralStatus();
      _addinState.UpdateTimerIntervalBasedOnCurrentState();

      if (_addinState.Reconnected()) {
        _httpService.GetSupportedApiVersions();
      }

      if (_addinState.VersionMismatch()) {
        OutlookAddIn.Log.Logger.Log.Error("Client / server version mismatch");
      }
      else if (_addinState.IsConnected()) {
        _serverPolicy.GetPolicyFromServer();
      }

      // Invalidating too many controls seems to cause explorers to close unexpectedly
      System.Threading.SendOrPostCallback InvalidateRibbon = a => {
        _ribbonInvalidator?.InvalidateExplorerRibbonControls(null);
        _ribbonInvalidator?.InvalidateInspectorRibbonControls(null);
      };

      // Send blocks this background thread until the UI thread has run the invalidation, because
      // the ribbon is refreshed on that thread.
      ThisAddIn.SyncContext.Send(InvalidateRibbon, null);
    }

    /// <summary>
    /// As with AddinStateChanged, the ping runs on a thread-pool thread so the event source is not
    /// held up.
    /// </summary>
    private void ExchangeStateChanged(object sender, System.EventArgs e) {
      System.Windows.Forms.MethodInvoker StateChanged = ExchangeStateChangedAsync;
      StateChanged.BeginInvoke(null, null);
    }

    private void ExchangeStateChangedAsync() {
      _addinState.PingServer();
    }

    /// <summary>
    /// The ignore tag marks a message handled on an earlier pass. That branch undoes what
    /// ProcessMessageHelper did on the processing path: it restores IRM, reverts the delivery date
    /// and re-applies the signed and encrypted flags saved in EncryptOrSignTag.
    /// </summary>
    private void ProcessMessage(Microsoft.Office.Interop.Outlook.MailItem pMailItem, ref bool pCancel) {
      OutlookAddIn.Log.Logger.Log.Debug(string.Format("The ItemSend event was called for email with subject \"{0}\"",
          pMailItem.Subject));
      OutlookAddIn.Entity.IEmail email = _entityFactory.CreateEmail(pMailItem);

      if (!email.Properties.HasProperty(OutlookAddIn.Entity.Properties.IgnoreEmailTag)) {
        ProcessMessageHelper(email, ref pCancel);
      }
      else {
        _securityManager.RestoreIrmPermission(email);
        email.Properties.RemoveProperty(OutlookAddIn.Entity.Properties.IgnoreEmailTag);
        email.DeliveryDate.Revert();
        bool signed = false;
        bool encrypted = false;
        string signedOrEncryptedTagValue = email.Properties.GetPropertyValue(OutlookAddIn.Entity.Properties.EncryptOrSignTag);

        _securityManager.GetSignedAndEncryptedStateFromNumeric(signedOrEncryptedTagValue, out signed, out encrypted);
        _securityManager.UpdateSignedAndEncryptedProperties(email.MailItem, signed, encrypted);
        OutlookAddIn.Log.Logger.Log.Debug(string.Format("Applied saved state: signed {0}, encrypted {1}", signed, encrypted));
      }
    }

    /// <summary>
    /// The signing and encryption flags are cleared on the item and saved as a numeric tag before
    /// any check, so they can be restored later. The rejection branches set pCancel but fall
    /// through to the account check. Only the case where IsZedmailEnabled is true and there is no
    /// surrogate attachment returns early.
    /// </summary>
    private void ProcessMessageHelper(OutlookAddIn.Entity.IEmail pEmail, ref bool pCancel) {
      string accountSmtpAddress = string.Empty;
      bool onSupportedAccount = pEmail.IsSupportedAccountType(out accountSmtpAddress);

      bool signed = false;
      bool encrypted = false;
      _securityManager.IsSignedOrEncryptedEmail(pEmail, out signed, out encrypted);
      OutlookAddIn.Settings.IPackageSettings packageSettings = _sendOptions.GetPackageSettingsForEmail(pEmail);

      if (signed || encrypted) {
        _securityManager.UpdateSignedAndEncryptedProperties(pEmail.MailItem, false, false);
        int signedEncryptedTagValue = _securityManager.CreateSignedAndEncryptedNumericValue(signed, encrypted);
        pEmail.Properties.CreateProperty(OutlookAddIn.Entity.Properties.EncryptOrSignTag, signedEncryptedTagValue.ToString());
        OutlookAddIn.Log.Logger.Log.Info(string.Format("Saved state: signed {0}, encrypted {1}", signed, encrypted));
      }

      if (pEmail.Attachments.HasSurrogate() && pEmail.Properties.HasProperty(OutlookAddIn.Entity.Properties.GlobalEncryptOrSignTag)) {
        OutlookAddIn.Log.Logger.Log.Info("Rejecting globally signed/encrypted message with OAI attachment");
        string enSigningPackagesMessage = string.Format(OutlookAddIn.Resources.Addin.UsingEncryptionOrSigning, ADDIN_OFFICE_REGISTRY_KEY_NAME);
        _ = _outlookMessageBox.ShowModal(enSigningPackagesMessage, OutlookAddIn.Resources.Addin.UsingEncryptionOrSigningCaption,
          System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        pCancel = true;
        // Need to keep checking other conditions, since the Secure Message Body setting creates
        // false positives for OAI attachment -- if eligible without the OAI attachment checks too,
        // we don't get the prompt about "no OAI attachment"
      }
      else if (packageSettings != null && packageSettings.SecureMessageBody && packageSettings.ExpirationUnit == OutlookAddIn.Settings.EXPIRATION_UNIT.FOREVER && !pEmail.Attachments.HasSurrogate()) {
        OutlookAddIn.Log.Logger.Log.Info("Rejection email with secure message body but with no OAI attachment");
        string secureMessageBodyWithNoOAIAttachmentMessage = string.Format(OutlookAddIn.Resources.Addin.UsingSecureMessageBodyWithNoOAIAttachment,
          ADDIN_OFFICE_REGISTRY_KEY_NAME);
        _ = _outlookMessageBox.ShowModal(secureMessageBodyWithNoOAIAttachmentMessage,
          OutlookAddIn.Resources.Addin.UsingSecureMessageBodyWithNoOAIAttachmentCaption,
          System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        pCancel = true;
      }
      else if (_securityManager.IsZedmailEnabled(pEmail)) {
        if (pEmail.Attachments.HasSurrogate()) {
          OutlookAddIn.Log.Logger.Log.Info("Rejecting message with OAI attachment since Zedmail is enabled");
          string favorZedmailMessage = string.Format(OutlookAddIn.Resources.Addin.UsingWithZedmail, ADDIN_OFFICE_REGISTRY_KEY_NAME);
          _ = _outlookMessageBox.ShowModal(favorZedmailMessage,
            OutlookAddIn.Resources.Addin.UsingEncryptionOrSigningCaption, System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Warning);
          pCancel = true;
        }
        else {
          // Returns before the account check, so no processing tag is written and no attachments
          // are restored for this message.
          return;
        }
      }

      // This block runs even when an earlier branch has already set pCancel. With the check
      // disabled, or on a supported account, the message is marked for processing: the delivery
      // date is advanced, ProcessEmailTag is set, any PackageGuidTag is removed and IRM is
      // revoked.
      if (!PerformSupportedAccountCheck() || onSupportedAccount) {
        pEmail.DeliveryDate.Advance();
        pEmail.Properties.CreateProperty(OutlookAddIn.Entity.Properties.ProcessEmailTag, "true");
        pEmail.Properties.RemoveProperty(OutlookAddIn.Entity.Properties.PackageGuidTag);
        _securityManager.RevokeIrmPermission(pEmail);
      }
      else if (!onSupportedAccount && pEmail.Attachments.HasSurrogate()) {
        string unsupportedAccountWarning = string.Format(OutlookAddIn.Resources.Addin.UsingUnsupportedAccount,
          ADDIN_OFFICE_REGISTRY_KEY_NAME, accountSmtpAddress);
        _ = _outlookMessageBox.ShowModal(unsupportedAccountWarning, OutlookAddIn.Resources.Addin.UnsupportedAccountCaption,
          System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        pCancel = true;
      }
      else {
        _preprocessor.RestoreAttachments(pEmail.MailItem, pEmail, null);
        if (signed || encrypted) {
          _securityManager.UpdateSignedAndEncryptedProperties(pEmail.MailItem, signed, encrypted);
        }
      }
    }

    /// <summary>
    /// When SupportedAccountCheck is false, every message that reaches the account check is marked
    /// for processing, whatever its account.
    /// </summary>
    private bool PerformSupportedAccountCheck() {
      return _addinSettings.SupportedAccountCheck;
    }

    /// <summary>
    /// Works on a copy of the package folder list. The warning appears only when at least one
    /// explorer window is open and the list is not empty, and it never stops the shutdown.
    /// </summary>
    private void CheckIfPackagesExistWhenDisabled() {
      System.Collections.ArrayList packageFolderCopy = _packageStore.GetPackageFolderListCopy();

      if (_application.Explorers.Count > 0) {
        if (packageFolderCopy.Count > 0) {
          string packagesExistMessage = string.Format(OutlookAddIn.Resources.Addin.PackagesExistMessage, ADDIN_OFFICE_REGISTRY_KEY_NAME);
          _ = _outlookMessageBox.ShowModal(packagesExistMessage, OutlookAddIn.Resources.Addin.PackagesExistCaption,
            System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
        }
      }
    }

    private void OnApplicationExit(System.EventArgs e) {
      Globals.ThisAddIn.FireApplicationExitingEvent();
    }

    /// <summary>
    /// The exchange state timer starts before the add-in state timer.
    /// </summary>
    private void StartTimers() {
      // Start the timer classes
      _exchangeState.StartTimer();
      _addinState.StartTimer();
    }

    /// <summary>
    /// Only MailItem objects are processed; other item types pass through with pCancel unchanged.
    /// Exceptions are logged and swallowed, so the send continues unless pCancel was already set
    /// before the failure.
    /// </summary>
    private void Application_ItemSend(object pItem, ref bool pCancel) {
      OutlookAddIn.Log.Logger.Log.Debug("ItemSend event handler called");

      try {
        if (pItem is Microsoft.Office.Interop.Outlook.MailItem item) {
          ProcessMessage(item, ref pCancel);
        }
      }
      catch (System.Exception exc) {
        OutlookAddIn.Log.Logger.Log.Error("Processing item in ItemSend event handler", exc);
      }
    }
  }
}
