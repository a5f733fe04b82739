/*
 * Receives live quotes from a terminal over DDE (service "MT4", topic "QUOTE") and turns each
 * update into a Tick raised through the static OnTick event. One static client is shared by all
 * callers: CreateConnection must run before Subscribe or UnSubscribe, which start or stop an
 * advise loop for one symbol item. When the server disconnects, the client is dropped and
 * OnDisconnected fires, so later calls throw NotConnected until CreateConnection is called again.
 */
using System;
using System.Globalization;
using NDde.Client;

namespace ClassLib.MT4Bridge.QuotesGrabber
{
    public class Tick
    {
        public string symbol;
        public double bid;
        public double ask;
        public DateTime date;

        public override string ToString()
        {
            // Prices are printed with five decimals and the time as HH:mm:ss.
            return symbol + " " + bid.ToString("F5") + "/" + ask.ToString("F5") + " (" + date.ToString("HH:mm:ss") + ")";
        }
    }

    public class MT4Quotes
    {
        public delegate void OnTickContainer(Tick tick);

        public delegate void OnDisconnectContainer();

        private static DdeClient ddeClient;

        /// <summary>
        /// Called by Subscribe, UnSubscribe and CloseConnection; a null client means either no
        /// connection was created or OnDscnt dropped it.
        /// </summary>
        private static void checkConnection()
        {
            if (ddeClient == null || !ddeClient.IsConnected)
            {
                throw new Exception(BridgeErrors.NotConnected);
            }
        }

        public static event OnTickContainer OnTick;
        public static event OnDisconnectContainer OnDisconnected;

        public static void CreateConnection()
        {
            ddeClient = new DdeClient("MT4", "QUOTE");
            ddeClient.Disconnected += OnDscnt;
            ddeClient.Advise += OnAdvise;
            try
            {
                ddeClient.Connect();
            }
            catch (Exception ex)
            {
                throw new Exception(BridgeErrors.DDEConnectionFailed, ex);
            }
        }

        public static void CloseConnection()
        {
            // Every exception is swallowed, including NotConnected, so calling this twice or after
            // a drop raises no error.
            try
            {
                checkConnection();
                ddeClient.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        public static void Subscribe(string symbol)
        {
            checkConnection();
            try
            {
                // Starts an advise loop on the symbol item with clipboard format 1 (CF_TEXT) and
                // the flag set to true, waiting up to 60000 ms for the server.
                ddeClient.StartAdvise(symbol, 1, true, 60000);
            }
            catch (Exception ex)
            {
                throw new Exception(BridgeErrors.CannotSubscribe + symbol, ex);
            }
        }

        public static void UnSubscribe(string symbol)
        {
            checkConnection();
            try
            {
                ddeClient.StopAdvise(symbol, 60000);
            }
            catch (Exception ex)
            {
                throw new Exception(BridgeErrors.CannotUnsubscribe + symbol, ex);
            }
        }

        private static void OnAdvise(object sender, DdeAdviseEventArgs args)
        {
            // The item name goes in front so the fields line up: item EURUSD with text "D T
            // 1.10500 1.10520" splits into symbol, date, time, bid and ask at indexes 0 to 4.
            string[] parts = (args.Item + " " + args.Text).Split(' ');
            Tick tick = null;
            try
            {
                // Parsing uses en-US culture, so a dot is the decimal separator whatever the
                // machine locale; fewer than five fields or a bad value is rethrown with the
                // InvalidTick prefix from inside the DDE callback.
                tick = new Tick()
                {
                    symbol = parts[0],
                    bid = double.Parse(parts[3], System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                    ask = double.Parse(parts[4], System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                    date = DateTime.Parse(parts[1] + " " + parts[2], System.Globalization.CultureInfo.GetCultureInfo("en-US")),
                };
            }
            catch (Exception ex)
            {
                throw new Exception(BridgeErrors.InvalidTick + ex.Message, ex);
            }

            if (tick != null && OnTick != null)
                OnTick(tick);
        }

        private static void OnDscnt(object sender, DdeDisconnectedEventArgs args)
        {
            // Clearing the client makes checkConnection fail until CreateConnection builds a new
            // one.
            ddeClient = null;
            OnDisconnected?.Invoke();
        }
    }
}
