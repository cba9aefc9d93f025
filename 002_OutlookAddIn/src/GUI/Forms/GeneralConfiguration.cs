/*
 * A settings dialog for the Outlook add-in that edits the server host, port, authentication type,
 * credentials and log folder held by IAddinSettings. Load copies the stored values into the
 * controls. Test Connection runs the check on a BackgroundWorker while a modal cancel dialog is
 * shown, and shows the outcome in a message box. OK validates the fields and writes them back,
 * saves them, points the logger at the new folder and raises the static SettingsChanged event. It
 * then starts a server connection on a thread pool thread and closes the form.
 */
using DTO = OutlookAddIn.Service.DTO;
using OutlookAddIn.Entity;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.GUI.Forms;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using OutlookAddIn.Service.DTO.Config;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace OutlookAddIn.GUI.Forms {
  public class GeneralConfiguration : Form {

    #region Attributes

    /// <summary>
    /// Wraps ConnectToServer so that btnOK_Click can start it with BeginInvoke and close the form
    /// without waiting for the server.
    /// </summary>
    private delegate void ConnectToServerAsync();
    public delegate void SettingsChangedEventHandler(object sender, EventArgs e);
    private readonly IServicePointConfig _servicePointConfig;
    private readonly ConnectToServerAsync _connectToServerAsync;
    /// <summary>
    /// Created once per form and reused by every connection test; PerformAsyncTest resets its
    /// caption and message before each showing.
    /// </summary>
    private readonly MessageBoxCancel _testingConnectionDialog;
    private readonly IOutlookMessageBox _outlookMessageBox;
    private IContainer components;
    private readonly IAddinSettings _addinSettings;
    private readonly IAddinState _addinState;
    private readonly IHttpService _httpService;
    /// <summary>
    /// Static, so handlers stay subscribed across form instances; OnSettingsChanged raises it with
    /// null event args, so handlers must not read e.
    /// </summary>
    public static event SettingsChangedEventHandler SettingsChanged;

    private FolderBrowserDialog folderBrowserDialogLogFileLocation;
    private ErrorProvider errorProvider;
    private Panel pnlBottomA;
    private Button btnOK;
    private GroupBox gbLoggingConfiguration;
    private Button btnBrowse;
    private TextBox tbLogFileLocation;
    private Label lbLogFileLocation;
    private Button btnCancel;
    private Panel pnlTopA;
    private GroupBox gbLoginConfig;
    private Button btnTestConnection;
    private Panel panelTopB;
    private Label lblPort;
    private NumericUpDown spPort;
    private TextBox tbServerHost;
    private Label lbServerHost;
    private Panel pnlPrimaryButtons;
    private Panel panelBottomB;
    private TextBox tbPassword;
    private Label lbPassword;
    private Label lbUsername;
    private Label lbAuthenticationType;
    private TextBox tbUsername;
    private ComboBox cmbAuthTypes;
    #endregion

    #region Constructors

    public GeneralConfiguration(Application pApplication, IAddinSettings pAddinSettings, IAddinState pAddinState, IHttpService pHttpService, IOutlookMessageBox pOutlookMessageBox, IServicePointConfig pServicePointConfig) {
      InitializeComponent();
      _connectToServerAsync = ConnectToServer;
      _testingConnectionDialog = new MessageBoxCancel(pApplication);
      _servicePointConfig = pServicePointConfig;
      _outlookMessageBox = pOutlookMessageBox;
      _addinSettings = pAddinSettings;
      _addinState = pAddinState;
      _httpService = pHttpService;

      // Centers each box horizontally in its parent; e.g. a parent 400 wide and a box 300 wide
      // gives Left = (400 - 300) / 2 = 50.
      gbLoginConfig.Left = (gbLoginConfig.Parent.Width - gbLoginConfig.Width) / 2;
      gbLoggingConfiguration.Left = (gbLoggingConfiguration.Parent.Width - gbLoggingConfiguration.Width) / 2;
      pnlPrimaryButtons.Left = (pnlPrimaryButtons.Parent.Width - pnlPrimaryButtons.Width) / 2;
    }
    #endregion

    #region Event Methods

    protected virtual void OnSettingsChanged(EventArgs e) {
      SettingsChanged?.Invoke(this, e);
    }

    private void GeneralConfiguration_Load(object sender, EventArgs e) {
      // Clears error icons left by an earlier validation before the stored values are reloaded.
      errorProvider.SetError(tbServerHost, string.Empty);
      errorProvider.SetError(tbLogFileLocation, string.Empty);

      tbServerHost.Text = _addinSettings.Host;
      spPort.Value = _addinSettings.Port;
      // The enum's integer value is used as the combo index, so the enum order must match the two
      // combo items; a value outside 0..1 makes ComboBox throw ArgumentOutOfRangeException.
      cmbAuthTypes.SelectedIndex = (int)_addinSettings.AuthType;
      tbUsername.Text = _addinSettings.Username;
      tbPassword.Text = _addinSettings.Password;
      tbLogFileLocation.Text = _addinSettings.LogFileLocation;

      UpdateCredentialFieldsDependingOnAuthType();
    }

    private void UpdateCredentialFieldsDependingOnAuthType() {
      // Index 0 needs no credentials; any higher index enables the fields. Disabled fields keep
      // their text, and btnOK_Click still saves it.
      bool credentialsNeeded = cmbAuthTypes.SelectedIndex > 0;
      tbUsername.Enabled = credentialsNeeded;
      tbPassword.Enabled = credentialsNeeded;
    }

    private void btnBrowse_Click(object pSender, EventArgs pEventArgs) {
      string logFileLocation = tbLogFileLocation.Text;
      try {
        // Preselects the typed folder only if it exists; any failure is logged and the dialog
        // still opens.
        if (!string.IsNullOrEmpty(logFileLocation) && Directory.Exists(logFileLocation)) {
          folderBrowserDialogLogFileLocation.SelectedPath = logFileLocation;
        }
      }
      catch (Exception ex) {
        Logger.Log.Error("Preselecting log file location for browse dialog", ex);
      }
      DialogResult result = folderBrowserDialogLogFileLocation.ShowDialog();
      if (result == DialogResult.OK) {
        tbLogFileLocation.Text = folderBrowserDialogLogFileLocation.SelectedPath;
      }
    }

    private void btnOK_Click(object pSender, EventArgs pEventArgs) {
      // ValidateChildren runs only tbServerHost_Validating, because tbLogFileLocation has
      // CausesValidation false. The log folder is checked separately, and only if the host passed,
      // since && short-circuits. That check also creates the folder and file.
      if (ValidateChildren() && ValidateLogFileLocation()) {
        _addinSettings.Host = tbServerHost.Text;
        _addinSettings.Port = (int)spPort.Value;
        _addinSettings.LogFileLocation = tbLogFileLocation.Text;
        _addinSettings.AuthType = (AUTH_TYPE)cmbAuthTypes.SelectedIndex;
        _addinSettings.Username = tbUsername.Text;
        _addinSettings.Password = tbPassword.Text;

        // Saved before the logger is repointed and SettingsChanged is raised, so handlers see the
        // new values on _addinSettings.
        _addinSettings.SaveRegistryDestinedSettings();

        Logger.SetLogFileLocation(tbLogFileLocation.Text);

        OnSettingsChanged(null);
        // Runs ConnectToServer on a thread pool thread, so Close happens at once without waiting
        // for the server calls.
        _connectToServerAsync.BeginInvoke(null, null);
        Close();
      }
    }

    private void btnTestConnection_Click(object sender, EventArgs e) {
      // Tests what is typed in the fields, not the saved settings, so a test changes nothing until
      // OK.
      if (ValidateChildren()) {
        string host = tbServerHost.Text;
        int port = (int)spPort.Value;
        AUTH_TYPE authType = (AUTH_TYPE)cmbAuthTypes.SelectedIndex;
        string username = tbUsername.Text;
        string password = tbPassword.Text;

        PerformAsyncTest(host, port, authType, username, password);
      }
    }

    /// <summary>
    /// Runs on the worker thread, so neither this method nor TestConnectionSettings may touch form
    /// controls.
    /// </summary>
    private void backgroundWorker_DoWork(object pSender, DoWorkEventArgs pEventArgs) {
      try {
        TestConnectionSettings(pSender, pEventArgs);
      }
      catch (Exception ex) {
        // Exceptions are caught here and logged at Info level, so when a test throws, the
        // completion handler receives a failed result carrying the exception message.
        Logger.Log.Info("Testing connection settings", ex);
        HttpServiceResult<Configuration> failedResult = new HttpServiceResult<Configuration>();
        failedResult.FailureDetails.Add(ex.Message);
        pEventArgs.Result = new ConnectionTestResult(failedResult, (ConnectionParams)pEventArgs.Argument);
      }
    }

    private void backgroundWorker_RunWorkerCompleted(object pSender, RunWorkerCompletedEventArgs pEventArgs) {
      try {
        // Reading Result when Cancelled is true throws InvalidOperationException, so the check
        // must come first. A cancelled test is dropped without a message.
        if (!pEventArgs.Cancelled) { //Do not do work if the user aborted the process
          // If Result is not a ConnectionTestResult, the NullReferenceException that follows is
          // caught and logged below.
          ConnectionTestResult result = pEventArgs.Result as ConnectionTestResult;
          DisplayTestConnectionResults(result.Settings.Host, result.Settings.Port, result.ServiceResult);
        }
      }
      catch (Exception ex) {
        Logger.Log.Info("Evaluating test connection result", ex);
      }
    }

    private void btnCancel_Click(object pSender, EventArgs pEventArgs) {
      Close();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Each test gets a fresh worker, started before the modal dialog opens. ShowDialog blocks here
    /// but keeps pumping messages, so RunWorkerCompleted still runs on the UI thread and can hide
    /// the dialog. Cancel only sets CancellationPending; the HTTP call is not interrupted, and its
    /// result is discarded by the completed handler.
    /// </summary>
    private void PerformAsyncTest(string pHost, int pPort, AUTH_TYPE pAuthType, string pUsername, string pPassword) {
      ConnectionParams connectionParams = new ConnectionParams(pHost, pPort, pAuthType, pUsername, pPassword);
      BackgroundWorker backgroundWorkerConnectionTest = new BackgroundWorker { WorkerSupportsCancellation = true };
      backgroundWorkerConnectionTest.DoWork += backgroundWorker_DoWork;
      backgroundWorkerConnectionTest.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
      backgroundWorkerConnectionTest.RunWorkerAsync(connectionParams);

      _testingConnectionDialog.SetCaption(Resources.GUI.Forms.GeneralConfiguration.TestConnectionDialogCaption);
      _testingConnectionDialog.SetMessage(Resources.GUI.Forms.GeneralConfiguration.TestConnectionDialogDefaultMessage);
      if (_testingConnectionDialog.ShowDialog(this) == DialogResult.Cancel) {
        backgroundWorkerConnectionTest.CancelAsync();
      }
    }

    /// <summary>
    /// On failure, the message is the joined failure details plus a status line only when the code
    /// is positive; e.g. details "Unauthorized" with code 401 give "Unauthorized\r\nStatus Code:
    /// 401", while code 0 adds nothing.
    /// </summary>
    private void DisplayTestConnectionResults(string pHost, int pPort, HttpServiceResult<Configuration> pServiceResult) {
      string userCaption;
      if (pServiceResult.Success) {
        userCaption = Resources.GUI.Forms.GeneralConfiguration.ConnectionTestSucceeded;
      }
      else {
        userCaption = string.Format("{0}", pServiceResult.AllFailureDetails);
        if (pServiceResult.StatusCode > 0) {
          userCaption += string.Format("\r\nStatus Code: {0}", pServiceResult.StatusCode);
        }
      }

      HideTestingConnectionDialog();
      _outlookMessageBox.ShowModal(this, userCaption, Resources.GUI.Forms.GeneralConfiguration.TestConnectionDialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      // Called again after the message box closes; HideTestingConnectionDialog does nothing when
      // the dialog is already hidden.
      HideTestingConnectionDialog();
    }

    /// <summary>
    /// Asks for the supported API versions first. On a version mismatch it reports that as the only
    /// failure and skips TestConnection. Cancellation is checked only after the HTTP work returns,
    /// and Result is set either way.
    /// </summary>
    private void TestConnectionSettings(object pSender, DoWorkEventArgs pEventArgs) {
      BackgroundWorker worker = pSender as BackgroundWorker;
      ConnectionParams connectionParams = (ConnectionParams)pEventArgs.Argument;
      HttpServiceResult<Configuration> httpServiceResult = new HttpServiceResult<Configuration>();
      _httpService.GetSupportedApiVersions();
      if (_addinState.VersionMismatch()) {
        httpServiceResult.FailureDetails.Add(Resources.GUI.Forms.GeneralConfiguration.VersionMismatch);
      }
      else {
        httpServiceResult = _httpService.TestConnection(connectionParams);
      }

      if (worker != null && worker.CancellationPending) {
        pEventArgs.Cancel = true;
      }
      pEventArgs.Result = new ConnectionTestResult(httpServiceResult, connectionParams);
    }

    /// <summary>
    /// When called from another thread, it re-invokes itself on the dialog's thread, where Hide is
    /// then called.
    /// </summary>
    private void HideTestingConnectionDialog() {
      if (_testingConnectionDialog.Visible) {
        if (_testingConnectionDialog.InvokeRequired) {
          _testingConnectionDialog.Invoke(new MethodInvoker(HideTestingConnectionDialog));
        }
        else {
          _testingConnectionDialog.Hide();
        }
      }
    }

    /// <summary>
    /// Runs off the UI thread through _connectToServerAsync. The configuration is requested only
    /// when the API versions match.
    /// </summary>
    private void ConnectToServer() {
      _httpService.GetSupportedApiVersions();
      if (!_addinState.VersionMismatch()) {
        _httpService.GetConfiguration();
      }
    }

    /// <summary>
    /// Only an empty host fails; whitespace passes. Setting e.Cancel makes ValidateChildren return
    /// false, while AutoValidate.EnableAllowFocusChange still lets focus leave the box.
    /// </summary>
    private void tbServerHost_Validating(object sender, CancelEventArgs e) {
      if (tbServerHost.Text.Length == 0) {
        errorProvider.SetError(tbServerHost, Resources.GUI.Forms.GeneralConfiguration.ValidatonErrorHostNotProvided);
        e.Cancel = true;
      }
      else {
        errorProvider.SetError(tbServerHost, string.Empty);
        e.Cancel = false;
      }
    }

    /// <summary>
    /// Validation also prepares the log target. It creates the folder and an empty log file if they
    /// are missing, e.g. "C:\Logs" plus Logger.LogFileName. Close releases the handle that
    /// File.Create opens.
    /// </summary>
    private bool ValidateLogFileLocation() {
      try {
        if (tbLogFileLocation.Text.Length == 0) {
          errorProvider.SetError(tbLogFileLocation, Resources.GUI.Forms.GeneralConfiguration.ValidationErrorLogFileLocationNotProvided);
          return false;
        }

        string overallFilePath = Path.Combine(tbLogFileLocation.Text, Logger.LogFileName);
        if (!Directory.Exists(tbLogFileLocation.Text)) {
          Directory.CreateDirectory(tbLogFileLocation.Text);
        }
        if (!File.Exists(overallFilePath)) {
          File.Create(overallFilePath).Close();
        }
        errorProvider.SetError(tbLogFileLocation, string.Empty);
        return true;
      }
      catch (UnauthorizedAccessException ex) {
        errorProvider.SetError(tbLogFileLocation, Resources.GUI.Forms.GeneralConfiguration.ValidationErrorUnauthorizedAccessLogFileLocation);
        Logger.Log.Error("Unable to use specified log file path", ex);
      }
      catch (Exception ex) {
        errorProvider.SetError(tbLogFileLocation, Resources.GUI.Forms.GeneralConfiguration.ValidationErrorInvalidLogFileLocation);
        Logger.Log.Error("Unable to use specified log file path", ex);
      }
      return false;
    }
    #endregion

    #region Inits

    private void cmbAuthTypes_SelectedIndexChanged(object sender, EventArgs e) {
      UpdateCredentialFieldsDependingOnAuthType();
    }

    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }
    /// <summary>
    /// Builds the layout. Notable settings: the port range is 1..65535, the auth combo is a
    /// DropDownList with two items, the log path box skips automatic validation, and Enter and Esc
    /// map to OK and Cancel.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeneralConfiguration));
      this.folderBrowserDialogLogFileLocation = new System.Windows.Forms.FolderBrowserDialog();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.tbLogFileLocation = new System.Windows.Forms.TextBox();
      this.tbServerHost = new System.Windows.Forms.TextBox();
      this.pnlBottomA = new System.Windows.Forms.Panel();
      this.pnlPrimaryButtons = new System.Windows.Forms.Panel();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.gbLoggingConfiguration = new System.Windows.Forms.GroupBox();
      this.btnBrowse = new System.Windows.Forms.Button();
      this.lbLogFileLocation = new System.Windows.Forms.Label();
      this.gbLoginConfig = new System.Windows.Forms.GroupBox();
      this.panelBottomB = new System.Windows.Forms.Panel();
      this.tbPassword = new System.Windows.Forms.TextBox();
      this.lbPassword = new System.Windows.Forms.Label();
      this.lbUsername = new System.Windows.Forms.Label();
      this.lbAuthenticationType = new System.Windows.Forms.Label();
      this.tbUsername = new System.Windows.Forms.TextBox();
      this.cmbAuthTypes = new System.Windows.Forms.ComboBox();
      this.panelTopB = new System.Windows.Forms.Panel();
      this.btnTestConnection = new System.Windows.Forms.Button();
      this.lblPort = new System.Windows.Forms.Label();
      this.spPort = new System.Windows.Forms.NumericUpDown();
      this.lbServerHost = new System.Windows.Forms.Label();
      this.pnlTopA = new System.Windows.Forms.Panel();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.pnlBottomA.SuspendLayout();
      this.pnlPrimaryButtons.SuspendLayout();
      this.gbLoggingConfiguration.SuspendLayout();
      this.gbLoginConfig.SuspendLayout();
      this.panelBottomB.SuspendLayout();
      this.panelTopB.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spPort)).BeginInit();
      this.pnlTopA.SuspendLayout();
      this.SuspendLayout();
      //
      // folderBrowserDialogLogFileLocation
      // 
      resources.ApplyResources(this.folderBrowserDialogLogFileLocation, "folderBrowserDialogLogFileLocation");
      this.folderBrowserDialogLogFileLocation.ShowNewFolderButton = false;
      // 
      // errorProvider
      // 
      this.errorProvider.ContainerControl = this;
      // 
      // tbLogFileLocation
      // 
      this.tbLogFileLocation.CausesValidation = false;
      this.errorProvider.SetIconAlignment(this.tbLogFileLocation, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("tbLogFileLocation.IconAlignment"))));
      resources.ApplyResources(this.tbLogFileLocation, "tbLogFileLocation");
      this.tbLogFileLocation.Name = "tbLogFileLocation";
      // 
      // tbServerHost
      // 
      this.errorProvider.SetIconAlignment(this.tbServerHost, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("tbServerHost.IconAlignment"))));
      resources.ApplyResources(this.tbServerHost, "tbServerHost");
      this.tbServerHost.Name = "tbServerHost";
      this.tbServerHost.Validating += new System.ComponentModel.CancelEventHandler(this.tbServerHost_Validating);
      // 
      // pnlBottomA
      // 
      resources.ApplyResources(this.pnlBottomA, "pnlBottomA");
      this.pnlBottomA.Controls.Add(this.pnlPrimaryButtons);
      this.pnlBottomA.Controls.Add(this.gbLoggingConfiguration);
      this.errorProvider.SetIconAlignment(this.pnlBottomA, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlBottomA.IconAlignment"))));
      this.pnlBottomA.Name = "pnlBottomA";
      // 
      // pnlPrimaryButtons
      // 
      this.pnlPrimaryButtons.Controls.Add(this.btnCancel);
      this.pnlPrimaryButtons.Controls.Add(this.btnOK);
      this.errorProvider.SetIconAlignment(this.pnlPrimaryButtons, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlPrimaryButtons.IconAlignment"))));
      resources.ApplyResources(this.pnlPrimaryButtons, "pnlPrimaryButtons");
      this.pnlPrimaryButtons.Name = "pnlPrimaryButtons";
      // 
      // btnCancel
      // 
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.errorProvider.SetIconAlignment(this.btnCancel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnCancel.IconAlignment"))));
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // btnOK
      // 
      this.errorProvider.SetIconAlignment(this.btnOK, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnOK.IconAlignment"))));
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // gbLoggingConfiguration
      // 
      this.gbLoggingConfiguration.Controls.Add(this.btnBrowse);
      this.gbLoggingConfiguration.Controls.Add(this.tbLogFileLocation);
      this.gbLoggingConfiguration.Controls.Add(this.lbLogFileLocation);
      this.errorProvider.SetIconAlignment(this.gbLoggingConfiguration, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbLoggingConfiguration.IconAlignment"))));
      resources.ApplyResources(this.gbLoggingConfiguration, "gbLoggingConfiguration");
      this.gbLoggingConfiguration.Name = "gbLoggingConfiguration";
      this.gbLoggingConfiguration.TabStop = false;
      this.gbLoggingConfiguration.Tag = "";
      // 
      // btnBrowse
      // 
      this.errorProvider.SetIconAlignment(this.btnBrowse, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnBrowse.IconAlignment"))));
      resources.ApplyResources(this.btnBrowse, "btnBrowse");
      this.btnBrowse.Name = "btnBrowse";
      this.btnBrowse.UseVisualStyleBackColor = true;
      this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
      // 
      // lbLogFileLocation
      // 
      resources.ApplyResources(this.lbLogFileLocation, "lbLogFileLocation");
      this.errorProvider.SetIconAlignment(this.lbLogFileLocation, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lbLogFileLocation.IconAlignment"))));
      this.lbLogFileLocation.Name = "lbLogFileLocation";
      // 
      // gbLoginConfig
      // 
      resources.ApplyResources(this.gbLoginConfig, "gbLoginConfig");
      this.gbLoginConfig.Controls.Add(this.panelBottomB);
      this.gbLoginConfig.Controls.Add(this.panelTopB);
      this.errorProvider.SetIconAlignment(this.gbLoginConfig, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("gbLoginConfig.IconAlignment"))));
      this.gbLoginConfig.Name = "gbLoginConfig";
      this.gbLoginConfig.TabStop = false;
      // 
      // panelBottomB
      // 
      this.panelBottomB.Controls.Add(this.tbPassword);
      this.panelBottomB.Controls.Add(this.lbPassword);
      this.panelBottomB.Controls.Add(this.lbUsername);
      this.panelBottomB.Controls.Add(this.lbAuthenticationType);
      this.panelBottomB.Controls.Add(this.tbUsername);
      this.panelBottomB.Controls.Add(this.cmbAuthTypes);
      resources.ApplyResources(this.panelBottomB, "panelBottomB");
      this.panelBottomB.Name = "panelBottomB";
      // 
      // tbPassword
      // 
      resources.ApplyResources(this.tbPassword, "tbPassword");
      this.tbPassword.Name = "tbPassword";
      // 
      // lbPassword
      // 
      resources.ApplyResources(this.lbPassword, "lbPassword");
      this.lbPassword.Name = "lbPassword";
      // 
      // lbUsername
      // 
      resources.ApplyResources(this.lbUsername, "lbUsername");
      this.lbUsername.Name = "lbUsername";
      // 
      // lbAuthenticationType
      // 
      resources.ApplyResources(this.lbAuthenticationType, "lbAuthenticationType");
      this.lbAuthenticationType.Name = "lbAuthenticationType";
      // 
      // tbUsername
      // 
      resources.ApplyResources(this.tbUsername, "tbUsername");
      this.tbUsername.Name = "tbUsername";
      // 
      // cmbAuthTypes
      // 
      this.cmbAuthTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbAuthTypes.FormattingEnabled = true;
      this.cmbAuthTypes.Items.AddRange(new object[] {
            resources.GetString("cmbAuthTypes.Items"),
            resources.GetString("cmbAuthTypes.Items1")});
      resources.ApplyResources(this.cmbAuthTypes, "cmbAuthTypes");
      this.cmbAuthTypes.Name = "cmbAuthTypes";
      this.cmbAuthTypes.SelectedIndexChanged += new System.EventHandler(this.cmbAuthTypes_SelectedIndexChanged);
      // 
      // panelTopB
      // 
      resources.ApplyResources(this.panelTopB, "panelTopB");
      this.panelTopB.Controls.Add(this.btnTestConnection);
      this.panelTopB.Controls.Add(this.lblPort);
      this.panelTopB.Controls.Add(this.spPort);
      this.panelTopB.Controls.Add(this.tbServerHost);
      this.panelTopB.Controls.Add(this.lbServerHost);
      this.errorProvider.SetIconAlignment(this.panelTopB, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("panelTopB.IconAlignment"))));
      this.panelTopB.Name = "panelTopB";
      // 
      // btnTestConnection
      // 
      this.errorProvider.SetIconAlignment(this.btnTestConnection, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("btnTestConnection.IconAlignment"))));
      resources.ApplyResources(this.btnTestConnection, "btnTestConnection");
      this.btnTestConnection.Name = "btnTestConnection";
      this.btnTestConnection.UseVisualStyleBackColor = true;
      this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
      // 
      // lblPort
      // 
      resources.ApplyResources(this.lblPort, "lblPort");
      this.errorProvider.SetIconAlignment(this.lblPort, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lblPort.IconAlignment"))));
      this.lblPort.Name = "lblPort";
      // 
      // spPort
      // 
      this.errorProvider.SetIconAlignment(this.spPort, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("spPort.IconAlignment"))));
      resources.ApplyResources(this.spPort, "spPort");
      this.spPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this.spPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.spPort.Name = "spPort";
      this.spPort.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      // 
      // lbServerHost
      // 
      resources.ApplyResources(this.lbServerHost, "lbServerHost");
      this.errorProvider.SetIconAlignment(this.lbServerHost, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("lbServerHost.IconAlignment"))));
      this.lbServerHost.Name = "lbServerHost";
      // 
      // pnlTopA
      // 
      resources.ApplyResources(this.pnlTopA, "pnlTopA");
      this.pnlTopA.Controls.Add(this.gbLoginConfig);
      this.errorProvider.SetIconAlignment(this.pnlTopA, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("pnlTopA.IconAlignment"))));
      this.pnlTopA.Name = "pnlTopA";
      // 
      // GeneralConfiguration
      // 
      this.AcceptButton = this.btnOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.pnlBottomA);
      this.Controls.Add(this.pnlTopA);
      this.Icon = global::OutlookAddIn.Resources.GUI.Images.Product;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "GeneralConfiguration";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.Load += new System.EventHandler(this.GeneralConfiguration_Load);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.pnlBottomA.ResumeLayout(false);
      this.pnlPrimaryButtons.ResumeLayout(false);
      this.gbLoggingConfiguration.ResumeLayout(false);
      this.gbLoggingConfiguration.PerformLayout();
      this.gbLoginConfig.ResumeLayout(false);
      this.gbLoginConfig.PerformLayout();
      this.panelBottomB.ResumeLayout(false);
      this.panelBottomB.PerformLayout();
      this.panelTopB.ResumeLayout(false);
      this.panelTopB.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.spPort)).EndInit();
      this.pnlTopA.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion

    /// <summary>
    /// Carries the service result and the parameters that were tested from DoWork to
    /// RunWorkerCompleted through the event args' Result.
    /// </summary>
    private class ConnectionTestResult {
      #region Attributes

      public HttpServiceResult<Configuration> ServiceResult {
        get;
        private set;
      }
      public ConnectionParams Settings {
        get;
        private set;
      }
      #endregion

      #region Constructors
      public ConnectionTestResult(HttpServiceResult<Configuration> pServiceResult, ConnectionParams pTestConnectionParams) {
        ServiceResult = pServiceResult;
        Settings = pTestConnectionParams;
      }
      #endregion
    }
  }
}
