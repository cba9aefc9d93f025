using System.Linq;
using Microsoft.Office.Interop.Outlook;
using OutlookHost;
using Xunit;

namespace OutlookAddIn.Tests
{
    public class SendJobTests
    {
        [Fact]
        public void AttachedFilesAreSentAsACommittedWorkspacePackage()
        {
            using (var harness = new HostHarness())
            {
                harness.WaitUntilEnabled();
                string first = harness.CreateFile("first.bin", 3000), second = harness.CreateFile("second.bin", 5000);
                InMemoryMailItem mail = harness.Ui(() => harness.Host.Compose("bob@example.com", "Files", "Here they are.", "carol@example.com"));
                harness.FilesToChoose.Enqueue(new[] { first, second });
                harness.Ui(() => harness.Host.Click(Host.COMPOSE_RIBBON_ID, "btnAttachFile", mail.Inspector));
                Assert.Equal(2, harness.Ui(() => mail.Attachments.Count));
                harness.Ui(() => mail.Send());
                harness.WaitFor(() => harness.Server.Workspaces.Any(w => w.Committed), "the workspace is committed");
            }
        }
    }
}
