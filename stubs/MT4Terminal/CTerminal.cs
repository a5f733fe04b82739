// Stand-in for the MetaTrader 4 terminal running the bridge's MQL script: serves the script's
// named pipe "mt321" (one request frame, one reply frame per connection) and the terminal's
// DDE "QUOTE" topic as the pipe "dde_MT4_QUOTE" that stubs/NDde talks to.
// Written from the bridge's callers, not a copy of MetaQuotes' code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using ClassLib.MT4Bridge;

namespace MT4Terminal
{
    public class CTerminal : IDisposable
    {
        internal const string PIPE_NAME = "mt321";
        internal const string DDE_PIPE_NAME = "dde_MT4_QUOTE";

        private const int LISTENERS = 2;
        private const int TICK_MS = 500;

        private readonly bool m_movePrices;
        private readonly CSimAccount m_account = new CSimAccount();
        private readonly CancellationTokenSource m_stop = new CancellationTokenSource();
        private readonly List<Thread> m_threads = new List<Thread>();
        private readonly List<CDdeSession> m_sessions = new List<CDdeSession>();
        private readonly Random m_random = new Random();
        private Timer m_timer;
        private bool m_disposed;

        public CTerminal(bool movePrices)
        {
            m_movePrices = movePrices;
        }

        public double Balance
        {
            get { return m_account.Balance; }
        }

        internal string[] SymbolNames
        {
            get { return m_account.SymbolNames; }
        }

        public void Start()
        {
            for (int i = 0; i < LISTENERS; i++)
            {
                // each request on its own thread: the listener opens its next instance before the request is served
                StartListener(PIPE_NAME, pipe => new Thread(() => ServeRequest(pipe)) { IsBackground = true, Name = "MT4Terminal request" }.Start());
                StartListener(DDE_PIPE_NAME, StartDdeSession);
            }
            if (m_movePrices)
                m_timer = new Timer(MovePrices, null, TICK_MS, TICK_MS);
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            m_timer?.Dispose();
            m_stop.Cancel();
            lock (m_sessions)
            {
                foreach (var session in m_sessions)
                    session.Pipe.Dispose();
                m_sessions.Clear();
            }
            foreach (var thread in m_threads)
                thread.Join(2000);
        }

        public void SetPrice(string symbol, double bid)
        {
            m_account.SetPrice(symbol, bid);
            NotifyAdvisers(symbol);
        }

        public void SetSpread(string symbol, int spreadPoints)
        {
            m_account.SetSpread(symbol, spreadPoints);
            NotifyAdvisers(symbol);
        }

        public double Bid(string symbol)
        {
            return m_account.Bid(symbol);
        }

        public double Ask(string symbol)
        {
            return m_account.Ask(symbol);
        }

        private void MovePrices(object state)
        {
            foreach (string symbol in m_account.RandomWalk(m_random))
                NotifyAdvisers(symbol);
        }

        // each listener loops: new server instance -> wait for a client -> hand the connection on
        private void StartListener(string pipeName, Action<NamedPipeServerStream> serve)
        {
            var thread = new Thread(() => Listen(pipeName, serve)) { IsBackground = true, Name = "MT4Terminal " + pipeName };
            m_threads.Add(thread);
            thread.Start();
        }

        private void Listen(string pipeName, Action<NamedPipeServerStream> serve)
        {
            while (!m_stop.IsCancellationRequested)
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
                    pipe.WaitForConnectionAsync(m_stop.Token).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    pipe?.Dispose();
                    if (!m_stop.IsCancellationRequested)
                    {
                        Console.Error.WriteLine("MT4Terminal: listening on " + pipeName + " failed: " + ex.Message);
                        Thread.Sleep(100);
                    }
                    continue;
                }
                serve(pipe);
            }
        }

        // the bridge: exactly one request frame and one reply frame per connection
        private void ServeRequest(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var frames = new StreamString(pipe);
                    string request = frames.ReadString();
                    frames.WriteString(m_account.Handle(request));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("MT4Terminal: request failed: " + ex.Message);
                }
            }
        }

        // DDE: a client stays connected, so each one gets its own thread
        private void StartDdeSession(NamedPipeServerStream pipe)
        {
            var session = new CDdeSession(pipe);
            lock (m_sessions)
            {
                if (m_stop.IsCancellationRequested)
                {
                    pipe.Dispose();
                    return;
                }
                m_sessions.Add(session);
            }
            new Thread(() => RunDdeSession(session)) { IsBackground = true, Name = "MT4Terminal DDE client" }.Start();
        }

        private void RunDdeSession(CDdeSession session)
        {
            try
            {
                var reader = new StreamReader(session.Pipe, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("ADVISE "))
                    {
                        string item = line.Substring(7).Trim();
                        lock (session)
                        {
                            session.Items.Add(item);
                            Send(session, item);
                        }
                    }
                    else if (line.StartsWith("UNADVISE "))
                    {
                        lock (session)
                            session.Items.Remove(line.Substring(9).Trim());
                    }
                }
            }
            catch (Exception)
            {
                // the client went away or the terminal stopped
            }
            lock (m_sessions)
                m_sessions.Remove(session);
            session.Pipe.Dispose();
        }

        private void NotifyAdvisers(string symbol)
        {
            CDdeSession[] sessions;
            lock (m_sessions)
                sessions = m_sessions.ToArray();
            foreach (var session in sessions)
            {
                lock (session)
                {
                    foreach (string item in session.Items)
                    {
                        if (string.Equals(item, symbol, StringComparison.OrdinalIgnoreCase))
                            Send(session, item);
                    }
                }
            }
        }

        // "<item> yyyy/MM/dd HH:mm bid ask"; the current quote is read under the session's lock,
        // so the last line a client gets always holds the latest price
        private void Send(CDdeSession session, string item)
        {
            string quote = m_account.Quote(item);
            if (quote == null)
                return;
            try
            {
                session.Writer.Write(item + " " + quote + "\n");
            }
            catch (Exception)
            {
                session.Pipe.Dispose();
            }
        }

        private class CDdeSession
        {
            public readonly NamedPipeServerStream Pipe;
            public readonly StreamWriter Writer;
            public readonly HashSet<string> Items = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public CDdeSession(NamedPipeServerStream pipe)
            {
                Pipe = pipe;
                Writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            }
        }
    }
}
