/*
 * Holds the add-in's per-user configuration and moves it between two stores. Connection,
 * credential, logging and check-flag values go to a registry key under HKEY_CURRENT_USER.
 * Task-pane layout, the attach-folder path, the IRM prompt flag and the version go to an XML file
 * in a config folder under the assembly path. The constructor fills every property with built-in
 * defaults, so a fresh instance is usable before anything is loaded; LoadAllSettings then
 * overwrites values from the registry and the XML file, and SaveAllSettings writes both back. Each
 * property get and set takes one static lock, and load or save failures are logged or shown, never
 * rethrown.
 */
using Microsoft.Win32;
using OutlookAddIn.Log;
using System;
using System.IO;
using System.Text;
using Encoding = System.Text.Encoding;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using OutlookAddIn.Util;

namespace OutlookAddIn.Settings
{
    /// <summary>
    /// XmlSerializer turns this type into the XML file, and only public read-write properties
    /// without XmlIgnore are written, which is what splits the properties between the two stores.
    /// Deserializing builds a new instance through the parameterless constructor, so XML values
    /// land on top of defaults.
    /// </summary>
    [Serializable]
    public sealed class AddinSettings : IAddinSettings
    {
        #region Constants

        /// <summary>
        /// Value names inside the registry key; each must be the same in the load and save methods,
        /// or a saved value won't be read back.
        /// </summary>
        private const string UNSAFE_ATTACHMENT_CHECK_REGISTRY_SETTING_NAME = "UnsafeAttachmentCheck";
        private const string SUPPORTED_ACCOUNT_CHECK_REGISTRY_SETTING_NAME = "SupportedAccountCheck";
        private const string USE_STANDARD_ATTACH_FILE_BEHAVIOR = "UseStandardAttachFileBehavior";
        private const string DISABLE_REDEMPTION_REGISTRY_SETTING_NAME = "DisableRedemption";
        private const string LOG_FILE_LOCATION_REGISTRY_SETTING_NAME = "LogFileLocation";
        private const string CERTIFICATE_HASH_REGISTRY_SETTING_NAME = "CertificateHash";
        private const string FILE_STORE_PATH_REGISTRY_SETTING_NAME = "FileStorePath";
        private const string AUTH_TYPE_REGISTRY_SETTING_NAME = "AuthType";
        private const string USERNAME_REGISTRY_SETTING_NAME = "Username";
        private const string PASSWORD_REGISTRY_SETTING_NAME = "Password";
        private const string HOST_REGISTRY_SETTING_NAME = "Host";
        private const string PORT_REGISTRY_SETTING_NAME = "Port";
        /// <summary>
        /// Joined to the assembly path and ConfigDirName to form _xmlSettingsPath.
        /// </summary>
        private const string SETTINGS_FILE_NAME = "Settings.xml";
        /// <summary>
        /// Placed in Version by the constructor; an XML file that holds a Version element replaces
        /// it on load.
        /// </summary>
        private const string SERIALIZATION_VERSION = "1.0";
        /// <summary>
        /// Buffer size, in bytes, of the FileStream used both to read and to write the XML file.
        /// </summary>
        private const int SERIALIZATION_BUFFER_SIZE = 1024;
        /// <summary>
        /// Used when the Port registry value is missing or falls outside MIN_PORT to MAX_PORT.
        /// </summary>
        private const int DEFAULT_PORT = 443;
        private const int MAX_PORT = 65535;
        private const int MIN_PORT = 1;
        private const string DEFAULT_LOG_FILE_LOCATION = "";
        private const string DEFAULT_HOST_NAME = "localhost";
        private const string DEFAULT_ATTACH_FILE_DIR_PATH = "";
        private const string DEFAULT_CERTIFICATE_HASH = "";
        private const string DEFAULT_USERNAME = "";
        private const string DEFAULT_PASSWORD = "";
        private const AUTH_TYPE DEFAULT_AUTH_TYPE = AUTH_TYPE.IWA;
        /// <summary>
        /// Flag defaults are ints because the registry holds these flags as DWORD numbers; any
        /// value above zero means true, so 1 gives true and 0 gives false.
        /// </summary>
        private const int DEFAULT_UNSAFE_ATTACHMENT_CHECK = 1;
        private const int DEFAULT_SUPPORTED_ACCOUNT_CHECK = 1;
        private const int DEFAULT_USE_STANDARD_ATTACH_FILE_BEHAVIOR = 0;
        private const int DEFAULT_DISABLE_REDEMPTION = 0;
        /// <summary>
        /// Task-pane defaults apply until an XML file supplies its own values.
        /// </summary>
        private const int DEFAULT_TASK_PANE_DOCK_POSITION = -1;
        private const int DEFAULT_TASK_PANE_WIDTH = 305;
        private const int DEFAULT_TASK_PANE_HEIGHT = 600;
        private const bool DEFAULT_TASK_PANE_VISIBLE = false;
        private const bool DEFAULT_PROMPT_WHEN_IRM_PERMISSION_UNSUPPORTED = true;

