/*
 * Supplies the explorer ribbon's XML and callbacks, reusing the compose ribbon that
 * InspectorRibbon provides. GetCustomUI loads the explorer XML from an embedded resource. On
 * OUTLOOK_2013 and later it also places a copy of the compose tab under the TabComposeTools
 * contextual tab set. Office then calls the get callbacks by control id for labels, tips, images,
 * pressed state and visibility. Clicks go to ExplorerButtons or toggle the status task pane.
 * Policy changes, pane visibility changes and error-count updates invalidate controls so Office
 * asks the callbacks again. RibbonUI is null until ExplorerRibbon_Load runs, and the callbacks
 * null-check the objects that Initialize creates.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Extensions;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.GUI;
using OutlookAddIn.Service;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using IRibbonUI = Microsoft.Office.Core.IRibbonUI;


namespace OutlookAddIn.GUI
{
    /// <summary>
    /// Office finds ribbon callbacks by name through COM, so the class must be visible to COM.
    /// </summary>
    [ComVisible(true)]
    public class RibbonExtensibility : InspectorRibbon, IRibbonExtensibility
    {
        /// <summary>
        /// The switches below compare control.Id against these strings exactly, so each must equal
        /// the id the control carries in the ribbon XML.
        /// </summary>
        private const string GENERAL_CONFIGURATION_BUTTON_ID = "btnGeneralConfiguration";
        private const string MESSAGE_OPTIONS_BUTTON_ID       = "btnMessageOptions";
        private const string KNOWLEDGEBASE_BUTTON_ID         = "btnKnowledgebase";
        private const string HELP_GUIDE_BUTTON_ID            = "btnHelpGuide";
        private const string STATUS_BUTTON_ID                = "btnStatus";
        private const string ERROR_BUTTON_ID                 = "btnError";
        private const string ABOUT_BUTTON_ID                 = "btnAbout";

        private const string SETTINGS_RIBBON_GROUP_ID      = "groupSettings";
        private const string FEATURES_RIBBON_GROUP_ID      = "groupFeatures";
        /// <summary>
        /// Also written into the merged compose tab's first group by TransformRibbonXml, so
        /// InvalidateExplorerControls can reach it.
        /// </summary>
        private const string COMPOSE_TOOLS_RIBBON_GROUP_ID = "groupComposeTools";
        private const string STATUS_RIBBON_GROUP_ID        = "groupStatus";
        private const string ERROR_RIBBON_GROUP_ID         = "groupError";
        private const string HELP_RIBBON_GROUP_ID          = "groupHelp";

        private const string PRODUCT_TAB_ID = "tabEft";

        private const string CHECKMARK_OFFICE_IMAGE_ID     = "ChangeToAcceptInvitation";
        private const string DISABLE_OFFICE_IMAGE_ID       = "ChangeToDeclineInvitation";
        private const string STATUS_BUTTON_OFFICE_IMAGE_ID = "SetupClassicOffline";

        /// <summary>
        /// Replaces the status button's image while transmission errors exist.
        /// </summary>
        private const string      TRANSMISSION_ERROR_OFFICE_IMAGE_ID = "TraceError";

        private ExplorerButtons     _explorerButtons;
        private StatusTaskPane      _statusTaskPane;
        private IAddinSettings      _addinSettings;
        private IServerPolicy       _serverPolicy;
        private IAddinState         _addinState;
        private Explorer            _explorer;

        /// <summary>
        /// Set only from TransmissionErrorEventArgs. It controls the error group's visibility and
        /// the status button's image.
        /// </summary>
        private int _transmissionErrorCount;


        /// <summary>
        /// Initialises the compose ribbon first, then builds the explorer buttons and the status task
        /// pane on the active explorer.
        /// </summary>
        public void Initialize(Microsoft.Office.Interop.Outlook.Application pApplication, IPackageViewer pPackageViewer, IClientPolicy pClientPolicy,
            IServerPolicy pServerPolicy, ISendOptions pSendOptions, IAddinSettings pAddinSettings, IAddinState pAddinState,
            IHttpService pHttpService, IEntityFactory pEntityFactory, IRibbonInvalidator pRibbonInvalidator,
            IOutlookMessageBox pOutlookMessageBox, IServicePointConfig pServicePointConfig, Forms.IMessageOptions pMessageOptions,
            Forms.IAboutBox pAboutBox)
        {
            base.Initialize(pApplication, pAddinState, pSendOptions, pAddinSettings, pServerPolicy, pClientPolicy,
                pOutlookMessageBox, pEntityFactory);

            _addinSettings = pAddinSettings;
            _serverPolicy = pServerPolicy;
            _addinState = pAddinState;
            // Only this one explorer gets the status task pane and the Close hook; explorers
            // opened later are not wired up here.
            _explorer = pApplication.ActiveExplorer();

            _explorerButtons = new ExplorerButtons(pAboutBox, pClientPolicy, pServerPolicy, pAddinState, pAddinSettings,
                pHttpService, pRibbonInvalidator, pOutlookMessageBox, pServicePointConfig, pMessageOptions, pApplication);

            _statusTaskPane = new StatusTaskPane(pPackageViewer, pAddinSettings, Globals.ThisAddIn.CustomTaskPanes, _explorer);
            // The pane can be closed by its own close box, so its visibility changes are pushed
            // back into the toggle buttons' pressed state.
            _statusTaskPane.Pane.VisibleChanged += StatusTaskPane_VisibleChanged;
            pPackageViewer.TransmissionErrorCountUpdated += TransmissionErrorCountUpdated;

            ((ExplorerEvents_10_Event)_explorer).Close += ExplorerRibbon_Close;
            // A policy change makes Office re-query the feature and compose-tools groups. The
            // Close hook above casts to ExplorerEvents_10_Event because Explorer has both a Close
            // method and a Close event, and the cast picks the event.
            _serverPolicy.PolicyChanged += ServerPolicy_PolicyChanged;
        }

        /// <summary>
        /// The argument is ignored. Before ExplorerRibbon_Load sets RibbonUI, both calls do
        /// nothing.
        /// </summary>
        public void InvalidateExplorerControls (object pContext)
        {
            RibbonUI?.InvalidateControl(FEATURES_RIBBON_GROUP_ID);
            RibbonUI?.InvalidateControl(COMPOSE_TOOLS_RIBBON_GROUP_ID);
        }

        /// <summary>
        /// Only the explorer and mail-compose ribbon ids get markup; any other id gets an empty
        /// string.
        /// </summary>
        public override string GetCustomUI (string ribbonID)
        {
            string xml = string.Empty;

            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                {
                    // The resource name is matched ignoring case, and the result is null if no
                    // resource matches.
                    xml = GetResourceText("OutlookAddIn.GUI.ExplorerRibbon.xml");

                    try
                    {
                        // If the version check or the merge throws, the error goes to the event
                        // log and the untransformed explorer XML is returned.
                        if (OutlookDetails.GetMajorVersion(Globals.ThisAddIn.Application.Version) >= (int)OUTLOOK_VERSION.OUTLOOK_2013)
                            xml = TransformRibbonXml(xml);
                    }
                    catch (System.Exception e)
                    {
                        EventLogger.WriteEntry("Error transforming explorer ribbon xml", e);
                    }

                    break;
                }

                case "Microsoft.Outlook.Mail.Compose":
                    xml = base.GetCustomUI(ribbonID);
                    break;
            }

            return xml;
        }


        /// <summary>
        /// Parses a fresh copy of the compose ribbon and takes its commands node and its
        /// TabNewMailMessage tab. It retargets the tab to TabMessage and renames its first child to
        /// the compose-tools group id. It then imports that tab into the explorer document under
        /// contextualTabs/tabSet[idMso=TabComposeTools] as the ribbon's first child, copies any
        /// commands node to the front of customUI, and returns the merged document as text.
        /// </summary>
        private string TransformRibbonXml (string pExplorerRibbonXml)
        {
            string composeRibbonXml = base.GetCustomUI("Microsoft.Outlook.Mail.Compose");
            XmlDocument composeXmlDocument = new XmlDocument();

            composeXmlDocument.Load(new StringReader(composeRibbonXml));

            XmlNamespaceManager composeXmlNamespaceMgr = new XmlNamespaceManager(composeXmlDocument.NameTable);
            composeXmlNamespaceMgr.AddNamespace("cui", "http://schemas.microsoft.com/office/2006/01/customui");

            string composeCommandsXPath = string.Format("/{0}:customUI/{0}:commands", "cui");
            XmlNode composeCommandsNode = composeXmlDocument.SelectSingleNode(composeCommandsXPath, composeXmlNamespaceMgr);

            string composeRibbonXPath = string.Format("/{0}:customUI/{0}:ribbon/{0}:tabs/{0}:tab[@idMso='TabNewMailMessage']", "cui");
            XmlNode composeRibbonNode = composeXmlDocument.SelectSingleNode(composeRibbonXPath, composeXmlNamespaceMgr);
            // Only the parsed copy is changed, so the base compose XML used for compose windows
            // keeps TabNewMailMessage.
            composeRibbonNode.Attributes["idMso"].Value = "TabMessage";
            composeRibbonNode.FirstChild.Attributes["id"].Value = COMPOSE_TOOLS_RIBBON_GROUP_ID;

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.Load(new StringReader(pExplorerRibbonXml));

            XmlNamespaceManager explorerXmlNamespaceMgr = new XmlNamespaceManager(xmlDoc.NameTable);
            explorerXmlNamespaceMgr.AddNamespace("cui", "http://schemas.microsoft.com/office/2006/01/customui");

            string explorerRibbonXPath = string.Format("/{0}:customUI/{0}:ribbon", "cui");

            XmlNode ribbonNode = xmlDoc.SelectSingleNode(explorerRibbonXPath, explorerXmlNamespaceMgr);
            // New elements are created in the customUI namespace; without it they would not match
            // the document's elements.
            XmlElement newContextualTabsXmlElement = xmlDoc.CreateElement("contextualTabs", "http://schemas.microsoft.com/office/2006/01/customui");
            XmlElement newTabSetXmlElement = xmlDoc.CreateElement("tabSet", "http://schemas.microsoft.com/office/2006/01/customui");
            XmlAttribute newTabSetAttribute = xmlDoc.CreateAttribute("idMso");
            newTabSetAttribute.Value = "TabComposeTools";
            newTabSetXmlElement.Attributes.Append(newTabSetAttribute);

            // ImportNode with deep copy brings the tab and all its groups and controls into the
            // explorer document, which must own every node it contains.
            XmlNode newComposeRibbonXmlNode = xmlDoc.ImportNode(composeRibbonNode, true);
            newTabSetXmlElement.AppendChild(newComposeRibbonXmlNode);
            newContextualTabsXmlElement.AppendChild(newTabSetXmlElement);
            ribbonNode.PrependChild(newContextualTabsXmlElement);

            if (composeCommandsNode != null)
            {
                string composeCommandXPath = string.Format("/{0}:customUI", "cui");
                XmlNode composeCommandNode = xmlDoc.SelectSingleNode(composeCommandXPath, explorerXmlNamespaceMgr);

                newComposeRibbonXmlNode = xmlDoc.ImportNode(composeCommandsNode, true);
                // Placed first under customUI, ahead of the ribbon element, where the customUI
                // schema expects commands.
                composeCommandNode.PrependChild(newComposeRibbonXmlNode);
            }

            StringWriter writer = new StringWriter();
            XmlTextWriter textWriter = new XmlTextWriter(writer);
            // WriteContentTo writes the document's children without an enclosing node, giving the
            // complete merged markup.
            xmlDoc.WriteContentTo(textWriter);

            return writer.GetStringBuilder().ToString();
        }

        private void ServerPolicy_PolicyChanged (object sender, EventArgs e)
        {
            InvalidateExplorerControls(null);
        }


        private void StatusTaskPane_VisibleChanged (object sender, EventArgs e)
        {
            // Only events raised by a CustomTaskPane invalidate the buttons.
            if (sender is Microsoft.Office.Tools.CustomTaskPane)
            {
                RibbonUI?.InvalidateControl(STATUS_BUTTON_ID);
                RibbonUI?.InvalidateControl(ERROR_BUTTON_ID);
            }
        }


        private void ExplorerRibbon_Close()
        {
            using (ComObjectWrapper<Explorers> explorers = Globals.ThisAddIn.Application.Explorers.WithComCleanup())
            using (ComObjectWrapper<Inspectors> inspectors = Globals.ThisAddIn.Application.Inspectors.WithComCleanup())
            {
                // The closing explorer still counts, so at most one explorer and no inspectors
                // means the last Outlook window is closing. Only then are the pane preferences
                // saved.
                if ((_statusTaskPane != null) && (explorers.Resource.Count <= 1) && (inspectors.Resource.Count == 0))
                    _statusTaskPane.SavePreferences();
            }
        }

        private void TransmissionErrorCountUpdated (object sender, EventArgs e)
        {
            // Other EventArgs types are ignored and leave the count unchanged.
            if (e is TransmissionErrorEventArgs)
            {
                TransmissionErrorEventArgs errorEventArgs = e as TransmissionErrorEventArgs;

                _transmissionErrorCount = errorEventArgs.ErrorCount;

                // Makes Office re-read the status image and the error group's visibility for the
                // new count.
                RibbonUI.InvalidateControl(STATUS_BUTTON_ID);
                RibbonUI.InvalidateControl(ERROR_RIBBON_GROUP_ID);
            }
        }

        private void InvalidateRibbons()
        {
            RibbonUI?.Invalidate();
        }


        private string GetVersionSpecificLabel (string pLabelText)
        {
            // Only an exact OUTLOOK_2013 match is upper-cased, so "Status" becomes "STATUS" there
            // and stays unchanged on every other version.
            if (ThisAddIn.OutlookMajorVersion == (int)OUTLOOK_VERSION.OUTLOOK_2013)
                return pLabelText.ToUpper();

            return pLabelText;
        }


        /// <summary>
        /// Office calls this onLoad with the ribbon object, and later invalidations go through it.
        /// </summary>
        public void ExplorerRibbon_Load (IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }

        /// <summary>
        /// The error group stays hidden until at least one transmission error is reported.
        /// </summary>
        public bool groupError_GetVisible (IRibbonControl control)
        {
            return _transmissionErrorCount > 0;
        }

        public void btnGeneralConfiguration_OnClick (IRibbonControl control)
        {
            _explorerButtons?.btnGeneralConfiguration_Click();
        }

        public void btnMessageOptions_OnClick (IRibbonControl control)
        {
            _explorerButtons?.btnMessageOptions_Click();
        }

        /// <summary>
        /// The status and error buttons toggle the same pane. Both GetPressed callbacks read its
        /// visibility, so the two buttons stay in step after StatusTaskPane_VisibleChanged
        /// invalidates them.
        /// </summary>
        public void btnStatus_OnClick (IRibbonControl control, bool pressed)
        {
            if (_statusTaskPane != null)
                _statusTaskPane.Pane.Visible = pressed;
        }

        public bool btnStatus_GetPressed (IRibbonControl control)
        {
            return _statusTaskPane != null && _statusTaskPane.Pane.Visible;
        }

        public void btnHelpGuide_OnClick (IRibbonControl control)
        {
            _explorerButtons?.btnHelpGuide_Click();
        }

        public void btnKnowledgebase_OnClick (IRibbonControl control)
        {
            _explorerButtons?.btnKnowledgebase_Click();
        }

        public void btnAbout_OnClick (IRibbonControl control)
        {
            _explorerButtons?.btnAbout_Click();
        }

        public void btnError_OnClick (IRibbonControl control, bool pressed)
        {
            if (_statusTaskPane != null)
                _statusTaskPane.Pane.Visible = pressed;
        }

        public bool btnError_GetPressed (IRibbonControl control)
        {
            return (_statusTaskPane != null) && _statusTaskPane.Pane.Visible;
        }


        public string ExplorerRibbon_GetImageMso (IRibbonControl control)
        {
            // Only the status button takes a built-in image, and it switches to the error image
            // while errors exist. Every other control gets an empty string.
            if (control.Id.Equals(STATUS_BUTTON_ID))
            {
                if (_transmissionErrorCount > 0)
                    return TRANSMISSION_ERROR_OFFICE_IMAGE_ID;

                return STATUS_BUTTON_OFFICE_IMAGE_ID;
            }

            return string.Empty;
        }

        public stdole.IPictureDisp ExplorerRibbon_GetImage (IRibbonControl control)
        {
            // The About button is the only control with a custom bitmap; every other control gets
            // null.
            if (control.Id.Equals(ABOUT_BUTTON_ID))
                return Icon.Convert(Resources.GUI.Images.ProductIcon);

            return null;
        }


        public string ExplorerRibbon_GetLabel (IRibbonControl control)
        {
            switch (control.Id)
            {
                // The tab and the error group show the fixed add-in name instead of a resource
                // string; unknown ids get an empty label.
                case PRODUCT_TAB_ID:
                    return GetVersionSpecificLabel("EFT Outlook Add-in");
                    
                case SETTINGS_RIBBON_GROUP_ID:
                    return Resources.GUI.RibbonExtensibility.LabelGroupSettings;
                    
                case FEATURES_RIBBON_GROUP_ID:
                    return Resources.GUI.RibbonExtensibility.LabelGroupFeatures;

                case STATUS_RIBBON_GROUP_ID:
                    return Resources.GUI.RibbonExtensibility.LabelGroupStatus;

                case HELP_RIBBON_GROUP_ID:
                    return Resources.GUI.RibbonExtensibility.LabelGroupHelp;
                    
                case ERROR_RIBBON_GROUP_ID:
                    return "EFT Outlook Add-in";

                case GENERAL_CONFIGURATION_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonGeneralConfiguration;

                case MESSAGE_OPTIONS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonMessageOptions;

                case STATUS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonStatus;

                case HELP_GUIDE_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonHelpGuide;

                case KNOWLEDGEBASE_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonKnowledgebase;

                case ABOUT_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonAbout;

                case ERROR_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.LabelButtonError;

                default:
                    return string.Empty;
            }
        }

        public string ExplorerRibbon_GetScreentip (IRibbonControl control)
        {
            switch (control.Id)
            {
                case GENERAL_CONFIGURATION_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonGeneralConfigurationScreenTip;

                case MESSAGE_OPTIONS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonMessageOptionsScreenTip;

                case STATUS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonStatusScreenTip;

                case HELP_GUIDE_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonHelpGuideScreenTip;

                case KNOWLEDGEBASE_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonKnowledgebaseScreenTip;

                case ABOUT_BUTTON_ID:
                    // The About tip is a format string that receives the add-in name.
                    return string.Format(Resources.GUI.RibbonExtensibility.ButtonAboutScreenTip, "EFT Outlook Add-in");

                case ERROR_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonErrorScreenTip;

                default:
                    return string.Empty;
            }
        }

        public string ExplorerRibbon_GetSupertip (IRibbonControl control)
        {
            switch (control.Id)
            {
                case GENERAL_CONFIGURATION_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonGeneralConfigurationSuperTip;

                case MESSAGE_OPTIONS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonMessageOptionsSuperTip;

                case STATUS_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonStatusSuperTip;

                case HELP_GUIDE_BUTTON_ID:
                    // The help-guide and knowledgebase tips also receive the add-in name through
                    // their format strings.
                    return string.Format(Resources.GUI.RibbonExtensibility.ButtonHelpGuideSuperTip, "EFT Outlook Add-in");

                case KNOWLEDGEBASE_BUTTON_ID:
                    return string.Format(Resources.GUI.RibbonExtensibility.ButtonKnowledgebaseSuperTip, "EFT Outlook Add-in");

                case ABOUT_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonAboutSuperTip;

                case ERROR_BUTTON_ID:
                    return Resources.GUI.RibbonExtensibility.ButtonErrorSuperTip;

                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Scans the manifest names for an exact match ignoring case, reads the first match whole,
        /// and returns null when there is none.
        /// </summary>
        private static string GetResourceText (string resourceName)
        {
            System.Reflection.Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();

            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                            return resourceReader.ReadToEnd();
                    }
                }
            }

            return null;
        }
    }
}
