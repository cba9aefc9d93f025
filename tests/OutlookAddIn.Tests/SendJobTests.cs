/*
 * Drives the add-in end to end inside an in-memory Outlook host harness. Each test creates a
 * harness and waits for the add-in's enabled state, then composes a mail, attaches files through
 * the add-in's ribbon button and sends it. Results are read from the harness's workspace server,
 * the account's Sent Items and Outbox folders, and the message boxes and dialogs the harness
 * records. Composing, clicking and sending run through harness.Ui, and outcomes that finish in the
 * background are polled with WaitFor. The AttachFiles helper queues the chosen paths before it
 * clicks, so the add-in's file dialog receives them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;
using AddinResources = OutlookAddIn.Resources.Addin;
using ButtonResources = OutlookAddIn.Resources.GUI.InspectorButtons;
using PreprocessorResources = OutlookAddIn.Resources.Processors.Preprocessor;

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in in the Outlook host stand-in sends a mail's attachments as a workspace package:
    /// files chosen with its Attach File button, the mail sent from the compose window.
    /// </summary>
    public class SendJobTests
    {
        /// <summary>
        /// MAPI property tag URL for the mail's security flags, written through the mail's
        /// PropertyAccessor by the signing test.
        /// </summary>
        private const string PR_SECURITY_FLAGS = "http://schemas.microsoft.com/mapi/proptag/0x6E010003";

        /// <summary>
        /// One To and one CC recipient show that each recipient gets a separate copy with its own
        /// links, while Sent Items keeps a single rewritten mail.
        /// </summary>
        [Fact]
        public void AttachedFilesGoToACommittedWorkspaceAndEachRecipientGetsItsLinks()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                // The two sizes differ, so uploaded files that were swapped would fail the byte
                // comparisons below.
                string first = harness.CreateFile("first.bin", 3000), second = harness.CreateFile("second.bin", 5000);
                // The last argument becomes the CC recipient, as the Sent Items assertions further
                // down confirm.
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Here they are.", "carol@example.com"));
                AttachFiles(harness, mail, first, second);
                // Each value holds the copy's body and the text of its one attachment, the links
                // file.
                var sent = new Dictionary<string, string[]>(); // recipient: body, links file
                // Subscribed after attaching and before sending, so every item sent from here on
                // passes through the handler.
                harness.Host.Application.ItemSend += (object item, ref bool cancel) =>
                {
                    var copy = (InMemoryMailItem)item;
                    // Only single-recipient copies are recorded, so the mail that carries both
                    // recipients is left out.
                    if (copy.Recipients.Count == 1)
                        sent[copy.To] = new[] { copy.Body, File.ReadAllText(copy.Attachments.Cast<InMemoryAttachment>().Single().FilePath) };
                };
                harness.Ui(() => mail.Send());
                InMemoryFolder sentItems = harness.Host.Application.DefaultAccount.DeliveryStore.SentItems;
                // Sent Items holding one mail is not enough: the wait also requires the packages
                // folder to be missing or empty, so the assertions do not race the add-in's
                // cleanup.
                harness.WaitFor(() => sentItems.Items.Count == 1 && !(Directory.Exists(harness.PackagesFolder) && Directory.EnumerateDirectories(harness.PackagesFolder).Any()),
                    "the sent item is rewritten and the package removed");

                // Single also checks that the whole mail produced exactly one workspace, not one
                // per recipient.
                WorkspacesServer.StoredWorkspace workspace = harness.Server.Workspaces.Single();
                Assert.True(workspace.Committed);
                Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(workspace.UploadedFiles["first.bin"]));
                Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(workspace.UploadedFiles["second.bin"]));
                // Participants are expected in To then CC order.
                Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, workspace.Parameters["participants"].Select(p => (string)p["email"]));
                // Sorting the keys makes the check independent of the order in which the copies
                // were sent.
                Assert.Equal(new[] { "bob@example.com", "carol@example.com" }, sent.Keys.OrderBy(k => k));
                foreach (KeyValuePair<string, string[]> copy in sent)
                {
                    Assert.StartsWith("Files were shared with you", copy.Value[0]);
                    // Each copy's link carries its own recipient, URL-escaped, as the participant
                    // value, so no two recipients share a link.
                    Assert.Contains(workspace.Vpath + "/second.bin?participant=" + System.Uri.EscapeDataString(copy.Key), copy.Value[1]);
                }

                // The kept copy has its recipients unchanged and a single HTML attachment named
                // after the workspace Guid in place of the files.
                InMemoryMailItem sentItem = harness.Ui(() => sentItems.Items.Cast<InMemoryMailItem>().Single());
                Assert.Equal("bob@example.com", sentItem.To);
                Assert.Equal("carol@example.com", sentItem.CC);
                Assert.Contains("The links expire on", sentItem.Body);
                Assert.Equal($"Package_{workspace.Guid}.html", sentItem.Attachments.Cast<InMemoryAttachment>().Single().DisplayName);
            }
        }

        /// <summary>A file of 100 MB or more is not copied into the package: it is uploaded from its place, which the add-in holds open.</summary>
        [Fact]
        public void AFileAtTheSurrogateSizeThresholdGoesToACommittedWorkspace()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                string large = Path.Combine(harness.Folder, "large.bin");
                // 104857600 is 100 × 1024 × 1024, the threshold itself, so this covers the "or
                // more" boundary without writing any data.
                using (var file = new FileStream(large, FileMode.Create)) file.SetLength(104857600); // sparse
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Large", "Here it is."));
                AttachFiles(harness, mail, large);
                harness.Ui(() => mail.Send());
                // Only the rewritten sent item is awaited here, not the removal of the package.
                harness.WaitFor(() => harness.Host.Application.DefaultAccount.DeliveryStore.SentItems.Items.Count == 1, "the sent item is rewritten");

                WorkspacesServer.StoredWorkspace workspace = harness.Server.Workspaces.Single();
                Assert.True(workspace.Committed);
                // Only the length is compared; the file has no written content to compare.
                Assert.Equal(104857600, new FileInfo(workspace.UploadedFiles["large.bin"]).Length);
            }
        }

        [Fact]
        public void AMailWithoutAttachmentsIsSentUntouched()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Hello", "Just text."));
                harness.Ui(() => mail.Send());
                InMemoryFolder sentItems = harness.Host.Application.DefaultAccount.DeliveryStore.SentItems;
                harness.WaitFor(() => sentItems.Items.Count == 1, "the mail is sent");

                InMemoryMailItem sentItem = harness.Ui(() => sentItems.Items.Cast<InMemoryMailItem>().Single());
                Assert.Equal("Just text.", sentItem.Body);
                Assert.Equal(0, sentItem.Attachments.Count);
                // The deferred delivery time stays at the host's "none" value, so the mail was not
                // held back for later delivery.
                Assert.Equal(InMemoryMailItem.NoDeferredDeliveryTime, sentItem.DeferredDeliveryTime);
                // Nothing to package means no workspace is created on the server.
                Assert.Empty(harness.Server.Workspaces);
            }
        }

        /// <summary>Outlook signs every new mail when the user's global setting says so.</summary>
        [Fact]
        public void AGloballySignedMailWithAPackageAttachmentIsRejected()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() =>
                {
                    // Created directly instead of through Compose, so the security flags are set
                    // before Display opens the compose window.
                    InMemoryMailItem signed = harness.Host.Application.CreateMailItem();
                    signed.PropertyAccessor.SetProperty(PR_SECURITY_FLAGS, 2);
                    signed.Display();
                    harness.Host.LoadRibbon(Host.COMPOSE_RIBBON_ID);
                    signed.To = "bob@example.com";
                    return signed;
                });
                AttachFiles(harness, mail, harness.CreateFile("report.bin", 1000));
                harness.Ui(() => mail.Send());

                // Exactly one message box appears, holding the resource text formatted with the
                // add-in's display name.
                Assert.Equal(string.Format(AddinResources.UsingEncryptionOrSigning, "EFT Outlook Add-in"), harness.MessageBoxes.Single());
                // An empty Outbox shows the send was stopped.
                Assert.Equal(0, harness.Host.Application.DefaultAccount.DeliveryStore.Outbox.Items.Count);
                // The compose window stays open, leaving the mail with the user.
                Assert.NotNull(mail.Inspector);
            }
        }

        [Fact]
        public void AnImapAccountCannotAttachPackageFiles()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() =>
                {
                    // The IMAP account is only the sending account, not the default one, so the
                    // add-in must judge the account type from SendUsingAccount.
                    InMemoryAccount imap = harness.Host.Application.Session.AddAccount("Imap User", "imap.user@example.com", OlAccountType.olImap);
                    InMemoryMailItem composed = harness.Host.Compose("bob@example.com", "Files", "Here.");
                    composed.SendUsingAccount = imap;
                    return composed;
                });
                // The files are queued and the button clicked by hand, because AttachFiles would
                // assert that the attachments were added.
                harness.FilesToChoose.Enqueue(new[] { harness.CreateFile("report.bin", 1000) });
                harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));

                Assert.Equal(string.Format(ButtonResources.AccountTypeNotSupportedMessage, "EFT Outlook Add-in", "IMAP"), harness.MessageBoxes.Single());
                // The refused attach leaves the mail with no attachments at all.
                Assert.Equal(0, mail.Attachments.Count);
            }
        }

        /// <summary>The add-in asks whether to send without it; the answer Yes sends the plain mail.</summary>
        [Fact]
        public void RefusedCredentialsLeaveTheMailWithItsFilesRestored()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                string first = harness.CreateFile("first.bin", 1000), second = harness.CreateFile("second.bin", 2000);
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Here they are."));
                AttachFiles(harness, mail, first, second);
                // The server is restarted with a changed password after the files are attached, so
                // the credentials are refused only at send time.
                harness.RestartServer(settings => settings["Password"] = "changed");
                // Yes answers the add-in's question about sending without it.
                harness.DialogAnswers.Enqueue(DialogResult.Yes);
                harness.Ui(() => mail.Send());
                InMemoryFolder sentItems = harness.Host.Application.DefaultAccount.DeliveryStore.SentItems;
                harness.WaitFor(() => sentItems.Items.Count == 1, "the mail is sent without the add-in");

                // The server-unavailable dialog is the only dialog shown.
                Assert.Equal(new[] { PreprocessorResources.ServerUnavailableCaption }, harness.Dialogs);
                Assert.Empty(harness.Server.Workspaces);
                // The attachments come back under their original names and in their original
                // order.
                Assert.Equal(new[] { "first.bin", "second.bin" }, harness.Ui(() => mail.Attachments.Cast<InMemoryAttachment>().Select(a => a.DisplayName).ToArray()));
                // Comparing bytes checks the restored content, not only the name.
                Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(harness.Ui(() => mail.Attachments.Cast<InMemoryAttachment>().Last().FilePath)));
            }
        }

        [Fact]
        public void AServerWithoutVersion1SetsTheVersionMismatchState()
        {
            // The server advertises only "v2" in its Versions list.
            using (var harness = new HostHarness(settings => settings["Versions"] = new Newtonsoft.Json.Linq.JArray("v2")))
            {
                // There is no WaitUntilEnabled here, because the add-in is expected to end up
                // disabled.
                harness.WaitFor(() => harness.State.VersionMismatch(), "the add-in finds the version mismatch");
                Assert.True(harness.Ui(() => harness.State.IsDisabled()));
            }
        }

        /// <summary>The add-in's Attach File button, with the files chosen in its dialog.</summary>
        private static void AttachFiles(HostHarness pHarness, InMemoryMailItem pMail, params string[] pFiles)
        {
            // Queued before the click so the dialog the click opens finds the paths waiting.
            pHarness.FilesToChoose.Enqueue(pFiles);
            pHarness.Ui(() => pHarness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", pMail.Inspector));
            // Fails right here if attaching did not add one attachment per file.
            Assert.Equal(pFiles.Length, pHarness.Ui(() => pMail.Attachments.Count));
        }
    }
}
