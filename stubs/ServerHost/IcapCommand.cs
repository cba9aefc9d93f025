// Part of the stand-in for the native file-transfer server (see Program.cs): the "icap" command
// has a file scanned by an ICAP server through the 008 client, the way the server does it: it
// asks the ICAP server's OPTIONS first and scans with the preview size and X-headers it offers.
using System;
using TELSALIA.ICAP.Client;

namespace ServerHost
{
    public static class IcapCommand
    {
        /// <summary>
        /// icap &lt;host&gt; &lt;port&gt; &lt;service&gt; &lt;file&gt; [options|reqmod|respmod]
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: ServerHost icap <host> <port> <service> <file> [options|reqmod|respmod]");
                return 2;
            }
            string mode = args.Length > 4 ? args[4].ToLowerInvariant() : "reqmod";
            IFactory factory = new Factory();
            IICAPClient client = factory.CreateClient();
            IICAPSettings settings = factory.CreateSettings();
            settings.Server = args[0];
            settings.Port = int.Parse(args[1]);
            settings.Path = "/" + args[2].TrimStart('/');
            settings.Method = mode == "respmod" ? "RESPMOD" : "REQMOD";
            settings.AllowMultipleMethodsForOneURI = true;
            try
            {
                IICAPResponseOnOPTIONS options = client.GetOPTIONS(settings);
                Console.WriteLine("Preview: {0} ({1} bytes), Options-TTL: {2}, X-Include: {3}",
                    options.PreviewEnabled, options.PreviewSizeInBytes, options.TimeToLive, options.XIncludeHeaders);
                if (mode == "options")
                {
                    return 0;
                }

                settings.Preview = options.PreviewEnabled;
                settings.PreviewSizeInBytes = options.PreviewSizeInBytes;
                client.FilterSettingsByXInclude(settings, options.XIncludeHeaders ?? "");
                IICAPResponse response = client.CheckFile(args[3], settings);
                Console.WriteLine(response.ICAPResponseLine);
                Console.WriteLine("ISTag: {0}", response.ICAPResponseHeaders["ISTag"] == null ? "(none)" : response.ISTag);
                Console.WriteLine("ResolutionID: {0}", response.ResolutionID);
                Console.WriteLine("HasConnectivityError: {0}, HasHTTPError: {1}", response.HasConnectivityError, response.HasHTTPError);
                Console.WriteLine("Body returned: {0} bytes", response.ResponseBodyStream == null ? 0 : response.ResponseBodyStream.Length);
                return response.HasConnectivityError ? 1 : 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }
        }
    }
}
