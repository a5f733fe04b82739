/*
 * Represents one MT4 order and wraps the MQLFunctions bridge calls that read, open, modify and
 * close orders. Instances are filled from a bridge TRADE snapshot, either by the ticket
 * constructor or by Update. Both retry the lookup up to five times with a half-second pause and
 * log a description when they give up. Ticket stays 0 on failure, and IsValid reports that. Static
 * helpers fetch ticket lists (active, changed, per symbol), net a symbol's trades into one
 * position, and open or close trades. Lookups and ticket-list calls go through one shared static
 * lock, and ClosePosition records its outcome in a static flag shared by every caller.
 */
using System;
using System.Threading;
using ClassLib.MT4Bridge;

namespace ClassLib.Trading
{
    public class CTrade: IEquatable<CTrade>
    {
        public const int OP_BUY = MQLFunctions.OP_BUY;
        public const int OP_SELL = MQLFunctions.OP_SELL;
        public static Mutex s_mutex = new Mutex();
        private const int SLIPPAGE = 10;     // 1 pip = 10 slippage points
        private const int ATTEMPTS_QTY = 5;
        private const int NEXTATTEMPT_DELAY = 500;  // delay 500 ms, waiting another attempt
        private const int BRIDGE_ERROR_CODE = 5555;   //  error code to communicate when MT4Bridge not responding
        /// <summary>
        /// Shared by every instance and the static helpers, so the lookup and ticket-list bridge
        /// calls run one at a time; the open, modify and close calls do not take it.
        /// </summary>
        private static object sync = new object();
        
