// Stand-in for the file-transfer server's Workspaces REST API, which cannot be had here: the
// command line that starts it. Arguments: <port or prefix> <settings file> [data folder].
using System;
using System.IO;
using System.Threading;

namespace WorkspacesServer
{
    public static class Program
    {
        public static int Main(string[] pArgs)
        {
            if (pArgs.Length < 2)
            {
                Console.Error.WriteLine("usage: WorkspacesServer.exe <port|http(s)://127.0.0.1:port/> <settings.json> [data folder]");
                return 1;
            }

            string prefix = pArgs[0].StartsWith("http", StringComparison.OrdinalIgnoreCase) ? pArgs[0] : $"http://127.0.0.1:{int.Parse(pArgs[0])}/";
            string dataFolder = pArgs.Length > 2 ? pArgs[2] : Path.Combine(Path.GetTempPath(), "WorkspacesServer");

            using (var server = new Server(prefix, pArgs[1], dataFolder))
            {
                server.Start();
                Console.WriteLine($"Workspaces server listening on {prefix}, files under {dataFolder}");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
