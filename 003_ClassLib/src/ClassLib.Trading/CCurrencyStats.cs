using System;
using System.Collections.Generic;

namespace ClassLib.Trading
{
    /// <summary>
    /// Currency statistics class. The class is used in account watch tool for counting lots per currency statistics.
    /// </summary>
    public class CCurrencyStats
    {
        public string Currency;     // currency
        public double PartInPL;     // currency part in full               
        public double PL;           // currency profit/loss 
        public double LotsInBase;   // aggregated open lots in base currency
        public double LotsInUSD;    // aggregated open lots in USD
        public double PartInAccount;// currency part in account lots

        public double CurrencyCost;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="currrency">Currency</param>
        /// <param name="currrencyCost">Currency value in USD</param>
        public CCurrencyStats( string currrency, double currrencyCost )
        {
            Currency = currrency;
            LotsInBase = 0;
            LotsInUSD = 0;
            PartInAccount = 0;

            CurrencyCost = currrencyCost;
        }
        /// <summary>
        /// Adds open lots to the currency statistics.
        /// </summary>
        /// <param name="lots">open lots</param>
        /// <param name="isLong">long/short</param>
        public void AddLots( double lots, bool isLong )
        {
            // for short positions in quote currency lots will be negative
            if( !isLong ) 
                lots *= -1;

            // For example, AddLots(0.5, false) with cost 10 subtracts 0.5 from LotsInBase and 5
            // from LotsInUSD.
            LotsInBase += lots;
            LotsInUSD += lots * CurrencyCost;
        }
        /// <summary>
        /// Gets account currency statistics.
        /// </summary>
        /// <param name="posCollection">Open position collection</param>
        /// <returns>Array of account currency statistics</returns>
        public static CCurrencyStats[] GetAccountCurrenciesStats( ref CTradeCollection posCollection )
        {
            string baseCurrency;
            string quoteCurrency;
            // init currency statistics
            List<CCurrencyStats> stats = new List<CCurrencyStats>();

            // The result holds one entry per distinct currency, in order of first appearance.
            foreach( CTrade pos in posCollection )
            {
                CSymbol symb = null;
                PairToBaseQuoteCurrencies( pos.Symbol, out baseCurrency, out quoteCurrency );
                // add baseCurrency
                int idx = GetIndexOfCurrency( stats, baseCurrency );
                if( idx >= 0 )
                {
                    stats[idx].AddLots( pos.Lots, pos.IsBuy );
                }
                else
                {
                    symb = new CSymbol( pos.Symbol );
                    // CurrencyCost is the pip value of the first symbol that introduces this
                    // currency, or 10 if that symbol is invalid. Later pairs with the same
                    // currency never change it.
                    CCurrencyStats item = new CCurrencyStats( baseCurrency, symb.IsValid() ? symb.PipValue : 10 );
                    item.AddLots( pos.Lots, pos.IsBuy );
                    stats.Add( item );
                }
                // add quoteCurrency
                idx = GetIndexOfCurrency( stats, quoteCurrency );
                if( idx >= 0 )
                {
                    // The quote currency moves opposite to the trade. Buying EURUSD adds +lots to
                    // EUR and -lots to USD.
                    stats[idx].AddLots( pos.Lots, !pos.IsBuy );
                }
                else
                {
                    if( symb == null ) 
                        symb = new CSymbol( pos.Symbol );
                    // Reuses the CSymbol built for the base entry, if one was built, instead of
                    // creating a second one.
                    CCurrencyStats item = new CCurrencyStats( quoteCurrency, symb.IsValid() ? symb.PipValue : 10 );
                    item.AddLots( pos.Lots, !pos.IsBuy );
                    stats.Add( item );
                }
            }
            // copy to array
            CCurrencyStats[] arrStats = stats.ToArray();
            stats.Clear();
            stats = null;
            // update PL per currency
            CCurrencyStats.UpdateCurrencyPL( ref posCollection, ref arrStats );
            return arrStats;
        }
        /// <summary>
        /// Updates currency statistics with currency PL values and PL parts in the account.
        /// </summary>
        /// <param name="posCollection">Open position collection</param>
        /// <param name="arrStats">Array of one-pair currency statistics</param>
        public static void UpdateCurrencyPL( ref CTradeCollection posCollection, ref CCurrencyStats[] arrStats )
        {
            if( posCollection == null || arrStats == null ) return;

            // Only PL is reset, so repeated calls do not accumulate it.
            foreach( CCurrencyStats item in arrStats ) item.PL = 0;

            string baseCurrency = null;
            string quoteCurrency = null;
            double cycleProfit = 0.0;

            foreach( CTrade pos in posCollection )
            {
                PairToBaseQuoteCurrencies( pos.Symbol, out baseCurrency, out quoteCurrency );
                int idxBase = GetIndexOfCurrency( arrStats, baseCurrency );
                int idxQuoted = GetIndexOfCurrency( arrStats, quoteCurrency );

                // Positions whose currencies are missing from arrStats are skipped.
                if( idxBase >= 0 && idxQuoted >= 0 )
                {
                    // Position profit is converted with the quote currency's cost and split with
                    // opposite signs. For example, a buy with ProfitPips 20 and cost 10 gives pl
                    // 200: base +200, quote -200.
                    double pl = pos.ProfitPips * arrStats[idxQuoted].CurrencyCost;
                    arrStats[idxBase].PL += pos.IsBuy ? pl : -pl;
                    arrStats[idxQuoted].PL += pos.IsBuy ? -pl : pl;
                    // The absolute amounts are summed, so PartInPL is a signed share and can be
                    // negative.
                    cycleProfit += Math.Abs( pl );
                }
            }
            // compute total account open positions
            double accPositionThroughput = 0.0;
            foreach( CCurrencyStats it in arrStats )
            {
                // Absolute values are summed so long and short exposure both count. The signed
                // PartInAccount values therefore have absolute sizes that total 100.
                accPositionThroughput += Math.Abs( it.LotsInUSD );
            }
            // compute currency volume is the account
            foreach( CCurrencyStats item in arrStats )
            {
                // When every position has zero profit, PartInPL is not assigned and keeps its
                // previous value.
                if( cycleProfit != 0.0 )
                    item.PartInPL = 100.0 * item.PL / cycleProfit;

                if( accPositionThroughput > 0 )
                {
                    item.PartInAccount = 100 * item.LotsInUSD / accPositionThroughput;
                }
            }
        }
        /// <summary>
        /// Gets a currency index from a list of account currency statistics.
        /// </summary>
        /// <param name="listStats">List of one-pair currency statistics</param>
        /// <param name="currency">Currency</param>
        /// <returns>A currency index into the specified CCurrencyStats list</returns>
        private static int GetIndexOfCurrency( List<CCurrencyStats> listStats, string currency )
        {
            if( listStats == null || listStats.Count == 0 ) return -1;
            for( int i = 0; i < listStats.Count; i++ )
            {
                // The match ignores case. A null currency matches an entry whose Currency is null.
                if( String.Compare( currency, listStats[i].Currency, true ) == 0 ) return i;
            }
            return -1;
        }
        /// <summary>
        /// Gets a currency index from an array of account currency statistics.
        /// </summary>
        /// <param name="arrStats">Array of one-pair currency statistics</param>
        /// <param name="currency">Currency</param>
        /// <returns>A currency index into the specified CCurrencyStats array</returns>
        private static int GetIndexOfCurrency( CCurrencyStats[] arrStats, string currency )
        {
            if( arrStats == null || arrStats.Length == 0 ) return -1;
            for( int i = 0; i < arrStats.Length; i++ )
            {
                if( String.Compare( currency, arrStats[i].Currency, true ) == 0 ) return i;
            }
            return -1;
        }
        /// <summary>
        /// Sets currency pair names to passed output parameters.
        /// </summary>
        /// <param name="pair">An account symbol</param>
        /// <param name="baseCurr">Base currency</param>
        /// <param name="quoteCurr">Quote currency</param>
        private static void PairToBaseQuoteCurrencies( string pair, out string baseCurr, out string quoteCurr )
        {
            baseCurr = null;
            quoteCurr = null;
            if( pair != null )
            {
                baseCurr = pair.Substring( 0, 3 );
                // Symbols of six or more characters take characters 3-5 as the quote currency, so
                // "EURUSDm" gives EUR/USD. Shorter symbols take their last three characters. A
                // symbol under three characters makes Substring throw.
                quoteCurr = pair.Length >= 6 ? pair.Substring( 3, 3 ) : pair.Substring( pair.Length - 3 );
            }
        }
    }
}
