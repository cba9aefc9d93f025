/*
 * Tests TelemetryUtils and the ServerHost collect command against a temp tree. The tree holds
 * src/a.txt, src/b.log and src/sub/c.log and is rebuilt for each test. Progress messages from the
 * native reporter are collected in _statuses so tests can check them. Files lists a folder's files
 * recursively as sorted paths relative to it, and Dispose deletes the temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ServerHost;
using Telemetry.SupportData;
using Xunit;

namespace Telemetry.Tests
{
    /// <summary>
    /// Each job runs through a native reporter wrapped in Telemetry.c.Progress, as the server joins them.
    /// </summary>
    public class TelemetryUtilsTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("telemetry").FullName;
        private readonly List<string> _statuses = new List<string>();
        private readonly IManagedProgressReporter _progress;
        private readonly TelemetryUtils _utils = new TelemetryUtils();

        public unsafe TelemetryUtilsTests()
        {
            // The native reporter calls _statuses.Add for each status message.
            _progress = new Telemetry.c.Progress(NativeServer.CreateReporter(_statuses.Add));
            Directory.CreateDirectory(Path.Combine(_dir, "src", "sub"));
            File.WriteAllText(Path.Combine(_dir, "src", "a.txt"), "aaaa");
            File.WriteAllText(Path.Combine(_dir, "src", "b.log"), "bb");
            File.WriteAllText(Path.Combine(_dir, "src", "sub", "c.log"), "cccccc");
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string[] Files(string folder)
        {
            return Directory.GetFiles(Path.Combine(_dir, folder), "*", SearchOption.AllDirectories)
                .Select(f => Path.GetRelativePath(Path.Combine(_dir, folder), f)).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void CollectPath_CopiesFolderTree()
        {
            // A folder source is copied with its subfolder.
            Assert.True(_utils.CollectPath(Path.Combine(_dir, "src"), Path.Combine(_dir, "out"), _progress));
            Assert.Equal(new[] { "a.txt", "b.log", Path.Combine("sub", "c.log") }, Files("out"));
            Assert.Contains("Copying file: " + Path.Combine(_dir, "src", "sub", "c.log"), _statuses);
        }

        [Fact]
        public void CollectPath_CopiesFilesMatchingMask()
        {
            // With a mask only the top folder is matched, so sub/c.log is not copied.
            Assert.True(_utils.CollectPath(Path.Combine(_dir, "src", "*.log"), Path.Combine(_dir, "out"), _progress));
            Assert.Equal(new[] { "b.log" }, Files("out"));
        }

        [Fact]
        public void ServerHostCollect_MaskWithDaysCopiesRecentMatchingFilesOnly()
        {
            // Set three days back and collected with a one-day argument, old.log must be left out
            // while b.log is copied.
            string old = Path.Combine(_dir, "src", "old.log");
            File.WriteAllText(old, "old");
            File.SetCreationTime(old, DateTime.Now.AddDays(-3));
            // The arguments are the command, source mask, destination and day count; 0 is the
            // success exit code.
            Assert.Equal(0, Program.Main(new[] { "collect", Path.Combine(_dir, "src", "*.log"), Path.Combine(_dir, "out"), "1" }));
            Assert.Equal(new[] { "b.log" }, Files("out"));
        }

        /// <summary>The folder as it is and with a trailing separator.</summary>
        [Theory]
        [InlineData("")]
        [InlineData("/")]
        public void CompressFolder_ReportsProgressToFullAndKeepsRelativeEntries(string pSuffix)
        {
            string zip = Path.Combine(_dir, "s.zip");
            // The return value is the archive's file name, and a trailing separator must not
            // change it.
            Assert.Equal("s.zip", _utils.CompressFolder(Path.Combine(_dir, "src") + pSuffix, zip, _progress));
            // P2 of 1.0 gives the final "100.00 %" style status as the last message.
            Assert.Equal(string.Format("Compressing support data file. {0:P2} done.", 1.0), _statuses.Last());
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Entry names are relative to the source folder and use forward slashes.
                Assert.Equal(new[] { "a.txt", "b.log", "sub/c.log" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));
                Assert.Equal("cccccc", new StreamReader(archive.GetEntry("sub/c.log").Open()).ReadToEnd());
            }
        }

        [Fact]
        public void CompressFolder_FailingMidwayReturnsEmptyAndLeavesNoArchive()
        {
            // A dangling link is listed but cannot be read, so the archive is already begun when it fails.
            File.CreateSymbolicLink(Path.Combine(_dir, "src", "z.txt"), Path.Combine(_dir, "missing"));
            string zip = Path.Combine(_dir, "s.zip");
            Assert.Equal("", _utils.CompressFolder(Path.Combine(_dir, "src"), zip, _progress));
            // The partly written archive is removed.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void GenerateManifest_HoldsServerPathsAndSites()
        {
            var sites = new Sites(new List<Site> { new Site("Main", new List<string> { @"C:\Sites\Main\site.cfg" }) });
            string json = _utils.GenerateManifest(new Paths(new Server(@"C:\EFT\server.cfg", "/eft/stat.dat"), sites));
            // Backslashes are escaped in the JSON, and the server's two paths are written in order
            // on indented CRLF lines.
            Assert.Contains("\"C:\\\\EFT\\\\server.cfg\",\r\n    \"/eft/stat.dat\"", json);
            Assert.Contains("\"name\": \"Main\"", json);
            Assert.Contains("\"C:\\\\Sites\\\\Main\\\\site.cfg\"", json);
        }
    }
}
