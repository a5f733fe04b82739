/*
 * Runs the bridge's MQL-style calls and its DDE quote feed against a CTerminal started afresh for
 * each test. The bridge side is static: the pipe client, its events and the quote connection
 * outlive a test, so any test that attaches handlers or opens the quote connection undoes that in
 * a finally block. The MQL-style calls are made with no connect step. That lets the first test
 * stop the terminal, watch the calls fail, and start a second terminal that the next call reaches.
 */
using System;
using System.Threading;
using ClassLib.MT4Bridge;
using ClassLib.MT4Bridge.QuotesGrabber;
using MT4Terminal;
using Xunit;

namespace ClassLib.Tests
{
    // the bridge (MQLFunctions -> MTClientPipe, MT4Quotes -> NDde) against the MT4 terminal stand-in
    public class BridgeTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in declaration order, so the temporary settings folder is in
        /// place before the terminal is built.
        /// </summary>
        private readonly TempAppData m_appData = new TempAppData();
        private readonly CTerminal m_terminal = new CTerminal(false);

        public BridgeTests()
        {
            // xUnit builds a new instance for every test, so every test starts with a serving
            // terminal.
            m_terminal.Start();
        }

        public void Dispose()
        {
            // In the connection test the terminal was already disposed, so this is its second
            // Dispose; it runs before the folder is deleted.
            m_terminal.Dispose();
            m_appData.Dispose();
        }

        [Fact]
        public void BridgeAnswersTheAccountAndReportsLostAndRestoredConnection()
        {
            Assert.Equal("MT4Terminal-Demo", MQLFunctions.AccountInfoString(ENUM_ACCOUNT_INFO_STRING.ACCOUNT_SERVER));
            new MTClientPipe("mt4em-other");        // a client for another pipe leaves the bridge's own pipe alone
            var account = MQLFunctions.AccountGet();
            Assert.Equal(10000, account.Balance);
            // No trade is open yet, so equity must equal the 10000 balance.
            Assert.Equal(account.Balance, account.Equity);

            int lost = 0, restored = 0;
            // The handlers are kept in locals so the finally block can remove exactly these from
            // the static events; left attached, they would keep counting in later tests.
            ConnectionLostHandler onLost = () => lost++;
            ConnectionRestoredHandler onRestored = () => restored++;
            MTClientPipe.OnConnectionLost += onLost;
            MTClientPipe.OnConnectionRestored += onRestored;
            try
            {
                m_terminal.Dispose();
                // Assert.Throws matches the exact type, so the bridge must raise a plain Exception
                // carrying the BridgeErrors text.
                Assert.Equal(BridgeErrors.CannotConnect, Assert.Throws<Exception>(() => MQLFunctions.AccountGet()).Message);
                Assert.Equal(BridgeErrors.CannotConnect, Assert.Throws<Exception>(() => MQLFunctions.AccountCurrency()).Message);
                // Two calls failed but the loss is reported once, not once per failed call.
                Assert.Equal(1, lost);

                // A second terminal serves the same pipe; the next call reaches it and the
                // restoration is reported once.
                using (var again = new CTerminal(false))
                {
                    again.Start();
                    Assert.Equal("USD", MQLFunctions.AccountCurrency());
                    Assert.Equal(1, restored);
                }
            }
            finally
            {
                MTClientPipe.OnConnectionLost -= onLost;
                MTClientPipe.OnConnectionRestored -= onRestored;
            }
        }

        [Fact]
        public void TradeOpensReportsClosesAndBooksItsProfit()
        {
            // Type 0 is the buy the profit check below assumes, whose profit grows as the price
            // rises.
            var trade = MQLFunctions.OpenTrade("EURUSD", 0, 0.1, 7, "mt4em");
            Assert.NotEqual(0, trade.Ticket);
            int[] changed = null;
            // The call fills the ref array; the new ticket must be among the changed ones.
            MQLFunctions.TradesChangedTickets(ref changed);
            Assert.Contains(trade.Ticket, changed);
            var open = MQLFunctions.OrderGet(trade.Ticket);
            Assert.Equal("EURUSD", open.Symbol);
            Assert.Equal(0.1, open.Lots);
            Assert.Equal(0, open.Type);

            m_terminal.SetPrice("EURUSD", 1.08700);
            double balance = MQLFunctions.AccountGet().Balance;
            Assert.True(MQLFunctions.CloseTrade(trade.Ticket, 0));

            var closed = MQLFunctions.OrderGet(trade.Ticket);
            Assert.True(closed.CloseTime > closed.OpenTime);
            // Profit is the price move times 100000 units a lot times 0.1 lots: an open at 1.08510
            // would give 0.0019 × 10000 = 19.00, compared to 2 decimals.
            Assert.Equal((1.08700 - trade.OpenPrice) * 100000 * 0.1, closed.Profit, 2);
            Assert.Equal(balance + closed.Profit, MQLFunctions.AccountGet().Balance, 2);
            // An unknown ticket gives an empty order rather than an exception, and the error code
            // is read straight after that call.
            Assert.Equal(0, MQLFunctions.OrderGet(999999).Ticket);
            Assert.Equal(4108, MQLFunctions.GetLastError());
        }

        [Fact]
        public void QuotesArriveAsTicksAfterSubscribe()
        {
            // Subscribing before CreateConnection must fail with NotConnected.
            Assert.Equal(BridgeErrors.NotConnected, Assert.Throws<Exception>(() => MT4Quotes.Subscribe("EURUSD")).Message);
            // The spread is in points: 15 points on the 1.09123 bid give the 1.09138 ask checked
            // at the end.
            m_terminal.SetSpread("EURUSD", 15);
            Tick received = null;
            using (var arrived = new ManualResetEventSlim())
            {
                MT4Quotes.OnTickContainer onTick = tick =>
                {
                    // Other symbols and earlier prices may tick too, so only the tick carrying the
                    // set bid ends the wait.
                    if (tick.symbol == "EURUSD" && tick.bid == 1.09123)
                    {
                        received = tick;
                        arrived.Set();
                    }
                };
                MT4Quotes.OnTick += onTick;
                try
                {
                    MT4Quotes.CreateConnection();
                    MT4Quotes.Subscribe("EURUSD");
                    m_terminal.SetPrice("EURUSD", 1.09123);
                    Assert.True(arrived.Wait(5000));
                }
                finally
                {
                    MT4Quotes.OnTick -= onTick;
                    // The quote connection is static, so it is closed even when the wait fails,
                    // and the next test again starts unconnected.
                    MT4Quotes.CloseConnection();
                }
            }
            // received is written before the event is set, so it is filled once the wait has
            // succeeded.
            Assert.Equal(1.09138, received.ask, 5);
        }
    }
}
