// Stand-in for the MetaTrader 4 terminal running the bridge's MQL script: the console program.
// Written from the bridge's callers, not a copy of MetaQuotes' code.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace MT4Terminal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var stop = new ManualResetEventSlim();
            using (var terminal = new CTerminal(true))
            {
                terminal.Start();
                Console.WriteLine("MT4 terminal stand-in (account {0} on {1}, balance {2} {3}, leverage 1:{4})",
                    CSimAccount.LOGIN, CSimAccount.SERVER, terminal.Balance, CSimAccount.CURRENCY, CSimAccount.LEVERAGE);
                Console.WriteLine("Serving the bridge pipe '{0}' and the DDE quotes pipe '{1}'", CTerminal.PIPE_NAME, CTerminal.DDE_PIPE_NAME);
                if (!OperatingSystem.IsWindows())
                    Console.WriteLine("(Unix sockets in {0}: clients must use the same TMPDIR)", Path.GetTempPath());
                Console.WriteLine("Symbols: {0}; prices move every 500 ms", string.Join(", ", terminal.SymbolNames));
                Console.WriteLine("Press Enter or Ctrl+C to stop.");

                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
                {
                    context.Cancel = true;
                    stop.Set();
                }))
                {
                    // with no console input (stdin at end of file) only a signal stops it
                    var input = new Thread(() =>
                    {
                        if (Console.ReadLine() != null)
                            stop.Set();
                    }) { IsBackground = true };
                    input.Start();
                    stop.Wait();
                }
            }
            Console.WriteLine("Stopped.");
            return 0;
        }
    }
}