        public int Ticket { get; set; }
        public string Symbol { get; set; }
        public double Lots { get; set; }
        public int Type { get; set; }
        public double StopLoss { get; set; }
        public double TakeProfit { get; set; }
        public double OpenPrice { get; set; }
        public DateTime OpenTime { get; set; }
        public double ClosePrice { get; set; }
        public DateTime CloseTime { get; set; }
        public double Profit { get; set; }
        public double ProfitPips { get; set; }
        public double Swap { get; set;}
        public double Commission { get; set;}
        public int MagicNumber { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Pip size cached by ProfitInPips; it stays 0 until that has run on a valid trade.
        /// </summary>
        public double Pip 
        { 
            get { return m_pip; }
        }
        /// <summary>
        /// Ticket 0 marks a failed lookup or a default-constructed trade.
        /// </summary>
        public bool IsValid
        {
            get { return Ticket > 0; }
        }
        public bool IsBuy
        {
            get { return Type == OP_BUY; }
        }
        /// <summary>
        /// Result of the most recent ClosePosition call from any caller: true when the bridge
        /// reported that the close did not complete.
        /// </summary>
        public static bool IsClosedPartially
        {
            get { return s_isClosedPartially; }
        }

        /// <summary>
        /// Leaves Ticket 0, so the trade is invalid until the caller sets its fields, as OpenTrade
        /// does.
        /// </summary>
        public CTrade()
        {
            Ticket = 0;
        }
        /// <summary>
        /// Loads the order from the bridge. Ticket is assigned only when the returned snapshot
        /// carries the requested ticket, so it stays 0 after every failed attempt.
        /// </summary>
        public CTrade(int ticket)
        {
            Ticket = 0;
            string    err = null;
            int       error = 0;

            // Up to five tries. A mismatched snapshot with no bridge error, or a thrown exception,
            // is retried; a success or a nonzero GetLastError ends the loop at once.
            for (int i=0; i < ATTEMPTS_QTY; i++)
            {
                lock (CTrade.sync)
                {
                    try
                    {
                        TRADE order = MQLFunctions.OrderGet(ticket);

                        if (order.Ticket == ticket)
                        {
                            Ticket     = ticket;
                            Symbol     = order.Symbol;
                            Lots       = order.Lots;
                            Type       = order.Type;
                            StopLoss   = order.StopLoss;
                            TakeProfit = order.TakeProfit;
                            OpenPrice  = order.OpenPrice;
                            OpenTime   = order.OpenTime;
                            ClosePrice = order.ClosePrice;
                            CloseTime  = order.CloseTime;
                            Profit     = order.Profit;
                            // Swap, commission, magic number and comment are not taken from the
                            // snapshot here; they are reset to 0 or empty.
                            Swap       = 0;
                            Commission = 0;
                            MagicNumber = 0;
                            Comment    = "";
                            // Must follow the copies above, since ProfitInPips reads Ticket,
                            // Symbol, Type and both prices.
                            ProfitPips = ProfitInPips();
                            break;
                        }
                        else
                        {
                            error = MQLFunctions.GetLastError();
                            if (error != 0)
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                        Ticket = 0;
                    }
                }
                // No pause after the last try, so the worst case adds four 500 ms pauses, about
                // two seconds.
                if (i < ATTEMPTS_QTY - 1)   Thread.Sleep(NEXTATTEMPT_DELAY);
            }
        
            if (Ticket == 0)
            {
                // A bridge error code takes precedence over an exception message; if neither
                // exists, the generic text is logged.
                if (error > 0)  err = MQLFunctions.ErrorDescription(error);
                else if (String.IsNullOrEmpty(err))
                    err = "MT4 script communication error";
                CAccount.WriteToLog("new CTrade( #{0}) failed: {1}", ticket, err);
            }
        }

        /// <summary>
        /// Copies every field including the cached pip size, so the copy does not query the bridge
        /// again for it.
        /// </summary>
        public CTrade(CTrade trade)
        {
            Ticket     = trade.Ticket;
            Symbol     = trade.Symbol;
            Lots       = trade.Lots;
            Type       = trade.Type;
            StopLoss   = trade.StopLoss;
            TakeProfit = trade.TakeProfit;
            OpenPrice  = trade.OpenPrice;
            OpenTime   = trade.OpenTime;
            ClosePrice = trade.ClosePrice;
            CloseTime  = trade.CloseTime;
            Profit     = trade.Profit;
            Swap       = trade.Swap;
            Commission = trade.Commission;
            MagicNumber = trade.MagicNumber;
            Comment    = trade.Comment;
            ProfitPips = trade.ProfitPips;
            m_pip      = trade.m_pip;
        }


        /// <summary>
        /// Refreshes the fields from the bridge by Ticket, with the same retry rules as the ticket
        /// constructor, and returns false without a call when Ticket is 0. Unlike the constructor
        /// it leaves MagicNumber unchanged, and on failure the previous values stay.
        /// </summary>
        public bool Update()
        {
            if (Ticket == 0) return false;
            
            string    err = null;
            int       error = 0;
            bool      ok = true;

            for (int i=0; i < ATTEMPTS_QTY; i++)
            {
                lock (CTrade.sync)
                {
                    try
                    {
                        TRADE order = MQLFunctions.OrderGet(Ticket);
                        if (order.Ticket == Ticket)
                        {
                            Symbol     = order.Symbol;
                            Lots       = order.Lots;
                            Type       = order.Type;
                            StopLoss   = order.StopLoss;
                            TakeProfit = order.TakeProfit;
                            OpenPrice  = order.OpenPrice;
                            OpenTime   = order.OpenTime;
                            ClosePrice = order.ClosePrice;
                            CloseTime  = order.CloseTime;
                            Profit     = order.Profit;
                            Swap       = 0;
                            Commission = 0;
                            Comment    = "";
                            ProfitPips = ProfitInPips();
                            ok         = true;
                            break;
                        }
                        else
                        {
                            // Set back to true only by a later matching snapshot, so the result
                            // reflects the last attempt that ran.
                            ok    = false;
                            error = MQLFunctions.GetLastError();
                            if (error != 0) break;
                        }
                    }
                    catch (Exception ex)
                    {
                        err = ex.Message;
                        ok  = false;
                    }
                }
                if (i < ATTEMPTS_QTY - 1)   Thread.Sleep(NEXTATTEMPT_DELAY);
            }

            if (!ok)
            {
                if (error > 0)  err = MQLFunctions.ErrorDescription(error);
                else if(String.IsNullOrEmpty(err))
                    err = "MT4 script communication error";
                CAccount.WriteToLog("CTrade.Update( #{0}) failed: {1}", Ticket, err);
            }

            return ok;
        }


        /// <summary>
        /// Pip size used by ProfitInPips; 0 means not yet determined.
        /// </summary>
        protected double m_pip;


        protected static bool s_isClosedPartially = false;







        /// <summary>
        /// Fills arrTickets with the active tickets and returns their count. It tries the bridge
        /// twice with one 500 ms pause, and after two failures it returns 0.
        /// </summary>
        public static int ActiveTradeTickets(ref int[] arrTickets)
        {
            int     tickets=0;
            bool    ok = false;

            for (int attempt = 1; attempt <= 2; attempt++)
            {
                lock (CTrade.sync)
                {
                    try
                    {
                        tickets = MQLFunctions.TradesActiveTickets(ref arrTickets);
                        ok = true;
                        break;
                    }
                    catch (Exception ex) 
                    { 
                        // Only the second failure is logged, and any message beginning with the
                        // connection text is cut to that prefix so repeated connection errors log
                        // the same line.
                        if (2 == attempt)
                            CAccount.WriteToLog("CTrade.ActiveTradeTickets(): {0}", 
                                            (ex.Message.StartsWith("Cannot connect MT4 script") ? "Cannot connect MT4 script" : ex.Message)); 
                        ok = false;
                    }
                }
                if (2 != attempt) Thread.Sleep(NEXTATTEMPT_DELAY);
            }
            if (!ok) return 0;
            
            return tickets;
        }
        /// <summary>
        /// Same two-try pattern as ActiveTradeTickets, for the tickets the bridge reports as
        /// changed; CTradeCollection.Update consumes this list.
        /// </summary>
        public static int ChangedTradeTickets(ref int[] arrTickets)
        {
            bool    ok = false;
            int     tickets = 0; 
        
            for(int attempt = 1; attempt <= 2; attempt++)
            {
                lock (CTrade.sync)
                {
                    try { tickets = MQLFunctions.TradesChangedTickets(ref arrTickets); ok = true; break;}
                    catch (Exception ex) 
                    {
                        if (2 == attempt)
                            CAccount.WriteToLog("CTrade.ChangedTradeTickets(): {0}", 
                                            (ex.Message.StartsWith("Cannot connect MT4 script") ? "Cannot connect MT4 script" : ex.Message)); 
                        ok = false;
                    }
                }
                if (2 != attempt) Thread.Sleep(NEXTATTEMPT_DELAY);
            }
            if (!ok) return 0;
            
            return tickets;
        }

        /// <summary>
        /// Single attempt without retry; on an exception it logs and returns 0.
        /// </summary>
        public static int PositionTickets(string symbol, ref int[] arrTickets)
        {
            bool ok = true;
            int tickets = 0;
            
            lock (CTrade.sync)
            {
                try 
                {
                    tickets = MQLFunctions.TradesSymbolTickets(symbol, ref arrTickets);
                }
                catch (Exception ex)
                {           
                    CAccount.WriteToLog("CTrade.PositionTickets( {0}): {1}", symbol, 
                                        (ex.Message.StartsWith("Cannot connect MT4 script") ? "Cannot connect MT4 script" : ex.Message));
                    ok = false;
                }
            }
            
            if (!ok) return 0;
            return tickets;
        }

        /// <summary>
        /// Nets every trade on the symbol into one CTrade, with the first ticket supplying the base
        /// object. Buys count as positive lots and sells as negative. Example: buy 1.0 and sell 0.3
        /// give lots 0.7, so the result is a 0.7-lot buy with both profits summed; a net of exactly
        /// 0 reports a buy of 0 lots. Returns null when no tickets are found.
        /// </summary>
        public static CTrade GetPosition(string symbol)
        {
            int[] iArr = null;
            int iQty = PositionTickets(symbol, ref iArr);
            if (iQty == 0 || iArr == null) return null;

            CTrade pos = new CTrade(iArr[0]);
            double lots = pos.Type == OP_BUY ? pos.Lots : -pos.Lots;
            for (int i = 1; i < iArr.Length; i++)
            {
                CTrade trade = new CTrade(iArr[i]);
                // Trades that fail to load are skipped and add neither lots nor profit.
                if (trade.IsValid)
                {
                    lots += trade.Type == OP_BUY ? trade.Lots : -trade.Lots;
                    pos.Profit += trade.Profit;
                    pos.ProfitPips += trade.ProfitPips;
                }
            }
            pos.Type = lots >= 0 ? OP_BUY : OP_SELL;
            pos.Lots = Math.Abs(lots);
            
            return pos;
        }
        
        /// <summary>
        /// Open a trade for specified symbol.
        /// </summary>
        /// <param name="pair">The symbol (pair) on which to place the order.</param>
        /// <param name="type">The order type (buy/sell)</param>
        /// <param name="lots">Lot size</param>
        /// <param name="slPips">The stop loss specified in pips</param>
        /// <param name="tpPips">The take profit specified in pips</param>
        /// <param name="magicNumber">The expert number (magic number)</param>
        /// <returns>Returns a CTrade object representing the trade that was made.</returns>
        public static CTrade OpenTrade(string pair, int type, double lots, 
                                    double slPips = 0, double tpPips = 0, 
                                    int magicNumber = 0)
        {
            // Only buy and sell are accepted; any other type is logged and yields null without a
            // bridge call.
            if (type != OP_BUY && type != OP_SELL)
            {
                CAccount.WriteToLog("CTrade.OpenTrade() invalid order type {0}", type);
                return null;
            }

            CTrade trade = null;
            try
            {
                // The order is opened without stops and tagged with the fixed comment mt4em; stops
                // are applied afterwards by SetStops.
                TRADE order = MQLFunctions.OpenTrade(pair, type, lots, magicNumber, "mt4em");
                // A non-positive ticket from the bridge returns null without a log entry.
                if (order.Ticket > 0)
                {
                    trade = new CTrade();
                    trade.Ticket     = order.Ticket;
                    trade.Symbol     = order.Symbol;
                    trade.Lots       = order.Lots;      
                    trade.Type       = order.Type;    
                    trade.StopLoss   = order.StopLoss;
                    trade.TakeProfit = order.TakeProfit; 
                    trade.OpenPrice  = order.OpenPrice; 
                    trade.OpenTime   = order.OpenTime;
                    trade.ClosePrice = order.ClosePrice; 
                    trade.CloseTime  = order.CloseTime;  
                    trade.Profit     = order.Profit;
                    trade.Swap       = 0;
                    trade.Commission = 0;
                    trade.MagicNumber = magicNumber;
                    trade.Comment    = "mt4em";
                    trade.ProfitPips = trade.ProfitInPips();
                    // Either distance alone is enough; a zero distance reaches the bridge as a 0
                    // level in SetStops.
                    if (slPips > 0 || tpPips > 0)
                        trade.SetStops(slPips, tpPips);
                }
            }
            catch
            {
                // Any exception from the bridge call or the copy is logged and replaced by a new
                // exception carrying only this message. SetStops failures never reach here,
                // because it catches its own.
                string msg = String.Format("CTrade.OpenTrade(): Opening {0} {1:F2} {2} failed",
                                            type == OP_BUY ? "Buy" : "Sell", lots, pair);
                CAccount.WriteToLog(msg);
                throw new Exception(msg);
            }
            return trade;
        }
        // sets the stop loss and take profit given in pips from the open price
        protected void SetStops(double slPips, double tpPips)
        {
            try
            {
                CSymbol symbol = new CSymbol(Symbol);
                // dir flips the offsets, so the stop sits below the open price for a buy and above
                // it for a sell, and the target the opposite way.
                double dir = IsBuy ? 1 : -1;
                // Example: a buy opened at 1.10000 with pip 0.0001, 5 digits, slPips 20 and tpPips
                // 30 gives sl 1.09800 and tp 1.10300. A sell at the same price gives sl 1.10200
                // and tp 1.09700. A non-positive distance yields 0.
                double sl = slPips > 0 ? Math.Round(OpenPrice - dir * slPips * symbol.Pip, symbol.Digits) : 0;
                double tp = tpPips > 0 ? Math.Round(OpenPrice + dir * tpPips * symbol.Pip, symbol.Digits) : 0;
                // Local StopLoss and TakeProfit change only when the bridge accepts the
                // modification, so a failed modification leaves the previous values.
                if (MQLFunctions.OrderModify(Ticket, OpenPrice, sl, tp))
                {
                    StopLoss = sl;
                    TakeProfit = tp;
                }
                else
                    CAccount.WriteToLog("CTrade.OpenTrade( #{0}): setting sl/tp failed: {1}", Ticket, MQLFunctions.ErrorDescription(MQLFunctions.GetLastError()));
            }
            catch (Exception ex)
            {
                CAccount.WriteToLog("CTrade.OpenTrade( #{0}): setting sl/tp failed: {1}", Ticket, ex.Message);
            }
        }
        /// <summary>
        /// Passes closeLots straight to the bridge and returns its result; an exception is logged
        /// and rethrown as a new exception naming the ticket.
        /// </summary>
        public static bool CloseTrade(int ticket, double closeLots = 0)
        {
            bool ok = true;
            try
            {
                ok = MQLFunctions.CloseTrade(ticket, closeLots);
            }
            catch
            {
                string msg = String.Format("CTrade.CloseTrade( #{0}) failed.", ticket);
                CAccount.WriteToLog(msg);
                throw new Exception(msg);
            }
            return ok;
        }
        /// <summary>
        /// Returns true whenever the bridge call does not throw. The bridge's own result is stored
        /// inverted in s_isClosedPartially, so callers read IsClosedPartially to learn whether the
        /// close completed.
        /// </summary>
        public static bool ClosePosition(string symbol, double percentage = 100)
        {
            try
            {
                s_isClosedPartially = !MQLFunctions.ClosePosition(symbol, percentage);
            }
            catch
            {
                string msg = String.Format("CTrade.ClosePosition( \"{0}\", {1:F0}) failed.", symbol, percentage);
                CAccount.WriteToLog(msg);
                throw new Exception(msg);
            }
            return true;
        }
        /// <summary>
        /// Returns the bridge's result; an exception is logged and rethrown with a fixed message.
        /// </summary>
        public static bool CloseAll()
        {
            bool ok = true;
            try
            {
                ok = MQLFunctions.CloseAllTrade();
            }
            catch
            {
                CAccount.WriteToLog("CTrade.CloseAll() failed.");
                throw new Exception("CTrade.CloseAll() failed.");
            }
            return ok;
        }

        /// <summary>
        /// Produces text such as "#123 buy 0.10 EURUSD at 1.10000; sl 1.09800; tp 1.10300". P/L is
        /// appended only once CloseTime is later than OpenTime. Prices use the symbol's digit count
        /// from the bridge, falling back to five digits if that call throws.
        /// </summary>
        public override string ToString()
        {
            if (!IsValid) return "Invalid trade.";
            
            string digits=null;
            try
            { 
                digits = String.Format("F{0}", MQLFunctions.SymbolInfoInteger(Symbol, ENUM_SYMBOL_INFO_INTEGER.SYMBOL_DIGITS)); 
            }
            catch 
            { 
                digits = "F5"; 
            }
    
            string str = String.Format("#{0} {1} {2:F2} {3} at {4}", Ticket, Type == OP_BUY ? "buy" : "sell", Lots, Symbol, OpenPrice.ToString(digits));
            if (StopLoss > 0)   str = String.Format("{0}; sl {1}", str, StopLoss.ToString(digits));
            if (TakeProfit > 0) str = String.Format("{0}; tp {1}", str, TakeProfit.ToString(digits));
            if (CloseTime > OpenTime) str = String.Format("{0}; P/L {1:F2}", str, Profit);
        
            return str;
        }

        /// <summary>
        /// Returns the price move in pips, positive when it favours the trade. For a buy opened at
        /// 1.1000 and closed at 1.1025 with pip 0.0001, (1.1025 - 1.1000) / 0.0001 = 25. Returns 0
        /// for an invalid trade.
        /// </summary>
        protected double ProfitInPips()
        {
            if (!IsValid) return 0;
            
            // The pip size is resolved once per object and then reused, also by Pip and the copy
            // constructor.
            if (m_pip == 0)
            {
                try
                {
                    double price = MQLFunctions.SymbolInfoDouble(Symbol, ENUM_SYMBOL_INFO_DOUBLE.SYMBOL_ASK);
                    if(price > 0 && MQLFunctions.GetLastError() == 0)
                    {
                        int    digits= (int)MQLFunctions.SymbolInfoInteger(Symbol, ENUM_SYMBOL_INFO_INTEGER.SYMBOL_DIGITS);
                        // The ask price alone picks the pip: below 10, as with a quote of 1.10, it
                        // is 0.0001; otherwise, as with 150.00, it is 0.01. A missing price, a
                        // bridge error or an exception falls back to 0.0001.
                        m_pip = price < 10 ? 0.0001 : 0.01;
                    }
                    else m_pip = 0.0001;
                }
                catch(Exception ex)
                { 
                    CAccount.WriteToLog("trade.ProfitInPips(): {0}", ex.Message);
                    m_pip = 0.0001;
                }
            }

            return (Type == OP_BUY ? ClosePrice - OpenPrice : OpenPrice - ClosePrice) / m_pip;
        }

        /// <summary>
        /// Compares ticket, symbol, lots, type, open price, open time and magic number only. Stops,
        /// close data and profit are ignored, so snapshots of one order taken before and after an
        /// Update still compare equal.
        /// </summary>
        public bool Equals(CTrade trade)
        {
            return (Ticket == trade.Ticket && Symbol == trade.Symbol && Lots == trade.Lots &&
                    Type == trade.Type && OpenPrice == trade.OpenPrice && 
                    OpenTime == trade.OpenTime && MagicNumber == trade.MagicNumber);
        }

        public override bool Equals(object obj)
        {
            return obj is CTrade && Equals((CTrade)obj);
        }

        /// <summary>
        /// Uses the ticket alone, which agrees with Equals because equal trades share a ticket.
        /// </summary>
        public override int GetHashCode()
        {
            return Ticket;
        }

        /// <summary>
        /// Sorts bridge error codes: the listed codes and BRIDGE_ERROR_CODE return false, and every
        /// other code returns true.
        /// </summary>
        protected static bool IsCriticalError(int error)
        {
            switch (error)
            {
                case 2:
                case 4:
                case 5:
                case 135:
                case 136:
                case 137:
                case 138:
                case 146:
                case BRIDGE_ERROR_CODE:
                    return false;

                case 64:
                case 133:
                case 134:
                default:
                    return true; // critical error
            }
        }
    }
}
