/*
 * Sends one request string over a named pipe to a server process and returns the reply, letting
 * only one exchange run at a time in the process through a static mutex. Each call opens a new
 * client stream, connects with a 500 ms timeout, writes the request, reads the reply and closes
 * the stream. A static flag shared by all instances makes the connection-lost event fire once per
 * outage and the restored event fire on the first successful connect after it. Failures are logged
 * through WriteToLog and rethrown as exceptions carrying BridgeErrors messages.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using ClassLib.Core;

namespace ClassLib.MT4Bridge
{
    public delegate void ConnectionLostHandler();
    public delegate void ConnectionRestoredHandler();
    public class MTClientPipe
    {
        /// <summary>
        /// Connect timeout in milliseconds, used for every exchange.
        /// </summary>
        private static readonly int Timeout = 500;
        private static Mutex s_mutex = new Mutex();
        /// <summary>
        /// Set when a connect fails and cleared on the next successful connect; being static, an
        /// outage seen by any instance stops repeat lost events from all of them.
        /// </summary>
        private static bool s_connectionLostFired = false;
        private string server;
        private string pipeName;

        public static event ConnectionLostHandler OnConnectionLost;
        public static event ConnectionRestoredHandler OnConnectionRestored;

        public MTClientPipe(string _pipeName, string _server = ".")
        {
            server = _server;
            pipeName = _pipeName;
        }

        public string Exchange(string toSend)
        {
            string replyStr = "";
            // If the mutex is null or WaitOne returns false, nothing is sent and the empty reply
            // is returned.
            if (s_mutex != null)
                if (s_mutex.WaitOne())
                {
                    var pipeClient = new NamedPipeClientStream(server, pipeName,
                        PipeDirection.InOut, PipeOptions.None,
                        TokenImpersonationLevel.Impersonation);
                    try
                    {
                        pipeClient.Connect(Timeout);
                        // Only the first successful connect after a failure raises
                        // OnConnectionRestored and logs the recovery.
                        if (s_connectionLostFired)
                        {
                            WriteToLog("MTClientPipe.Exchange(): Connecttion restored.");
                            if (OnConnectionRestored != null)
                                OnConnectionRestored();

                            s_connectionLostFired = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!s_connectionLostFired)
                        {
                            if (OnConnectionLost != null)
                                OnConnectionLost();

                            s_connectionLostFired = true;
                        }

                        WriteToLog("MTClientPipe.Exchange(): pipeClient.Connect() failed: {0}", ex.Message);
                        // The mutex is released before throwing, otherwise later calls from other
                        // threads would keep waiting on it.
                        s_mutex.ReleaseMutex();
                        throw new Exception(BridgeErrors.CannotConnect);
                    }

                    try
                    {
                        var ss = new StreamString(pipeClient);
                        ss.WriteString(toSend);
                        Thread.Sleep(1);
                        replyStr = ss.ReadString();
                        pipeClient.Close();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog("MTClientPipe.Exchange(): Write/Read failed: {0}", ex.ToString());
                        // On a read or write failure the stream is closed and the mutex released
                        // before the CommunicationError exception is thrown.
                        pipeClient.Close();
                        s_mutex.ReleaseMutex();
                        throw new Exception(BridgeErrors.CommunicationError);
                    }

                    s_mutex.ReleaseMutex();
                }

            return replyStr;
        }

        public static void WriteToLog(string format, params Object[] args)
        {
            string text = null;
            // With no arguments the format text is logged as is, so braces in it are not treated
            // as placeholders.
            if (args == null || args.Length == 0)
            {
                text = format;
            }
            else
            {
                try
                {
                    text = String.Format(format, args);
                }
                catch
                {
                    // A malformed format string does not stop logging: the raw format, the
                    // argument count and each argument's ToString are written instead.
                    text = String.Format(" *** Write() format exception: {0}, {1}; ", format?.ToString(), args.Length);
                    foreach (Object arg in args)
                        text += arg.ToString() + "; ";
                }
            }

            // Any failure opening or writing the log file is swallowed, so WriteToLog never throws
            // to its caller.
            try
            {
                using (StreamWriter w = File.AppendText(CAppSettings.AppDataFolder + "Logs\\MT4Bridge.log"))
                {
                    w.WriteLine(String.Format("{0}\t{1}", DateTime.Now.ToString("MMM, dd HH:mm:ss"), text));
                }
            }
            catch
            {
            }

        }
    }

}
