/*
 * Gathers diagnostic support data into a working folder and packs it into a zip archive. The
 * Collect methods copy single files, wildcard matches or whole folder trees into a target folder,
 * optionally limited by file age, and send each step to an IManagedProgressReporter. SystemInfo,
 * Registry and the event log methods run Windows tools or export logs into a given path, and
 * CompressFolder then zips the gathered folder. GenerateManifest turns a Paths value (Server plus
 * Sites) into a commented manifest text, and GenerateDefaultPath proposes where the zip goes. Many
 * operations signal failure by returning false or an empty string, or by skipping the file, rather
 * than throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml.XPath;
using System.Xml;
using System.Collections.Generic;


namespace Telemetry.SupportData
{
    /// <summary>
    /// Order on the members makes each serialized site write name before files, which is the layout
    /// GenerateManifest places under "sites".
    /// </summary>
    [DataContract]
    public class Site
    {
        [DataMember(Order = 1)]
        public readonly string name;
        [DataMember(Order = 2)]
        public readonly List<string> files;

        public Site(string name, List<string> files)
        {
            this.name = name;
            this.files = files;
        }
    }

    /// <summary>
    /// Holds two file paths that GenerateManifest writes, with backslashes escaped, as the two
    /// entries of the manifest's server files array.
    /// </summary>
    public class Server
    {
        public readonly string cfg;
        public readonly string stat;

        public Server(string cfg, string stat)
        {
            this.cfg = cfg;
            this.stat = stat;
        }
    }
    /// <summary>
    /// GenerateManifest serializes only the inner list, so the manifest's "sites" value is a bare
    /// JSON array, not an object wrapping it.
    /// </summary>
    [DataContract]
    public class Sites
    {
        [DataMember]
        public readonly List<Site> sites;

        public Sites(List<Site> sites)
        {
            this.sites = sites;

        }
    }


    /// <summary>
    /// Bundles the server and site paths as the single input to GenerateManifest.
    /// </summary>
    public class Paths
    {
        public readonly Server server;
        public readonly Sites sites;

        public Paths(Server server, Sites sites)
        {
            this.server = server;
            this.sites = sites;
        }
    }

    public class TelemetryUtils
    {
        /// <summary>
        /// Sums file lengths recursively through every subdirectory. Unreadable folders are not
        /// caught, so an access error ends the whole call with an exception.
        /// </summary>
        public static long DirSize(string folder)
        {
            DirectoryInfo d = new DirectoryInfo(folder);
            long i = 0;
            // Add file sizes.

            FileInfo[] fis = d.GetFiles();
            foreach (FileInfo fi in fis)
            {
                i += fi.Length;
            }
            // Add subdirectory sizes.
            DirectoryInfo[] dis = d.GetDirectories();
            foreach (DirectoryInfo di in dis)
            {
                i += DirSize(di.FullName);
            }

            return i;
        }

        public String CompressFolder(string sourceFolder, string zipfile, IManagedProgressReporter progress)
        {
            try
            {
                // ZipFile.Open in Create mode fails if the target already exists, so any earlier
                // archive is removed first.
                File.Delete(zipfile);
                ZipFileWithProgress.CreateFromDirectory(sourceFolder, zipfile, new BasicProgress<double>((double p) =>
                {
                    // p is the fraction of all source bytes copied so far, so 0.5 prints as 50.00
                    // % (layout follows the current culture).
                    progress.ReportProgress(string.Format("Compressing support data file. {0:P2} done.", p));
                }));
                return Path.GetFileName(zipfile);
            }
            catch (Exception)
            {
                // The partial archive is removed so that an empty return value never leaves a
                // half-written zip behind.
                File.Delete(zipfile);
                return "";
            }
        }

        public bool CollectPath(string from, string to, IManagedProgressReporter progress)
        {
            if (Directory.Exists(from))
            {
                // 365 * 100 days means roughly a century, so age filtering in CollectFolder keeps
                // practically every file.
                return CollectFolder(from, to, 365 * 100, progress);
            }
            else
            {
                DirectoryInfo targetDir = Directory.CreateDirectory(to);
                try
                {
                    string fileName = Path.GetFileName(from);
                    string folder = from.Substring(0, from.Length - fileName.Length);

                    string[] files = Directory.GetFiles(folder, fileName);
                    foreach (string file in files)
                    {
                        string newpath = Path.Combine(to, Path.GetFileName(file));
                        try
                        {
                            progress.ReportProgress("Copying file: " + file);
                            // File.Copy does not overwrite, so a name already present in the
                            // target throws and that file is skipped.
                            File.Copy(file, newpath);
                        }
                        catch { }
                    }
                }
                catch { }
                // Returns true even when nothing matched or every copy failed.
                return true;
            }
        }

        /// <summary>
        /// Copies only the top level of sourceFolder. A missing source counts as success.
        /// </summary>
        public bool CollectFiles(string sourceFolder, string targetFolder, string mask, int days, IManagedProgressReporter progress)
        {
            if (!Directory.Exists(sourceFolder))
            {
                return true;
            }
            DirectoryInfo targetDir = Directory.CreateDirectory(targetFolder);
            DirectoryInfo sourceDir = new DirectoryInfo(sourceFolder);
            try
            {
                FileInfo[] fis = sourceDir.GetFiles(mask);
                foreach (FileInfo fi in fis)
                {
                    DateTime creationDate = fi.CreationTime;
                    DateTime now = DateTime.Now;
                    TimeSpan diff = now - creationDate;
                    // TimeSpan.Days truncates, so with days = 1 a file created 1 day 23 hours ago
                    // (Days = 1) is still copied. A creation time in the future gives a negative
                    // value and is always copied.
                    int diffDays = diff.Days;
                    if (diffDays <= days)
                    {
                        string newpath = Path.Combine(targetFolder, fi.Name);
                        try
                        {
                            progress.ReportProgress("Copying file: " + fi.FullName);
                            fi.CopyTo(newpath);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Mirrors the tree under sourceFolder into targetFolder, applying the same creation-age
        /// filter as CollectFiles to the files at each level.
        /// </summary>
        public bool CollectFolder(string sourceFolder, string targetFolder, int days, IManagedProgressReporter progress)
        {
            if (!Directory.Exists(sourceFolder))
            {
                return true;
            }
            DirectoryInfo targetDir = Directory.CreateDirectory(targetFolder);
            progress.ReportProgress("Collecting folder: " + sourceFolder);
            try
            {
                string[] files = Directory.GetFiles(sourceFolder, "*");
                foreach (string file in files)
                {
                    DateTime creationDate = File.GetCreationTime(file);
                    DateTime now = DateTime.Now;
                    TimeSpan diff = now - creationDate;
                    int diffDays = diff.Days;
                    if (diffDays <= days)
                    {
                        string newpath = Path.Combine(targetFolder, Path.GetFileName(file));
                        try
                        {
                            progress.ReportProgress("Copying file: " + file);
                            File.Copy(file, newpath);
                        }
                        catch { }
                    }
                }
            }
            catch { }
            // Subfolders are walked in their own try, so a failure listing files still lets
            // recursion continue, and the reverse.
            try
            {
                String[] subdirs = Directory.GetDirectories(sourceFolder);
                foreach (String subdir in subdirs)
                {
                    string dirName = Path.GetFileName(subdir);
                    string sub = Path.Combine(sourceFolder, dirName);
                    string subTargetFolder = Path.Combine(targetFolder, dirName);
                    // Each level creates its target folder itself, so empty source folders also
                    // appear in the copy.
                    CollectFolder(sub, subTargetFolder, days, progress);
                }
            }
            catch { }
            return true;
        }

        public String GenerateManifest(Paths paths)
        {
            // Doubled braces are String.Format escapes for literal braces. {0} and {1} fill the
            // server file strings and {2} takes the raw serialized site array. The // lines are
            // not standard JSON, so whatever reads this text must accept comments.
            string template = "{{\r\n" +
"//Anonymous statistical data to help our product team improve the EFT platform\r\n" +
"// You can add or remove items by editing this file\r\n" +
"// If the item is not present or commented out it will not be gathered\r\n" +
"\r\n" +
"//Collect server and sites configuration\r\n" +
"\"server\": {{\r\n" +
"  \"files\": [\r\n" +
"    \"{0}\",\r\n" +
"    \"{1}\"\r\n" +
"  ]\r\n" +
"}},\r\n" +
"\r\n" +
"\"sites\": {2},\r\n" +
"\r\n" +
"//Collect system info using msinfo32.exe\r\n" +
"\"systemInfo\": true,\r\n" +
"\r\n" +
"//Collect system and application event logs produced by EFT\r\n" +
"\"eventLogs\": true,\r\n" +
"\r\n" +
"//Collect contents of the registry key HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\CaldaVel Inc.\r\n" +
"\"eftRegistry\": true,\r\n" +
"\r\n" +
"//Collect EFT logs for the last 1 day. Change the number to collect more logs\r\n" +
"\"logDays\": 1,\r\n" +
"\r\n" +
"// Collect crash dumps from Windows Error Reporting\r\n" +
"\"crashDumps\": \"C:/ProgramData/Microsoft/Windows/WER/ReportQueue/\",\r\n" +
"\r\n" +
"//Add any additional files or folders\r\n" +
"\"additionalFiles\":[\r\n" +
"//  \"C:/temp/additional file.txt\",\r\n" +
"//  \"C:/temp/additional folder/*\"\r\n" +
"]\r\n" +
"\r\n" +
"}}\r\n";
            using (Stream stream = new MemoryStream())
            {
                // Indented output with a two-space indent gives readable site entries. The true
                // argument leaves the stream open for reading back.
                using (XmlDictionaryWriter jsonWriter = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, true, true, "  "))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<Site>));

                    ser.WriteObject(jsonWriter, paths.sites.sites);
                    jsonWriter.Flush();
                    // The writer left the stream at its end, so it is rewound before reading the
                    // JSON text.
                    stream.Position = 0;
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        string sites = sr.ReadToEnd();
                        // Paths are placed inside JSON string literals, so each backslash is
                        // doubled. For example, C:\a\b.cfg becomes C:\\a\\b.cfg.
                        string cfg = paths.server.cfg.Replace(@"\", @"\\");
                        string stat = paths.server.stat.Replace(@"\", @"\\");
                        string manifestJson = String.Format(template, cfg, stat, sites);
                        return manifestJson;
                    }
                }
            }
        }

        public string GenerateDefaultPath(string computerName)
        {
            // Takes the root of the drive holding the system folder. For example,
            // C:\Windows\system32 gives C:\, so the archive lands directly under that drive root.
            var driveRoot = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            String result = String.Format(@"{0}EFT_{1}.zip", driveRoot, computerName);
            return result;
        }

        public void Gather()
        {

        }

        public bool SystemInfo(string path)
        {
            try
            {
                using (Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = @"msinfo32.exe";
                    // Removing double quotes keeps the whole path inside a single quoted /report
                    // argument.
                    p.StartInfo.Arguments = @"/report """ + (path ?? "").Replace("\"", "") + @"""";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    // Success means only that the tool started and exited. Its exit code is not
                    // checked.
                    p.WaitForExit();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Registry(string path)
        {
            try
            {
                using (Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = @"regedit.exe";
                    // Exports one fixed registry key to the given file, with quotes removed from
                    // the path as in SystemInfo.
                    p.StartInfo.Arguments = @"/e """ + (path ?? "").Replace("\"", "") + @""" ""HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\CaldaVel Inc.""";
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    p.WaitForExit();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public String SystemEventLog(string path)
        {
            return EventLog(path, "System");
        }

        public String ApplicationEventLog(string path)
        {
            return EventLog(path, "Application");
        }
        private String EventLog(string path, String logName)
        {
            try
            {
                // Structured query that keeps only events from the two named providers. The same
                // log name fills both Path attributes.
                string xPath = String.Format("\r\n" +
"<QueryList>\r\n" +
"<Query Id = \"0\" Path = \"{0}\">\r\n" +
"<Select Path = \"{1}\"> *[System[Provider[@Name = 'EFT Server Enterprise' or @Name = 'EFT Server']]] </Select>\r\n" +
"</Query>\r\n" +
"</QueryList>",
                    logName, logName);

                EventLogSession logSession = new EventLogSession();
                // The file name joins log name, machine name and a UTC timestamp to the second,
                // for example System_HOST_20240101120000.evtx, so repeated exports rarely collide.
                string evtPath = String.Format(@"{0}/{1}_{2}_{3}.evtx", path, logName, Environment.MachineName, DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

                // The true argument tolerates query errors instead of failing. Messages are also
                // exported for the current culture so the file can be read on another machine.
                logSession.ExportLogAndMessages(logName, PathType.LogName, xPath, evtPath, true,
                  System.Globalization.CultureInfo.CurrentCulture);
                logSession.Dispose();
                return evtPath;
            }
            catch (Exception)
            {
                // An empty string tells the caller that no file was written.
                return "";
            }
        }


    }

    /// <summary>
    /// The sink that every Collect and compression step sends human-readable status text to.
    /// </summary>
    public interface IManagedProgressReporter
    {
        /// <summary>
        /// The status we would like to tell the user
        /// </summary>
        /// <param name="status"></param>
        void ReportProgress(string status);
    }



}
