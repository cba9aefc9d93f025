/*
 * These tests drive the add-in's compose ribbon through HostHarness. Each one starts a harness, in
 * some tests with a change to the server's settings, and waits until the add-in is enabled. It
 * then creates mails through harness.Ui, clicks ribbon controls by id, and reads their callbacks
 * (getPressed, getEnabled, getVisible) for a chosen inspector or explorer. Answers queued in
 * FilesToChoose and MessageBoxAnswers are taken by the dialogs the add-in opens. The texts
 * recorded in MessageBoxes, the attachment names and the server's workspace parameters are what
 * the tests check.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using OutlookAddIn.Settings;
using OutlookHost;
using Xunit;
using ButtonResources = OutlookAddIn.Resources.GUI.InspectorButtons;
using EditorResources = OutlookAddIn.Resources.Entity.EmailEditor;

namespace OutlookAddIn.Tests
{
    /// <summary>
    /// The add-in's compose ribbon in the Outlook host stand-in: per-mail send options, its Attach
    /// File button and Outlook's own attach command, policies, inline responses.
    /// </summary>
    public class ComposeRibbonTests
    {
        [Fact]
        public void OptionsChosenOnTheComposeRibbonReachTheMailsShare()
        {
            // Before the harness starts, the SecureMessageBody entry in the server's
            // WorkspacesOAIConfig settings is set to null.
            using (var harness = new HostHarness(settings => settings["WorkspacesOAIConfig"]["SecureMessageBody"] = null))
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Secret text."));
                // Each option is clicked once on this mail's inspector, then read back as pressed.
                foreach (string id in new[] { "cbExpireInDay", "cbAuthenticationRequired", "cbItemSendDailyDigest", "btnSecureMessageBody" })
                {
                    harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, id, mail.Inspector));
                    Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, id), "getPressed", mail.Inspector)));
                }

                InMemoryMailItem other = harness.Ui(() => harness.Host.Compose("carol@example.com", "Other", "Text."));
                // A second mail's inspector shows cbExpireInDay unpressed, so options are kept per
                // mail.
                Assert.False((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, "cbExpireInDay"), "getPressed", other.Inspector)));

                // The queued file is the one the Attach File dialog returns.
                harness.FilesToChoose.Enqueue(new[] { harness.CreateFile("report.bin", 1000) });
                harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));
                harness.Ui(() => mail.Send());
                // Sending uploads the file, and the test waits until the server reports the
                // workspace committed.
                harness.WaitFor(() => harness.Server.Workspaces.Any(w => w.Committed), "the workspace is committed");

                // Each click maps to a parameter: cbExpireInDay gives expireIn day/1,
                // cbAuthenticationRequired gives anonymous false, cbItemSendDailyDigest gives
                // DAILY, and btnSecureMessageBody gives secureMessageBody true, with the body text
                // sent as the message.
                var parameters = harness.Server.Workspaces.Single().Parameters;
                Assert.Equal("day", (string)parameters["expireIn"]["timeUnit"]);
                Assert.Equal(1, (int)parameters["expireIn"]["value"]);
                Assert.False((bool)parameters["anonymous"]);
                Assert.Equal("DAILY", (string)parameters["notifications"]["notifPeriod"]);
                Assert.True((bool)parameters["secureMessageBody"]);
                Assert.Equal("Secret text.", (string)parameters["message"]);
            }
        }

        [Fact]
        public void TheServerPolicyDisablesAndHidesTheOptionsItFixes()
        {
            // The server's policy forbids anonymous access to deliveries.
            using (var harness = new HostHarness(settings => settings["WorkspacesOAIConfig"]["AllowAnonymousAccessToDelivery"] = false))
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Text."));
                // The authentication menu is found by id among every element of the loaded compose
                // ribbon XML.
                XElement authentication = harness.Host.LoadRibbon(Host.COMPOSE_RIBBON_ID).Descendants().Single(e => (string)e.Attribute("id") == "menuAuthentication");

                // The policy disables the authentication menu and the secure-body button, while
                // Attach File stays enabled.
                Assert.False((bool)harness.Ui(() => harness.Host.Get(authentication, "getEnabled", mail.Inspector)));
                Assert.False((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, "btnSecureMessageBody"), "getEnabled", mail.Inspector)));
                Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, "btnAttachFile"), "getEnabled", mail.Inspector)));
                // The server allows two weeks: a week's link may be chosen, a month's not.
                Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, "cbExpireInWeek"), "getVisible", mail.Inspector)));
                Assert.False((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.COMPOSE_RIBBON_ID, "cbExpireInMonth"), "getVisible", mail.Inspector)));
            }
        }

        /// <summary>Outlook's own attach command is the add-in's when the setting leaves it so; Cancel in its prompt drops the file.</summary>
        [Fact]
        public void AnUnsafeFileIsRenamedAfterItsPrompt()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Tools", "Run them."));
                harness.FilesToChoose.Enqueue(new[] { harness.CreateFile("tool.exe", 100) });
                // OK answers the rename prompt that the first attachment raises.
                harness.MessageBoxAnswers.Enqueue(DialogResult.OK);
                harness.Ui(() => harness.Host.AttachFileCommand(mail.Inspector, () => null));
                // Adding a file directly through Attachments.Add raises the same prompt. No answer
                // is queued for it, and the expected names show other.bat is not kept.
                harness.Ui(() => mail.Attachments.Add(harness.CreateFile("other.bat", 100), OlAttachmentType.olByValue));

                // The rename message gets its file placeholder back before the second text is
                // added, so the combined text can be formatted with each file name.
                string prompt = string.Format(EditorResources.RenamingUnsafeAttachmentMessage, "{0}") + " " + string.Format(EditorResources.AvoidRenamingUnsafeAttachmentsPrompt, "EFT Outlook Add-in");
                Assert.Equal(new[] { string.Format(prompt, "tool.exe"), string.Format(prompt, "other.bat") }, harness.MessageBoxes);
                Assert.Equal(new[] { "tool.exe.renameme" }, Names(harness, mail));
            }
        }

        [Fact]
        public void NoMoreThanTheMaximumOfAttachments()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Many."));
                string file = harness.CreateFile("a.bin", 10);
                // The loop fills the mail up to the maximum on the UI thread.
                harness.Ui(() => { for (int i = 0; i < AddinSettings.MaxAttachmentsPerEmail; i++) mail.Attachments.Add(file, OlAttachmentType.olByValue); });
                harness.FilesToChoose.Enqueue(new[] { harness.CreateFile("b.bin", 10) });
                // Both the button and a direct Add beyond the maximum show the same message, and
                // neither adds a file.
                harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));
                harness.Ui(() => mail.Attachments.Add(file, OlAttachmentType.olByValue));

                string message = string.Format(ButtonResources.MaxAttachmentsExceededMessage, "EFT Outlook Add-in");
                Assert.Equal(new[] { message, message }, harness.MessageBoxes);
                Assert.Equal(AddinSettings.MaxAttachmentsPerEmail, harness.Ui(() => mail.Attachments.Count));
                Assert.DoesNotContain("b.bin", Names(harness, mail));
            }
        }

        /// <summary>A reply written in the reading pane: the compose controls on the explorer's ribbon act on it.</summary>
        [Fact]
        public void AnInlineResponseGetsTheEditor()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                InMemoryMailItem mail = harness.Ui(() =>
                {
                    InMemoryMailItem reply = harness.Host.Application.CreateMailItem();
                    reply.To = "bob@example.com";
                    // Opening the reply inline puts it in the explorer's reading pane instead of
                    // an inspector.
                    harness.Host.Application.Explorer.OpenInlineResponse(reply);
                    return reply;
                });
                harness.MessageBoxAnswers.Enqueue(DialogResult.OK);
                harness.Ui(() => mail.Attachments.Add(harness.CreateFile("tool.exe", 100), OlAttachmentType.olByValue));
                // The compose control is clicked on the explorer's ribbon, with the explorer as
                // its context.
                harness.Ui(() => harness.Host.Click(Host.EXPLORER_RIBBON_ID, "cbAuthenticationRequired", harness.Host.Application.Explorer));

                Assert.Equal(new[] { "tool.exe.renameme" }, Names(harness, mail));
                Assert.True((bool)harness.Ui(() => harness.Host.Get(harness.Host.Control(Host.EXPLORER_RIBBON_ID, "cbAuthenticationRequired"), "getPressed", harness.Host.Application.Explorer)));
                // Once the inline response is closed, new attachments are no longer checked, so
                // late.exe keeps its own name.
                harness.Ui(() => harness.Host.Application.Explorer.CloseInlineResponse());
                harness.Ui(() => mail.Attachments.Add(harness.CreateFile("late.exe", 100), OlAttachmentType.olByValue));
                Assert.Contains("late.exe", Names(harness, mail));
            }
        }

        private static string[] Names(HostHarness pHarness, InMemoryMailItem pMail)
        {
            // The display names are read on the UI thread, like every other access to the mail.
            return pHarness.Ui(() => pMail.Attachments.Cast<InMemoryAttachment>().Select(a => a.DisplayName).ToArray());
        }
    }
}
