/*
 * Starts an ICAP server for a test class. The fixture picks a free loopback port, then writes a
 * config that places the pid file, command socket, temp files and logs in a fresh temp folder. It
 * starts the server and polls until the port accepts a TCP connection. Tests read Folder and Port,
 * and Dispose kills the process tree and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TELSALIA.ICAP.Client.Tests
{
    /// <summary>
    /// Debian's c-icap with its echo service on a free 127.0.0.1 port, configured in a temp
    /// folder and stopped by its process id.
    /// </summary>
    public sealed class CIcapFixture : IDisposable
    {
        private readonly Process process;

        public string Folder { get; } = Directory.CreateTempSubdirectory("c-icap-").FullName;

        public int Port { get; }

        public CIcapFixture()
        {
            // Port 0 lets the OS pick a free port, which is read and released so the server can
            // bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Looks in each /usr/lib subfolder for a c_icap folder holding the echo module; First
            // throws if there is none.
            string modules = Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "c_icap"))
                .First(d => File.Exists(Path.Combine(d, "srv_echo.so")));
            string conf = Path.Combine(Folder, "c-icap.conf");
            File.WriteAllText(conf, string.Join("\n",
                "PidFile " + Folder + "/c-icap.pid", "CommandsSocket " + Folder + "/c-icap.ctl",
                "Timeout 30", "StartServers 1", "MaxServers 1", "MinSpareThreads 2", "MaxSpareThreads 4",
                "ThreadsPerChild 4", "Port 127.0.0.1:" + Port, "TmpDir " + Folder, "DebugLevel 1",
                "ModulesDir " + modules, "ServicesDir " + modules,
                "TemplateDir /usr/share/c_icap/templates/", "LoadMagicFile /etc/c-icap/c-icap.magic",
                "ServerLog " + Folder + "/server.log", "AccessLog " + Folder + "/access.log",
                "Service echo srv_echo.so", ""));

            process = Process.Start("c-icap", new[] { "-N", "-f", conf });
            // Up to 101 connection attempts 100 ms apart; once they are used up or the process has
            // exited, the exception escapes and the fixture fails.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port)) { }
                    return;
                }
                catch (SocketException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Killing with true also ends any child processes before the folder is removed.
            process.Kill(true);
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
