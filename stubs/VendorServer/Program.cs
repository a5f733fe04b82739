// Stand-in for the vendor's subscription and update server: command-line host of CVendorServer.
// Usage: dotnet run --project stubs/VendorServer -- <port> <latestVersion>
using System;
using System.Threading;

namespace VendorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            Version version;
            if (args.Length != 2 || !int.TryParse(args[0], out port) || port < 1 || port > 65535 || !Version.TryParse(args[1], out version))
            {
                Console.Error.WriteLine("usage: VendorServer <port> <latestVersion>   e.g. VendorServer 5099 9.9.9.9");
                return 1;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

            using (var server = new CVendorServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Vendor server stand-in on {0} (latest version {1}; every licence request refused). Ctrl+C stops it.", server.Url, args[1]);
                stop.WaitOne();
            }
            return 0;
        }
    }
}