        /// <summary>
        /// Relative path under HKEY_CURRENT_USER, opened or created by both the registry load and
        /// the registry save.
        /// </summary>
        public static readonly string RegistrySettingsKey = string.Format("Software\\CaldaVel\\{0}\\Settings", "EFT Outlook Add-in");
        public static readonly string ConfigDirName = "config";
        public static readonly int MaxAttachmentsPerEmail = 100;
        #endregion

        #region Fields

        /// <summary>
        /// Static, so every instance and every property shares this one lock; a single get or set
        /// is atomic, but a run of several property reads or writes is not done as one unit.
        /// </summary>
        private static readonly object _padlock = new object();
        /// <summary>
        /// An instance field initializer, so it is set before the constructor body runs and
        /// LoadDefaultSettingValues can use it; it points at a folder under the user's local
        /// application data.
        /// </summary>
        private readonly string DEFAULT_FILE_STORE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                        string.Format("CaldaVel\\{0}", "EFT Outlook Add-in"));

        /// <summary>
        /// Fixed by the constructor as the assembly path plus config\Settings.xml, and used by both
        /// XML load and XML save.
        /// </summary>
        private readonly string _xmlSettingsPath;
        private string _version;
        private string _host;
        private int _port;
        private bool _disableRedemption;
        private string _logFileLocation;
        private string _fileStorePath;
        private bool _unsafeAttachmentCheck;
        private bool _supportedAccountCheck;
        private bool _useStandardAttachFileBehavior;
        private string _attachFileDirPath;
        private int _taskPaneDockPosition;
        private int _taskPaneHeight;
        private int _taskPaneWidth;
        private bool _taskPaneVisible;
        private string _certificateHash;
        private AUTH_TYPE _authType;
        private string _username;
        private string _password;
        private bool _promptWhenIrmPermUnsupported;

        #endregion

        #region Properties

        /// <summary>
        /// Carries no XmlIgnore, so it is written to and read from the XML file.
        /// </summary>
        public string Version
        {
            get
            {
                lock (_padlock)
                {
                    return _version;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _version = value;
                }
            }
        }

        /// <summary>
        /// XmlIgnore keeps this and the other registry-held properties out of the XML file; they
        /// are persisted only through the registry methods.
        /// </summary>
        [XmlIgnore]
        public string Host
        {
            get
            {
                lock (_padlock)
                {
                    return _host;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _host = value;
                }
            }
        }

        [XmlIgnore]
        public int Port
        {
            get
            {
                lock (_padlock)
                {
                    return _port;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _port = value;
                }
            }
        }

        [XmlIgnore]
        public bool DisableRedemption
        {
            get
            {
                lock (_padlock)
                {
                    return _disableRedemption;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _disableRedemption = value;
                }
            }
        }

        /// <summary>
        /// This registry item can be manipulated to write logs to different location.
        /// </summary>
        [XmlIgnore]
        public string LogFileLocation
        {
            get
            {
                lock (_padlock)
                {
                    return _logFileLocation;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _logFileLocation = value;
                }
            }
        }

        [XmlIgnore]
        public string FileStorePath
        {
            get
            {
                lock (_padlock)
                {
                    return _fileStorePath;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _fileStorePath = value;
                }
            }
        }

        [XmlIgnore]
        public bool UnsafeAttachmentCheck
        {
            get
            {
                lock (_padlock)
                {
                    return _unsafeAttachmentCheck;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _unsafeAttachmentCheck = value;
                }
            }
        }

        [XmlIgnore]
        public bool SupportedAccountCheck
        {
            get
            {
                lock (_padlock)
                {
                    return _supportedAccountCheck;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _supportedAccountCheck = value;
                }
            }
        }

        [XmlIgnore]
        public bool UseStandardAttachFileBehavior
        {
            get
            {
                lock (_padlock)
                {
                    return _useStandardAttachFileBehavior;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _useStandardAttachFileBehavior = value;
                }
            }
        }

        [XmlIgnore]
        public string CertificateHash
        {
            get
            {
                lock (_padlock)
                {
                    return _certificateHash;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _certificateHash = value;
                }
            }
        }

