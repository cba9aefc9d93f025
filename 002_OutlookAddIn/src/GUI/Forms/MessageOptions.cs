/*
 * Modal dialog where the user picks file-link expiration, authentication, notification frequency,
 * embedded-attachment handling and offline behaviour. The Load handler fills the combo boxes, with
 * the choices limited by the server policy, and only then selects the values saved in the client
 * policy. OK validates the form, copies the choices into the client policy settings, calls
 * Serialize and invalidates the inspector ribbon. Cancel just closes the dialog. Combo items carry
 * typed values through the combo box extensions, and the offline choice maps to an enum by
 * radio-button position.
 */
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.GUI;
using OutlookAddIn.Resources.GUI.Forms;
using OutlookAddIn.Settings;
using OutlookAddIn.Util;
using System;
using System.Resources;
using System.Windows.Forms;

namespace OutlookAddIn.GUI.Forms
{
    public partial class MessageOptions : Form, IMessageOptions
    {
        /// <summary>
        /// The client policy is read and written here; the server policy is only read, to bound the
        /// choices offered.
        /// </summary>
        private readonly IClientPolicy _clientPolicy;
        private readonly IServerPolicy _serverPolicy;
        private readonly IRibbonInvalidator _ribbonInvalidator;
        private readonly IOutlookMessageBox _outlookMessageBox;

        public MessageOptions(IClientPolicy pClientPolicy, IServerPolicy pServerPolicy, IRibbonInvalidator pRibbonInvalidator, IOutlookMessageBox pOutlookMessageBox)
        {
            InitializeComponent();

            _clientPolicy = pClientPolicy;
            _serverPolicy = pServerPolicy;
            _ribbonInvalidator = pRibbonInvalidator;
            _outlookMessageBox = pOutlookMessageBox;

            // Runs after InitializeComponent, so it replaces the text that ApplyResources set. The
            // resource string's placeholder is filled with the add-in's display name.
            ResourceManager rm = new ResourceManager(@"OutlookAddIn.GUI.Forms.MessageOptions", typeof(MessageOptions).Assembly);
            rbSendWithOutlook.Text = string.Format(rm.GetString("rbSendWithOutlook.Text"), "EFT Outlook Add-in");
        }

