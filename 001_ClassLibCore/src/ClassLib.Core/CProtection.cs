using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace ClassLib.Core
{
    /// <summary>
    /// Subscription check against the vendor's server (address: CVendorRequest.BaseUrl).
    /// The local file subscription.dat holds only the registered e-mail; the days left always come from the server.
    /// </summary>
    public static class CProtection
    {
        public const string SUBSCRIPTION_FILE_NAME = "subscription.dat";

        public static string SubscriptionFile
        {
            get { return CAppSettings.AppDataFolder + SUBSCRIPTION_FILE_NAME; }
        }

        // >0 days left, 0 expired, -1 no subscription file or refused by the server, -2 server unreachable (no answer)
        public static int ValidateClient()
        {
            // A missing or blank file never contacts the server.
            if (!File.Exists(SubscriptionFile))
                return -1;
            // Read outside the try, so an IO error here propagates to the caller instead of
            // becoming -1 or -2.
            string email = File.ReadAllText(SubscriptionFile).Trim();
            if (email.Length == 0)
                return -1;

            try
            {
                // The e-mail is escaped, so characters like '&' or '+' stay inside the value and
                // are not read as query syntax.
                return ToCode(CVendorRequest.Send("subscription?email=" + CVendorRequest.Encode(email), null));
            }
            catch (WebException ex)
            {
                // Only WebException is caught. One without a Response means no HTTP answer came at
                // all, such as a timeout or a refused connection.
                return (ex.Response == null) ? -2 : -1;  // an error status is an answer: refused
            }
        }

        // days granted (>= 0, the e-mail is then stored in subscription.dat), -1 the server refuses the e-mail
        // (or answers with an error), -2 no answer came. A WebException does not propagate, like in ValidateClient.
        public static int Register(string firstName, string lastName, string email, string password)
        {
            // Each field is escaped, so an '&' or '=' inside a password cannot split the form into
            // extra fields.
            string form = "first=" + CVendorRequest.Encode(firstName)
                + "&last=" + CVendorRequest.Encode(lastName)
                + "&email=" + CVendorRequest.Encode(email)
                + "&password=" + CVendorRequest.Encode(password);
            int code;
            try
            {
                code = ToCode(CVendorRequest.Send("register", form));
            }
            catch (WebException ex)
            {
                return (ex.Response == null) ? -2 : -1;
            }

            // Only an accepted e-mail is stored, and 0 days counts as accepted. Any previous file
            // is overwritten, so later ValidateClient calls ask about this e-mail.
            if (code >= 0)
            {
                Directory.CreateDirectory(CAppSettings.AppDataFolder);
                // Trimmed like the value ValidateClient reads back. An error writing the file is
                // not caught here.
                File.WriteAllText(SubscriptionFile, email.Trim());
            }
            return code;
        }

        // the server's reply: days (>= 0), -1 for any refusal (negative number or not a number)
        private static int ToCode(string reply)
        {
            int days;
            // Invariant culture with only a leading sign allowed. Examples: "30" gives 30, "0"
            // gives 0, "-7" gives -1, and "1,000", "abc" or an empty reply give -1.
            if (!int.TryParse(reply, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out days))
                return -1;
            return days < 0 ? -1 : days;
        }
    }
}
