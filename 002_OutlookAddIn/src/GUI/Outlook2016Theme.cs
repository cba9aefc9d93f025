/*
 * Supplies task-pane colors and a header image for Office 2016, treated here as two looks: dark
 * gray, and white for everything else. Every Theme* property override tests the inherited
 * _officeTheme for DARK_GRAY and otherwise returns the white-theme field. As a result, LIGHT_GRAY,
 * the starting theme the constructor passes to AbstractTheme, renders with white colors until
 * SetOfficeTheme changes it. SetOfficeTheme turns the raw integer setting into either DARK_GRAY or
 * WHITE.
 */
using System.Drawing;
using System.Windows.Forms;
using OutlookAddIn.Log;
using OutlookAddIn.Resources.GUI;

namespace OutlookAddIn.GUI
{
    sealed class Outlook2016Theme : AbstractTheme
    {
        /// <summary>
        /// Same value name as Outlook2013Theme, but under the 16.0 key path.
        /// </summary>
        private const string OFFICE_THEME_REG_KEY_PATH = "Software\\Microsoft\\Office\\16.0\\Common";
        private const string OFFICE_THEME_REG_SETTING_NAME = "UI Theme";

        /// <summary>
        /// Dark gray uses an orange bar, while white keeps the blue that Outlook2013Theme also
        /// uses.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_PROGRESS_METER_FORECOLOR = System.Drawing.Color.FromArgb(0x17, 0x95, 0xff);
        private readonly System.Drawing.Color DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR = System.Drawing.Color.FromArgb(0xff, 0x6e, 0x04);

        private readonly System.Drawing.Color WHITE_THEME_PROGRESS_METER_BACKCOLOR = System.Drawing.Color.FromArgb(0xe1, 0xe1, 0xe1);
        private readonly System.Drawing.Color DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);

        /// <summary>
        /// Unlike the 2013 theme, dark gray here switches text to white on a 0x6a gray background
        /// and makes the header label white as well. Link color stays blue in both looks.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_FOREGROUND_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00);
        private readonly System.Drawing.Color DARK_GRAY_THEME_FOREGROUND_COLOR = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);

        private readonly System.Drawing.Color WHITE_THEME_BACKGROUND_COLOR = System.Drawing.Color.FromArgb(0xfc, 0xfc, 0xfc);
        private readonly System.Drawing.Color DARK_GRAY_THEME_BACKGROUND_COLOR = System.Drawing.Color.FromArgb(0x6a, 0x6a, 0x6a);

        private readonly System.Drawing.Color WHITE_THEME_HEADER_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x33, 0x99);
        private readonly System.Drawing.Color DARK_GRAY_THEME_HEADER_LABEL_COLOR = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);

        private readonly System.Drawing.Color WHITE_THEME_LINK_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);
        private readonly System.Drawing.Color DARK_GRAY_THEME_LINK_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);

        /// <summary>
        /// Only DARK_GRAY is matched; WHITE and LIGHT_GRAY both reach the default branch, and every
        /// getter in this class uses the same two-way test.
        /// </summary>
        public override System.Drawing.Color ThemeProgressMeterForeColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR;
                    default:
                        return WHITE_THEME_PROGRESS_METER_FORECOLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeProgressMeterBackColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR;
                    default:
                        return WHITE_THEME_PROGRESS_METER_BACKCOLOR;
                }
            }
        }

        private readonly System.Drawing.Image WHITE_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderWhite;
        /// <summary>
        /// The dark look uses the black header image rather than the dark-gray one that
        /// Outlook2013Theme uses.
        /// </summary>
        private readonly System.Drawing.Image DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderBlack;

        public override System.Drawing.Image ThemeHeaderBackgroundImage
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE;
                    default:
                        return WHITE_THEME_HEADER_BACKGROUND_IMAGE;
                }
            }
        }

        public override System.Drawing.Color ThemeHeaderLabelColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_HEADER_LABEL_COLOR;
                    default:
                        return WHITE_THEME_HEADER_LABEL_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeBackgroundColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_BACKGROUND_COLOR;
                    default:
                        return WHITE_THEME_BACKGROUND_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeForegroundColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_FOREGROUND_COLOR;
                    default:
                        return WHITE_THEME_FOREGROUND_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeLinkLabelColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.DARK_GRAY:
                        return DARK_GRAY_THEME_LINK_LABEL_COLOR;
                    default:
                        return WHITE_THEME_LINK_LABEL_COLOR;
                }
            }
        }

        /// <summary>
        /// Starts from LIGHT_GRAY like Outlook2013Theme, but since no getter here matches
        /// LIGHT_GRAY, that starting value shows the white set.
        /// </summary>
        public Outlook2016Theme(Control pControl) : base(pControl, OFFICE_THEME.LIGHT_GRAY, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
        {
            Logger.Log.Info("Using Outlook 2016 theme");
        }

        /// <summary>
        /// Only a value of 3 selects DARK_GRAY; 0, 1, 2 and any other number give WHITE. So the
        /// 2013 numbering (1 for light gray, 2 for dark gray) does not carry over.
        /// </summary>
        protected override void SetOfficeTheme(int pRegValue)
        {
            if (pRegValue == 3) // dark gray
            {
                _officeTheme = OFFICE_THEME.DARK_GRAY;
            }
            else // white
            {
                _officeTheme = OFFICE_THEME.WHITE;
            }
        }
    }
}
