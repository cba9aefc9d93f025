/*
 * Runs the ICAP client against the echo service of the shared server fixture. Settings builds
 * loopback settings on the fixture's port with a 1024-byte preview, which is larger than the
 * 16-byte test file. Because the echo alternates its answers, CheckUntil sends a second request
 * when the first answer lacks the wanted status. Each test writes the same file into the fixture
 * folder before it runs.
 */
using System.IO;
using System.Text;
using Xunit;

namespace TELSALIA.ICAP.Client.Tests
{
    /// <summary>
    /// The client against c-icap's echo service. The echo answers before a body ends and the
    /// client then stops sending, so every body is sent whole in the preview. The echo answers
    /// such previews with 204 and 200 in turn.
    /// </summary>
    public class CIcapTests : IClassFixture<CIcapFixture>
    {
        /// <summary>
        /// 16 ASCII bytes, well under the 1024-byte preview.
        /// </summary>
        private static readonly byte[] content = Encoding.ASCII.GetBytes("hello ICAP echo\n");

        private readonly CIcapFixture server;
        private readonly IICAPClient client = new Factory().CreateClient();
        private readonly string file;

        public CIcapTests(CIcapFixture server)
        {
            this.server = server;
            // The space in the name shows up as "+" in the echoed request line and file name.
            file = Path.Combine(server.Folder, "scan me.txt");
            File.WriteAllBytes(file, content);
        }

        private IICAPSettings Settings(string method, string path = "/echo")
        {
            IICAPSettings settings = new Factory().CreateSettings();
            settings.Server = "127.0.0.1";
            settings.Port = server.Port;
            settings.Path = path;
            settings.Method = method;
            settings.PreviewSizeInBytes = 1024;
            return settings;
        }

        /// <summary>
        /// At most two requests; the second answer is returned whatever it is, and the caller's
        /// assertion catches a wrong status.
        /// </summary>
        private IICAPResponse CheckUntil(string code, IICAPSettings settings)
        {
            IICAPResponse response = client.CheckFile(file, settings);
            return response.ICAPResponseLine.StartsWith("ICAP/1.0 " + code) ? response : client.CheckFile(file, settings);
        }

        [Fact]
        public void OptionsListsPreviewAndXInclude()
        {
            IICAPSettings settings = Settings("REQMOD");
            settings.AllowMultipleMethodsForOneURI = true;

            IICAPResponseOnOPTIONS options = client.GetOPTIONS(settings);

            Assert.True(options.PreviewEnabled);
            Assert.Equal(1024, options.PreviewSizeInBytes);
            // The preview size, time to live and X-Include header come from the server's OPTIONS
            // answer.
            Assert.Equal(3600, options.TimeToLive);
            Assert.Contains("X-Authenticated-User", options.XIncludeHeaders);
        }

        [Fact]
        public void ReqmodWithPreviewCoveringTheFileIsAnswered204()
        {
            IICAPResponse response = CheckUntil("204", Settings("REQMOD"));

            Assert.StartsWith("ICAP/1.0 204", response.ICAPResponseLine);
            Assert.False(response.HasConnectivityError);
            // A 204 answer carries no body, so there is no body stream.
            Assert.Null(response.ResponseBodyStream);
        }

        [Fact]
        public void ReqmodEchoesTheFile()
        {
            IICAPResponse response = CheckUntil("200", Settings("REQMOD"));

            Assert.StartsWith("ICAP/1.0 200", response.ICAPResponseLine);
            Assert.StartsWith("CI0001-", response.ISTag);
            // A clean echo reports resolution 0.
            Assert.Equal(0, response.ResolutionID);
            Assert.False(response.HasConnectivityError || response.HasHTTPError);
            // The echoed encapsulated request is a PUT to the file's name.
            Assert.StartsWith("PUT /scan+me.txt HTTP/1.1", response.ResponseHTTPHeadersStream.ReadAsText());
            Assert.Equal(content, response.ResponseBodyStream.GetStream().ToArray());
        }

        [Fact]
        public void RespmodEchoesTheResponse()
        {
            IICAPResponse response = CheckUntil("200", Settings("RESPMOD"));

            Assert.StartsWith("ICAP/1.0 200", response.ICAPResponseLine);
            Assert.False(response.HasHTTPError);
            // For RESPMOD the encapsulated part is an HTTP response with status 200.
            Assert.StartsWith("HTTP/1.1 200 OK", response.ResponseHTTPHeadersStream.ReadAsText());
            Assert.Equal(content, response.ResponseBodyStream.GetStream().ToArray());
        }

        [Fact]
        public void MultipartPostCarriesTheFile()
        {
            IICAPSettings settings = Settings("REQMOD");
            // UsePost makes the encapsulated request a multipart POST.
            settings.UsePost = true;

            IICAPResponse response = CheckUntil("200", settings);

            Assert.StartsWith("POST /scan+me.txt HTTP/1.1", response.ResponseHTTPHeadersStream.ReadAsText());
            string body = response.ResponseBodyStream.ReadAsText();
            // The file's part headers, its content and the CRLF that comes before the next
            // boundary.
            Assert.Contains("filename=\"scan+me.txt\"\r\nContent-Transfer-Encoding: binary\r\nContent-Type: text/plain\r\n\r\nhello ICAP echo\n\r\n--", body);
        }

        [Fact]
        public void UnknownServiceIsAConnectivityError()
        {
            // c-icap closes the connection right after its 404, so a client still writing the
            // request may fail on that write; a try that finished writing reads the answer.
            IICAPResponse response;
            // Up to ten tries; an IOException on the tenth escapes and fails the test.
            for (int i = 0; ; i++)
            {
                try
                {
                    response = client.CheckFile(file, Settings("REQMOD", "/nosuch"));
                    break;
                }
                catch (IOException) when (i < 9)
                {
                }
            }

            // The 404 is reported as a connectivity error.
            Assert.True(response.HasConnectivityError);
            Assert.StartsWith("ICAP/1.0 404", response.ICAPResponseLine);
        }
    }
}
