/*
 * Each test builds a HostHarness with an Outlook host, a server and the add-in, and disposes all
 * of it at the end. The test cuts or restarts the server, sends mail through the compose window,
 * then waits on the outcome with WaitFor, whose message names what it waits for. Host objects are
 * read and driven through harness.Ui. Every test first waits until the add-in is enabled. The
 * helpers compose and send a mail, read the task pane's status label, and pull private policy
 * fields off the ribbon by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OutlookAddIn.GUI;
using OutlookAddIn.GUI.Forms;
using OutlookAddIn.Settings;
using OutlookHost;
using Xunit;
using Application = System.Windows.Forms.Application;
using ClientPolicyResources = OutlookAddIn.Resources.Settings.ClientPolicy;
using StatusResources = OutlookAddIn.Resources.GUI.DisplayStatus;

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in's jobs that run by themselves: recovery of stored packages, the server's policy,
    /// the connection state and what a send does without the server.
    /// </summary>
    public class BackgroundJobTests
    {
        /// <summary>
        /// The server is gone at send time and the question is cancelled, so the package waits for
        /// its workspace; Outlook closes and starts again with the server back.
        /// </summary>
        [Fact]
        public void APackageLeftByAStoppedAddInIsFinishedByTheNextStartUp()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                // The server is stopped before the send, so the add-in finds no server.
                harness.Server.Dispose();
                Send(harness, "report.bin");
                // The dialog is never answered, so the mail stays in the Outbox and its package
                // stays on disk.
                harness.WaitFor(() => harness.Dialogs.Count == 1, "the add-in asks what to do without the server");
                InMemoryFolder outbox = harness.Host.Application.DefaultAccount.DeliveryStore.Outbox;
                Assert.Equal(1, harness.Ui(() => outbox.Items.Count));

                // The server restart is handed to RestartAddIn as a callback, with no settings
                // changed.
                harness.RestartAddIn(() => harness.RestartServer(settings => { }));
                InMemoryFolder sentItems = harness.Host.Application.DefaultAccount.DeliveryStore.SentItems;
                // Done means the mail is in Sent Items and no package folder remains.
                harness.WaitFor(() => sentItems.Items.Count == 1 && !Directory.EnumerateDirectories(harness.PackagesFolder).Any(),
                    "the package is sent and removed");

                // Single requires exactly one workspace on the restarted server. It must be
                // committed and hold only the attached file.
                WorkspacesServer.StoredWorkspace workspace = harness.Server.Workspaces.Single();
                Assert.True(workspace.Committed);
                Assert.Equal(new[] { "report.bin" }, workspace.UploadedFiles.Keys);
                Assert.Equal(0, harness.Ui(() => outbox.Items.Count));
                Assert.Contains("The links expire on", harness.Ui(() => sentItems.Items.Cast<InMemoryMailItem>().Single().Body));
            }
        }

        /// <summary>Each mail put in the Outbox makes the add-in fetch the server's policy.</summary>
        [Fact]
        public void APolicyChangedOnTheServerReachesTheClientPolicyAndClosesTheOpenMessageOptions()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                // RibbonField reads the ribbon's private policy object, so the test sees the same
                // instance the add-in uses.
                var clientPolicy = RibbonField<IClientPolicy>(harness, "_clientPolicy");
                harness.Ui(() =>
                {
                    clientPolicy.Settings.ExpirationUnit = EXPIRATION_UNIT.DAY; // the user's default: links for three days
                    clientPolicy.Settings.Expiration = 3;
                    // Serialize stores the user's choice. After the server change it must still
                    // show in SavedSettings as DAY.
                    clientPolicy.Serialize();
                });
                Assert.Equal(EXPIRATION_UNIT.DAY, clientPolicy.Settings.ExpirationUnit);
                // Post queues the click on the UI context and returns at once, so the test can go
                // on while Message Options is open.
                UiThreadTestFramework.Context.Post(s => harness.Host.Click(Host.EXPLORER_RIBBON_ID, "btnMessageOptions", harness.Host.Application.Explorer), null);
                harness.WaitFor(() => Application.OpenForms.OfType<MessageOptions>().Any(), "Message Options opens");
                // The new policy requires sign-in and caps links at two days. The user's three
                // days exceed this, so the assertions expect Expiration 2 with the unit
                // MAX_ALLOWED, and AuthenticationRequired set.
                harness.RestartServer(settings =>
                {
                    settings["WorkspacesOAIConfig"]["AllowAnonymousAccessToDelivery"] = false;
                    settings["WorkspacesOAIConfig"]["MaxDuration"] = new JObject { ["timeUnit"] = "day", ["value"] = 2 };
                });

                // Read in the tick that answers the notice, before its box closes (from another thread, so a lock held would not hang the test).
                bool? settingsReadableDuringNotice = null;
                // Runs on each UI tick but only records once, at the first tick that shows a
                // message box. Wait returns false if reading Settings takes longer than five
                // seconds.
                Action readSettings = () =>
                {
                    if (settingsReadableDuringNotice == null && harness.MessageBoxes.Length > 0)
                    {
                        settingsReadableDuringNotice = System.Threading.Tasks.Task.Run(() => clientPolicy.Settings).Wait(TimeSpan.FromSeconds(5));
                    }
                };
                UiThreadTestFramework.Tick += readSettings;
                try
                {
                    Send(harness, null);
                    harness.WaitFor(() => !Application.OpenForms.OfType<MessageOptions>().Any(), "the notice closes Message Options");
                }
                finally
                {
                    // Unhooked in finally so the handler cannot outlive this test.
                    UiThreadTestFramework.Tick -= readSettings;
                }
                // Assert.True on a bool? passes only if a read happened and finished in time.
                Assert.True(settingsReadableDuringNotice);

                // Exactly one message box, the policy-change notice, may have been shown.
                Assert.Equal(new[] { ClientPolicyResources.AdministratorChangedPolicyNotice }, harness.MessageBoxes);
                Assert.True(clientPolicy.Settings.AuthenticationRequired);
                Assert.Equal(EXPIRATION_UNIT.MAX_ALLOWED, clientPolicy.Settings.ExpirationUnit);
                Assert.Equal(2, clientPolicy.Settings.Expiration);
                Assert.Equal(EXPIRATION_UNIT.DAY, clientPolicy.SavedSettings.ExpirationUnit);
                // The cached policy file must hold the new limit. The registry's PolicyDigest,
                // once unprotected, must equal the file's SHA-1 in BitConverter's hyphen-separated
                // hex form.
                string cached = RibbonField<IServerPolicy>(harness, "_serverPolicy").Settings.PolicyPath;
                using (var sha1 = SHA1.Create())
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinSettings.RegistrySettingsKey))
                {
                    Assert.Contains("<Expiration>2</Expiration>", File.ReadAllText(cached));
                    Assert.Equal(BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(cached))), Util.Encryption.Unprotect((string)key.GetValue("PolicyDigest")));
                }
            }
        }

        /// <summary>
        /// A mail put in the Outbox makes the add-in ask the server, which is gone; it comes back
        /// offering another API version, then version 1 again.
        /// </summary>
        [Fact]
        public void TheServerGoingAwayAndComingBackDisconnectsAndReconnectsTheAddIn()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                harness.WaitFor(() => GeneralStatus(harness) == StatusResources.ConnectedToServer, "the status says connected");
                // The ribbon's invalidation count is taken before the server goes, so the later
                // check proves that the disconnect refreshed the ribbon.
                int invalidations = harness.Ui(() => harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidations.Length);
                harness.Server.Dispose();
                Send(harness, null);
                // The disconnected text is expected with a trailing space after the resource
                // string.
                harness.WaitFor(() => GeneralStatus(harness) == StatusResources.DisconnectedFromServer + " ", "the status says disconnected");
                Assert.True(harness.Ui(() => harness.Host.RibbonUIs[Host.EXPLORER_RIBBON_ID].Invalidations.Length) > invalidations);

                // A server offering only "v2" must give VersionMismatch. Offering "v1" again must
                // bring back the connected status with the add-in enabled.
                harness.RestartServer(settings => settings["Versions"] = new JArray("v2"));
                harness.WaitFor(() => GeneralStatus(harness) == StatusResources.VersionMismatch, "the versions are read again");
                harness.RestartServer(settings => settings["Versions"] = new JArray("v1"));
                harness.WaitFor(() => GeneralStatus(harness) == StatusResources.ConnectedToServer, "the status says connected again");
                Assert.True(harness.Ui(() => harness.State.IsConnected() && !harness.State.IsDisabled()));
            }
        }

        /// <summary>
        /// Without the server, the user's choice in Message Options (When Offline) decides: the
        /// mail goes without the add-in, or waits in the Outbox until the server is back. Asking
        /// first, the default, is in SendJobTests.
        /// </summary>
        [Theory]
        [InlineData(SERVER_UNAVAILABLE.SEND)]
        [InlineData(SERVER_UNAVAILABLE.QUEUE)]
        public void WithoutTheServerTheUsersChoiceSendsOrQueuesTheMail(SERVER_UNAVAILABLE pBehavior)
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                var clientPolicy = RibbonField<IClientPolicy>(harness, "_clientPolicy");
                harness.Ui(() =>
                {
                    // The choice is serialized before the server is stopped, so the send reads it.
                    clientPolicy.Settings.ServerUnavailableBehavior = pBehavior;
                    clientPolicy.Serialize();
                });
                harness.Server.Dispose();
                Send(harness, "report.bin");

                InMemoryFolder sentItems = harness.Host.Application.DefaultAccount.DeliveryStore.SentItems;
                if (pBehavior == SERVER_UNAVAILABLE.QUEUE)
                {
                    // With QUEUE, the mail is known to be waiting once some Package.xml under the
                    // packages folder holds PENDING_WORKSPACE_INITIATE. Only then is the server
                    // restarted.
                    harness.WaitFor(() => Directory.EnumerateFiles(harness.PackagesFolder, "Package.xml", SearchOption.AllDirectories)
                        .Any(f => File.ReadAllText(f).Contains("PENDING_WORKSPACE_INITIATE")), "the mail waits for the server");
                    Assert.Equal(0, harness.Ui(() => sentItems.Items.Count));
                    harness.RestartServer(settings => { });
                }
                harness.WaitFor(() => sentItems.Items.Count == 1, "the mail is sent");

                // Neither choice may raise a dialog. Only QUEUE leaves a committed workspace,
                // since with SEND the server never comes back.
                Assert.Empty(harness.Dialogs);
                Assert.Equal(pBehavior == SERVER_UNAVAILABLE.QUEUE ? 1 : 0, harness.Server.Workspaces.Count(w => w.Committed));
                string attachment = harness.Ui(() => sentItems.Items.Cast<InMemoryMailItem>().Single().Attachments.Cast<InMemoryAttachment>().Single().DisplayName);
                // A queued mail carries an attachment named with "Package_" in front; with SEND
                // the attachment name must not start with it.
                Assert.Equal(pBehavior == SERVER_UNAVAILABLE.QUEUE, attachment.StartsWith("Package_"));
            }
        }

        /// <summary>A mail to bob, with a file attached by the add-in's Attach File button if pFile is given, sent.</summary>
        private static void Send(HostHarness pHarness, string pFile)
        {
            InMemoryMailItem mail = pHarness.Ui(() => pHarness.Host.Compose("bob@example.com", "Subject", "Body"));
            if (pFile != null)
            {
                // The file chooser that the Attach File click opens takes its answer from this
                // queue, so the file is enqueued before the click.
                pHarness.FilesToChoose.Enqueue(new[] { pHarness.CreateFile(pFile, 3000) });
                pHarness.Ui(() => pHarness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));
            }
            pHarness.Ui(() => mail.Send());
        }

        /// <summary>The text of the general status in the add-in's task pane.</summary>
        private static string GeneralStatus(HostHarness pHarness)
        {
            // Find with true searches all nested controls. Both Single calls require exactly one
            // task pane and one status label.
            return pHarness.Host.TaskPanes.Panes.Single().Control.Controls.Find("lblGeneralStatus", true).Single().Text;
        }

        private static T RibbonField<T>(HostHarness pHarness, string pName)
        {
            // GetField returns null for a wrong name, so GetValue then throws; a wrong T fails at
            // the cast.
            return (T)typeof(InspectorRibbon).GetField(pName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pHarness.Host.Ribbon);
        }
    }
}
