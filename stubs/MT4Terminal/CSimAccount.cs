// Stand-in for the MetaTrader 4 terminal running the bridge's MQL script: the simulated account
// (symbols, prices, open and closed trades, balance) and the answer to each bridge request.
// Written from the bridge's callers (MQLFunctions and its users), not a copy of MetaQuotes' code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MT4Terminal
{
    internal class CSimSymbol
    {
        public const double CONTRACT = 100000;
        public const double MIN_LOT = 0.01;
        public const double LOT_STEP = 0.01;
        public const double MAX_LOT = 100;

        public string Name;
        public int Digits;
        public double Point;
        public double Bid;
        public int Spread;

        public CSimSymbol(string name, double bid, int spread)
        {
            Name = name;
            // Digits come only from the name here (3 for yen pairs, 5 for the rest), whereas a
            // real MT4 symbol takes its digits from the broker's symbol settings.
            Digits = name.EndsWith("JPY") ? 3 : 5;
            Point = Math.Pow(10, -Digits);
            Bid = bid;
            Spread = spread;
        }

        public double Ask
        {
            get { return Math.Round(Bid + Spread * Point, Digits); }
        }

        public double Pip
        {
            get { return 10 * Point; }
        }
    }

    internal class CSimTrade
    {
        public int Ticket;
        public string Symbol;
        public double Lots;
        public int Type;
        public double StopLoss;
        public double TakeProfit;
        public double OpenPrice;
        public long OpenTime;
        public double ClosePrice;
        public long CloseTime;
        public double Profit;
        public int Magic;
        public string Comment;

        public bool IsBuy
        {
            get { return Type == 0; }
        }

        public bool IsOpen
        {
            get { return CloseTime == 0; }
        }
    }

    internal class CSimAccount
    {
        public const string ERROR_PREFIX = ":::RPC error: ";
        public const int LEVERAGE = 100;
        public const int LOGIN = 12345678;
        public const string SERVER = "MT4Terminal-Demo";
        public const string NAME = "Demo Trader";
        public const string COMPANY = "MT4 Terminal Stand-in Ltd.";
        public const string CURRENCY = "USD";

        private const int ERR_INVALID_PARAMETERS = 3;
        private const int ERR_INVALID_STOPS = 130;
        private const int ERR_INVALID_VOLUME = 131;
        private const int ERR_NOT_ENOUGH_MONEY = 134;
        private const int ERR_INVALID_PARAM_VALUE = 4051;
        private const int ERR_UNKNOWN_SYMBOL = 4106;
        private const int ERR_INVALID_TICKET = 4108;
        private const int MAX_TICKETS = 1024;
        private const double LOTS_EPS = 1e-6;

        private static readonly CultureInfo s_inv = CultureInfo.InvariantCulture;

        private readonly object m_sync = new object();
        private readonly List<CSimSymbol> m_symbols = new List<CSimSymbol>();
        private readonly SortedDictionary<int, CSimTrade> m_trades = new SortedDictionary<int, CSimTrade>();
        private readonly Dictionary<int, string> m_reported = new Dictionary<int, string>();
        private double m_balance = 10000;
        private int m_nextTicket = 1001;
        private int m_lastError;

        public CSimAccount()
        {
            m_symbols.Add(new CSimSymbol("EURUSD", 1.08500, 12));
            m_symbols.Add(new CSimSymbol("GBPUSD", 1.27000, 15));
            m_symbols.Add(new CSimSymbol("USDJPY", 150.000, 14));
            m_symbols.Add(new CSimSymbol("USDCHF", 0.88000, 16));
            m_symbols.Add(new CSimSymbol("AUDUSD", 0.66000, 13));
            m_symbols.Add(new CSimSymbol("NZDUSD", 0.60000, 18));
            m_symbols.Add(new CSimSymbol("USDCAD", 1.36000, 17));
            m_symbols.Add(new CSimSymbol("EURJPY", 162.750, 20));
        }

        public double Balance
        {
            get { lock (m_sync) return m_balance; }
        }

        public string[] SymbolNames
        {
            get { lock (m_sync) return m_symbols.Select(s => s.Name).ToArray(); }
        }

        public double Bid(string symbol)
        {
            lock (m_sync) return Known(symbol).Bid;
        }

        public double Ask(string symbol)
        {
            lock (m_sync) return Known(symbol).Ask;
        }

        // sets the bid and closes the symbol's trades whose stop loss or take profit it reaches
        public void SetPrice(string symbol, double bid)
        {
            lock (m_sync)
            {
                var s = Known(symbol);
                s.Bid = Math.Round(bid, s.Digits);
                foreach (var t in OpenTrades(s.Name))
                {
                    double px = t.IsBuy ? s.Bid : s.Ask;
                    int dir = t.IsBuy ? 1 : -1;
                    if (t.StopLoss > 0 && (t.StopLoss - px) * dir >= 0)
                        Close(t, "[sl]");
                    else if (t.TakeProfit > 0 && (px - t.TakeProfit) * dir >= 0)
                        Close(t, "[tp]");
                }
            }
        }

        public void SetSpread(string symbol, int spreadPoints)
        {
            lock (m_sync)
                Known(symbol).Spread = spreadPoints;
        }

        // moves every price a few points; returns the symbols that moved
        public List<string> RandomWalk(Random random)
        {
            var moved = new List<string>();
            lock (m_sync)
            {
                foreach (var s in m_symbols)
                {
                    int points = random.Next(-3, 4);
                    if (points == 0)
                        continue;
                    SetPrice(s.Name, s.Bid + points * s.Point);
                    moved.Add(s.Name);
                }
            }
            return moved;
        }

        // "yyyy/MM/dd HH:mm bid ask" as MT4's DDE QUOTE topic sends it; null for an unknown symbol
        public string Quote(string symbol)
        {
            lock (m_sync)
            {
                var s = Find(symbol);
                if (s == null)
                    return null;
                return DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm", s_inv) + " " + Px(s, s.Bid) + " " + Px(s, s.Ask);
            }
        }

        // one bridge request -> its reply
        public string Handle(string request)
        {
            lock (m_sync)
            {
                try
                {
                    var args = new List<string>();
                    int id = Parse(request, args);
                    if (id != 0)
                        m_lastError = 0;
                    return Dispatch(id, args);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
                {
                    return Fail(ERR_INVALID_PARAMETERS);
                }
            }
        }

        private string Dispatch(int id, List<string> a)
        {
            switch (id)
            {
                case 0:
                    int code = m_lastError;
                    m_lastError = 0;
                    return code.ToString(s_inv);
                case 1:
                    return MarketInfo(a[0], Int(a, 1));
                case 5:
                    return SymbolInfoDouble(a[0], Int(a, 1));
                case 6:
                    return SymbolInfoInteger(a[0], Int(a, 1));
                case 18:
                    return OrderModify(Int(a, 0), Dbl(a, 2), Dbl(a, 3));
                case 34:
                    return AccountInfoInteger(Int(a, 0));
                case 35:
                    return AccountInfoString(Int(a, 0));
                case 39:
                    return CURRENCY;
                case 81:
                    return SendNotification(a[0]);
                case 107:
                    return Now().ToString(s_inv);
                case 108:
                    return Join(OpenTrades(null).Select(t => t.Ticket));
                case 109:
                    return Join(OpenTrades(a[0] ?? "").Select(t => t.Ticket));
                case 110:
                    return ChangedTickets();
                case 111:
                    return Money(m_balance) + "|" + Money(Equity()) + "|" + Money(Margin()) + "|" + Money(Equity() - Margin()) + "|" + Money(FloatingProfit());
                case 112:
                    var s = Find(a[0]);
                    return s == null ? "" : s.Name + "|" + Num(s.Point) + "|" + Num(s.Pip) + "|" + s.Digits.ToString(s_inv);
                case 113:
                    return string.Join("|", m_symbols.Select(x => x.Name));
                case 114:
                    return OrderGet(Int(a, 0));
                case 115:
                    return OpenTrade(a[0], Int(a, 1), Dbl(a, 2), Int(a, 3), a[4]);
                case 116:
                    return CloseTrade(Int(a, 0), Dbl(a, 1));
                case 117:
                    foreach (var t in OpenTrades(null))
                        Close(t, null);
                    return "1";
                case 118:
                    return ClosePosition(a[0], Dbl(a, 1));
                default:
                    // Any function id not handled above gets this error text instead of an answer.
                    return ERROR_PREFIX + "function id " + id + " is not simulated by the MT4 terminal stand-in";
            }
        }

        // request = id { "," len "," value }, len -1 = null
        private static int Parse(string request, List<string> args)
        {
            int comma = request.IndexOf(',');
            int id = int.Parse(comma < 0 ? request : request.Substring(0, comma), s_inv);
            int pos = comma < 0 ? request.Length : comma;
            while (pos < request.Length)
            {
                if (request[pos] != ',')
                    throw new FormatException("',' expected at " + pos);
                int next = request.IndexOf(',', pos + 1);
                if (next < 0)
                    throw new FormatException("length without value at " + pos);
                int len = int.Parse(request.Substring(pos + 1, next - pos - 1), s_inv);
                pos = next + 1;
                if (len < 0)
                {
                    args.Add(null);
                    continue;
                }
                args.Add(request.Substring(pos, len));
                pos += len;
            }
            return id;
        }

        private string MarketInfo(string symbol, int mode)
        {
            var s = Find(symbol);
            if (s == null)
                return Error(ERR_UNKNOWN_SYMBOL, "0");
            switch (mode)
            {
                case 9: return Px(s, s.Bid);
                case 10: return Px(s, s.Ask);
                case 11: return Num(s.Point);
                case 12: return s.Digits.ToString(s_inv);
                case 13: return s.Spread.ToString(s_inv);
                case 16: return Num(TickValue(s));
                case 17: return Num(s.Point);
                case 23: return Num(CSimSymbol.MIN_LOT);
                case 24: return Num(CSimSymbol.LOT_STEP);
                case 25: return Num(CSimSymbol.MAX_LOT);
                case 32: return Num(MarginPerLot(s));
                default: return Error(ERR_INVALID_PARAM_VALUE, "0");
            }
        }

        private string SymbolInfoDouble(string symbol, int prop)
        {
            var s = Find(symbol);
            if (s == null)
                return Error(ERR_UNKNOWN_SYMBOL, "0");
            switch (prop)
            {
                case 1: return Px(s, s.Bid);
                case 4: return Px(s, s.Ask);
                case 16: return Num(s.Point);
                case 26: return Num(TickValue(s));
                case 27: return Num(s.Point);
                case 28: return Num(CSimSymbol.CONTRACT);
                case 34: return Num(CSimSymbol.MIN_LOT);
                case 35: return Num(CSimSymbol.MAX_LOT);
                case 36: return Num(CSimSymbol.LOT_STEP);
                default: return Error(ERR_INVALID_PARAM_VALUE, "0");
            }
        }

        private string SymbolInfoInteger(string symbol, int prop)
        {
            var s = Find(symbol);
            if (s == null)
                return Error(ERR_UNKNOWN_SYMBOL, "0");
            if (prop == 17)
                return s.Digits.ToString(s_inv);
            if (prop == 18)
                return s.Spread.ToString(s_inv);
            return Error(ERR_INVALID_PARAM_VALUE, "0");
        }

        private string AccountInfoInteger(int prop)
        {
            if (prop == 0)
                return LOGIN.ToString(s_inv);
            if (prop == 35)
                return LEVERAGE.ToString(s_inv);
            return Error(ERR_INVALID_PARAM_VALUE, "0");
        }

        private string AccountInfoString(int prop)
        {
            switch (prop)
            {
                case 1: return NAME;
                case 2: return COMPANY;
                case 3: return SERVER;
                case 36: return CURRENCY;
                default: return Error(ERR_INVALID_PARAM_VALUE, "");
            }
        }

        private string SendNotification(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length > 255)
                return Error(ERR_INVALID_PARAMETERS, "0");
            // The text is only written to the console, while MT4's SendNotification pushes it to
            // the mobile terminals set up in the terminal's options.
            Console.WriteLine("Notification: " + text);
            return "1";
        }

        // tickets opened, closed or changed since the previous call
        private string ChangedTickets()
        {
            var changed = new List<int>();
            foreach (var t in m_trades.Values)
            {
                string now = FormatTrade(t);
                string before;
                if (m_reported.TryGetValue(t.Ticket, out before) && before == now)
                    continue;
                if (changed.Count == MAX_TICKETS)
                    break;
                changed.Add(t.Ticket);
                m_reported[t.Ticket] = now;
            }
            return Join(changed);
        }

        private string OrderGet(int ticket)
        {
            CSimTrade t;
            if (!m_trades.TryGetValue(ticket, out t))
                return Error(ERR_INVALID_TICKET, "");
            return FormatTrade(t);
        }

        private string OrderModify(int ticket, double sl, double tp)
        {
            CSimTrade t;
            if (!m_trades.TryGetValue(ticket, out t) || !t.IsOpen)
                return Error(ERR_INVALID_TICKET, "0");
            var s = Find(t.Symbol);
            double px = t.IsBuy ? s.Bid : s.Ask;
            int dir = t.IsBuy ? 1 : -1;
            // Stops are checked only against the current price and no minimum distance from it is
            // enforced, unlike MT4, where the broker's stop level also rejects stops that are too
            // close with error 130.
            if ((sl > 0 && (sl - px) * dir >= 0) || (tp > 0 && (px - tp) * dir >= 0))
                return Error(ERR_INVALID_STOPS, "0");
            t.StopLoss = Math.Round(sl, s.Digits);
            t.TakeProfit = Math.Round(tp, s.Digits);
            return "1";
        }

        private string OpenTrade(string symbol, int cmd, double lots, int magic, string comment)
        {
            var s = Find(symbol);
            if (s == null)
                return Fail(ERR_UNKNOWN_SYMBOL);
            // Only market buys (0) and sells (1) are accepted, while MT4's OrderSend also takes
            // pending order types, and a stop loss, take profit and slippage, none of which this
            // request carries.
            if (cmd != 0 && cmd != 1)
                return Fail(ERR_INVALID_PARAMETERS);
            if (!NormalizeLots(ref lots))
                return Fail(ERR_INVALID_VOLUME);
            if (Equity() - Margin() - lots * MarginPerLot(s) < 0)
                return Fail(ERR_NOT_ENOUGH_MONEY);

            var t = new CSimTrade
            {
                Ticket = m_nextTicket++,
                Symbol = s.Name,
                Lots = lots,
                Type = cmd,
                OpenPrice = cmd == 0 ? s.Ask : s.Bid,
                OpenTime = Now(),
                Magic = magic,
                Comment = comment ?? "",
            };
            m_trades.Add(t.Ticket, t);
            return FormatTrade(t);
        }

        private string CloseTrade(int ticket, double lots)
        {
            CSimTrade t;
            if (!m_trades.TryGetValue(ticket, out t) || !t.IsOpen)
                return Error(ERR_INVALID_TICKET, "0");
            if (lots > LOTS_EPS && lots < t.Lots - LOTS_EPS && !NormalizeLots(ref lots))
                return Error(ERR_INVALID_VOLUME, "0");
            CloseLots(t, lots);
            return "1";
        }

        private string ClosePosition(string symbol, double percent)
        {
            var s = Find(symbol);
            if (s == null)
                return Error(ERR_UNKNOWN_SYMBOL, "0");
            if (percent <= 0)
                return Error(ERR_INVALID_PARAMETERS, "0");
            foreach (var t in OpenTrades(s.Name))
            {
                double steps = Math.Round(t.Lots * Math.Min(percent, 100) / 100 / CSimSymbol.LOT_STEP, MidpointRounding.AwayFromZero);
                if (steps > 0)
                    CloseLots(t, Math.Round(steps * CSimSymbol.LOT_STEP, 8));
            }
            return OpenTrades(s.Name).Count == 0 ? "1" : "0";
        }

        // closes lots of the trade (0 or all: the whole trade); a partial close moves the rest to a new ticket
        private void CloseLots(CSimTrade t, double lots)
        {
            if (lots <= LOTS_EPS || t.Lots - lots < CSimSymbol.MIN_LOT - LOTS_EPS)
            {
                Close(t, null);
                return;
            }

            var rest = new CSimTrade
            {
                Ticket = m_nextTicket++,
                Symbol = t.Symbol,
                Lots = Math.Round(t.Lots - lots, 8),
                Type = t.Type,
                StopLoss = t.StopLoss,
                TakeProfit = t.TakeProfit,
                OpenPrice = t.OpenPrice,
                OpenTime = t.OpenTime,
                Magic = t.Magic,
                Comment = "from #" + t.Ticket,
            };
            t.Lots = lots;
            t.Comment = "to #" + rest.Ticket;
            Close(t, null);
            m_trades.Add(rest.Ticket, rest);
        }

        private void Close(CSimTrade t, string tag)
        {
            t.Profit = TradeProfit(t);
            t.ClosePrice = ClosePx(t);
            t.CloseTime = Math.Max(Now(), t.OpenTime + 1);
            if (tag != null)
                t.Comment += tag;
            m_balance = Math.Round(m_balance + t.Profit, 2);
        }

        // lots on the lot step (with a small tolerance) and within [min, max]
        private static bool NormalizeLots(ref double lots)
        {
            double steps = lots / CSimSymbol.LOT_STEP;
            double whole = Math.Round(steps);
            if (Math.Abs(steps - whole) > LOTS_EPS * 100)
                return false;
            double normalized = Math.Round(whole * CSimSymbol.LOT_STEP, 8);
            if (normalized < CSimSymbol.MIN_LOT - LOTS_EPS || normalized > CSimSymbol.MAX_LOT + LOTS_EPS)
                return false;
            lots = normalized;
            return true;
        }

        private double ClosePx(CSimTrade t)
        {
            if (!t.IsOpen)
                return t.ClosePrice;
            var s = Find(t.Symbol);
            return t.IsBuy ? s.Bid : s.Ask;
        }

        private double TradeProfit(CSimTrade t)
        {
            if (!t.IsOpen)
                return t.Profit;
            var s = Find(t.Symbol);
            // Profit comes from the price move alone, with no swap or commission, both of which
            // MT4 keeps for each trade.
            double points = (ClosePx(t) - t.OpenPrice) * (t.IsBuy ? 1 : -1) / s.Point;
            return Math.Round(points * TickValue(s) * t.Lots, 2);
        }

        private double FloatingProfit()
        {
            return OpenTrades(null).Sum(t => TradeProfit(t));
        }

        private double Equity()
        {
            return m_balance + FloatingProfit();
        }

        private double Margin()
        {
            return OpenTrades(null).Sum(t => t.Lots * MarginPerLot(Find(t.Symbol)));
        }

        // account currency (USD) per point per lot
        private double TickValue(CSimSymbol s)
        {
            // Tick value and margin are derived here from the simulated USD pairs' bids, a fixed
            // 100000 contract and a leverage of 100, while MT4 takes contract size and leverage
            // from the broker's symbol and account settings.
            return CSimSymbol.CONTRACT * s.Point * UsdPerUnit(s.Name.Substring(3));
        }

        private double MarginPerLot(CSimSymbol s)
        {
            return CSimSymbol.CONTRACT * UsdPerUnit(s.Name.Substring(0, 3)) / LEVERAGE;
        }

        // the value of one unit of a currency in USD, from the USD pairs' bids
        private double UsdPerUnit(string currency)
        {
            if (currency == CURRENCY)
                return 1;
            var direct = Find(currency + CURRENCY);
            if (direct != null)
                return direct.Bid;
            var inverse = Find(CURRENCY + currency);
            if (inverse != null)
                return 1 / inverse.Bid;
            throw new InvalidOperationException("no USD rate for " + currency);
        }

        private List<CSimTrade> OpenTrades(string symbol)
        {
            return m_trades.Values.Where(t => t.IsOpen && (symbol == null || string.Equals(t.Symbol, symbol, StringComparison.OrdinalIgnoreCase))).ToList();
        }

        private CSimSymbol Find(string symbol)
        {
            return m_symbols.FirstOrDefault(s => string.Equals(s.Name, symbol, StringComparison.OrdinalIgnoreCase));
        }

        private CSimSymbol Known(string symbol)
        {
            var s = Find(symbol);
            if (s == null)
                throw new ArgumentException("Unknown symbol " + symbol, "symbol");
            return s;
        }

        // Ticket|Symbol|Lots|Type|StopLoss|TakeProfit|OpenPrice|OpenTime|ClosePrice|CloseTime|Profit
        private string FormatTrade(CSimTrade t)
        {
            var s = Find(t.Symbol);
            return string.Join("|", t.Ticket.ToString(s_inv), t.Symbol, Num(t.Lots), t.Type.ToString(s_inv),
                Px(s, t.StopLoss), Px(s, t.TakeProfit), Px(s, t.OpenPrice), t.OpenTime.ToString(s_inv),
                Px(s, ClosePx(t)), t.CloseTime.ToString(s_inv), Money(TradeProfit(t)));
        }

        private string Error(int code, string reply)
        {
            m_lastError = code;
            return reply;
        }

        private string Fail(int code)
        {
            m_lastError = code;
            return ERROR_PREFIX + code.ToString(s_inv) + " " + ErrorText(code);
        }

        private static string ErrorText(int code)
        {
            switch (code)
            {
                case ERR_INVALID_PARAMETERS: return "invalid trade parameters";
                case ERR_INVALID_STOPS: return "invalid stops";
                case ERR_INVALID_VOLUME: return "invalid trade volume";
                case ERR_NOT_ENOUGH_MONEY: return "not enough money";
                case ERR_UNKNOWN_SYMBOL: return "unknown symbol";
                case ERR_INVALID_TICKET: return "invalid ticket";
                default: return "error";
            }
        }

        private static int Int(List<string> a, int i)
        {
            return int.Parse(a[i], s_inv);
        }

        private static double Dbl(List<string> a, int i)
        {
            return double.Parse(a[i], NumberStyles.Float, s_inv);
        }

        private static string Num(double v)
        {
            return v.ToString("R", s_inv);
        }

        private static string Money(double v)
        {
            return Math.Round(v, 2).ToString("R", s_inv);
        }

        private static string Px(CSimSymbol s, double v)
        {
            return v.ToString("F" + s.Digits, s_inv);
        }

        private static string Join(IEnumerable<int> tickets)
        {
            return string.Join("|", tickets.Take(MAX_TICKETS).Select(t => t.ToString(s_inv)));
        }

        private static long Now()
        {
            // Current UTC time as Unix seconds, whereas MT4's TimeCurrent gives the trade server's
            // time, which need not be UTC.
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
