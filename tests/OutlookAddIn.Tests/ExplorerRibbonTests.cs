using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Win32;
using OutlookAddIn.Extensions;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Settings;
using OutlookHost;
using Xunit;
using ConfigurationResources = OutlookAddIn.Resources.GUI.Forms.GeneralConfiguration;
using PackageViewResources = OutlookAddIn.Resources.GUI.UserControls.PackageView;

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in's explorer ribbon in the Outlook host stand-in, its commands called by name as
    /// Office calls them; the dialogs they open are driven by their own buttons.
    /// </summary>
    public class ExplorerRibbonTests
    {
        [Fact]
        public void GeneralConfigurationTestsTheConnectionWithItsFieldsAndSavesThem()
        {
            using (var harness = new HostHarness())
            {
                // The connection test needs the server's policy to be loaded before the dialog is
                // opened.
                harness.WaitUntilEnabled();
                var form = Open<GeneralConfiguration>(harness, "btnGeneralConfiguration");
                // Find searches the whole control tree, and Single fails the test if the name is
                // missing or appears twice.
                Control Field(string pName) => form.Controls.Find(pName, true).Single();
                // The error provider is private, so it is read by reflection; renaming the field
                // breaks this test.
                var errorProvider = (ErrorProvider)typeof(GeneralConfiguration).GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

                // With an empty host, OK only sets a validation error; the form must stay visible
                // for the later steps.
                harness.Ui(() => { Field("tbServerHost").Text = ""; ((Button)Field("btnOK")).PerformClick(); });
                Assert.Equal(ConfigurationResources.ValidatonErrorHostNotProvided, harness.Ui(() => errorProvider.GetError(Field("tbServerHost"))));
                Assert.True(harness.Ui(() => form.Visible));

                // The wrong password runs first, so its result is MessageBoxes[0] and the correct
                // password's result is MessageBoxes[1].
                foreach (string password in new[] { "wrong", HostHarness.PASSWORD })
                {
                    // The count is taken before the click so that the wait below detects exactly
                    // the one new box.
                    int answered = harness.MessageBoxes.Length;
                    // The wait box closes without being cancelled, the result then shows.
                    harness.DialogAnswers.Enqueue(DialogResult.OK);
                    harness.Ui(() =>
                    {
                        Field("tbServerHost").Text = "http://127.0.0.1";
                        Field("tbPassword").Text = password;
                        ((Button)Field("btnTestConnection")).PerformClick();
                    });
                    harness.WaitFor(() => harness.MessageBoxes.Length > answered, "the connection test's result shows");
                }

                // The wait box is one of the add-in's own dialogs, so its caption is recorded in
                // Dialogs, not MessageBoxes.
                Assert.Contains(ConfigurationResources.TestConnectionDialogCaption, harness.Dialogs);
                Assert.Contains("Status Code: Unauthorized", harness.MessageBoxes[0]);
                Assert.Equal(ConfigurationResources.ConnectionTestSucceeded, harness.MessageBoxes[1]);

                // OK now passes validation and saves what the fields hold at this point, including
                // the last password tried.
                harness.Ui(() => { ((NumericUpDown)Field("spPort")).Value = 8080; Field("tbUsername").Text = "bob"; ((Button)Field("btnOK")).PerformClick(); });
                harness.WaitFor(() => !form.Visible, "the dialog closes");
                // A fresh AddinSettings instance reads back what was stored, not the form's
                // in-memory copy.
                var saved = new AddinSettings();
                saved.LoadAllSettings();
                Assert.Equal(new object[] { "http://127.0.0.1", 8080, AUTH_TYPE.MANUAL, "bob", HostHarness.PASSWORD },
                    new object[] { saved.Host, saved.Port, saved.AuthType, saved.Username, saved.Password });
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CaldaVel\EFT Outlook Add-in\Settings"))
                {
                    // The registry value must not equal the plain password, while the loaded
                    // settings above return it in plain form.
                    Assert.NotEqual(HostHarness.PASSWORD, key.GetValue("Password"));
                    Assert.NotNull(key.GetValue("FileStorePath"));
                    Assert.NotNull(key.GetValue("LogFileLocation"));
                }
            }
        }

        [Fact]
        public void MessageOptionsOffersExpiriesWithinTheServerPolicyAndSavesTheChoiceInTheClientPolicy()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                var form = Open<MessageOptions>(harness, "btnMessageOptions");
                var expiry = (ComboBox)form.Controls.Find("cmbExpireFileLinks", true).Single();
                // The count is taken before OK so that the later assertion proves OK invalidated
                // the ribbon.
                int invalidations = harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidations.Length;

                // The server allows two weeks: a month or a year are not offered.
                Assert.Equal(new[] { "After first download", "In 1 day", "In 1 week", "In 2 weeks" }, harness.Ui(() => expiry.Items.Cast<object>().Select(i => i.ToString()).ToArray()));
                harness.Ui(() =>
                {
                    // SelectByValue picks the item carrying that enum value, whatever its display
                    // text is.
                    expiry.SelectByValue(EXPIRATION_UNIT.WEEK);
                    ((ComboBox)form.Controls.Find("cmbNotifications", true).Single()).SelectByValue(NOTIFICATION_FREQUENCY.DAILY);
                    ((Button)form.Controls.Find("btnOK", true).Single()).PerformClick();
                });

                // The choice is written to the client policy file in the add-in's config folder.
                XElement policy = XElement.Load(Path.Combine(OutlookAddIn.Assembly.AssemblyPath, "config", "UserPolicy.xml"));
                Assert.Equal("WEEK", (string)policy.Element("ExpirationUnit"));
                Assert.Equal("DAILY", (string)policy.Element("NotificationFrequency"));
                Assert.True(harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidations.Length > invalidations);
                // The ribbon's getPressed callback for the one-week checkbox must now reflect the
                // saved choice.
                Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.EXPLORER_RIBBON_ID, "cbExpireInWeek"), "getPressed", harness.Host.Application.Explorer)));
            }
        }

        [Fact]
        public void AboutShowsTheAssemblysAttributesAndTheHelpButtonsLogTheFailedBrowserStart()
        {
            using (var harness = new HostHarness())
            {
                // About needs no server, so this test does not wait for the add-in to be
                // connected.
                var about = Open<AboutBox>(harness, "btnAbout");
                string text = harness.Ui(() => string.Join("\n", All(about).Select(c => c.Text)));
                // The attributes only need to appear somewhere among the texts of all the dialog's
                // nested controls.
                foreach (string attribute in new[] { about.AssemblyProduct, "Version " + about.AssemblyVersion, about.AssemblyCopyright, about.AssemblyCompany, about.AssemblyDescription })
                    Assert.Contains(attribute, text);
                Assert.Equal("Copyright © CaldaVel", about.AssemblyCopyright);
                Assert.NotEmpty(about.AssemblyDescription);
                // The accept button closes the modal About box, which frees its loop before the
                // help buttons are clicked.
                harness.Ui(() => ((IButtonControl)about.AcceptButton).PerformClick());

                var settings = new AddinSettings();
                settings.LoadAllSettings(); // the log is where the settings say (an earlier test may have moved it)
                // An empty LogFileLocation means the logger uses its default folder under the
                // assembly path.
                string logPath = settings.LogFileLocation.Length > 0 ? Path.Combine(settings.LogFileLocation, OutlookAddIn.Log.Logger.LogFileName) : HostHarness.LogPath;
                // The log's current length is the offset, so only lines written by the two clicks
                // are read.
                long logLength = File.Exists(logPath) ? new FileInfo(logPath).Length : 0;
                harness.Ui(() => harness.Host.Click(Host.EXPLORER_RIBBON_ID, "btnHelpGuide", harness.Host.Application.Explorer));
                harness.Ui(() => harness.Host.Click(Host.EXPLORER_RIBBON_ID, "btnKnowledgebase", harness.Host.Application.Explorer));
                string log = ReadLog(logPath, logLength);
                Assert.Contains("ERROR OutlookAddIn.Log.Logger - Launching help guide", log);
                Assert.Contains("ERROR OutlookAddIn.Log.Logger - Launching knowledgebase", log);
            }
        }

        /// <summary>
        /// A mail queued while the server was away is retried by the recovery once the add-in
        /// reconnected, but the server went again: a transmission error. The package, saved as
        /// pending upload with as many uploads as PACKAGE_FAULT_LIMIT (5), is not uploaded again by
        /// the recovery but made unrecoverable, and its mail is recovered.
        /// </summary>
        [Fact]
        public void TheStatusPaneListsAPackageWithATransmissionErrorAndRecoversItsMailToDrafts()
        {
            // The path is taken before the harness so that the settings can be read after the
            // harness is disposed.
            string settingsXml = Path.Combine(OutlookAddIn.Assembly.AssemblyPath, "config", "Settings.xml");
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                object explorer = harness.Host.Application.Explorer;
                // The error group is found in the ribbon XML so that its getVisible callback can
                // be called directly.
                XElement errorGroup = harness.Host.LoadRibbon(Host.EXPLORER_RIBBON_ID).Descendants().Single(e => (string)e.Attribute("id") == "groupError");
                Func<bool> errorShown = () => (bool)harness.Host.Get(errorGroup, "getVisible", explorer);
                Func<object> statusImage = () => harness.Host.Get(harness.Host.Control(Host.EXPLORER_RIBBON_ID, "btnStatus"), "getImage", explorer);
                // Opening the status pane also makes btnError report itself as pressed.
                harness.Ui(() => harness.Host.Click(Host.EXPLORER_RIBBON_ID, "btnStatus", explorer));
                Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.EXPLORER_RIBBON_ID, "btnError"), "getPressed", explorer)));
                InMemoryCustomTaskPane pane = harness.Host.TaskPanes.Panes.Single();
                Assert.True(pane.Visible);
                Assert.False(harness.Ui(errorShown));
                Assert.Equal("SetupClassicOffline", harness.Ui(statusImage));
                // The pane's control is hosted in a shown form so that its package views are
                // created and become visible.
                var window = harness.Ui(() => new Form());
                harness.Ui(() => { window.Controls.Add(pane.Control); window.Show(); });
                try
                {
                    // With the server gone, the sent mail is packaged and queued instead of being
                    // uploaded.
                    harness.Server.Dispose();
                    InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Stuck", "Body."));
                    // The queued file answers the file dialog that btnAttachFile opens.
                    harness.FilesToChoose.Enqueue(new[] { harness.CreateFile("report.bin", 1000) });
                    harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));
                    harness.Ui(() => mail.Send());
                    PackageView view = null;
                    harness.WaitFor(() => (view = All(pane.Control).OfType<PackageView>().SingleOrDefault()) != null, "the package is listed");
                    Assert.Equal("Stuck", harness.Ui(() => view.Controls.Find("lblSubject", true).Single().Text));
                    harness.WaitFor(() => !harness.State.IsConnected(), "the add-in finds the server gone");
                    bool refreshed = false; // the reconnected add-in's ribbon refresh, which comes after its policy fetch
                    // The flag is set only when groupFeatures is invalidated while the add-in is
                    // connected, and |= keeps it true afterwards.
                    harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidated += id => refreshed |= id == "groupFeatures" && harness.State.IsConnected();
                    harness.RestartServer(settings => { });
                    harness.WaitFor(() => refreshed, "the add-in reconnects and fetches the policy");
                    // Stopping the server again makes the recovery's upload fail, which marks a
                    // transmission error.
                    harness.Server.Dispose();

                    // The store is private to the viewer, so it is read by reflection.
                    var store = (OutlookAddIn.Entity.IPackageStore)typeof(PackageViewer).GetField("_packageStore", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane.Control);
                    // Single asserts that exactly one package folder exists.
                    var folder = (DirectoryInfo)store.GetPackageFolderListCopy().Cast<object>().Single();
                    string packageXml = Path.Combine(folder.FullName, "Package.xml");
                    harness.WaitFor(() => File.ReadAllText(packageXml).Contains("<TransmissionError>true</TransmissionError>"), "the upload fails");
                    lock (folder)
                    {
                        // The package is rewritten to the state and attempt count that the summary
                        // describes.
                        XElement package = XElement.Load(packageXml);
                        package.Element("State").Value = "PENDING_PACKAGE_UPLOAD";
                        package.Element("UploadAttempts").Value = "5";
                        package.Save(packageXml);
                    }

                    // With the server back, the recovery runs again and finds the attempt count at
                    // the limit.
                    harness.RestartServer(settings => { });
                    Button recover = (Button)view.Controls.Find("btnRecoverEmail", true).Single();
                    harness.WaitFor(() => errorShown() && recover.Visible, "the error group shows and the view offers to recover the mail");
                    Assert.Equal("TraceError", harness.Ui(statusImage));
                    // The view shows the attempt count that was written into Package.xml.
                    Assert.Equal("5", harness.Ui(() => view.Controls.Find("lblUploadAttempts", true).Single().Text));
                    Assert.Contains("groupError", harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidations);
                    // Recovering moves the mail to Drafts, removes the package's view and shows a
                    // message box.
                    harness.Ui(() => recover.PerformClick());
                    InMemoryFolder drafts = harness.Host.Application.DefaultAccount.DeliveryStore.Drafts;
                    harness.WaitFor(() => drafts.Items.Count == 1 && !errorShown(), "the mail is back in Drafts and the error group hides");
                    Assert.Equal("Stuck", harness.Ui(() => drafts.Items.Cast<InMemoryMailItem>().Single().Subject));
                    Assert.Equal(0, harness.Host.Application.DefaultAccount.DeliveryStore.Outbox.Items.Count);
                    Assert.Empty(harness.Ui(() => All(pane.Control).OfType<PackageView>().ToArray()));
                    Assert.Contains(PackageViewResources.EmailMovedToDrafts, harness.MessageBoxes);
                    Assert.Equal("SetupClassicOffline", harness.Ui(statusImage));
                }
                finally
                {
                    // The pane's control is detached first, because disposing the form would also
                    // dispose its child controls.
                    harness.Ui(() => { window.Controls.Clear(); window.Dispose(); });
                }
            }

            // Closing the explorer saved the pane's visibility and size.
            XElement saved = XElement.Load(settingsXml);
            // The harness's disposal closed the explorer, which wrote these values to
            // Settings.xml.
            Assert.Equal("true", (string)saved.Descendants("TaskPaneVisible").Single());
            Assert.NotNull(saved.Descendants("TaskPaneWidth").SingleOrDefault());
        }

        /// <summary>The command's dialog opens modally (its own loop runs the test's later calls); it is returned once shown.</summary>
        private static T Open<T>(HostHarness pHarness, string pButton) where T : Form
        {
            // The click is posted and not run through Ui, because it returns only when the modal
            // dialog closes.
            UiThreadTestFramework.Context.Post(a => pHarness.Host.Click(Host.EXPLORER_RIBBON_ID, pButton, pHarness.Host.Application.Explorer), null);
            T form = null;
            // The form is looked for on the UI thread, inside the dialog's own loop, until a
            // visible form of type T exists.
            pHarness.WaitFor(() => (form = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, typeof(T).Name + " shows");
            return form;
        }

        /// <summary>
        /// Depth-first walk that yields each control before its descendants, at every depth.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> All(Control pControl)
        {
            return pControl.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static string ReadLog(string pPath, long pFrom)
        {
            // FileShare.ReadWrite lets the log be read while the logger still holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(pPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                // pFrom is a byte offset taken from the file's length before the actions under
                // test.
                reader.BaseStream.Seek(pFrom, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }
    }
}
