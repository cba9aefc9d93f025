/*
 * Builds the about dialog entirely in code: a left-to-right layout holds the about image and a
 * top-down column of labels, a read-only description box and an OK button. Every text comes from
 * the property getters below, which read the attributes and version of one assembly through a
 * shared static reference.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using OutlookAddIn.Resources.GUI;

namespace OutlookAddIn.GUI.Forms
{
    /// <summary>
    /// Shows the add-in's assembly attributes beside the about image. An attribute the assembly
    /// does not carry shows as an empty string.
    /// </summary>
    public class AboutBox : Form, IAboutBox
    {
        /// <summary>
        /// Read once per process; it is the assembly that contains this form, so the details
        /// describe the add-in rather than the hosting Outlook.
        /// </summary>
        private static readonly System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

        public AboutBox()
        {
            this.Text = string.Format("About {0}", AssemblyTitle);
            this.Icon = Images.Product;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var picture = new PictureBox { Image = Images.About, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(12) };
            var details = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, Margin = new Padding(12) };
            foreach (var line in new[] { AssemblyProduct, string.Format("Version {0}", AssemblyVersion), string.Format("Build {0}", AssemblyBuild), AssemblyCopyright, AssemblyCompany })
            {
                details.Controls.Add(new Label { AutoSize = true, Text = line });
            }
            details.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Size = new Size(320, 80), Text = AssemblyDescription });

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            details.Controls.Add(okButton);
            // OK is both the accept and the cancel button, so Enter and Escape each close the
            // dialog with DialogResult.OK.
            this.AcceptButton = okButton;
            this.CancelButton = okButton;

            var layout = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, WrapContents = false };
            layout.Controls.Add(picture);
            layout.Controls.Add(details);
            this.Controls.Add(layout);
        }

        /// <summary>
        /// The title attribute, or the file name of the assembly when it has none.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                string title = GetAttribute<AssemblyTitleAttribute>()?.Title;
                return string.IsNullOrEmpty(title) ? System.IO.Path.GetFileNameWithoutExtension(_assembly.Location) : title;
            }
        }

        /// <summary>
        /// Major.minor.build of the assembly version, e.g. 7.4.2.
        /// </summary>
        public string AssemblyVersion => _assembly.GetName().Version.ToString(3);

        public string AssemblyBuild => _assembly.GetName().Version.Revision.ToString();

        public string AssemblyDescription => GetAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;

        public string AssemblyProduct => GetAttribute<AssemblyProductAttribute>()?.Product ?? string.Empty;

        public string AssemblyCopyright => GetAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty;

        public string AssemblyCompany => GetAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;

        private static T GetAttribute<T>() where T : Attribute
        {
            // Returns null when the attribute is absent, which the properties above turn into an
            // empty string or, for the title, the file name.
            return (T)Attribute.GetCustomAttribute(_assembly, typeof(T));
        }
    }
}
