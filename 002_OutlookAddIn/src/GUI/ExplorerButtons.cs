/*
 * Handles the explorer ribbon's buttons: each method opens one dialog or starts a browser on a
 * fixed help page. Collaborators arrive through the constructor. The message options form is
 * replaced whenever it has been disposed, while the general configuration form is built once and
 * reused. Failures in the message options handler and the browser handlers are logged rather than
 * passed on.
 */
using System;
using System.Diagnostics;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Log;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.Entity;
using OutlookAddIn.Settings;
using OutlookAddIn.Service;

namespace OutlookAddIn.GUI
{
	public sealed class ExplorerButtons
	{
        private const string HELP_GUIDE_URL = "http://help.vendor.example/help/eft7-4/#t=mergedProjects%2Foai%2FTOC_Using_the_EFT_Outlook_Add-In.htm";
        private const string KNOWLEDGEBASE_URL = "http://kb.vendor.example/Default.aspx";
        private const string BROWSER_PROCESS_NAME = "iexplore.exe";
        private readonly IClientPolicy _clientPolicy;
        private readonly IServerPolicy _serverPolicy;
        private readonly IRibbonInvalidator _ribbonInvalidator;
        private readonly IAboutBox _frmAboutBox;
        private readonly IOutlookMessageBox _outlookMessageBox;
        /// <summary>
        /// Built in the constructor from the application, settings, state, HTTP service, message
        /// box and service point config, so every click shows this same instance.
        /// </summary>
        private readonly GeneralConfiguration _frmGeneralConfiguration;
        /// <summary>
        /// Not readonly: btnMessageOptions_Click swaps in a new MessageOptions once the previous
        /// one has been closed and disposed.
        /// </summary>
        private IMessageOptions _frmMessageOptions;

		public ExplorerButtons(
            IAboutBox pAboutBox, IClientPolicy pClientPolicy, 
            IServerPolicy pServerPolicy, IAddinState pAddinState, 
            IAddinSettings pAddinSettings, IHttpService pHttpService, 
            IRibbonInvalidator pRibbonInvalidator, IOutlookMessageBox pOutlookMessageBox, IServicePointConfig pServicePointConfig,
            IMessageOptions pMessageOptions, Microsoft.Office.Interop.Outlook.Application pApplication )
        {
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _ribbonInvalidator = pRibbonInvalidator;
            _outlookMessageBox = pOutlookMessageBox;
            _frmAboutBox = pAboutBox;
            _frmMessageOptions = pMessageOptions;
            _frmGeneralConfiguration = new GeneralConfiguration(pApplication, pAddinSettings, pAddinState, pHttpService, _outlookMessageBox, pServicePointConfig);
		}

        public void btnMessageOptions_Click()
        {
            try
            {
                // Showing a disposed form throws, so a closed dialog is rebuilt from the stored
                // policies, ribbon invalidator and message box.
                if (_frmMessageOptions.IsDisposed)
                {
                    _frmMessageOptions = new MessageOptions(_clientPolicy, _serverPolicy, _ribbonInvalidator, _outlookMessageBox);
                }
                // The client policy is pointed at the current form before it opens; if the object
                // is not a MessageOptions, the as cast stores null.
                _clientPolicy.PolicyForm = _frmMessageOptions as MessageOptions;
                _frmMessageOptions.ShowDialog();
            }
            catch (System.Exception e)
            {
                Logger.Log.Warn("Message options event handler", e);
            }
        }

        public void btnHelpGuide_Click()
        {
            try
            {
                // Starts the named browser executable with the help URL as its argument, rather
                // than the system default browser; if the executable cannot be started, the
                // exception is logged.
                Process.Start(BROWSER_PROCESS_NAME, HELP_GUIDE_URL);
            }
            catch (System.Exception e)
            {
                Logger.Log.Error("Launching help guide", e);
            }
        }

        public void btnKnowledgebase_Click()
        {
            try
            {
                Process.Start(BROWSER_PROCESS_NAME, KNOWLEDGEBASE_URL);
            }
            catch (System.Exception e)
            {
                Logger.Log.Error("Launching knowledgebase", e);
            }
        }

        public void btnGeneralConfiguration_Click()
        {
            // No try block wraps this call, so an exception from the dialog reaches the caller.
            _frmGeneralConfiguration.ShowDialog();
        }

        public void btnAbout_Click()
        {
            _frmAboutBox.ShowDialog();
        }
	}
}
