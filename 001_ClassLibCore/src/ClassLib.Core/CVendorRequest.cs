using System;
using System.IO;
using System.Net;
using System.Text;

namespace ClassLib.Core
{
    /// <summary>
    /// Plain-text HTTP requests to the vendor's subscription and update server (used by CProtection and CUpdater).
    /// Protocol (bodies are plain text):
    ///   GET  {base}subscription?email={e-mail}                                   -> days left (0 expired, -1 refused)
    ///   POST {base}register  form: first, last, email, password (url-encoded)     -> days granted (-1 e-mail refused)
    ///   GET  {base}version                                                        -> latest version, "1.2.3.4"
    /// </summary>
    internal static class CVendorRequest
    {
        // the setting: the server's address, read at each request
        public const string URL_VARIABLE = "MT4EM_VENDOR_URL";
        /// <summary>
        /// Used whenever the setting is missing, blank or not an absolute http or https address. It
        /// must end with '/', because the request paths are appended directly.
        /// </summary>
        public const string DEFAULT_URL = "https://www.subscriptions.example/";
        /// <summary>
        /// Applies both to getting the response and to each read or write of a body. A timeout
        /// surfaces as a WebException without a Response, which the callers report as -2.
        /// </summary>
        private const int TIMEOUT_MS = 15000;

        // the server's address ending with '/'; a setting that is not an http(s) address is ignored
        public static string BaseUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable(URL_VARIABLE);
                Uri uri;
                if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                    return DEFAULT_URL;
                url = uri.AbsoluteUri;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        // GET when form is null, otherwise POST of the url-encoded form; the reply's text, trimmed.
        // Throws WebException when the server cannot be reached or answers with an error status.
        public static string Send(string path, string form)
        {
            // The path carries its own query string, which the caller has already escaped with
            // Encode.
            var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
            request.Timeout = TIMEOUT_MS;
            request.ReadWriteTimeout = TIMEOUT_MS;
            if (form != null)
            {
                byte[] body = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The length is in UTF-8 bytes, not characters.
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            // Error statuses such as 404 or 500 also throw WebException here, with Response set.
            // The callers use this to tell a refusal from no answer.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                // Trimmed, so a trailing newline from the server does not break the int or Version
                // parsing in the callers.
                return reader.ReadToEnd().Trim();
            }
        }

        public static string Encode(string value)
        {
            // A null value becomes an empty value instead of an exception. Everything outside the
            // unreserved characters is escaped, so "a b&c" becomes "a%20b%26c".
            return Uri.EscapeDataString(value ?? "");
        }
    }
}