        private void MessageOptions_Load(object sender, EventArgs e)
        {
            // Clearing first keeps a repeated Load from duplicating items.
            cmbExpireFileLinks.Items.Clear();
            cmbAuthentication.Items.Clear();
            cmbNotifications.Items.Clear();

            // Items must exist before LoadSettings runs, because SelectByValue can only select an
            // item that is already in the list.
            ControlExpirationOptionsUsingServerPolicy();
            ControlAuthOptionsUsingServerPolicy();

            cmbNotifications.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemNotificationsNone, NOTIFICATION_FREQUENCY.NONE);
            cmbNotifications.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemNotificationsImmediately, NOTIFICATION_FREQUENCY.IMMEDIATELY);
            cmbNotifications.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemNotificationsDaily, NOTIFICATION_FREQUENCY.DAILY);

            LoadSettings();
            // The dialog opens on the send-options tab whichever tab was shown before.
            tabOptions.SelectedTab = tabPageSendOptions;
        }

        private void ControlAuthOptionsUsingServerPolicy()
        {
            // When the server requires authentication, the "not required" choice is left out. That
            // leaves one item and a disabled combo; otherwise both items appear and the combo is
            // enabled.
            if (!_serverPolicy.Settings.AuthenticationRequired)
            {
                cmbAuthentication.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemAuthNoneRequired, false);
            }

            cmbAuthentication.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemAuthRequired, true);
            cmbAuthentication.Enabled = cmbAuthentication.Items.Count > 1;
        }

        private void ControlExpirationOptionsUsingServerPolicy()
        {
            // The server maximum is converted to seconds and then to its largest whole unit, which
            // caps the fixed choices below.
            double expirationInSeconds = DateUtils.ConvertExpirationToSeconds(_serverPolicy.Settings.ExpirationUnit, _serverPolicy.Settings.Expiration);
            EXPIRATION_UNIT maxUnit = DateUtils.GetMaxUnitFromSeconds(expirationInSeconds);

            cmbExpireFileLinks.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireImmediately, EXPIRATION_UNIT.IMMEDIATELY);

            // A fixed unit is listed when maxUnit is beyond it, or equal to it with a server
            // Expiration above 1. For example, a server limit of 1 week giving maxUnit WEEK adds
            // DAY, provided WEEK compares above DAY. WEEK itself is skipped because 1 is not above
            // 1, so the final maximum entry covers that week.
            if (maxUnit > EXPIRATION_UNIT.DAY || (maxUnit == EXPIRATION_UNIT.DAY && _serverPolicy.Settings.Expiration > 1))
                cmbExpireFileLinks.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireInDay, EXPIRATION_UNIT.DAY);

            if (maxUnit > EXPIRATION_UNIT.WEEK || (maxUnit == EXPIRATION_UNIT.WEEK && _serverPolicy.Settings.Expiration > 1))
                cmbExpireFileLinks.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireInWeek, EXPIRATION_UNIT.WEEK);

            if (maxUnit > EXPIRATION_UNIT.MONTH || (maxUnit == EXPIRATION_UNIT.MONTH && _serverPolicy.Settings.Expiration > 1))
                cmbExpireFileLinks.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireInMonth, EXPIRATION_UNIT.MONTH);

            if (maxUnit > EXPIRATION_UNIT.YEAR || (maxUnit == EXPIRATION_UNIT.YEAR && _serverPolicy.Settings.Expiration > 1))
                cmbExpireFileLinks.CreateAndAddItem(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireInYear, EXPIRATION_UNIT.YEAR);

            string strExpirationUnit = DateUtils.ConvertExpirationToReadable(_serverPolicy.Settings.ExpirationUnit);
            // This last entry is always added and shows the server's own count and lower-cased
            // unit name, for example 30 with a day unit.
            cmbExpireFileLinks.CreateAndAddItem(string.Format(Resources.GUI.Forms.MessageOptions.ComboBoxItemExpireMaximalValue,
                                                                _serverPolicy.Settings.Expiration,
                                                                strExpirationUnit.ToLower()), EXPIRATION_UNIT.MAX_ALLOWED);
        }

        private void LoadSettings()
        {
            // Load options from saved settings
            cmbExpireFileLinks.SelectByValue(_clientPolicy.Settings.ExpirationUnit);
            // For each combo, a saved value with no matching item leaves that combo without a
            // selection, for example an expiration unit the current server policy no longer lists.
            cmbAuthentication.SelectByValue(_clientPolicy.Settings.AuthenticationRequired);
            cmbNotifications.SelectByValue(_clientPolicy.Settings.NotificationFrequency);
            chbManageEmbeddedAttachments.Checked = _clientPolicy.Settings.ManageEmbeddedAttachments;
            // The stored enum value is used as a position among the offline tab's radio buttons,
            // in the designer's Add order: wait for server, send with Outlook, prompt sender.
            SetSelectedRadioButton(tabPageOffline, (int)_clientPolicy.Settings.ServerUnavailableBehavior);
        }

        private void ApplySettings()
        {
            // Each GetSelectedValue call needs a selected item; with none it throws, and
            // btnOK_Click catches and reports the error.
            _clientPolicy.Settings.AuthenticationRequired = cmbAuthentication.GetSelectedValue<bool>();
            _clientPolicy.Settings.NotificationFrequency = cmbNotifications.GetSelectedValue<NOTIFICATION_FREQUENCY>();
            _clientPolicy.Settings.ManageEmbeddedAttachments = chbManageEmbeddedAttachments.Checked;

            _clientPolicy.Settings.ExpirationUnit = cmbExpireFileLinks.GetSelectedValue<EXPIRATION_UNIT>();
            // Fixed units always save a count of 1, so picking WEEK stores 1 week. Only
            // MAX_ALLOWED copies the server's count, so the stored pair matches the server
            // maximum.
            _clientPolicy.Settings.Expiration = 1;
            if (_clientPolicy.Settings.ExpirationUnit == EXPIRATION_UNIT.MAX_ALLOWED)
            {
                _clientPolicy.Settings.Expiration = _serverPolicy.Settings.Expiration;
            }

            // The radio-button position is cast back to the enum. Serialize runs last, so it sees
            // every field set above.
            _clientPolicy.Settings.ServerUnavailableBehavior = (SERVER_UNAVAILABLE)GetSelectedRadioButtonIndex(tabPageOffline);
            _clientPolicy.Serialize();
        }

        /// <summary>
        /// Counts the radio buttons before the first checked one, skipping other controls. If none
        /// is checked, the result equals the number of radio buttons, 3 on the offline tab, which
        /// is one past the last.
        /// </summary>
        private int GetSelectedRadioButtonIndex(Control pParentCtrl)
        {
            int count = 0;
            foreach (Control ctrl in pParentCtrl.Controls)
            {
                if (ctrl is RadioButton)
                {
                    if ((ctrl as RadioButton).Checked)
                        break;
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Checks the radio button at position pIndex among the parent's radio buttons, which
        /// unchecks the others in the same container. An out-of-range index leaves the current
        /// check unchanged.
        /// </summary>
        private void SetSelectedRadioButton(Control pParentCtrl, int pIndex)
        {
            int count = 0;
            foreach (Control ctrl in pParentCtrl.Controls)
            {
                if (ctrl is RadioButton)
                {
                    RadioButton rb = ctrl as RadioButton;
                    if (count == pIndex)
                    {
                        rb.Checked = true;
                        break;
                    }

                    count++;
                }
            }
        }

        private void btnOK_Click(object pSender, EventArgs pEventArgs)
        {
            // If any child fails validation, nothing is saved and the dialog stays open.
            if (ValidateChildren())
            {
                try
                {
                    ApplySettings();
                    // Runs only after ApplySettings succeeds, so ribbon controls refresh against
                    // the new settings.
                    _ribbonInvalidator.InvalidateInspectorRibbonControls(null);
                }
                catch (Exception exc)
                {
                    Logger.Log.Error("Submitting message options form", exc);
                    _outlookMessageBox.ShowModal(Resources.GUI.Forms.MessageOptions.ErrorSubmittingFormMessage, Resources.GUI.Forms.MessageOptions.ErrorSubmittingFormCaption,
                                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    // Placed in finally, so the dialog closes both after a successful save and
                    // after a reported error.
                    this.Close();
                }
            }
        }

        private void btnCancel_Click(object pSender, EventArgs pEventArgs)
        {
            this.Close();
        }
    }
}
