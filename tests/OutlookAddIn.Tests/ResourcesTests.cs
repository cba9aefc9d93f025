using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Settings;
using Xunit;

namespace OutlookAddIn.Tests
{
    public class ResourcesTests
    {
        private static readonly XNamespace Cui = "http://schemas.microsoft.com/office/2006/01/customui";

        /// <summary>
        /// The number of arguments each caller passes to string.Format; every other string takes none.
        /// </summary>
        private static readonly Dictionary<string, int> FormatArguments = new Dictionary<string, int>
        {
            ["Addin.ManifestRegistrySettingIncorrectMessage"] = 3, ["Addin.PackagesExistMessage"] = 1,
            ["Addin.UsingEncryptionOrSigning"] = 1, ["Addin.UsingSecureMessageBodyWithNoOAIAttachment"] = 1,
            ["Addin.UsingUnsupportedAccount"] = 2, ["Addin.UsingWithZedmail"] = 1,
            ["GUI.RibbonExtensibility.ButtonAboutScreenTip"] = 1, ["GUI.RibbonExtensibility.ButtonHelpGuideSuperTip"] = 1,
            ["GUI.RibbonExtensibility.ButtonKnowledgebaseSuperTip"] = 1,
            ["GUI.InspectorRibbon.ButtonAttachFileSuperTip"] = 1, ["GUI.InspectorRibbon.ButtonDisabledSuperTip"] = 1,
            ["GUI.InspectorRibbon.LabelExpireInServerTime"] = 2, ["GUI.InspectorRibbon.ToggleButtonSendSecureSuperTip"] = 1,
            ["GUI.Forms.MessageOptions.ComboBoxItemExpireMaximalValue"] = 2,
            ["Processors.Preprocessor.AttachmentRestoreFailedMessage"] = 1, ["Processors.Preprocessor.AttachmentSizeExceededMessage"] = 1,
            ["Processors.Preprocessor.AttachmentsMissingMessage"] = 1, ["Processors.Preprocessor.AttachmentsModifiedMessage"] = 1,
            ["Processors.Preprocessor.EftErrorMessage"] = 1, ["Processors.Preprocessor.MessageInRichText"] = 1,
            ["Processors.Preprocessor.PreprocessingFailureMessage"] = 2, ["Processors.Preprocessor.RtfEmailWithSurrogateAttachmentMessage"] = 1,
            ["Processors.Preprocessor.ServerUnavailableMessage"] = 1, ["Processors.Preprocessor.TwsInitiateConflictMessage"] = 1,
            ["Entity.SecurityManager.UnsupportedIrmPermissionMessage"] = 1, ["Entity.RecipientInfo.UnableToGetEmailAddress"] = 1,
            ["Entity.Recipients.ExceptionAccessingProperty"] = 1, ["Entity.Body.DoNotForwardHeader"] = 1,
            ["Entity.EmailEditor.RenamingUnsafeAttachmentMessage"] = 1, ["Entity.EmailEditor.AvoidRenamingUnsafeAttachmentsPrompt"] = 1,
            ["Entity.SurrogateAttachments.AttachmentNameTooLongMessage"] = 1,
            ["Settings.AddinSettings.ErrorLoadingRegistrySettingsMessage"] = 1, ["Settings.AddinSettings.ErrorLoadingXMLSettingsMessage"] = 2,
            ["Settings.AddinSettings.ErrorSavingRegistrySettingsMessage"] = 2, ["Settings.AddinSettings.ErrorSavingXmlSettingsMessage"] = 2,
            ["Service.ServicePointConfig.CertificateNameMismatchMessage"] = 2, ["Service.ServicePointConfig.DialogMessageFormatString"] = 1,
            ["Monitors.MonitorManager.ImproperInitializationMessage"] = 1, ["Log.Logger.LogFileConfigErrorMessage"] = 1,
            ["GUI.InspectorButtons.AccountTypeNotSupportedMessage"] = 2, ["GUI.InspectorButtons.MaxAttachmentsExceededMessage"] = 1,
            ["GUI.StatusTaskPane.TaskPaneTitle"] = 1,
        };

