/*
 * Opens a market order through CTrade.OpenTrade, turning any exception into a false return with a
 * null trade and the exception message in errorDesc.
 */
using System;

using ClassLib.MT4Bridge;
using ClassLib.Core;


namespace ClassLib.Trading
{
    public partial class CExecutor
    {
        private object m_closeAllLocker = new object();

        //
        // Open Market Order needed for building a DFMM strategy
        //
        public bool OpenMarketOrder(string pair, double lots, int type, double slPips, double tpPips, out CTrade trade, out string errorDesc)
        {
            errorDesc = null;
            try
            {
                trade = CTrade.OpenTrade(pair, type, lots, slPips, tpPips);
            }
            catch (Exception e)
            {
                trade = null;
                errorDesc = e.Message;
            }
            // A null trade returned without an exception also gives false, with errorDesc left
            // null.
            return null != trade;
        }
    }
}
