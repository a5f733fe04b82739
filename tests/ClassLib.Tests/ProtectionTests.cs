/*
 * Runs CProtection and CUpdater against a CVendorServer on a free loopback port. The constructor
 * points the process-wide MT4EM_VENDOR_URL at that port. Dispose closes the server if one was
 * started, restores the earlier value and deletes the settings folder. A test starts the server
 * only when it needs one, so the unreachable case finds nothing listening at the URL. Results are
 * numbers: −1 for no subscription or a refusal, −2 for an unreachable server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ClassLib.Core;
using VendorServer;
using Xunit;

namespace ClassLib.Tests
{
    // CProtection and CUpdater against the vendor server stand-in, found through MT4EM_VENDOR_URL
    public class ProtectionTests : IDisposable
    {
        private const string URL_VARIABLE = "MT4EM_VENDOR_URL";

        private readonly TempAppData m_appData = new TempAppData();
        private readonly string m_savedUrl = Environment.GetEnvironmentVariable(URL_VARIABLE);
        /// <summary>
        /// Field initializers run before the constructor body, so the port is known when the URL is
        /// set.
        /// </summary>
        private readonly int m_port = FreePort();
        private CVendorServer m_server;

        public ProtectionTests()
        {
            Environment.SetEnvironmentVariable(URL_VARIABLE, "http://127.0.0.1:" + m_port + "/");
        }

        public void Dispose()
        {
            m_server?.Dispose();
            // Setting null removes the variable, which restores the state when it was not set
            // before.
            Environment.SetEnvironmentVariable(URL_VARIABLE, m_savedUrl);
            m_appData.Dispose();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // vendor server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void StartServer(string latestVersion)
        {
            m_server = new CVendorServer(m_port, latestVersion);
            m_server.Start();
        }

        private static void WriteSubscriptionFile()
        {
            // Plain concatenation works because TempAppData's folder ends with a separator.
            File.WriteAllText(CAppSettings.AppDataFolder + "subscription.dat", "trader@example.com");
        }

        [Fact]
        public void ValidateClientWithoutSubscriptionFileIsInvalid()
        {
            StartServer("1.0.0.0");

            // Even with a server that would answer, no subscription file means invalid.
            Assert.Equal(-1, CProtection.ValidateClient());
        }

        [Fact]
        public void ValidateClientIsRefusedByTheServer()
        {
            StartServer("1.0.0.0");
            WriteSubscriptionFile();

            Assert.Equal(-1, CProtection.ValidateClient());
            // a server that answers with an error status (here a wrong path) refuses too
            Environment.SetEnvironmentVariable(URL_VARIABLE, m_server.Url + "wrong/");
            Assert.Equal(-1, CProtection.ValidateClient());
        }

        [Fact]
        public void ValidateClientWithNoServerIsUnreachable()
        {
            WriteSubscriptionFile();

            // No server was started, so nothing answers on the port.
            Assert.Equal(-2, CProtection.ValidateClient());
        }

        [Fact]
        public void RegisterIsRefusedAndStoresNoFile()
        {
            StartServer("1.0.0.0");

            Assert.Equal(-1, CProtection.Register("Ann", "Trader", "ann@example.com", "secret"));
            Environment.SetEnvironmentVariable(URL_VARIABLE, m_server.Url + "wrong/");
            Assert.Equal(-1, CProtection.Register("Ann", "Trader", "ann@example.com", "secret"));
            // A refused registration must leave no subscription file behind.
            Assert.False(File.Exists(CAppSettings.AppDataFolder + "subscription.dat"));
        }

        [Fact]
        public void UpdateOnlyWhenTheServerOffersANewerVersion()
        {
            Version running = Assembly.GetEntryAssembly().GetName().Version;

            StartServer(new Version(running.Major + 1, 0, 0, 0).ToString());
            Assert.True(new CUpdater().CheckForUpdate());
            // Closing the first server frees the port and prefix for the second one at the same
            // URL.
            m_server.Dispose();

            // Math.Max keeps the major at 0 when running at major 0, since Version throws on a
            // negative part.
            StartServer(new Version(Math.Max(running.Major - 1, 0), 0).ToString());
            Assert.False(new CUpdater().CheckForUpdate());
        }
    }
}
