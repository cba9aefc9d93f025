// Stand-in for the native file-transfer server that loads 001, 003, 006, 007 and 008 (the real
// server is native code and not part of this repository). It does the server's part and no more:
// it builds the native reporter and variable store (NativeServer), wraps them in
// Telemetry.c.Progress and PowerShell.ContextVariablesWrapper, and calls the jobs named on the
// command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PowerShellRunner;
using Telemetry.SupportData;

namespace ServerHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "collect": return Collect(rest);
                case "zip": return Zip(rest);
                case "manifest": return Manifest(rest);
                case "sysinfo": return Print("SystemInfo", new TelemetryUtils().SystemInfo(rest[0]));
                case "registry": return Print("Registry", new TelemetryUtils().Registry(rest[0]));
                case "eventlogs": return EventLogs(rest);
                case "script": return Script(rest);
                case "icap": return IcapCommand.Run(rest);
                default:
                    Console.Error.WriteLine("usage: ServerHost collect <source> <target> [days] | zip <folder> [zipfile]"
                        + " | manifest <cfg> <stat> <site>=<file>[,<file>...] ... | sysinfo <file> | registry <file>"
                        + " | eventlogs <folder> | script <file.ps1> [name=value ...]");
                    return 2;
            }
        }

        /// <summary>
        /// The native reporter wrapped as the server hands it to TelemetryUtils: each status is printed.
        /// </summary>
        private static unsafe IManagedProgressReporter ConsoleProgress()
        {
            return new Telemetry.c.Progress(NativeServer.CreateReporter(Console.WriteLine));
        }

        private static int Print(string job, object result)
        {
            Console.WriteLine("{0}: {1}", job, result is string s ? "\"" + s + "\"" : result);
            return 0;
        }

        private static int Collect(string[] args)
        {
            var utils = new TelemetryUtils();
            if (args.Length > 2 && !Directory.Exists(args[0]))
            {
                // A file mask, split into folder and mask as CollectPath does.
                string mask = Path.GetFileName(args[0]);
                return Print("CollectFiles", utils.CollectFiles(args[0].Substring(0, args[0].Length - mask.Length), args[1], mask,
                    int.Parse(args[2]), ConsoleProgress()));
            }
            if (args.Length > 2)
            {
                return Print("CollectFolder", utils.CollectFolder(args[0], args[1], int.Parse(args[2]), ConsoleProgress()));
            }
            return Print("CollectPath", utils.CollectPath(args[0], args[1], ConsoleProgress()));
        }

        private static int Zip(string[] args)
        {
            var utils = new TelemetryUtils();
            string zipfile = args.Length > 1 ? args[1] : utils.GenerateDefaultPath(Environment.MachineName);
            string name = utils.CompressFolder(args[0], zipfile, ConsoleProgress());
            Print("CompressFolder", name);
            if (args.Length == 1)
            {
                Console.WriteLine("Archive: " + zipfile);
            }
            return name.Length == 0 ? 1 : 0;
        }

        private static int Manifest(string[] args)
        {
            var sites = args.Skip(2).Select(a => a.Split('=', 2))
                .Select(a => new Site(a[0], a[1].Split(',').ToList())).ToList();
            Console.WriteLine(new TelemetryUtils().GenerateManifest(new Paths(new Server(args[0], args[1]), new Sites(sites))));
            return 0;
        }

        private static int EventLogs(string[] args)
        {
            var utils = new TelemetryUtils();
            Print("SystemEventLog", utils.SystemEventLog(args[0]));
            return Print("ApplicationEventLog", utils.ApplicationEventLog(args[0]));
        }

        private static unsafe int Script(string[] args)
        {
            var store = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(a => a[0], a => a[1]);
            var variables = new PowerShell.ContextVariablesWrapper(NativeServer.CreateVariables(store));
            var runner = new Runner();
            try
            {
                runner.RunScript(File.ReadAllText(args[0]), variables, TimeSpan.FromMinutes(1), new ConsoleLogWriter());
            }
            catch (PowerShellException e)
            {
                Console.WriteLine("PowerShellException: " + e.Message);
                return 1;
            }
            finally
            {
                runner.Close();
                foreach (var pair in store)
                {
                    Console.WriteLine("{0}={1}", pair.Key, pair.Value);
                }
            }
            return 0;
        }

        /// <summary>
        /// The server's log as a console: one line per message, prefixed with its stream.
        /// </summary>
        private class ConsoleLogWriter : ILogWriter
        {
            public void Debug(string msg) { Console.WriteLine("DEBUG: " + msg); }
            public void Error(string msg) { Console.WriteLine("ERROR: " + msg); }
            public void Info(string msg) { Console.WriteLine("INFO: " + msg); }
            public void Verbose(string msg) { Console.WriteLine("VERBOSE: " + msg); }
            public void Warning(string msg) { Console.WriteLine("WARNING: " + msg); }
            public void Exception(string msg) { Console.WriteLine("EXCEPTION: " + msg); }
        }
    }
}
