// Outlook host stand-in, not Outlook: starts the host with its explorer window, or with
// --settings saves the add-in's connection settings as its General Configuration dialog does.
using System;
using System.Windows.Forms;
using OutlookAddIn.Settings;

namespace OutlookHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length > 0 && pArgs[0] == "--settings")
            {
                if (pArgs.Length != 5)
                {
                    Console.Error.WriteLine("usage: OutlookHost.exe --settings <host, e.g. http://127.0.0.1> <port> <username> <password>");
                    return 1;
                }

                SaveSettings(pArgs[1], int.Parse(pArgs[2]), pArgs[3], pArgs[4]);
                return 0;
            }

            Application.EnableVisualStyles();
            using (var host = new Host())
            {
                Application.Run(new ExplorerForm(host));
            }

            return 0;
        }

        /// <summary>
        /// The add-in's registry settings (HKCU\Software\CaldaVel\EFT Outlook Add-in\Settings) for
        /// a server with Basic authentication, written by the add-in's own settings class.
        /// </summary>
        public static void SaveSettings(string pHost, int pPort, string pUsername, string pPassword)
        {
            var settings = new AddinSettings();
            settings.LoadAllSettings();
            settings.Host = pHost;
            settings.Port = pPort;
            settings.AuthType = AUTH_TYPE.MANUAL;
            settings.Username = pUsername;
            settings.Password = pPassword;
            settings.SaveRegistryDestinedSettings();
        }
    }
}
