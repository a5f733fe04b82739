// Stand-in for the vendor's subscription and update server (the real one cannot be had).
// HTTP on 127.0.0.1 only, plain-text bodies, the protocol CProtection and CUpdater speak:
//   GET  /subscription?email=...                    -> "-1" (every licence request is refused)
//   POST /register  (first, last, email, password)  -> "-1" (every registration is refused)
//   GET  /version                                   -> the latest version given to the constructor
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace VendorServer
{
    public sealed class CVendorServer : IDisposable
    {
        public const string REFUSED = "-1";

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_latestVersion;
        private Thread m_thread;

        public string Url { get; }

        public CVendorServer(int port, string latestVersion)
        {
            m_latestVersion = latestVersion;
            Url = "http://127.0.0.1:" + port + "/";
            m_listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            m_listener.Start();
            m_thread = new Thread(Serve) { IsBackground = true, Name = "VendorServer" };
            m_thread.Start();
        }

        public void Dispose()
        {
            try { m_listener.Close(); } catch { }
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch
                {
                    return;    // closed
                }
                try
                {
                    Answer(context);
                }
                catch
                {
                    // the client went away; keep serving
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string method = context.Request.HttpMethod;
            string body = null;
            if (path == "subscription" && method == "GET" || path == "register" && method == "POST")
                body = REFUSED;
            else if (path == "version" && method == "GET")
                body = m_latestVersion;

            HttpListenerResponse response = context.Response;
            response.StatusCode = body == null ? 404 : 200;
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