        [XmlIgnore]
        public AUTH_TYPE AuthType
        {
            get
            {
                lock (_padlock)
                {
                    return _authType;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _authType = value;
                }
            }
        }

        [XmlIgnore]
        public string Username
        {
            get
            {
                lock (_padlock)
                {
                    return _username;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _username = value;
                }
            }
        }

        [XmlIgnore]
        public string Password
        {
            get
            {
                lock (_padlock)
                {
                    return _password;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _password = value;
                }
            }
        }

        /// <summary>
        /// This property, the task-pane properties and the IRM prompt flag carry no XmlIgnore, so
        /// they are persisted only in the XML file.
        /// </summary>
        public string AttachFileDirPath
        {
            get
            {
                lock (_padlock)
                {
                    return _attachFileDirPath;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _attachFileDirPath = value;
                }
            }
        }

        public int TaskPaneDockPosition
        {
            get
            {
                lock (_padlock)
                {
                    return _taskPaneDockPosition;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _taskPaneDockPosition = value;
                }
            }
        }

        public int TaskPaneHeight
        {
            get
            {
                lock (_padlock)
                {
                    return _taskPaneHeight;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _taskPaneHeight = value;
                }
            }
        }

        public int TaskPaneWidth
        {
            get
            {
                lock (_padlock)
                {
                    return _taskPaneWidth;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _taskPaneWidth = value;
                }
            }
        }

        public bool TaskPaneVisible
        {
            get
            {
                lock (_padlock)
                {
                    return _taskPaneVisible;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _taskPaneVisible = value;
                }
            }
        }

