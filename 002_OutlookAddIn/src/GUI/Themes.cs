/*
 * Colours the task pane's controls to match the Office colour scheme number read from a
 * current-user registry value, and colours them again when that value changes. AbstractTheme reads
 * the value in its constructor and maps it to a scheme with SetOfficeTheme. It then walks the
 * control tree from the root, assigning colours and images from the abstract properties. A
 * registry monitor repeats the map-and-apply step on each change. Outlook2010Theme supplies the
 * registry location and one colour and image set per scheme. Updates that arrive on a thread other
 * than the control's are posted to the control's thread.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using OutlookAddIn.Log;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Resources.GUI;

namespace OutlookAddIn.GUI
{
    public abstract class AbstractTheme
    {
        /// <summary>
        /// SetOfficeTheme as written yields only BLUE, SILVER or BLACK, and Outlook2010Theme treats
        /// any value other than BLUE or SILVER as black.
        /// </summary>
        protected enum OFFICE_THEME
        {
            BLUE,
            SILVER,
            BLACK,
            WHITE,
            LIGHT_GRAY,
            DARK_GRAY
        }

        /// <summary>
        /// Points back at ApplyThemeToControl, so a call made off the UI thread can be posted again
        /// through BeginInvoke.
        /// </summary>
        private delegate void UpdateControlThemeDelegate(Control pControl);

        #region Constants

        /// <summary>
        /// Labels whose Name contains this text get the header label colour instead of the general
        /// foreground colour.
        /// </summary>
        private const string HEADER_LABEL_CONTEXT = "Header";

        #endregion Constants

        #region Fields

        // Theme Change Event Handling
        private static UpdateControlThemeDelegate _updateControlThemeDelegate;
        /// <summary>
        /// Created only when a registry path is given; otherwise it stays null, which Dispose
        /// checks.
        /// </summary>
        private readonly OutlookAddIn.Settings.IRegistryMonitor<int> _themeRegistryMonitor;
        /// <summary>
        /// Top of the control tree, and the one control that is themed whatever its type.
        /// </summary>
        private readonly Control _rootControl;

        // Office theme
        protected OFFICE_THEME _officeTheme;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Order matters here. The delegate is set before ApplyTheme, because ApplyThemeToControl
        /// may post it. The registry is read before ApplyTheme, so the first colouring uses the
        /// stored scheme; the default scheme remains only when the key or value cannot be read. The
        /// monitor starts last, after the initial colours are in place.
        /// </summary>
        protected AbstractTheme(Control pControl, OFFICE_THEME pDefaultTheme, string pThemeRegistryPath, string pThemeRegistrySettingName)
        {
            _rootControl            = pControl;
            _officeTheme            = pDefaultTheme;
            _updateControlThemeDelegate = ApplyThemeToControl;

            GetCurrentOfficeTheme(pThemeRegistryPath, pThemeRegistrySettingName);
            ApplyTheme(pControl);

            if (!string.IsNullOrEmpty(pThemeRegistryPath))
            {
                _themeRegistryMonitor = new Settings.RegistryMonitor<Int32>(Microsoft.Win32.RegistryHive.CurrentUser, pThemeRegistryPath, pThemeRegistrySettingName);
                _themeRegistryMonitor.RegChanged += _themeRegistryMonitor_RegChanged;
                _themeRegistryMonitor.Error      += _themeRegistryMonitor_Error;
                _themeRegistryMonitor.Start();
            }
        }

        #endregion Construction

        #region Virtual Properties

        /**
         *  Progress Meter Properties
         */
        public abstract Color ThemeProgressMeterForeColor { get; }
        public abstract Color ThemeProgressMeterBackColor { get; }

        /**
         *  Header Properties
         */
        public abstract Image ThemeHeaderBackgroundImage { get; }
        public abstract Color ThemeHeaderLabelColor      { get; }

        /**
         *  General Properties
         */
        public abstract Color ThemeBackgroundColor { get; }
        public abstract Color ThemeForegroundColor      { get; }

        /**
         *  Link Properties
         */
        public abstract Color ThemeLinkLabelColor { get; }

        #endregion Virtual Properties

        #region Public Methods

        /// <summary>
        /// Stops the registry monitor so that no further change events colour the controls again;
        /// when no registry path was given there is nothing to stop.
        /// </summary>
        public void Dispose()
        {
            if (_themeRegistryMonitor != null)
                _themeRegistryMonitor.Stop();
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Virtual, so a subclass can map the registry number differently; a failed parse in
        /// GetCurrentOfficeTheme passes 0, which falls through to BLUE.
        /// </summary>
        protected virtual void SetOfficeTheme(int pRegValue)
        {
			/* 
                 *  The theming scheme simply checks 
                 *  for silver or black, otherwise blue is assumed.
                 */
            if (pRegValue == 2)
                _officeTheme = OFFICE_THEME.SILVER;
            else if (pRegValue == 3)
                _officeTheme = OFFICE_THEME.BLACK;
            else
                _officeTheme = OFFICE_THEME.BLUE;
        }

        #endregion Protected Methods

        #region Private Methods

        private void GetCurrentOfficeTheme(string pThemeRegistryPath, string pThemeRegistrySettingName)
        {
            try
            {
                if (!String.IsNullOrEmpty(pThemeRegistryPath))
                {
                    Int32 themeRegistryValue;
                    // Opened read-only; when the key is missing, the default theme is left
                    // untouched.
                    Microsoft.Win32.RegistryKey themeKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(pThemeRegistryPath, false);
                    if (themeKey != null)
                    {
                        // A missing value makes GetValue return null and ToString throw; the catch
                        // logs this at debug level and the default theme is kept. A non-numeric
                        // value fails TryParse, leaves 0 and so selects BLUE.
                        Int32.TryParse(themeKey.GetValue(pThemeRegistrySettingName).ToString(), out themeRegistryValue);
                        SetOfficeTheme(themeRegistryValue);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Debug("Accessing office theme from registry", ex);
                return;
            }
        }

        private void ApplyTheme(Control pControl)
        {
            ApplyThemeToControls(pControl);
        }

        private void ApplyThemeToControls(Control pControl)
        {
            // The root is themed whatever its type; deeper controls are themed only when they
            // match the type filter below.
            if (pControl.Equals(_rootControl))
            {
                ApplyThemeToControl(pControl);
            }

            foreach (Control control in pControl.Controls)
            {
                // LinkLabel derives from Label, so a link label receives both the label foreground
                // colour and the link colour in ApplyThemeToControl.
                if (control is ProgressBar || control is GeneralStatus || control is TransferStatus || control is LinkLabel || control is Label)
                    ApplyThemeToControl(control);

                // The recursion also reaches controls nested under ones that were not themed
                // themselves, such as plain panels.
                if (control.Controls.Count > 0)
                    ApplyThemeToControls(control);
            }
        }

        private void ApplyThemeToControl(Control pControl)
        {
            // A call from another thread is posted with BeginInvoke and returns at once; the
            // posted call comes back here on the UI thread and applies the colours.
            if (pControl.InvokeRequired)
            {
                pControl.BeginInvoke(_updateControlThemeDelegate, pControl);
                return;
            }

            // The checks are separate ifs, not else-ifs, so a control matching several types
            // receives every matching assignment.
            if (pControl is GeneralStatus || pControl is TransferStatus)
            {
                pControl.BackgroundImage = ThemeHeaderBackgroundImage;
                pControl.BackColor       = ThemeBackgroundColor;
            }

            if (pControl is Label)
            {
                // String.Contains is case-sensitive, so a name containing "header" in lower case
                // gets the ordinary foreground colour.
                if (pControl.Name.Contains(HEADER_LABEL_CONTEXT))
                {
                    pControl.ForeColor = ThemeHeaderLabelColor;
                }
                else
                {
                    pControl.ForeColor = ThemeForegroundColor;
                }
            }

            if (pControl is LinkLabel)
            {
                ((LinkLabel)pControl).LinkColor = ThemeLinkLabelColor;
            }

            if (pControl is ProgressBar)
            {
                pControl.ForeColor = ThemeProgressMeterForeColor;
                pControl.BackColor = ThemeProgressMeterBackColor;
            }

            if (pControl is PackageViewer)
            {
                pControl.BackColor = ThemeBackgroundColor;
            }
        }

        private void _themeRegistryMonitor_RegChanged(object sender, EventArgs e)
        {
            int regValue;
            // If the monitor cannot supply the new number, the current scheme and colours are
            // kept.
            if (_themeRegistryMonitor.GetSettingValue(out regValue))
            {
                SetOfficeTheme(regValue);
                // Walks the whole tree again from the root using the newly mapped scheme.
                ApplyTheme(_rootControl);
            }
        }

        private void _themeRegistryMonitor_Error(object sender, System.IO.ErrorEventArgs e)
        {
            // Only logged at debug level; the colours already applied are left as they are.
            Logger.Log.Debug("Difficulty registering for office theme notifications");
        }

        #endregion Private Methods
    }

    #region Themes

    /// <summary>
    /// Uses SILVER as its default when the registry cannot be read. Each property returns the BLUE
    /// or SILVER value, and otherwise the BLACK one.
    /// </summary>
    internal sealed class Outlook2010Theme : AbstractTheme
    {
        #region Constants

        /// <summary>
        /// Current-user registry key and value name that the base class reads and monitors for the
        /// scheme number.
        /// </summary>
        private const string OFFICE_THEME_REG_KEY_PATH     = @"Software\Microsoft\Office\14.0\Common";
        private const string OFFICE_THEME_REG_SETTING_NAME = @"Theme";

        /// <summary>
        /// These are instance field initializers, which C# runs before the base constructor, so the
        /// base constructor's ApplyTheme can already read them through the overridden properties.
        /// </summary>
        private readonly Color BLUE_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(105, 158, 224);
        private readonly Color SILVER_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(176, 176, 176);
        private readonly Color BLACK_THEME_PROGRESS_METER_FORECOLOR = Color.FromArgb(253, 139, 17);
        private readonly Color BLUE_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(255, 255, 255); 
        private readonly Color SILVER_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(255, 255, 255); 
        private readonly Color BLACK_THEME_PROGRESS_METER_BACKCOLOR = Color.FromArgb(255, 255, 255);

        private readonly Color BLUE_THEME_FOREGROUND_COLOR          = Color.FromArgb(0, 0, 0);
        private readonly Color SILVER_THEME_FOREGROUND_COLOR        = Color.FromArgb(0, 0, 0);
        private readonly Color BLACK_THEME_FOREGROUND_COLOR         = Color.FromArgb(255, 255, 255);

        private readonly Color BLUE_THEME_BACKGROUND_COLOR          = Color.FromArgb(200, 216, 234);
        private readonly Color SILVER_THEME_BACKGROUND_COLOR        = Color.FromArgb(228, 232, 236);
        private readonly Color BLACK_THEME_BACKGROUND_COLOR         = Color.FromArgb(112, 112, 112);

        private readonly Color BLUE_THEME_HEADER_LABEL_COLOR        = Color.FromArgb(0, 51, 153);
        private readonly Color SILVER_THEME_HEADER_LABEL_COLOR      = Color.FromArgb(70, 70, 70);
        private readonly Color BLACK_THEME_HEADER_LABEL_COLOR       = Color.FromArgb(255, 255, 255);

        private readonly Color BLUE_THEME_LINK_LABEL_COLOR          = Color.FromArgb(0, 0, 255);
        private readonly Color SILVER_THEME_LINK_LABEL_COLOR        = Color.FromArgb(0, 0, 255);
        private readonly Color BLACK_THEME_LINK_LABEL_COLOR         = Color.FromArgb(255, 255, 255);

        private readonly Image BLUE_THEME_HEADER_BACKGROUND_IMAGE   = Images.TaskPaneHeaderBlue;
        private readonly Image SILVER_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderSilver;
        private readonly Image BLACK_THEME_HEADER_BACKGROUND_IMAGE  = Images.TaskPaneHeaderBlack;

        #endregion Constants

        #region Construction

        /// <summary>
        /// By the time this line runs, the base constructor has already read the registry and
        /// coloured the controls.
        /// </summary>
        public Outlook2010Theme(Control pControl) : base(pControl, OFFICE_THEME.SILVER, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME) 
        {
            Logger.Log.Info("Using Outlook 2010 theme");
        }

        #endregion Construction

        #region Progress Meter Properties

        public override Color ThemeProgressMeterForeColor
        {
            get
            {
                // Any scheme other than BLUE or SILVER falls through to the BLACK value; every
                // getter below follows the same three-way pattern.
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_PROGRESS_METER_FORECOLOR;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_PROGRESS_METER_FORECOLOR;
                else
                    return BLACK_THEME_PROGRESS_METER_FORECOLOR;
            }
        }

        public override Color ThemeProgressMeterBackColor
        {
            get
            {
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_PROGRESS_METER_BACKCOLOR;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_PROGRESS_METER_BACKCOLOR;
                else
                    return BLACK_THEME_PROGRESS_METER_BACKCOLOR;
            }
        }

        #endregion Progress Meter Properties

        #region Header Properties

        public override Image ThemeHeaderBackgroundImage
        {
            get
            {
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_HEADER_BACKGROUND_IMAGE;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_HEADER_BACKGROUND_IMAGE;
                else
                    return BLACK_THEME_HEADER_BACKGROUND_IMAGE;
            }
        }

        public override Color ThemeHeaderLabelColor
        {
            get
            {
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_HEADER_LABEL_COLOR;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_HEADER_LABEL_COLOR;
                else
                    return BLACK_THEME_HEADER_LABEL_COLOR;
            }
        }
        #endregion Header Properties

        #region General Properties

        public override Color ThemeBackgroundColor
        {
            get
            {
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_BACKGROUND_COLOR;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_BACKGROUND_COLOR;
                else
                    return BLACK_THEME_BACKGROUND_COLOR;
            }
        }

        public override Color ThemeForegroundColor
        {
			get
			{
				if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_FOREGROUND_COLOR;
				else if (_officeTheme == OFFICE_THEME.SILVER)
					return SILVER_THEME_FOREGROUND_COLOR;
				else
					return BLACK_THEME_FOREGROUND_COLOR;
			}
		}

        #endregion General Properties

        #region Link Properties

        public override Color ThemeLinkLabelColor
        {
            get
            {
                if (_officeTheme == OFFICE_THEME.BLUE)
                    return BLUE_THEME_LINK_LABEL_COLOR;
                else if (_officeTheme == OFFICE_THEME.SILVER)
                    return SILVER_THEME_LINK_LABEL_COLOR;
                else
                    return BLACK_THEME_LINK_LABEL_COLOR;
            }
        }

        #endregion Link Properties
    }
    #endregion Themes
}
