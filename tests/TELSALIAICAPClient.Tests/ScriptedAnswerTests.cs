/*
 * Tests the client through ScriptedPair, an IStreamPair whose read stream serves a fixed ASCII
 * answer and whose write stream keeps the request in a MemoryStream. Factory.CreateClient(pair)
 * builds a client on the pair, so each test can parse a chosen answer and inspect the exact bytes
 * written. Answer200 builds a 200 answer with an empty body from ICAP headers, the encapsulated
 * parts and the HTTP header text.
 */
using System;
using System.IO;
using System.Text;
using TELSALIA.ICAP.Client.Impl;
using Xunit;

namespace TELSALIA.ICAP.Client.Tests
{
    /// <summary>
    /// The client over its stream-pair seam: the server's answer is scripted and the request the
    /// client writes is kept.
    /// </summary>
    public class ScriptedAnswerTests
    {
        private sealed class ScriptedPair : IStreamPair
        {
            public readonly MemoryStream Request = new MemoryStream();

            public ScriptedPair(string answer)
            {
                // The whole answer is present before the client starts reading.
                ReadStream = new ReadStreamDefault(new MemoryStream(Encoding.ASCII.GetBytes(answer)));
                WriteStream = new WriteStreamDefault(Request);
            }

            public ReadStream ReadStream { get; }

            public WriteStream WriteStream { get; }

            /// <summary>
            /// Both streams are in memory, so there is nothing to release.
            /// </summary>
            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Default settings, shared by the tests that leave them unchanged.
        /// </summary>
        private static readonly IICAPSettings settings = new Factory().CreateSettings();

        private static IICAPResponse Check(ScriptedPair pair, byte[] content, IICAPSettings settings)
        {
            return new Factory().CreateClient(pair).CheckFile(content, settings);
        }

        private static string Answer200(string icapHeader, string encapsulated, string httpHeaders)
        {
            // The body offset is the HTTP header length. For "PUT /f HTTP/1.1\r\nHost: h\r\n\r\n"
            // the header reads "req-hdr=0, req-body=28", and "0\r\n\r\n" ends an empty body.
            return "ICAP/1.0 200 OK\r\nISTag: \"tag\"\r\n" + icapHeader + "Encapsulated: " + encapsulated + "="
                + httpHeaders.Length + "\r\n\r\n" + httpHeaders + "0\r\n\r\n";
        }

        [Theory]
        [InlineData("X-Infection-Found: Type=0; Resolution=2; Threat=EICAR-Test-File;\r\n", 2)]
        [InlineData("X-Violations-Found: 2\r\na.txt\r\nThreat one\r\n11\r\n0\r\nb.txt\r\nThreat two\r\n12\r\n1\r\n", 1)]
        public void InfectionOrViolationHeaderSetsResolutionID(string header, int resolution)
        {
            var pair = new ScriptedPair(Answer200(header, "req-hdr=0, req-body", "PUT /f HTTP/1.1\r\nHost: h\r\n\r\n"));

            IICAPResponse response = Check(pair, new byte[] { 1 }, settings);

            Assert.Equal(resolution, response.ResolutionID);
            Assert.False(response.HasHTTPError);
        }

        [Fact]
        public void EncapsulatedClientErrorSetsHasHTTPError()
        {
            var pair = new ScriptedPair(Answer200("", "res-hdr=0, res-body", "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n"));

            IICAPResponse response = Check(pair, new byte[] { 1 }, settings);

            Assert.True(response.HasHTTPError);
            Assert.False(response.HasConnectivityError);
            // The 403 inside the answer sets resolution 2 as well as the HTTP error flag.
            Assert.Equal(2, response.ResolutionID);
        }

        [Fact]
        public void BodyAboveMaximumScanSizeIsCut()
        {
            IICAPSettings limited = new Factory().CreateSettings();
            // The 4-byte limit is below the 10-byte content, and the preview is large enough to
            // hold the cut body.
            limited.MaximumScanSizeInBytes = 4;
            limited.PreviewSizeInBytes = 1024;
            var pair = new ScriptedPair("ICAP/1.0 204 No Content\r\n\r\n");

            IICAPResponse response = Check(pair, Encoding.ASCII.GetBytes("0123456789"), limited);

            string request = Encoding.ASCII.GetString(pair.Request.ToArray());
            Assert.Contains("\r\nContent-Length: 4\r\n", request);
            // One 4-byte chunk "0123" and then the final zero chunk marked ieof: the cut body is
            // sent whole in the preview.
            Assert.EndsWith("\r\n\r\n4\r\n0123\r\n0; ieof\r\n\r\n", request);
            Assert.StartsWith("ICAP/1.0 204", response.ICAPResponseLine);
        }

        [Fact]
        public void OptionsAnsweredWithoutStatus200Throws()
        {
            var pair = new ScriptedPair("ICAP/1.0 404 ICAP Service not found\r\n\r\n");

            // A non-200 OPTIONS answer throws instead of returning a result.
            Assert.Throws<InvalidOperationException>(() => new Factory().CreateClient(pair).GetOPTIONS(settings));
        }

        [Fact]
        public void OptionsWithADayLongTimeToLiveIsRead()
        {
            var pair = new ScriptedPair("ICAP/1.0 200 OK\r\nISTag: \"tag\"\r\nMethods: REQMOD\r\nOptions-TTL: 86400\r\nEncapsulated: null-body=0\r\n\r\n");

            // 86400 is above short.MaxValue, which is 32767, so the time to live is capped there.
            Assert.Equal(short.MaxValue, new Factory().CreateClient(pair).GetOPTIONS(settings).TimeToLive);
        }
    }
}
