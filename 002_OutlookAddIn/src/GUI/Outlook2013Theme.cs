/*
 * Supplies task-pane colors and a header image for the three Office 2013 UI themes: white, light
 * gray and dark gray. Each Theme* property override switches on the inherited _officeTheme field
 * and returns the matching readonly field, with the dark-gray value in the default branch. The
 * constructor hands a key path and a value name to AbstractTheme, along with LIGHT_GRAY as the
 * starting theme. SetOfficeTheme turns a raw integer setting into _officeTheme, so the properties
 * reflect whichever theme was set last.
 */
using System.Drawing;
using System.Windows.Forms;
using OutlookAddIn.Resources.GUI;
using OutlookAddIn.Log;

namespace OutlookAddIn.GUI
{
    sealed class Outlook2013Theme : AbstractTheme
    {
        /// <summary>
        /// Passed unchanged to the base constructor. The 15.0 segment ties this class to the Office
        /// 2013 settings key, while Outlook2016Theme uses 16.0 with the same value name.
        /// </summary>
        private const string OFFICE_THEME_REG_KEY_PATH = "Software\\Microsoft\\Office\\15.0\\Common";
        private const string OFFICE_THEME_REG_SETTING_NAME = "UI Theme";

        /// <summary>
        /// Progress-meter bar colors: white and light gray share the same blue, and dark gray uses
        /// a mid gray.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_PROGRESS_METER_FORECOLOR = System.Drawing.Color.FromArgb(0x17, 0x95, 0xff);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_PROGRESS_METER_FORECOLOR = System.Drawing.Color.FromArgb(0x17, 0x95, 0xff);
        private readonly System.Drawing.Color DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR = System.Drawing.Color.FromArgb(0x89, 0x89, 0x89);

        /// <summary>
        /// Track colors behind the bar are light gray on the white theme and plain white on both
        /// gray themes.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_PROGRESS_METER_BACKCOLOR = System.Drawing.Color.FromArgb(0xe1, 0xe1, 0xe1);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_PROGRESS_METER_BACKCOLOR = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);
        private readonly System.Drawing.Color DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR = System.Drawing.Color.FromArgb(0xff, 0xff, 0xff);

        /// <summary>
        /// Text is black under all three themes, so ThemeForegroundColor returns the same color
        /// whichever branch is taken.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_FOREGROUND_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_FOREGROUND_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00);
        private readonly System.Drawing.Color DARK_GRAY_THEME_FOREGROUND_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0x00);

        /// <summary>
        /// Background shades darken from the white theme to dark gray: 0xfc, then 0xf1, then 0xde
        /// on every channel.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_BACKGROUND_COLOR = System.Drawing.Color.FromArgb(0xfc, 0xfc, 0xfc);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_BACKGROUND_COLOR = System.Drawing.Color.FromArgb(0xf1, 0xf1, 0xf1);
        private readonly System.Drawing.Color DARK_GRAY_THEME_BACKGROUND_COLOR = System.Drawing.Color.FromArgb(0xde, 0xde, 0xde);

        /// <summary>
        /// The white theme uses a blue header label; both gray themes share the same dark gray.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_HEADER_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x33, 0x99);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_HEADER_LABEL_COLOR = System.Drawing.Color.FromArgb(0x46, 0x46, 0x46);
        private readonly System.Drawing.Color DARK_GRAY_THEME_HEADER_LABEL_COLOR = System.Drawing.Color.FromArgb(0x46, 0x46, 0x46);

        /// <summary>
        /// Link color is the same pure blue under all three themes.
        /// </summary>
        private readonly System.Drawing.Color WHITE_THEME_LINK_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);
        private readonly System.Drawing.Color LIGHT_GRAY_THEME_LINK_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);
        private readonly System.Drawing.Color DARK_GRAY_THEME_LINK_LABEL_COLOR = System.Drawing.Color.FromArgb(0x00, 0x00, 0xff);

        /// <summary>
        /// Any _officeTheme other than WHITE or LIGHT_GRAY falls into the default branch and gets
        /// the dark-gray value. Every getter below follows the same three-way pattern.
        /// </summary>
        public override System.Drawing.Color ThemeProgressMeterForeColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_PROGRESS_METER_FORECOLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_PROGRESS_METER_FORECOLOR;
                    default:
                        return DARK_GRAY_THEME_PROGRESS_METER_FORECOLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeProgressMeterBackColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_PROGRESS_METER_BACKCOLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_PROGRESS_METER_BACKCOLOR;
                    default:
                        return DARK_GRAY_THEME_PROGRESS_METER_BACKCOLOR;
                }
            }
        }

        /// <summary>
        /// Each image is read from the resource class once per instance, at construction, and the
        /// getter below returns that same reference on every call.
        /// </summary>
        private readonly System.Drawing.Image WHITE_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderWhite;
        private readonly System.Drawing.Image LIGHT_GRAY_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderLightGray;
        private readonly System.Drawing.Image DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE = Images.TaskPaneHeaderDarkGray;

        public override System.Drawing.Image ThemeHeaderBackgroundImage
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_HEADER_BACKGROUND_IMAGE;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_HEADER_BACKGROUND_IMAGE;
                    default:
                        return DARK_GRAY_THEME_HEADER_BACKGROUND_IMAGE;
                }
            }
        }

        public override System.Drawing.Color ThemeHeaderLabelColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_HEADER_LABEL_COLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_HEADER_LABEL_COLOR;
                    default:
                        return DARK_GRAY_THEME_HEADER_LABEL_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeBackgroundColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_BACKGROUND_COLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_BACKGROUND_COLOR;
                    default:
                        return DARK_GRAY_THEME_BACKGROUND_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeForegroundColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_FOREGROUND_COLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_FOREGROUND_COLOR;
                    default:
                        return DARK_GRAY_THEME_FOREGROUND_COLOR;
                }
            }
        }

        public override System.Drawing.Color ThemeLinkLabelColor
        {
            get
            {
                switch (_officeTheme)
                {
                    case OFFICE_THEME.WHITE:
                        return WHITE_THEME_LINK_LABEL_COLOR;
                    case OFFICE_THEME.LIGHT_GRAY:
                        return LIGHT_GRAY_THEME_LINK_LABEL_COLOR;
                    default:
                        return DARK_GRAY_THEME_LINK_LABEL_COLOR;
                }
            }
        }

        /// <summary>
        /// LIGHT_GRAY is the starting theme given to the base class; the only work done here is the
        /// log line.
        /// </summary>
        public Outlook2013Theme(Control pControl) : base(pControl, OFFICE_THEME.LIGHT_GRAY, OFFICE_THEME_REG_KEY_PATH, OFFICE_THEME_REG_SETTING_NAME)
        {
            Logger.Log.Info("Using Outlook 2013 theme");
        }

        /// <summary>
        /// Maps the raw setting: 1 gives LIGHT_GRAY, 2 gives DARK_GRAY, and every other value,
        /// including 0 and negatives, gives WHITE. For example, 3, which Outlook2016Theme treats as
        /// dark gray, becomes WHITE here.
        /// </summary>
        protected override void SetOfficeTheme(int pRegValue)
        {
            if (pRegValue == 1) // light gray
            {
                _officeTheme = OFFICE_THEME.LIGHT_GRAY;
            }
            else if (pRegValue == 2) // dark gray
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
