using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using OutlookAddIn.Entity;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.GUI.UserControls;
using OutlookAddIn.Log;
using OutlookAddIn.Settings;
using Xunit;
using CertificateResources = OutlookAddIn.Resources.Service.ServicePointConfig;

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in's certificate prompt for a Workspaces server over https, its Office theme and its
    /// log.
    /// </summary>
    public class CertificateThemeTests
    {
        /// <summary>
        /// The self-signed certificate gets the add-in's prompt: closing it (after a look at the
        /// certificate, whose Windows viewer is missing here) refuses the connection; Yes pins the
        /// certificate, so the next start connects without asking.
        /// </summary>
        [Fact]
        public void AnUntrustedCertificateAcceptedOnceIsTrustedAfterwardsAndRefusedOtherwise()
        {
            SaveSettings(s => s.CertificateHash = string.Empty);

            bool viewed = false;
            Exception viewFailure = null;
            Action viewCertificate = () =>
            {
                foreach (MessageBoxYesNoLink prompt in Application.OpenForms.OfType<MessageBoxYesNoLink>().Where(f => !viewed))
                {
                    viewed = true;
                    var link = (LinkLabel)typeof(MessageBoxYesNoLink).GetField("_lnkAction", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(prompt);
                    try { typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }); }
                    catch (TargetInvocationException e) { viewFailure = e.InnerException; }
                }
            };
            UiThreadTestFramework.Tick += viewCertificate; // before the harness's answer (Cancel)
            try
            {
                using (var harness = new HostHarness(pHttps: true))
                {
                    harness.WaitFor(() => (harness.State.State & ADDIN_STATE.CERTIFICATE_UNTRUSTED) != 0, "the certificate is refused");
                    Assert.False(harness.State.IsConnected());
                    Assert.Equal(CertificateResources.MessageBoxCaption, harness.Dialogs.First());
                    Assert.True(viewed);
                    Assert.Null(viewFailure);
                }
            }
            finally
            {
                UiThreadTestFramework.Tick -= viewCertificate;
            }

            using (var harness = new HostHarness(pHttps: true))
            {
                harness.Ui(() => harness.DialogAnswers.Enqueue(DialogResult.Yes)); // the first ping comes a second after start
                harness.WaitUntilEnabled();
                Assert.Equal(new[] { CertificateResources.MessageBoxCaption }, harness.Dialogs);
            }

            using (var harness = new HostHarness(pHttps: true))
            {
                harness.WaitUntilEnabled();
                Assert.Empty(harness.Dialogs);
            }
        }

        /// <summary>
        /// Outlook 2016's "UI Theme" value 3 (dark gray) gives the status pane its dark colours; the
        /// registry watch, Windows' own API, fails here and the pane keeps them.
        /// </summary>
        [Fact]
        public void TheOfficeThemeValueSelectsThePaneColours()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\16.0\Common"))
            {
                key.SetValue("UI Theme", 3, RegistryValueKind.DWord);
                try
                {
                    using (var harness = new HostHarness())
                    {
                        var viewer = (PackageViewer)harness.Host.TaskPanes.Panes.Single().Control;
                        Label header = harness.Ui(() => (Label)viewer.Controls.Find("lblGeneralStatusHeader", true).Single());
                        Assert.Equal(Color.FromArgb(0x6a, 0x6a, 0x6a).ToArgb(), viewer.BackColor.ToArgb());
                        Assert.Equal(Color.White.ToArgb(), header.ForeColor.ToArgb());
                    }
                }
                finally
                {
                    key.DeleteValue("UI Theme");
                }
            }
        }

        /// <summary>
        /// log4net writes where the log folder setting points, not to the default logs folder.
        /// </summary>
        [Fact]
        public void TheAddInLogsIntoTheConfiguredFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "OutlookAddIn.Tests-logs-" + Guid.NewGuid().ToString("N"));
            SaveSettings(s => s.LogFileLocation = folder);
            try
            {
                using (var harness = new HostHarness())
                {
                    harness.WaitUntilEnabled(); // its settings saved with the policy's digest, before they are reset
                }

                Assert.Contains("The policy has been loaded", File.ReadAllText(Path.Combine(folder, Logger.LogFileName)));
            }
            finally
            {
                SaveSettings(s => s.LogFileLocation = string.Empty); // the default folder again
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        private static void SaveSettings(Action<AddinSettings> pChange)
        {
            var settings = new AddinSettings();
            settings.LoadAllSettings();
            pChange(settings);
            settings.SaveRegistryDestinedSettings();
        }
    }
}
