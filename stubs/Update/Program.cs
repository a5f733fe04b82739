// Stand-in for Update.exe, the vendor's updater (not in the tree), which MainWindow.CheckForUpdate starts when
// the vendor's server offers a newer version. It asks that server (MT4EM_VENDOR_URL, as CUpdater does) for the
// version on offer, prints it and exits: downloading and installing it is the vendor's updater's work.
using System;
using System.Net.Http;

namespace Update
{
    public static class Program
    {
        private const string URL_VARIABLE = "MT4EM_VENDOR_URL";

        public static int Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable(URL_VARIABLE);
            if (string.IsNullOrWhiteSpace(url))
            {
                Console.Error.WriteLine("Update: the setting {0} (the vendor server's address) is not set.", URL_VARIABLE);
                return 1;
            }

            string version;
            try
            {
                using (var client = new HttpClient())
                {
                    version = client.GetStringAsync(url.Trim().TrimEnd('/') + "/version").GetAwaiter().GetResult().Trim();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Update: the vendor's server did not answer: {0}", ex.Message);
                return 1;
            }
            Console.WriteLine("Version on offer: {0}", version);
            Console.WriteLine("Installing it is the vendor's updater's work; this stand-in installs nothing.");
            return 0;
        }
    }
}
