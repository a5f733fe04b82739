/*
 * Exercises ClassLib.Trading against a CTerminal that the constructor starts with EURUSD at a
 * 1.08500 bid and a 10-point spread. A buy therefore opens at the 1.08510 ask, and the pip figures
 * in the comments count from there to the bid. Tests move prices with SetPrice and then call
 * UpdateRow, which reads the netted position from a fresh trade collection and feeds it to the
 * row. The row's rules, breakeven and trailing stop see a new price only after that step. CTrade
 * and CPendingTasks are used through static calls on the one terminal, so the tests depend on
 * running one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClassLib.Core;
using ClassLib.Trading;
using MT4Terminal;
using Xunit;

namespace ClassLib.Tests
{
    // ClassLib.Trading as the DMM control joins it, against the MT4 terminal stand-in
    public class TradingTests : IDisposable
    {
        /// <summary>
        /// Every test starts from this bid; the price moves below are offsets from it.
        /// </summary>
        private const double EURUSD_BID = 1.08500;
        private readonly TempAppData m_appData = new TempAppData();
        private readonly CTerminal m_terminal = new CTerminal(false);
        private readonly CExecutor m_executor = new CExecutor();

        public TradingTests()
        {
            m_terminal.Start();
            m_terminal.SetPrice("EURUSD", EURUSD_BID);
            // 10 points on a five-digit pair are 1 pip, which puts the ask at 1.08510.
            m_terminal.SetSpread("EURUSD", 10);
        }

        public void Dispose()
        {
            m_terminal.Dispose();
            m_appData.Dispose();
        }

        // the symbol's netted position, as DMM_MainControl.Update takes it from the trade collection
        private static CTrade Position(string symbol)
        {
            // A new collection is built on each call, so the position reflects the terminal's
            // current trades; the indexer is expected to give null when the symbol has no
            // position.
            var trades = new CTradeCollection();
            trades.GetActiveTrades();
            return trades.GetPosCollection()[symbol];
        }

        // a row holding the symbol's position, with the strategy's rules applied as OnNewPosition does
        private static DMMRowContent NewPositionRow(string symbol, params CRule[] rules)
        {
            // The 5 here and in ApplyStrategyRules is the cell size in pips that the tests'
            // figures assume: cell 3 starts at (3−1)×5 = 10 pips.
            var row = new DMMRowContent(new CSymbol(symbol), 5);
            var position = Position(symbol);
            row.Update(ref position);
            row.ApplyStrategyRules(rules, 5, false, 0);
            return row;
        }

        private static void UpdateRow(DMMRowContent row)
        {
            var position = Position(row.Pair);
            // After a rule has closed the position there is none to read, and the row keeps its
            // last state.
            if (position != null)
                row.Update(ref position);
        }

        [Fact]
        public void TradesOpenWithStopsAndAreReportedClosedAndClosedPartially()
        {
            var trades = new CTradeCollection();
            CTrade opened = null, closed = null;
            trades.OnNewTrade += trade => opened = trade;
            trades.OnTradeClosed += trade => closed = trade;
            // A first Update takes in the trades already there, so the next Update reports only
            // the new one.
            trades.Update();

            // The stops are given in pips, 20 below and 40 above the buy's open price: 0.0020 and
            // 0.0040 on EURUSD.
            var buy = CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1, 20, 40);
            Assert.True(buy.IsValid);
            Assert.Equal(buy.OpenPrice - 0.0020, buy.StopLoss, 5);
            Assert.Equal(buy.OpenPrice + 0.0040, buy.TakeProfit, 5);
            // Update returns true when something changed and raises OnNewTrade with the trade,
            // whose stop loss must come through.
            Assert.True(trades.Update());
            Assert.Equal(buy.Ticket, opened.Ticket);
            Assert.Equal(buy.StopLoss, opened.StopLoss, 5);

            Assert.True(CTrade.CloseTrade(buy.Ticket));
            // The next Update sees that the ticket is gone and raises OnTradeClosed.
            trades.Update();
            Assert.Equal(buy.Ticket, closed.Ticket);

            CTrade.OpenTrade("USDJPY", CTrade.OP_SELL, 0.2);
            // 50 closes half of the 0.2 lots, leaving 0.1 and setting the static IsClosedPartially
            // flag.
            CTrade.ClosePosition("USDJPY", 50);
            Assert.True(CTrade.IsClosedPartially);
            Assert.Equal(0.1, Position("USDJPY").Lots, 2);

            Assert.True(CTrade.CloseAll());
            Assert.Equal(0, trades.GetActiveTrades());
            // An order type of 2 is expected to open nothing and give null.
            Assert.Null(CTrade.OpenTrade("EURUSD", 2, 0.1));
        }

        [Fact]
        public void AccountEquityIsBalancePlusFloatingProfit()
        {
            var account = new CAccount();
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.5);
            // 30 points up puts the 0.5-lot buy 29 pips in profit: (1.08800 − 1.08510) × 100000 ×
            // 0.5 = 145 USD.
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0030);

            Assert.True(account.Refresh());

            Assert.Equal(12345678, account.AccountNumber);
            Assert.Equal("USD", account.Currency);
            // The balance stays at the starting 10000 while the trade is open; its profit shows
            // only in equity.
            Assert.Equal(10000, account.Balance, 2);
            Assert.True(account.Profit > 0);
            Assert.Equal(account.Balance + account.Profit, account.Equity, 2);
        }

        [Fact]
        public void SymbolPipValueSpreadAndLotsForFiveDigitAndJpyPairs()
        {
            var eurusd = new CSymbol("EURUSD");
            var usdjpy = new CSymbol("USDJPY");
            m_terminal.SetSpread("USDJPY", 25);

            Assert.Equal(0.0001, eurusd.Pip, 8);
            // A lot of 100000 EUR moves 100000 × 0.0001 = 10 USD a pip.
            Assert.Equal(10, eurusd.PipValue, 6);
            Assert.Equal(10, eurusd.Spread);
            // Lots are cut to the 0.01 step and held between 0.01 and 100: 0.123 gives 0.12, 0.001
            // gives 0.01 and 500 gives 100.
            Assert.Equal(0.12, eurusd.NormalizeOrderLots(0.123), 8);
            Assert.Equal(0.01, eurusd.NormalizeOrderLots(0.001), 8);
            Assert.Equal(100, eurusd.NormalizeOrderLots(500), 8);
            Assert.Equal(0.01, usdjpy.Pip, 8);
            Assert.Equal(3, usdjpy.Digits);
            // On USDJPY a 0.01 pip on 100000 units is 1000 JPY, divided by the bid to give USD; at
            // a bid of 150 that is about 6.67.
            Assert.Equal(1000.0 / usdjpy.Bid(), usdjpy.PipValue, 4);
            Assert.Equal(25, usdjpy.Spread);
            // A symbol the terminal does not know is invalid.
            Assert.False(new CSymbol("XXXYYY").IsValid());
        }

        [Fact]
        public void StrategySavedToFileLoadsBackEqual()
        {
            var strategy = new DMMStrategy { MaxUsedMargin = 25, MaxPipValue = 2.5, CloseByPLMoreThan = 3, RestartAfterWin = -2, CellSizePips = 10, ApplyBreakeven = true, BreakevenExtraPips = 2 };
            strategy.AddRule(ENUM_RULE_TYPE.Reverse2x, -3);
            strategy.AddRule(ENUM_RULE_TYPE.TrailingStart, 4, 15);
            // Alerts at cells 2 and −4, a point alert of 3.5 and a switched-off alert window all
            // have to round-trip.
            strategy.StrategyAlerts.Init(new[] { 2, -4 }, 3.5, new CAlertBoxParams { ShowAlertWin = false });
            strategy.ArrTimedOrders = new[] { new STimedOrder("EURUSD", true, false, 0.3, true) };
            string file = Path.Combine(m_appData.Folder, "strategy1.str");

            strategy.Save(file);
            var loaded = DMMStrategy.Load(file);

            Assert.Equal(file, strategy.FileName);
            // The rule text uses 10-pip cells: Reverse2x in cell −3 sits at −(3−1)×10 = −20, and
            // TrailingStart in cell 4 at (4−1)×10 = 30.
            Assert.Equal(new[] { "-20\tR2x ", "30\tTS " }, loaded.StrategyToString());
            // The third AddRule argument is kept as the rule's Value.
            Assert.Equal(15, loaded.ListRules[1].Value);
            // Boxed values compare by type as well as by value, so each literal must have its
            // property's type; a double 25.0 against an int 25 would not be equal.
            Assert.Equal(new object[] { 25.0, 2.5, 3.0, -2, 10, true, 2 },
                new object[] { loaded.MaxUsedMargin, loaded.MaxPipValue, loaded.CloseByPLMoreThan, loaded.RestartAfterWin, loaded.CellSizePips, loaded.ApplyBreakeven, loaded.BreakevenExtraPips });
            Assert.Equal(new[] { 2, -4 }, loaded.StrategyAlerts.AllAlertCells());
            Assert.Equal(3.5, loaded.StrategyAlerts.PointAlert);
            Assert.False(loaded.StrategyAlerts.AlertBoxParams.ShowAlertWin);
            Assert.Equal(strategy.ArrTimedOrders, loaded.ArrTimedOrders);
            // A missing file gives null, not an exception.
            Assert.Null(DMMStrategy.Load(Path.Combine(m_appData.Folder, "none.str")));
        }

        /// <summary>
        /// Each row gives a rule type for cell 3 and what the 0.2-lot buy becomes once it runs:
        /// Double gives 0.4, Half 0.1, Close and Equal no position, Reverse a 0.2-lot sell.
        /// </summary>
        [Theory]
        [InlineData(ENUM_RULE_TYPE.Double, 0.4, true, ENUM_LAST_OP.LAST_OP_NONE)]
        [InlineData(ENUM_RULE_TYPE.Half, 0.1, true, ENUM_LAST_OP.LAST_OP_CLOSE_HALF)]
        [InlineData(ENUM_RULE_TYPE.Close, 0.0, true, ENUM_LAST_OP.LAST_OP_X)]
        [InlineData(ENUM_RULE_TYPE.Equal, 0.0, true, ENUM_LAST_OP.LAST_OP_X)]
        [InlineData(ENUM_RULE_TYPE.Reverse, 0.2, false, ENUM_LAST_OP.LAST_OP_REVERSE)]
        public void RuleTriggersInItsCellAndExecutes(ENUM_RULE_TYPE type, double lots, bool isBuy, ENUM_LAST_OP lastOperation)
        {
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.2);
            // The Close rule in cell −3 is a second rule that must stay untriggered while the
            // price rises.
            var row = NewPositionRow("EURUSD", new CRule(type, 3), new CRule(ENUM_RULE_TYPE.Close, -3));
            Assert.Equal(2, row.Rules.Count);
            // Applying the rules marks every strategy rule as applied.
            Assert.True(row.StrategyRules.All(rule => rule.IsApplied));

            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0009);   // 8 pips: cell 2
            UpdateRow(row);
            int index;
            // Below the cell's edge nothing triggers.
            Assert.Null(row.GetTriggeredTool(out index));

            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0012);   // 11 pips: cell 3, beyond its 10-pip edge
            UpdateRow(row);
            var rule = row.GetTriggeredTool(out index);
            Assert.Equal(type, rule.Type);
            // The index is the rule's place in the row, and the cell-3 rule came first.
            Assert.Equal(0, index);
            Assert.True(rule.IsTriggered && rule.IsBlinking);

            string message;
            Assert.True(m_executor.ExecuteRule(0, rule, row, out message));
            Assert.Contains("executed", message);
            var position = Position("EURUSD");
            // A closing rule leaves no position, counted as 0 lots; the side is checked only when
            // a position is left.
            Assert.Equal(lots, position == null ? 0 : position.Lots, 2);
            if (position != null)
                Assert.Equal(isBuy, position.IsBuy);
            Assert.Equal(lastOperation, row.LastOperation);
        }

        [Fact]
        public void RulePlacedByHandReplacesAndRemovesTheCellsRule()
        {
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            var row = NewPositionRow("EURUSD");

            // A second rule in the same cell replaces the first, and None removes it.
            Assert.True(row.AddReplaceRule(ENUM_RULE_TYPE.Double, 3));
            Assert.True(row.AddReplaceRule(ENUM_RULE_TYPE.Half, 3));
            Assert.Equal(ENUM_RULE_TYPE.Half, row.Rules.Single().Type);
            Assert.True(row.AddReplaceRule(ENUM_RULE_TYPE.None, 3));
            Assert.Empty(row.Rules);
        }

        [Fact]
        public void SpreadAboveTheMaximumHoldsOpeningRulesUntilThePendingTaskRunsThem()
        {
            new Action(() => new CPendingTasks())();    // an instance collected does not take the static tasks with it
            // The collection and the finalizer run force that instance away before any task is
            // added.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            var row = NewPositionRow("EURUSD", new CRule(ENUM_RULE_TYPE.Double, 3));
            // 30 points are 3.0 pips, the figure in the refusal message.
            m_terminal.SetSpread("EURUSD", 30);
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0012);
            UpdateRow(row);
            int index;
            var rule = row.GetTriggeredTool(out index);
            string message;

            // At this spread the opening Double rule is refused, while a Close rule in the same
            // cell passes.
            Assert.False(m_executor.CheckSpreadRestrictions(2, row, rule, out message));
            Assert.Contains("Spread 3.0 exceeded", message);
            Assert.True(m_executor.CheckSpreadRestrictions(2, row, new CRule(ENUM_RULE_TYPE.Close, 3), out message));

            // The refused rule is queued; the second task is a NewTimedOrder whose −0.3 is
            // expected to end as a 0.3-lot USDJPY sell.
            CPendingTasks.Add(2, 0, row, rule);
            CPendingTasks.Add(0, 0, new DMMRowContent(new CSymbol("USDJPY"), 5), new CRule(ENUM_RULE_TYPE.NewTimedOrder, 0, -0.3));
            Assert.True(CPendingTasks.Exists("EURUSD"));
            // Run returns false while the delay has not passed.
            Assert.False(CPendingTasks.Run(out message));       // not before its delay
            // With the spread back at 1 pip the queued rule can run.
            m_terminal.SetSpread("EURUSD", 10);
            var messages = new System.Collections.Generic.List<string>();
            var deadline = DateTime.Now.AddSeconds(15);
            // Polls every 100 ms for up to 15 seconds until the tasks of both symbols are gone,
            // keeping the message of each task that ran.
            while ((CPendingTasks.Exists("EURUSD") || CPendingTasks.Exists("USDJPY")) && DateTime.Now < deadline)
            {
                if (CPendingTasks.Run(out message))
                    messages.Add(message);
                Thread.Sleep(100);
            }

            // The Double rule sits at cell 3's 10-pip edge and doubles the 0.1-lot buy to 0.2.
            Assert.Contains(messages, m => m.StartsWith("Retrying EURUSD: 2x at 10 pips executed"));
            Assert.Contains("Retrying Sell executed", messages);
            Assert.Equal(0.2, Position("EURUSD").Lots, 2);
            Assert.False(Position("USDJPY").IsBuy);
            Assert.Equal(0.3, Position("USDJPY").Lots, 2);
        }

        [Fact]
        public void RowAlertBlinksOnceFiredUntilAcknowledged()
        {
            var alerts = new CRowAlerts();
            alerts.SetAlert(3, true, null);
            alerts.SetAlert(-2, true, false);
            // The copy must not follow later changes: it still shows both armed alerts and nothing
            // blinking.
            var before = new CRowAlerts(alerts);

            alerts.SetAlert(3, false, true);          // fired: no longer armed, blinking

            Assert.False(alerts.GetAlert(3));
            Assert.True(alerts.HasTriggeredAlert(3));
            // A fired alert leaves the armed list but stays among the blinking ones until
            // RemoveTriggeredAlerts.
            Assert.Equal(new[] { -2 }, alerts.AllAlerts());
            Assert.Equal(new[] { 3 }, alerts.AllBlinkAlerts());
            Assert.Equal(new[] { 3, -2 }, before.AllAlerts());
            Assert.Empty(before.AllBlinkAlerts());
            alerts.RemoveTriggeredAlerts();
            Assert.False(alerts.HasTriggeredAlert(3));
        }

        [Fact]
        public void BreakevenAndTrailingStopTriggerAtTheirLevels()
        {
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            var row = NewPositionRow("EURUSD");
            row.ApplyBreakeven = true;
            row.BreakevenExtraPips = 2;
            Assert.Equal(10, row.UpdateBreakeven(-10), 6);             // 10 USD lost, 1 USD a pip

            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0012);       // 11 pips
            UpdateRow(row);
            // The trigger level is the 10 pips returned above plus the 2 extra, 12 pips: 11 pips
            // falls short of it and 13 passes it.
            Assert.False(row.IsBreakevenTriggered());
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0014);       // 13 pips
            UpdateRow(row);
            Assert.True(row.IsBreakevenTriggered());

            row.TrailingTriggered = true;
            row.TrailingDistance = 5;
            // The stop sits the trailing distance below the current profit: 13 − 5 = 8 pips.
            row.UpdateTralingStopLoss();                               // stop at 8 pips
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0020);       // 19 pips: the stop follows to 14
            UpdateRow(row);
            // The stop follows the price up to 19 − 5 = 14.
            Assert.Equal(14, row.TrailingStopLoss, 6);
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0016);       // 15 pips
            UpdateRow(row);
            // At 15 pips the stop stays at 14 instead of following the price down, and it is not
            // reached.
            Assert.False(row.IsTrailingStopLossReached());
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0014);       // 13 pips
            UpdateRow(row);
            // 13 pips is below the 14-pip stop.
            Assert.True(row.IsTrailingStopLossReached());
        }

        [Fact]
        public void RestartAfterWinOpensANewTrade()
        {
            var strategy = new DMMStrategy { RestartAfterWin = 1 };
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            var row = NewPositionRow("EURUSD");
            string message;
            // The strategy's RestartAfterWin of 1 allows a single restart, counted on the row,
            // with the lots and side given here.
            m_executor.InitializeRestarting(strategy, row, 0.1, CTrade.OP_BUY, out message);
            CTrade.ClosePosition("EURUSD");
            // The row is set flat, as it is after its position closed.
            row.SetFlatPosition();

            Assert.Null(m_executor.DoRestart(row, -5, out message));    // a loss: no restart after a loss
            var restarted = m_executor.DoRestart(row, 5, out message);

            Assert.True(restarted.IsBuy);
            Assert.Equal(0.1, restarted.Lots, 2);
            Assert.Equal(ENUM_LAST_OP.LAST_OP_RESTART, row.LastOperation);
            Assert.Equal(0, row.RestartAfterWin);
            Assert.Null(m_executor.DoRestart(row, 5, out message));     // restarted once only
        }

        [Fact]
        public void CloseByPLTriggersAtTheSetPercentage()
        {
            var strategy = new DMMStrategy { CloseByPLMoreThan = 1, CloseByPLessThan = 2 };
            string message;

            // The thresholds are percentages of 10000: 1 percent is 100 above and 2 percent is 200
            // below. 50 and −150 stay inside, while 150 and −250 cross.
            Assert.False(m_executor.IsCloseByPLTriggered(strategy, 10000, 10000, 50, out message));
            Assert.True(m_executor.IsCloseByPLTriggered(strategy, 10000, 10000, 150, out message));
            Assert.Contains("upper restriction", message);
            Assert.False(m_executor.IsCloseByPLTriggered(strategy, 10000, 10000, -150, out message));
            Assert.True(m_executor.IsCloseByPLTriggered(strategy, 10000, 10000, -250, out message));
            Assert.Contains("lower restriction", message);
        }

        [Fact]
        public void FinishedRecordingIsSavedAndRemoved()
        {
            var stats = new CStrategyStats(new[] { "10\tX " }, true, 25, 5, 2, 3, 0, 1.5, -2, 0, 0, 10000, 0);
            stats.UpdatePairProfitLoss("EURUSD", 12.34);
            // 12.34 − 2.34 leaves 10.00, stored as 1000 cents.
            stats.UpdatePairProfitLoss("EURUSD", -2.34);
            stats.Finish(1, 3, 0, 0, 10100, 0);
            var collection = new CStrategyStatsCollection();

            // Add writes the recording to StrategyStats.xml in the settings folder, and a new
            // collection loads it from there.
            collection.Add(stats);
            var reloaded = new CStrategyStatsCollection();
            Assert.True(reloaded.Load());
            var saved = reloaded.Get().Single();
            Assert.Equal(1000, saved.DicPairPLcents["EURUSD"]);
            // The expected 1 matches the 10000 given at the start and the 10100 given at the
            // finish, a gain of 100 on 10000 as a percentage.
            Assert.Equal(1, saved.ReturnOnInvestment, 6);
            Assert.Equal(new[] { "10\tX " }, saved.ArrStrategyRules);
            // The start time must come back marked as UTC after the file round trip.
            Assert.Equal(DateTimeKind.Utc, saved.StartTimeUTC.Kind);

            // The removal is saved as well, so a fresh collection loads and finds nothing; the
            // fallback covers Get giving null.
            Assert.True(reloaded.Remove(saved.ID));
            Assert.True(new CStrategyStatsCollection().Load());
            Assert.Empty(new CStrategyStatsCollection().Get() ?? new CStrategyStats[0]);
            string file = m_appData.Folder + "StrategyStats.xml";
            File.WriteAllText(file, "<ArrayOfCStrategyStats><CStrategyStats>");     // recordings that cannot be read
            // With an unreadable file, Add fails and leaves the file as it was instead of
            // overwriting it.
            Assert.False(collection.Add(stats));
            Assert.Equal("<ArrayOfCStrategyStats><CStrategyStats>", File.ReadAllText(file));
        }

        [Fact]
        public void TradesOfOneSymbolNetIntoOnePositionWithItsPipsAndOpenPrice()
        {
            var first = CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            // Both buys open at the same 1.08510 ask, so the netted open price equals the first
            // one's however the two are combined.
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0012);        // 11 pips above the ask paid
            var trades = new CTradeCollection();
            trades.GetActiveTrades();
            var positions = new CPosCollection();

            positions.Update(trades);

            // Two 0.1-lot buys net into one 0.2-lot position carrying the 11 pips of each.
            Assert.Equal(0.2, positions[0].Lots, 6);
            Assert.Equal(11, positions[0].ProfitPips, 4);
            Assert.Equal(first.OpenPrice, positions[0].OpenPrice, 5);
        }

        [Fact]
        public void CurrencyExposureHasTheSignOfEachSide()
        {
            CTrade.OpenTrade("EURUSD", CTrade.OP_BUY, 0.1);
            CTrade.OpenTrade("USDJPY", CTrade.OP_SELL, 0.2);
            m_terminal.SetPrice("EURUSD", EURUSD_BID + 0.0030);        // the buy in profit
            var trades = new CTradeCollection();
            trades.GetActiveTrades();
            var positions = trades.GetPosCollection();

            var stats = CCurrencyStats.GetAccountCurrenciesStats(ref positions);

            // Each side is counted per currency. The EURUSD buy adds +0.1 EUR and −0.1 USD, and
            // the USDJPY sell adds −0.2 USD and +0.2 JPY, so USD totals −0.3.
            Assert.Equal(0.1, stats.Single(s => s.Currency == "EUR").LotsInBase, 6);
            Assert.Equal(-0.3, stats.Single(s => s.Currency == "USD").LotsInBase, 6);
            Assert.Equal(0.2, stats.Single(s => s.Currency == "JPY").LotsInBase, 6);
            Assert.True(stats.Single(s => s.Currency == "EUR").PL > 0);
        }
    }
}