        /// <summary>
        /// Stands in for the host application: only the version is answered, the rest is null.
        /// </summary>
        private sealed class VersionOnlyApplication : RealProxy
        {
            public VersionOnlyApplication() : base(typeof(Microsoft.Office.Interop.Outlook.Application)) { }

            public override IMessage Invoke(IMessage pMessage)
            {
                var call = (IMethodCallMessage)pMessage;
                return new ReturnMessage(call.MethodName == "get_Version" ? "16.0.0.0" : null, null, 0, call.LogicalCallContext, call);
            }
        }

        private static int PlaceholderCount(string pText)
        {
            var indexes = Regex.Matches(pText, @"\{(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            return indexes.Count == 0 ? 0 : indexes.Max() + 1;
        }

        [Fact]
        public void EveryResourcePropertyResolvesWithThePlaceholdersItsCallerFormats()
        {
            var checkedStrings = new HashSet<string>();
            var properties = typeof(RibbonExtensibility).Assembly.GetTypes()
                .Where(t => t.Namespace != null && t.Namespace.StartsWith("OutlookAddIn.Resources"))
                .Where(t => t.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic) != null)
                .SelectMany(t => t.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
                .Where(p => p.PropertyType != typeof(ResourceManager) && p.Name != "Culture");

            foreach (PropertyInfo property in properties)
            {
                string key = property.DeclaringType.FullName.Substring("OutlookAddIn.Resources.".Length) + "." + property.Name;
                object value = property.GetValue(null);
                Assert.True(value != null, key);
                if (value is string text)
                {
                    FormatArguments.TryGetValue(key, out int arguments);
                    Assert.True(text.Length > 0 && PlaceholderCount(text) == arguments, key + ": " + text);
                    string.Format(text, new object[arguments]);
                    checkedStrings.Add(key);
                }
            }

            Assert.Empty(FormatArguments.Keys.Except(checkedStrings));
            Assert.IsType<Bitmap>(Resources.GUI.Images.ProductIcon);
            Assert.IsType<System.Drawing.Icon>(Resources.GUI.Images.Product);
        }

        [Fact]
        public void FileSizeFormatsNameTheUnitsThatAreParsedBack()
        {
            var resourceManager = new ResourceManager("OutlookAddIn.Resources.Util.IOUtils", typeof(RibbonExtensibility).Assembly);
            string[] formats = resourceManager.GetString("FileSizeFormats").Split(',');

            Assert.Equal(8, formats.Length);
            for (int i = 1; i < formats.Length; i++)
            {
                // The formatted unit must be a FILE_SIZE_UNIT name and the unit resource the parser compares against.
                string unit = string.Format(formats[i], 1.5m).Split(' ')[1];
                Assert.Equal(((FILE_SIZE_UNIT)(i - 1)).ToString(), unit);
                Assert.Equal(unit, resourceManager.GetString("FileSizeUnit" + unit));
            }
        }

        /// <summary>
        /// Each callback the XML names is a public method with the parameters and result Office
        /// calls it with (a repurposed command's cancel flag is passed by reference).
        /// </summary>
        private static void AssertCallbacksExist(XDocument pRibbon)
        {
            foreach (XAttribute attribute in pRibbon.Descendants().Attributes())
            {
                var parameters = new List<Type> { typeof(IRibbonControl) };
                Type[] results;
                switch (attribute.Name.LocalName)
                {
                    case "onLoad":
                        parameters = new List<Type> { typeof(IRibbonUI) };
                        results = new[] { typeof(void) };
                        break;
                    case "onAction":
                        if (attribute.Parent.Name.LocalName != "button")
                            parameters.Add(typeof(bool));
                        results = new[] { typeof(void) };
                        break;
                    case "getLabel": case "getScreentip": case "getSupertip":
                        results = new[] { typeof(string) };
                        break;
                    case "getEnabled": case "getVisible": case "getPressed":
                        results = new[] { typeof(bool) };
                        break;
                    case "getImage":
                        results = new[] { typeof(RibbonExtensibility).GetMethod("ExplorerRibbon_GetImage").ReturnType, typeof(Bitmap), typeof(string) };
                        break;
                    default:
                        continue;
                }

                MethodInfo callback = typeof(RibbonExtensibility).GetMethod(attribute.Value, BindingFlags.Public | BindingFlags.Instance);
                Assert.True(callback != null, attribute.Value);
                Assert.Equal(parameters, callback.GetParameters().Select(p => p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType));
                Assert.Contains(callback.ReturnType, results);
            }
        }

        [Fact]
        public void BothRibbonsLoadWithTheirControlsWiredToExistingCallbacks()
        {
            new ThisAddIn((Microsoft.Office.Interop.Outlook.Application)new VersionOnlyApplication().GetTransparentProxy(), null);
            var ribbon = new RibbonExtensibility();

            XDocument compose = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
            XDocument explorer = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Outlook.Explorer"));
            AssertCallbacksExist(compose);
            AssertCallbacksExist(explorer);

            // Every control id the code refers to is in the explorer ribbon, the compose group under its new id.
            var ids = new HashSet<string>(explorer.Descendants().Select(e => (string)e.Attribute("id")));
            var constants = typeof(InspectorRibbon).GetFields(BindingFlags.NonPublic | BindingFlags.Static)
                .Concat(typeof(RibbonExtensibility).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                .Where(f => f.IsLiteral && f.Name.EndsWith("_ID") && !f.Name.Contains("IMAGE") && f.Name != "INSPECTOR_RIBBON_GROUP_ID");
            foreach (FieldInfo constant in constants)
                Assert.Contains((string)constant.GetRawConstantValue(), ids);

            // The compose tab is merged as the message tab of the inline compose tools, ahead of the
            // explorer's own tabs, and its commands lead the customUI element.
            XElement tabSet = explorer.Root.Element(Cui + "ribbon").Elements().First().Element(Cui + "tabSet");
            Assert.Equal("TabComposeTools", (string)tabSet.Attribute("idMso"));
            Assert.Equal("TabMessage", (string)tabSet.Element(Cui + "tab").Attribute("idMso"));
            Assert.Equal(Cui + "commands", explorer.Root.Elements().First().Name);
            Assert.Single(compose.Descendants(Cui + "tab"), t => (string)t.Attribute("idMso") == "TabNewMailMessage");
        }

        private static void AssertInsideParent(Control pControl)
        {
            // Unnamed children are the error icons Mono's ErrorProvider places beside a control.
            foreach (Control child in pControl.Controls.Cast<Control>().Where(c => c.Name.Length > 0))
            {
                Assert.False(child.Width <= 0 || child.Height <= 0 || child.Right > pControl.ClientSize.Width || child.Bottom > pControl.ClientSize.Height,
                    child.Name + " " + child.Bounds + " in " + pControl.Name + " " + pControl.ClientSize);
                AssertInsideParent(child);
            }
        }

        [Fact]
        public void FormsAndStatusViewLayOutEveryControlInsideItsParent()
        {
            var messageOptions = new MessageOptions(null, null, null, null);
            Assert.Contains("EFT Outlook Add-in", ((RadioButton)messageOptions.Controls.Find("rbSendWithOutlook", true).Single()).Text);

            foreach (Control control in new Control[] { messageOptions, new GeneralStatus(null), new GeneralConfiguration(null, null, null, null, null, null) })
            {
                Assert.False(string.IsNullOrEmpty(control.Text) && control is Form);
                AssertInsideParent(control);
            }
        }
    }
}
