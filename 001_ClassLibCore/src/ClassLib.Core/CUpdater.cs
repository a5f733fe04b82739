using System;
using System.Net;
using System.Reflection;

namespace ClassLib.Core
{
    /// <summary>
    /// Asks the vendor's server (CVendorRequest.BaseUrl) whether a newer version of the program is out.
    /// </summary>
    public class CUpdater
    {
        public CUpdater()
        {
        }

        // true only when the server's latest version is newer than the running program's
        public bool CheckForUpdate()
        {
            string reply;
            try
            {
                reply = CVendorRequest.Send("version", null);
            }
            catch (WebException)
            {
                return false;
            }

            Version latest;
            // A reply such as "v1.2", a single number like "3", or an HTML page fails to parse and
            // counts as no update.
            if (!Version.TryParse(reply, out latest))
                return false;
            // GetEntryAssembly is null when the code is started from unmanaged code. In that case
            // this library's own version is compared instead.
            Assembly program = Assembly.GetEntryAssembly() ?? typeof(CUpdater).Assembly;
            return Full(latest) > Full(program.GetName().Version);
        }

        // missing parts count as 0, so that 1.2 equals 1.2.0.0
        private static Version Full(Version v)
        {
            // Version keeps absent parts as -1. Without this, a server reply of "1.2" would
            // compare as older than a running 1.2.0.0.
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }
    }
}
