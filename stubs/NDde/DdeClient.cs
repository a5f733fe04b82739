// Stand-in for the NDde DDE client library (NDde.Client), which no package registry here serves.
// Only the members MT4Quotes calls. Instead of Windows DDE it talks to a local named pipe
// "dde_<service>_<topic>" served by the MT4 terminal stand-in (stubs/MT4Terminal):
// the client sends text lines "ADVISE <item>" / "UNADVISE <item>", the server answers
// with lines "<item> <data>" whenever the item's data changes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace NDde.Client
{
    public class DdeAdviseEventArgs : EventArgs
    {
        public DdeAdviseEventArgs(string item, string text)
        {
            Item = item;
            Text = text;
        }

        public string Item { get; private set; }
        public string Text { get; private set; }
    }

    public class DdeDisconnectedEventArgs : EventArgs
    {
    }

    public class DdeClient
    {
        private const int CONNECT_TIMEOUT = 500;

        private readonly string m_pipeName;
        private NamedPipeClientStream m_pipe;
        private StreamWriter m_writer;
        private readonly object m_sync = new object();

        public event EventHandler<DdeAdviseEventArgs> Advise;
        public event EventHandler<DdeDisconnectedEventArgs> Disconnected;

        public DdeClient(string service, string topic)
        {
            m_pipeName = string.Format("dde_{0}_{1}", service, topic);
        }

        public bool IsConnected
        {
            get { return m_pipe != null && m_pipe.IsConnected; }
        }

        public void Connect()
        {
            var pipe = new NamedPipeClientStream(".", m_pipeName, PipeDirection.InOut);
            try
            {
                pipe.Connect(CONNECT_TIMEOUT);
            }
            catch (Exception ex)
            {
                pipe.Dispose();
                // A failed connect is reported as InvalidOperationException here, where NDde
                // throws its own DdeException.
                throw new InvalidOperationException("The client failed to connect to the DDE server " + m_pipeName + ".", ex);
            }

            m_pipe = pipe;
            m_writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new Thread(() => ReadLoop(pipe)) { IsBackground = true, Name = "DdeClient " + m_pipeName };
            reader.Start();
        }

        public void Disconnect()
        {
            if (Close())
                OnDisconnected();
        }

        public void StartAdvise(string item, int format, bool hot, int timeout)
        {
            // format, hot and timeout are ignored: the request is only written to the pipe and
            // nothing waits for the server to accept the item, unlike NDde, which starts the
            // advise loop in the DDE conversation within the timeout.
            Send("ADVISE " + item);
        }

        public void StopAdvise(string item, int timeout)
        {
            Send("UNADVISE " + item);
        }

        private void Send(string line)
        {
            lock (m_sync)
            {
                if (!IsConnected)
                    throw new InvalidOperationException("The client is not connected.");
                m_writer.WriteLine(line);
            }
        }

        private void ReadLoop(NamedPipeClientStream pipe)
        {
            try
            {
                var reader = new StreamReader(pipe, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int space = line.IndexOf(' ');
                    if (space <= 0)
                        continue;
                    try
                    {
                        Advise?.Invoke(this, new DdeAdviseEventArgs(line.Substring(0, space), line.Substring(space + 1)));
                    }
                    catch
                    {
                        // a handler failing on one advise must not end the conversation
                    }
                }
            }
            catch (Exception)
            {
                // the pipe was closed
            }

            // the server ended the conversation
            if (ReferenceEquals(pipe, m_pipe) && Close())
                OnDisconnected();
        }

        private bool Close()
        {
            lock (m_sync)
            {
                if (m_pipe == null)
                    return false;
                m_pipe.Dispose();
                m_pipe = null;
                m_writer = null;
                return true;
            }
        }

        private void OnDisconnected()
        {
            Disconnected?.Invoke(this, new DdeDisconnectedEventArgs());
        }
    }
}