        public bool PromptWhenIrmPermUnsupported
        {
            get
            {
                lock (_padlock)
                {
                    return _promptWhenIrmPermUnsupported;
                }
            }
            set
            {
                lock (_padlock)
                {
                    _promptWhenIrmPermUnsupported = value;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The XML path is computed before defaults are loaded; no store is read here, so callers
        /// must call LoadAllSettings to pick up saved values.
        /// </summary>
        public AddinSettings()
        {
            Version = SERIALIZATION_VERSION;

            string assemblyPath = Assembly.AssemblyPath;
            _xmlSettingsPath = Path.Combine(assemblyPath, ConfigDirName, SETTINGS_FILE_NAME);

            LoadDefaultSettingValues();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets every property except UseStandardAttachFileBehavior, which keeps the bool default
        /// of false, matching its int default of 0. The int flag defaults become bools by testing
        /// for a value above zero.
        /// </summary>
        private void LoadDefaultSettingValues()
        {
            AttachFileDirPath = DEFAULT_ATTACH_FILE_DIR_PATH;
            DisableRedemption = (DEFAULT_DISABLE_REDEMPTION > 0);
            UnsafeAttachmentCheck = (DEFAULT_UNSAFE_ATTACHMENT_CHECK > 0);
            SupportedAccountCheck = (DEFAULT_SUPPORTED_ACCOUNT_CHECK > 0);
            LogFileLocation = DEFAULT_LOG_FILE_LOCATION;
            FileStorePath = DEFAULT_FILE_STORE_PATH;
            AuthType = DEFAULT_AUTH_TYPE;
            Username = DEFAULT_USERNAME;
            Password = DEFAULT_PASSWORD;
            Host = DEFAULT_HOST_NAME;
            Port = DEFAULT_PORT;
            TaskPaneDockPosition = DEFAULT_TASK_PANE_DOCK_POSITION;
            TaskPaneHeight = DEFAULT_TASK_PANE_HEIGHT;
            TaskPaneWidth = DEFAULT_TASK_PANE_WIDTH;
            TaskPaneVisible = DEFAULT_TASK_PANE_VISIBLE;
            CertificateHash = DEFAULT_CERTIFICATE_HASH;
            PromptWhenIrmPermUnsupported = DEFAULT_PROMPT_WHEN_IRM_PERMISSION_UNSUPPORTED;
        }

        /// <summary>
        /// Reads each registry value with its default as the fallback, so a missing value leaves
        /// the default. Assignments happen one by one, so if a read throws, for example when a
        /// value of another registry type meets an int cast, the properties before it keep their
        /// new values and those after it keep their old ones.
        /// </summary>
        private void LoadRegistryResidentSettings()
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it if absent, so on a first
                // run the key is empty and every read below falls back to its default.
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(RegistrySettingsKey);

                if (settingsKey != null)
                {
                    // A value that is present but blank after trimming also falls back to the
                    // default host.
                    string host = settingsKey.GetValue(HOST_REGISTRY_SETTING_NAME, DEFAULT_HOST_NAME).ToString().Trim();
                    Host = (host.Length > 0 ? host : DEFAULT_HOST_NAME);
                    // A direct cast that expects a DWORD; SaveRegistryDestinedSettings writes Port
                    // as an int, so a saved value reads back this way.
                    Port = (int)settingsKey.GetValue(PORT_REGISTRY_SETTING_NAME, DEFAULT_PORT);

                    // Example: a stored 0 or 70000 is replaced by 443.
                    if (Port < MIN_PORT || Port > MAX_PORT)
                    {
                        Port = DEFAULT_PORT;
                    }

                    // These four flags are only read here; the save method writes none of them, so
                    // they change only when the key is edited outside the add-in.
                    DisableRedemption = ((int)settingsKey.GetValue(DISABLE_REDEMPTION_REGISTRY_SETTING_NAME, DEFAULT_DISABLE_REDEMPTION) > 0);
                    LogFileLocation = settingsKey.GetValue(LOG_FILE_LOCATION_REGISTRY_SETTING_NAME, string.Empty).ToString().Trim();
                    FileStorePath = settingsKey.GetValue(FILE_STORE_PATH_REGISTRY_SETTING_NAME, DEFAULT_FILE_STORE_PATH).ToString().Trim();
                    UnsafeAttachmentCheck = ((int)settingsKey.GetValue(UNSAFE_ATTACHMENT_CHECK_REGISTRY_SETTING_NAME, DEFAULT_UNSAFE_ATTACHMENT_CHECK) > 0);
                    SupportedAccountCheck = ((int)settingsKey.GetValue(SUPPORTED_ACCOUNT_CHECK_REGISTRY_SETTING_NAME, DEFAULT_SUPPORTED_ACCOUNT_CHECK) > 0);
                    UseStandardAttachFileBehavior = ((int)settingsKey.GetValue(USE_STANDARD_ATTACH_FILE_BEHAVIOR, DEFAULT_USE_STANDARD_ATTACH_FILE_BEHAVIOR) > 0);
                    CertificateHash = (string)settingsKey.GetValue(CERTIFICATE_HASH_REGISTRY_SETTING_NAME, DEFAULT_CERTIFICATE_HASH);

                    // The boxed default enum gives its member name from ToString, so the text is a
                    // name whether the value is missing or present; Enum.TryParse accepts a member
                    // name or a number.
                    string authTypeStr = settingsKey.GetValue(AUTH_TYPE_REGISTRY_SETTING_NAME, DEFAULT_AUTH_TYPE).ToString();
                    AUTH_TYPE authTypeVal = DEFAULT_AUTH_TYPE;
                    Enum.TryParse(authTypeStr, out authTypeVal);
                    AuthType = authTypeVal;

                    // Both values pass through Encryption.Unprotect before being kept in memory;
                    // the save method applies Encryption.Protect on the way out.
                    string username = (string)settingsKey.GetValue(USERNAME_REGISTRY_SETTING_NAME, DEFAULT_USERNAME);
                    string password = (string)settingsKey.GetValue(PASSWORD_REGISTRY_SETTING_NAME, DEFAULT_PASSWORD);
                    Username = Encryption.Unprotect(username);
                    Password = Encryption.Unprotect(password);

                    settingsKey.Close();
                }
            }
            catch (Exception e)
            {
                // Settings can load before the logger exists, so a message box is the fallback way
                // to report the failure.
                if (Logger.Log != null)
                {
                    Logger.Log.Error("Loading addin registry-based settings", e);
                }
                else
                {
                    MessageBox.Show(string.Format(OutlookAddIn.Resources.Settings.AddinSettings.ErrorLoadingRegistrySettingsMessage, e.Message));
                }
            }
        }

        /// <summary>
        /// Reads the XML file only if it exists; otherwise the current values stay. Only the
        /// properties the file holds are copied from the deserialized instance, so registry-held
        /// properties on this instance are untouched.
        /// </summary>
        private void LoadXmlResidentSettings()
        {
            try
            {
                if (File.Exists(_xmlSettingsPath))
                {
                    // A read-only open with FileShare.Read lets other readers share the file while
                    // it is open here, but not a writer.
                    using (FileStream xmlStream = new FileStream(_xmlSettingsPath, FileMode.Open, FileAccess.Read, FileShare.Read, SERIALIZATION_BUFFER_SIZE, false))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(AddinSettings));
                        // The deserialized instance ran its own constructor, so any element
                        // missing from the file yields that property's default rather than this
                        // instance's current value.
                        AddinSettings xmlSettings = (AddinSettings)serializer.Deserialize(xmlStream);

                        AttachFileDirPath = xmlSettings.AttachFileDirPath;
                        Version = xmlSettings.Version;
                        TaskPaneDockPosition = xmlSettings.TaskPaneDockPosition;
                        TaskPaneVisible = xmlSettings.TaskPaneVisible;
                        TaskPaneHeight = xmlSettings.TaskPaneHeight;
                        TaskPaneWidth = xmlSettings.TaskPaneWidth;
                        PromptWhenIrmPermUnsupported = xmlSettings.PromptWhenIrmPermUnsupported;
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.Log != null)
                {
                    Logger.Log.Error("Loading addin XML-based settings", e);
                }
                else
                {
                    MessageBox.Show(string.Format(OutlookAddIn.Resources.Settings.AddinSettings.ErrorLoadingXMLSettingsMessage, "EFT Outlook Add-in", e.Message));
                }
            }
        }

        /// <summary>
        /// Registry first, then XML. The two set separate properties and each catches its own
        /// failure, so one store failing doesn't stop the other from loading.
        /// </summary>
        public void LoadAllSettings()
        {
            LoadRegistryResidentSettings();
            LoadXmlResidentSettings();
        }

        /// <summary>
        /// Same two-store split as loading; each half can also be called on its own.
        /// </summary>
        public void SaveAllSettings()
        {
            SaveRegistryDestinedSettings();
            SaveXmlDestinedSettings();
        }

        /// <summary>
        /// Writes only the host, port, paths, certificate hash, auth type and credentials; the
        /// check flags and DisableRedemption stay as they are in the key.
        /// </summary>
        public void SaveRegistryDestinedSettings()
        {
            try
            {
                RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(RegistrySettingsKey);

                if (settingsKey != null)
                {
                    settingsKey.SetValue(HOST_REGISTRY_SETTING_NAME, Host);
                    settingsKey.SetValue(PORT_REGISTRY_SETTING_NAME, Port);
                    settingsKey.SetValue(LOG_FILE_LOCATION_REGISTRY_SETTING_NAME, LogFileLocation);
                    settingsKey.SetValue(FILE_STORE_PATH_REGISTRY_SETTING_NAME, FileStorePath);
                    settingsKey.SetValue(CERTIFICATE_HASH_REGISTRY_SETTING_NAME, CertificateHash);
                    // An enum is not an int, so the registry stores its name as a string, which
                    // the load reads back through Enum.TryParse.
                    settingsKey.SetValue(AUTH_TYPE_REGISTRY_SETTING_NAME, AuthType);
                    // The key holds what Encryption.Protect returns rather than the property
                    // values themselves, and the load reverses this with Unprotect.
                    settingsKey.SetValue(USERNAME_REGISTRY_SETTING_NAME, Encryption.Protect(Username));
                    settingsKey.SetValue(PASSWORD_REGISTRY_SETTING_NAME, Encryption.Protect(Password));

                    // Close registry key
                    settingsKey.Close();
                }
            }
            catch (Exception e)
            {
                if (Logger.Log != null)
                {
                    Logger.Log.Error("Saving addin registry-based settings", e);
                }
                else
                {
                    MessageBox.Show(string.Format(OutlookAddIn.Resources.Settings.AddinSettings.ErrorSavingRegistrySettingsMessage, "EFT Outlook Add-in", e.Message));
                }
            }
        }

        /// <summary>
        /// Replaces the file with the XML form of this instance, which holds only the properties
        /// without XmlIgnore.
        /// </summary>
        public void SaveXmlDestinedSettings()
        {
            try
            {
                // Creates the config folder on the first save, since FileStream does not create
                // missing directories.
                IOUtils.CreateParentDirectoryIfNotExists(_xmlSettingsPath);

                // FileMode.Create truncates an existing file, and FileShare.None blocks any other
                // access while writing.
                using (FileStream xmlStream = new FileStream(_xmlSettingsPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, SERIALIZATION_BUFFER_SIZE, false))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AddinSettings));
                    // Writes UTF-8; the using block around the stream closes the file after
                    // Serialize returns.
                    XmlTextWriter writer = new XmlTextWriter(xmlStream, Encoding.UTF8);
                    serializer.Serialize(writer, this);
                }
            }
            catch (Exception e)
            {
                if (Logger.Log != null)
                {
                    Logger.Log.Error("Saving addin XML-based settings", e);
                }
                else
                {
                    MessageBox.Show(string.Format(OutlookAddIn.Resources.Settings.AddinSettings.ErrorSavingXmlSettingsMessage, "EFT Outlook Add-in", e.Message));
                }
            }
        }
        #endregion
    }
}
