/*
 * Supplies the custom ribbon for Outlook's mail compose window. It returns the embedded ribbon XML
 * for the compose ribbon id and answers Office's per-control callbacks for labels, tips, images,
 * and enabled, visible and pressed states. Initialize must run before most callbacks, because it
 * stores the application, policies, send options and entity factory they read, builds the
 * InspectorButtons helper that handles the attach and secure-body actions, and subscribes to
 * policy and inline-response events. Each menu callback resolves the active mail item from the
 * control's context and reads or writes that email's package settings through the send options.
 * After any change, every control is invalidated so Office re-queries the callbacks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Entity;
using OutlookAddIn.Resources.GUI;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;

namespace OutlookAddIn.GUI
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class InspectorRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Every callback dispatches by comparing control.Id against these constants, so each value
        /// must match a control id in the embedded ribbon XML. A control whose id matches none of
        /// them gets the fallback answer: false, an empty string or the immediate/none/off setting.
        /// </summary>
        private const string INSPECTOR_RIBBON_GROUP_ID = "inspectorGroup";
        private const string ATTACH_FILE_BUTTON_ID = "btnAttachFile";
        private const string SECURE_MESSAGE_BODY_BUTTON_ID = "btnSecureMessageBody";
        private const string EXPIRE_FILE_LINK_MENU_ID = "menuExpireFileLinks";
        private const string EXPIRE_IMMEDIATELY_CHECKBOX_ID = "cbExpireImmediately";
        private const string EXPIRE_IN_DAY_CHECKBOX_ID = "cbExpireInDay";
        private const string EXPIRE_IN_WEEK_CHECKBOX_ID = "cbExpireInWeek";
        private const string EXPIRE_IN_MONTH_CHECKBOX_ID = "cbExpireInMonth";
        private const string EXPIRE_IN_YEAR_CHECKBOX_ID = "cbExpireInYear";
        private const string EXPIRE_IN_SERVER_TIME_CHECKBOX_ID = "cbExpireInServerTime";
        private const string AUTHENTICATION_MENU_ID = "menuAuthentication";
        private const string AUTHENTICATION_NONE_CHECKBOX_ID = "cbAuthenticationNone";
        private const string AUTHENTICATION_REQUIRED_CHECKBOX_ID = "cbAuthenticationRequired";
        private const string NOTIFICATIONS_MENU_ID = "menuNotifications";
        private const string NOTIFICATIONS_NONE_CHECKBOX_ID = "cbNotifyNone";
        private const string NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID = "cbNotifyImmediately";
        private const string NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID = "cbItemSendDailyDigest";
        /// <summary>
        /// Looked up among the assembly's manifest resource names with a case-insensitive
        /// comparison.
        /// </summary>
        private const string RIBBON_XML_RESOURCE_NAME = "OutlookAddIn.GUI.InspectorRibbon.xml";
        /// <summary>
        /// Null until Initialize runs, so the attach and secure-body callbacks use null-conditional
        /// calls and do nothing, or report not pressed, before then.
        /// </summary>
        private InspectorButtons _inspectorButtons;
        private IAddinSettings _addinSettings;

        private IClientPolicy _clientPolicy;
        private IServerPolicy _serverPolicy;
        /// <summary>
        /// Editor for the mail item of the current inline response. It is replaced on each
        /// InlineResponse event and disposed on InlineResponseClose.
        /// </summary>
        private IEmailEditor _emailEditor;
        private IAddinState _addinState;
        private ISendOptions _sendOptions;
        private IEntityFactory _entityFactory;
        private Application _application;
        /// <summary>
        /// Explorer that was active when Initialize ran. It is the only source of the
        /// inline-response events hooked here, and may be null when no explorer window exists.
        /// </summary>
        private Explorer _explorer;
        /// <summary>
        /// Set by the ribbon's load callback. Until then it is null, and
        /// InvalidateInspectorControls does nothing.
        /// </summary>
        public IRibbonUI RibbonUI { get; set; }

        public virtual void Initialize(Application pApplication, IAddinState pAddinState, ISendOptions pSendOptions,
            IAddinSettings pAddinSettings, IServerPolicy pServerPolicy, IClientPolicy pClientPolicy, IOutlookMessageBox pOutlookMessageBox,
            IEntityFactory pEntityFactory)
        {
            // The menu callbacks dereference these fields without null checks, so they depend on
            // this method having run first.
            _application = pApplication;
            _addinState = pAddinState;
            _sendOptions = pSendOptions;
            _addinSettings = pAddinSettings;
            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _entityFactory = pEntityFactory;

            // Captured once. Explorers opened later are not hooked for inline responses.
            _explorer = _application.ActiveExplorer();

            _inspectorButtons = new InspectorButtons(pApplication,
                    pAddinSettings,
                    pAddinState,
                    pClientPolicy,
                    pServerPolicy,
                    pOutlookMessageBox,
                    pEntityFactory);
            // Needs _explorer to be assigned, so it has to follow the ActiveExplorer call above.
            this.HookupInlineResponseEventHandlers();

            // Policy changes can alter which expiration items are visible, the server-time label,
            // and whether the authentication and secure-body controls are enabled. The handler
            // therefore invalidates everything.
            _serverPolicy.PolicyChanged += _serverPolicy_PolicyChanged;
        }

        /// <summary>
        /// Asks Office to discard its cached state for each listed control and call its callbacks
        /// again, so pressed, visible, enabled and label values are recomputed. The context
        /// argument is not used.
        /// </summary>
        public void InvalidateInspectorControls(object pContext)
        {
            RibbonUI?.InvalidateControl(INSPECTOR_RIBBON_GROUP_ID);
            RibbonUI?.InvalidateControl(ATTACH_FILE_BUTTON_ID);
            RibbonUI?.InvalidateControl(SECURE_MESSAGE_BODY_BUTTON_ID);
            RibbonUI?.InvalidateControl(EXPIRE_FILE_LINK_MENU_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IMMEDIATELY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_DAY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_WEEK_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_MONTH_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_YEAR_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_MENU_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_NONE_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(AUTHENTICATION_REQUIRED_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_MENU_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_NONE_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID);
            RibbonUI?.InvalidateControl(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID);
        }

        #region IRibbonExtensibility Members

        public virtual string GetCustomUI(string ribbonID)
        {
            // Office calls this once for each ribbon type it loads. Only the mail compose ribbon
            // gets the custom XML; any other id returns an empty string, so no customization is
            // applied there.
            if (ribbonID == "Microsoft.Outlook.Mail.Compose")
            {
                return GetResourceText(RIBBON_XML_RESOURCE_NAME);
            }

            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Runs whenever the server policy raises PolicyChanged, as subscribed in Initialize.
        /// </summary>
        private void _serverPolicy_PolicyChanged(object sender, EventArgs e)
        {
            this.InvalidateInspectorControls(null);
        }

        /// <summary>
        /// Inline responses exist only from major version 15 on, so older versions subscribe
        /// nothing.
        /// </summary>
        private void HookupInlineResponseEventHandlers()
        {
            if (_explorer != null && ThisAddIn.OutlookMajorVersion >= (int)OUTLOOK_VERSION.OUTLOOK_2013)
            {
                // The cast to the version-10 explorer events interface exposes the InlineResponse
                // and InlineResponseClose events.
                var explorerEvents = (ExplorerEvents_10_Event)_explorer;
                explorerEvents.InlineResponse += InlineResponseEventHandler;
                explorerEvents.InlineResponseClose += InlineResponseCloseEventHandler;
            }
        }

        /// <summary>
        /// Fires when a reply opens inline in the reading pane. The controls are refreshed so they
        /// reflect that item. If the item is not a MailItem, the 'as' cast passes null to the
        /// factory.
        /// </summary>
        private void InlineResponseEventHandler(Object Item)
        {
            this.InvalidateInspectorControls(null);
            _emailEditor = _entityFactory.CreateEmailEditor(Item as MailItem, true);
        }

        private void InlineResponseCloseEventHandler()
        {
            // The null-conditional call covers a close event that arrives before any inline
            // response has created an editor.
            _emailEditor?.Dispose();            
        }

        #region Ribbon Callbacks

        /// <summary>
        /// Named as the ribbon's onLoad callback. Storing the ribbon object is what later makes
        /// invalidation possible.
        /// </summary>
        public void InspectorRibbon_Load(IRibbonUI ribbonUI)
        {
            this.RibbonUI = ribbonUI;
        }

        public bool InspectorRibbon_GetEnabled(IRibbonControl control)
        {
            // Before Initialize, _addinState is null and the group reports enabled. Afterwards, it
            // is disabled exactly when the add-in state says so.
            return _addinState == null || !_addinState.IsDisabled();
        }

        public bool ExpireFileLinksMenuItem_GetVisible(IRibbonControl control)
        {
            // Converts the server policy's expiration (count plus unit) to seconds, then derives
            // the largest unit from that total. The result is compared against each fixed-length
            // menu item below.
            var maxUnit = DateUtils.GetMaxUnitFromSeconds(DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit,
                _serverPolicy.Settings.Expiration));

            // At most one of these four can succeed, because each also requires control.Id to
            // equal its own checkbox id. Any other control, including the immediate and
            // server-time items, gets false here.
            return ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.DAY, control.Id, EXPIRE_IN_DAY_CHECKBOX_ID) ||
                ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.WEEK, control.Id, EXPIRE_IN_WEEK_CHECKBOX_ID) ||
                ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.MONTH, control.Id, EXPIRE_IN_MONTH_CHECKBOX_ID) ||
                ShouldDisplayExpireMenuItem(maxUnit, EXPIRATION_UNIT.YEAR, control.Id, EXPIRE_IN_YEAR_CHECKBOX_ID);
        }

        private bool ShouldDisplayExpireMenuItem(EXPIRATION_UNIT pMaxUnit, EXPIRATION_UNIT pExpectedExpirationUnit, string pActualControlId, string pExpectedControlId)
        {
            // Compares units by their enum values. The item is shown when the policy's largest
            // unit is above the item's unit, or equal to it with a policy count above 1. Example:
            // maxUnit WEEK with Expiration 1 hides the week item, and shows the day item only if
            // WEEK compares greater than DAY.
            return ((pMaxUnit > pExpectedExpirationUnit) || (pMaxUnit == pExpectedExpirationUnit 
                && _serverPolicy.Settings.Expiration > 1)) && pActualControlId.Equals(pExpectedControlId);
        }

        public bool ExpireFileLinksMenuItem_GetPressed(IRibbonControl control)
        {
            // Read-only lookup. The fallback settings built from client policy are not stored
            // here; a click stores them.
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);            
            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email)
                ?? new PackageSettings(_clientPolicy);

            if (control.Id.Equals(EXPIRE_IMMEDIATELY_CHECKBOX_ID))
            {
                // Each checkbox is pressed when the stored unit equals its unit. Since a unit
                // holds one value, at most one expiration item shows as checked.
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.IMMEDIATELY;
            }
            else if (control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID))
            {
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.DAY;
            }
            else if (control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID))
            {
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.WEEK;
            }
            else if (control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID))
            {
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.MONTH;
            }
            else if (control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID))
            {
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.YEAR;
            }
            else if (control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID))
            {
                return packageSettings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED;
            }

            return false;
        }

        public void ExpireFileLinksMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);

            // Any id not matched below, including the immediate checkbox, leaves the setting at
            // IMMEDIATELY.
            EXPIRATION_UNIT setting = EXPIRATION_UNIT.IMMEDIATELY;

            if (control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID))
            {
                setting = EXPIRATION_UNIT.DAY;
            }
            else if (control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID))
            {
                setting = EXPIRATION_UNIT.WEEK;
            }
            else if (control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID))
            {
                setting = EXPIRATION_UNIT.MONTH;
            }
            else if (control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID))
            {
                 setting = EXPIRATION_UNIT.YEAR;
            }
            else if (control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID))
            {
                setting = EXPIRATION_UNIT.MAX_ALLOWED;
            }

            // When the email has no stored settings yet, the client-policy defaults are the
            // starting point. They are modified and saved below, so the other settings keep their
            // defaults.
            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email) ?? new PackageSettings(_clientPolicy);

            packageSettings.ExpirationUnit = setting;

            // The server-time choice copies the policy's count, while the fixed units always use a
            // count of 1. Example: clicking the week item stores unit WEEK with Expiration 1. The
            // immediate choice leaves the existing count untouched.
            if (setting == EXPIRATION_UNIT.MAX_ALLOWED)
            {
                packageSettings.Expiration = _serverPolicy.Settings.Expiration;
            } else if (setting != EXPIRATION_UNIT.IMMEDIATELY)
            {
                packageSettings.Expiration = 1;
            }

            // Writes the settings back for this email, so later GetPressed calls on the same item
            // see the new choice.
            _sendOptions.UpdatePackageSettingsForEmail(email, packageSettings);

            // Invalidation makes Office re-query every checkbox, which unchecks the previously
            // selected item in the menu.
            this.InvalidateInspectorControls(null);
        }

        public bool AuthenticationMenuItem_GetPressed(IRibbonControl control)
        {
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);
            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email)
                ?? new PackageSettings(_clientPolicy);

            if (control.Id.Equals(AUTHENTICATION_NONE_CHECKBOX_ID))
            {
                // The two checkboxes are complements of one flag, so exactly one of them shows as
                // checked.
                return !packageSettings.AuthenticationRequired;
            }
            else if (control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID))
            {
                return packageSettings.AuthenticationRequired;
            }

            return false;
        }

        public void AuthenticationMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);
            
            bool setting = false;

            // Only the required checkbox sets true; clicking any other id in this menu turns
            // authentication off.
            if (control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID))
            {
                setting = true;
            }

            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email)
                ?? new PackageSettings(_clientPolicy);

            packageSettings.AuthenticationRequired = setting;

            _sendOptions.UpdatePackageSettingsForEmail(email, packageSettings);

            this.InvalidateInspectorControls(null);
        }

        public bool NotificationsMenuItem_GetPressed(IRibbonControl control)
        {
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);
            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email)
                ?? new PackageSettings(_clientPolicy);

            if (control.Id.Equals(NOTIFICATIONS_NONE_CHECKBOX_ID))
            {
                // Each item is pressed only on an exact frequency match. A stored frequency
                // outside these three values leaves every item unchecked.
                return packageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.NONE;
            }
            else if (control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID))
            {
                return packageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.IMMEDIATELY;
            }
            else if (control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID))
            {
                return packageSettings.NotificationFrequency == NOTIFICATION_FREQUENCY.DAILY;
            }

            return false;
        }

        public void NotificationsMenuItem_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            var mailItem = ActiveMailItem.GetActiveMailItem(control.Context, _application);
            var email = _entityFactory.CreateEmail(mailItem);

            // The immediate and daily ids each override this default. Every other id stores NONE.
            NOTIFICATION_FREQUENCY notificationFrequency = NOTIFICATION_FREQUENCY.NONE;

            if (control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID))
            {
                notificationFrequency = NOTIFICATION_FREQUENCY.IMMEDIATELY;
            }

            if (control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID))
            {
                notificationFrequency = NOTIFICATION_FREQUENCY.DAILY;
            }

            var packageSettings = _sendOptions.GetPackageSettingsForEmail(email)
                ?? new PackageSettings(_clientPolicy);

            packageSettings.NotificationFrequency = notificationFrequency;

            _sendOptions.UpdatePackageSettingsForEmail(email, packageSettings);

            this.InvalidateInspectorControls(null);
        }

        public bool AuthenticationMenu_GetEnabled(IRibbonControl control)
        {
            // A disabled add-in state takes precedence over policy.
            if (_addinState != null && _addinState.IsDisabled())
            {
                return false;
            }

            // When the server policy itself requires authentication, the menu is disabled, so the
            // user cannot switch authentication off for the email.
            return !_serverPolicy.Settings.AuthenticationRequired;
        }

        public bool SecureMessageBody_GetEnabled(Microsoft.Office.Core.IRibbonControl control)
        {
            if (_addinState?.IsDisabled() == true)
                return false;

            // Enabled for every secure-body policy except FORCE_NOT_SECURE, and only while the
            // add-in is not disabled.
            return _serverPolicy.Settings.SecureMessageBody != SECURE_MESSAGE_BODY_POLICY.FORCE_NOT_SECURE;
        }

        public void SecureMessageBody_OnClick(Microsoft.Office.Core.IRibbonControl control, bool isPressed)
        {
            // The toggle state is passed in but unused. InspectorButtons works out the change from
            // the control context and the send options.
            _inspectorButtons?.SecureMessageBody_Click(control.Context, _sendOptions);
        }

        public bool SecureMessageBody_GetPressed(Microsoft.Office.Core.IRibbonControl control)
        {
            // A null _inspectorButtons yields null, which the '== true' comparison turns into not
            // pressed.
            return _inspectorButtons?.SecureMessageBody_GetPressed(control.Context, _sendOptions) == true;
        }

        public void btnAttachFileOverride_OnClick(IRibbonControl control, bool pCancelDefault)
        {
            // Handles the override of a built-in command. The cancel-default flag is not acted on
            // here.
            _inspectorButtons?.btnAttachFileOverride_Click(control.Context);
        }

        public Bitmap InspectorRibbon_GetAttachFileImage(IRibbonControl control)
        {
            return Images.OffloadAttachmentsIcon;
        }

        public Bitmap InspectorRibbon_GetSecureMessageImage(IRibbonControl control)
        {
            return Images.SecureMessageIcon;
        }

        public void btnAttachFile_OnClick(IRibbonControl control)
        {
            _inspectorButtons?.btnAttachFile_Click(control.Context);
        }
       
        /// <summary>
        /// The group label is a fixed string, the server-time item is built from policy, and every
        /// other known control reads a localized resource string. Unknown ids get an empty label.
        /// </summary>
        public string InspectorRibbon_GetLabel(IRibbonControl control)
        {
            if (control.Id.Equals(INSPECTOR_RIBBON_GROUP_ID))
            {
                return "EFT Outlook Add-in";
            }
            else if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAttachFile;
            }
            else if (control.Id.Equals(SECURE_MESSAGE_BODY_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelToggleButtonSendSecure;
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireFileLinks;
            }
            else if (control.Id.Equals(EXPIRE_IMMEDIATELY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireImmediately;
            }
            else if (control.Id.Equals(EXPIRE_IN_DAY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInDay;
            }
            else if (control.Id.Equals(EXPIRE_IN_WEEK_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInWeek;
            }
            else if (control.Id.Equals(EXPIRE_IN_MONTH_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInMonth;
            }
            else if (control.Id.Equals(EXPIRE_IN_YEAR_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelExpireInYear;
            }
            else if (control.Id.Equals(EXPIRE_IN_SERVER_TIME_CHECKBOX_ID))
            {
                // Computed at call time, so invalidating after a policy change refreshes the text.
                return this.GetExpirationInServerTimeLabel();
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthentication;
            }
            else if (control.Id.Equals(AUTHENTICATION_NONE_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthenticationNone;
            }
            else if (control.Id.Equals(AUTHENTICATION_REQUIRED_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelAuthenticationRequired;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotifications;
            }
            else if (control.Id.Equals(NOTIFICATIONS_NONE_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsNone;
            }
            else if (control.Id.Equals(NOTIFICATIONS_IMMEDIATELY_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsImmediately;
            }
            else if (control.Id.Equals(NOTIFICATIONS_DAILY_DIGEST_CHECKBOX_ID))
            {
                return Resources.GUI.InspectorRibbon.LabelNotificationsDailyDigest;
            }
            return string.Empty;
        }

        private string GetExpirationInServerTimeLabel()
        {
            var maxUnit = DateUtils.GetMaxUnitFromSeconds(DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit,
                        _serverPolicy.Settings.Expiration));
            // The policy's unit is rendered as text and lowercased before being formatted in. The
            // resource string takes the policy count as argument 0 and that unit text as argument
            // 1.
            string displayUnit = DateUtils.ConvertExpirationToReadable(_serverPolicy.Settings.ExpirationUnit);
            return string.Format(Resources.GUI.InspectorRibbon.LabelExpireInServerTime,
                _serverPolicy.Settings.Expiration,
                displayUnit.ToLower());

        }


        /// <summary>
        /// Only the buttons and menus have screentips; the individual checkboxes fall through to an
        /// empty string.
        /// </summary>
        public string InspectorRibbon_GetScreentip(IRibbonControl control)
        {
            if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.ButtonAttachFileScreenTip;
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuExpireFileLinksScreenTip;
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuAuthenticationScreenTip;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuNotificationsScreenTip;
            }
            else if (control.Id.Equals(SECURE_MESSAGE_BODY_BUTTON_ID))
            {
                return Resources.GUI.InspectorRibbon.ToggleButtonSendSecureScreenTip;
            }
            return string.Empty;
        }

        public string InspectorRibbon_GetSupertip(IRibbonControl control)
        {
            // While the add-in is disabled, every control shows the same disabled supertip in
            // place of its normal one, with the add-in's display name formatted into it.
            if (_addinState != null && _addinState.IsDisabled())
            {
                return string.Format(Resources.GUI.InspectorRibbon.ButtonDisabledSuperTip, "EFT Outlook Add-in");
            }

            if (control.Id.Equals(ATTACH_FILE_BUTTON_ID))
            {
                // The attach and secure-body supertips are format strings that take the add-in's
                // display name as argument 0. The menu supertips are used as they are.
                return string.Format(Resources.GUI.InspectorRibbon.ButtonAttachFileSuperTip, "EFT Outlook Add-in");
            }
            else if (control.Id.Equals(EXPIRE_FILE_LINK_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuExpireFileLinksSuperTip;
            }
            else if (control.Id.Equals(AUTHENTICATION_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuAuthenticationSuperTip;
            }
            else if (control.Id.Equals(NOTIFICATIONS_MENU_ID))
            {
                return Resources.GUI.InspectorRibbon.MenuNotificationsSuperTip;
            }
            else if (control.Id.Equals(SECURE_MESSAGE_BODY_BUTTON_ID))
            {
                return string.Format(Resources.GUI.InspectorRibbon.ToggleButtonSendSecureSuperTip, "EFT Outlook Add-in");
            }

            return string.Empty;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Scans the manifest resource names and reads the whole text of the first name that
        /// matches, ignoring case. If no name matches, it returns null rather than an empty string.
        /// </summary>
        private static string GetResourceText(string resourceName)
        {
            System.Reflection.Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The using block disposes the reader, and with it the underlying resource
                    // stream, once the text has been read.
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
