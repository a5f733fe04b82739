/*
 * Represents the net position for one symbol, built up from individual trades. The first trade
 * sets all values. Each later trade either adds lots (same direction) or offsets them (opposite
 * direction), and adds to the profit. Pip profit and an effective open price are then derived from
 * the combined profit, using a per-pip lot cost taken from MarketInfo. Reset clears the values so
 * the same object can be rebuilt from fresh trades.
 */
using System;
using System.Collections.Generic;
using static ClassLib.MT4Bridge.MQLFunctions;


namespace ClassLib.Trading
{
    public class CPosition
    {
        public string Symbol { get; set; }
        public int Type { get; set; }
        public double Lots { get; set; }

        public double OpenPrice { get; set; }
        public double ClosePrice { get; set; }
        public double Profit { get; set; }
        public double ProfitPips { get; set; }
        public List<int> ListTickets { get; set; }

        /// <summary>
        /// A position counts as flat only when it has no symbol or no tickets; a position whose
        /// lots net to zero still has tickets and is not flat.
        /// </summary>
        public bool IsFlat => (null == Symbol || null == ListTickets || 0 == ListTickets.Count);

        public CPosition()
        {
            Symbol = null;
            Type = 0;
            Lots = 0;
            OpenPrice = 0;
            ClosePrice = 0;
            Profit = 0;
            ProfitPips = 0;
            ListTickets = new List<int>();
        }
        public CPosition(CTrade trade)
        {
            Symbol = trade.Symbol;
            Type = trade.Type;
            Lots = trade.Lots;
            OpenPrice = trade.OpenPrice;
            ClosePrice = trade.ClosePrice;
            Profit = trade.Profit;
            ProfitPips = trade.ProfitPips;
            ListTickets = new List<int>();
            ListTickets.Add(trade.Ticket);
        }
        /// <summary>
        /// The symbol is kept, so the same position can be refilled by Concatenate, which treats an
        /// empty ticket list as a fresh start.
        /// </summary>
        public void Reset()
        {
            Lots = 0;
            Type = 0;
            OpenPrice = 0;
            ClosePrice = 0;
            Profit = 0;
            ProfitPips = 0;
            ListTickets.Clear();
        }

        public void Concatenate(CTrade trade)
        {
            // With no tickets yet, the trade's values are taken as they are, with no netting.
            if (0 == ListTickets.Count)
            {
                Lots = trade.Lots;
                Type = trade.Type;
                OpenPrice = trade.OpenPrice;
                ClosePrice = trade.ClosePrice;
                Profit = trade.Profit;
                ProfitPips = trade.ProfitPips;
            } else
            {
                // Opposite directions offset each other, and the larger side sets the direction.
                // For example, a 1.0-lot buy followed by a 1.5-lot sell becomes a 0.5-lot sell;
                // with equal sizes the type is kept and lots become 0.
                if(Type == trade.Type)
                {
                    Lots += trade.Lots;
                } else
                {
                    if(Lots < trade.Lots)
                    {
                        Type = trade.Type;
                    }
                    Lots = Math.Abs(Lots - trade.Lots);
                }
                ClosePrice = trade.ClosePrice;
                Profit += trade.Profit;
                // Pips are derived from the combined money profit, not summed per trade. With zero
                // net lots the pip value is 0, so ProfitPips becomes 0.
                ProfitPips = Profit2PipProfit(Profit, Lots, trade.Pip);
                // The open price is worked back from the latest close: a buy closing at 1.1050
                // with 20 pips profit and a 0.0001 pip gives 1.1030, while a sell adds the pips
                // instead.
                OpenPrice = (OP_BUY == Type) ? ClosePrice - ProfitPips * trade.Pip : ClosePrice + ProfitPips * trade.Pip;
            }
            ListTickets.Add(trade.Ticket);
        }

        /// <summary>
        /// Profit of 50 on 0.5 lots at a cost of 10 per lot per pip gives 50 / 5 = 10 pips.
        /// </summary>
        protected double Profit2PipProfit(double profit, double lots, double pip)
        {
            double pointValue = LotCostPerPip(pip) * lots;
            return (pointValue > 0) ? (profit / pointValue) : 0;
        }

        /// <summary>
        /// Cost of one pip for one lot: tick value divided by tick size, times pip. A tick value of
        /// 1, a tick size of 0.00001 and a pip of 0.0001 give 10. The result falls back to 10 when
        /// there is no symbol, the inputs are not positive or the MarketInfo call throws.
        /// </summary>
        protected double LotCostPerPip(double pip)
        {
            double result = 10;
            if (Symbol != null)
            {
                try
                {
                    double tickValue = MarketInfo(Symbol, MODE_TICKVALUE);
                    double tickSize = MarketInfo(Symbol, MODE_TICKSIZE);

                    result = (tickSize > 0 && pip > 0)? ((tickValue / tickSize) * pip): 10;
                }
                catch
                {
                    result = 10;
                }
            }

            return result;
        }
    }
}
