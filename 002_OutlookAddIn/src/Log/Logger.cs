/*
 * Configures log4net from an XML file beside the add-in assembly, after rewriting the file
 * appender path in that file. Load picks the folder: a "logs" subfolder by default, or the saved
 * setting. It writes that folder into the config and the settings, then starts log4net watching
 * the file. Log stays null until then. SetLogFileLocation relies on Load having stored the
 * settings first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml;
using OutlookAddIn.Settings;
using log4net;
using LoggerStrings = OutlookAddIn.Resources.Log.Logger;

namespace OutlookAddIn.Log
{
    public static class Logger
    {
        #region Data Members
        public static readonly string LogFileName = String.Format("{0}.log", "EFTOutlookAddin");
        private const String XPATH_EXPRESSION = "/log4net/appender/file/@value";
        private const String CONFIG_FILE_NAME = "log4net_log_config.xml";
        private const String DEFAULT_LOG_FOLDER = "logs";
        private static readonly string _configurationPath;
        public static ILog Log = null;
        private static IAddinSettings _addinSettings;
        #endregion

        #region Constructors
        static Logger()
        {
            // Computed once per process; every load and save of the config uses this path.
            _configurationPath = Path.Combine(Assembly.AssemblyPath, CONFIG_FILE_NAME);
        }

        #endregion

        #region Static functions
        
        private static void UpdateConfiguration(string pLogFileLocation)
        {
            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.Load(_configurationPath);
                string fullPath = Path.Combine(pLogFileLocation, LogFileName);
                // Create navigator
                XPathNavigator nav = xDoc.CreateNavigator();
                if (nav != null)
                {
                    // Move to custom elements                    
                    XPathNodeIterator iterator = nav.Select(XPATH_EXPRESSION);
                    // Every attribute matching the XPath is overwritten, so all file appenders
                    // point at the same file, e.g. the folder "C:\Logs" becomes "C:\Logs\" plus
                    // LogFileName.
                    while (iterator.MoveNext())
                    {
                        nav = iterator.Current;
                        nav.SetValue(fullPath);
                    }
                }

                xDoc.Save(_configurationPath);
            }
            catch (Exception e)
            {
                // A failure to load or save the config is shown in a message box instead of being
                // logged, because Log may not be configured yet.
                MessageBox.Show(String.Format(LoggerStrings.LogFileConfigErrorMessage, e.Message), LoggerStrings.LogFileConfigErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        public static void Load(IAddinSettings pAddinSettings)
        {
            String logFileLocation = Path.Combine(Assembly.AssemblyPath, DEFAULT_LOG_FOLDER);
            _addinSettings = pAddinSettings;

            // An empty saved location keeps the default folder.
            if (_addinSettings.LogFileLocation.Length > 0)
            {
                logFileLocation = _addinSettings.LogFileLocation;
            }

            SetLogFileLocation(logFileLocation);

            // ConfigureAndWatch reloads logging when the file changes, so a later
            // SetLogFileLocation rewrite takes effect without a restart.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(_configurationPath));
            // Log becomes non-null only here, after configuration; EventLogger checks it for null
            // before use.
            Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);            
        }

        public static void SetLogFileLocation(string pLogFileLocation)
        {
            UpdateConfiguration(pLogFileLocation);
            // The setting is assigned only when it differs from the stored value.
            if (!_addinSettings.LogFileLocation.Equals(pLogFileLocation))
            {
                _addinSettings.LogFileLocation = pLogFileLocation;
            }
        }
        #endregion
    }
}
