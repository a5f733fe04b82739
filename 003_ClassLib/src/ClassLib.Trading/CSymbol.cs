/*
 * Wraps one trading symbol's static properties (name, point, pip, digits) and reads live values
 * such as ask, bid, spread, tick value and margin through the MQL bridge. Each live getter returns
 * a fallback value when the symbol has no name or the call throws, and records the exception
 * message in m_lastError. CSymbolCollection caches symbols looked up by name, case-insensitively,
 * so constructing a CSymbol from a name queries the bridge only the first time a valid symbol is
 * seen.
 */
using System;
using ClassLib.MT4Bridge;
using static ClassLib.MT4Bridge.MQLFunctions;

namespace ClassLib.Trading
{
    public class CSymbol
    {
        public string Name { get; set; }
        public double Point { get; set; }
        public double Pip { get; set; }
        public int Digits { get; set; }

        public double PipValue
        {
            get {
                // Money value of one pip: with a tick value of 1, a pip of 0.0001 and a point of
                // 0.00001, the result is 1 × 10 = 10. It falls back to 10 when Point is not
                // positive.
                return (Point > 0) ? (PointValue * Pip / Point) : 10;
            }
        }

        public bool IsValid() {
            return (Name != null );
        }

        /// <summary>
        /// Every getter that calls the bridge clears this first, so it only ever holds the error
        /// from the most recent call.
        /// </summary>
        private string m_lastError { get; set; }
        private void ResetLastError() { m_lastError = string.Empty;  }

        public CSymbol() {
            Name = null;
            Point = 0;
            Pip = 0;
            Digits = 0;
            ResetLastError();
        }
        public CSymbol(CSymbol symbol) {
            Name = symbol.Name;
            Point = symbol.Point;
            Pip = symbol.Pip;
            Digits = symbol.Digits;
            ResetLastError();
        }

        /// <summary>
        /// Copies the cached symbol's fields, so this instance can be changed without touching the
        /// cache. An unknown name gives an invalid symbol whose name is null.
        /// </summary>
        public CSymbol(string name) {
            ResetLastError();

            CSymbol symbol = CSymbolCollection.Get(name);
            Name = symbol.Name;
            Point = symbol.Point;
            Pip = symbol.Pip;
            Digits = symbol.Digits;
        }

        /// <summary>
        /// Tick value from MarketInfo, or 1 when the symbol is invalid or the call throws.
        /// </summary>
        public double PointValue {
            get {
                double result = 1;
                ResetLastError();
                if(IsValid())
                {

                    try
                    {
                        result = MarketInfo(Name, MODE_TICKVALUE);
                    }
                    catch (Exception e)
                    {
                        result = 1;
                        m_lastError = e.Message;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Current spread from the bridge, defaulting to 1 on an invalid symbol or an error.
        /// </summary>
        public int Spread
        {
            get {
                int result = 1;
                ResetLastError();
                if(IsValid()) {

                    try
                    {
                        result = (int)SymbolInfoInteger(Name, ENUM_SYMBOL_INFO_INTEGER.SYMBOL_SPREAD);
                    }
                    catch (Exception e)
                    {
                        result = 1;
                        m_lastError = e.Message;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Ask and Bid return 0 rather than throwing when the symbol is invalid or the bridge
        /// fails.
        /// </summary>
        public double Ask()
        {
            double result = 0;
            ResetLastError();
            if(IsValid()) {
                try
                {
                    result = SymbolInfoDouble(Name, ENUM_SYMBOL_INFO_DOUBLE.SYMBOL_ASK);
                }
                catch (Exception e)
                {
                    result = 0;
                    m_lastError = e.Message;
                }

            }
            return result;
        }

        public double Bid()
        {
            double result = 0;
            ResetLastError();
            if (IsValid()) {
                try
                {
                    result = SymbolInfoDouble(Name, ENUM_SYMBOL_INFO_DOUBLE.SYMBOL_BID);
                }
                catch (Exception e)
                {
                    result = 0;
                    m_lastError = e.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// With a pip of 0.0001, a price distance of 0.0025 is 25 pips. A zero pip gives 0 instead
        /// of dividing by zero.
        /// </summary>
        public double PriceToPips(double price) {
            return (Pip > 0) ? (price / Pip) : 0;
        }
        public double PipsToPrice(double pips) {
            return pips * Pip;
        }


        public double MarginRequired() {
            double result = 0;
            ResetLastError();
            if (IsValid()) {
                try
                {
                    result = MarketInfo(Name, MODE_MARGINREQUIRED);
                }
                catch (Exception e)
                {
                    result = 0;
                    m_lastError = e.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Defaults apply when the symbol is invalid; after a bridge error the maximum lot falls to
        /// 10 instead of 100.
        /// </summary>
        public double NormalizeOrderLots(double size) {
            double minLot = 0.01, lotStep = 0.01, maxLot = 100;
            ResetLastError();

            if (IsValid())
            {
                try
                {
                    minLot = MarketInfo(Name, MODE_MINLOT);
                    lotStep = MarketInfo(Name, MODE_LOTSTEP);
                    maxLot = MarketInfo(Name, MODE_MAXLOT);
                }
                catch (Exception e)
                {
                    m_lastError = e.Message;
                    minLot = 0.01; lotStep = 0.01; maxLot = 10;
                }
            }
            // Rounds to the nearest lot step, then clamps to the limits: 0.237 lots with a 0.01
            // step gives 0.24, and 0.003 rises to a 0.01 minimum lot. A non-positive limit is not
            // applied.
            double lots = lotStep * Math.Round(size / lotStep);
            if (minLot > 0 && lots < minLot )
            {
                lots = minLot;
            }
            if(maxLot > 0  && lots > maxLot)
            {
                lots = maxLot;
            }
            return lots;
        }


        // Static members

        public static int AllSymbolNames(ref string[] arrSymbols, bool selected = true)
        {
            int result = 0;

            try
            {
                result = MQL_SymbolsAllNames(ref arrSymbols);
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Without a supplied list, the terminal's symbol names are fetched first. Names match
        /// case-insensitively, and a failed fetch gives false.
        /// </summary>
        public static bool IsSymbolSelected(string name, string[] arrSymbols = null)
        {
            if (arrSymbols == null)
            {
                AllSymbolNames(ref arrSymbols, true);
            }

            return arrSymbols != null && Array.Exists(arrSymbols, delegate (string element) { return (0 == String.Compare(element, name, true)); });
        }

        /// <summary>
        /// Formats with the symbol's number of decimals: with 5 digits, 1.1 becomes "1.10000".
        /// </summary>
        public string PriceToString(double price) {
            string dataFormat = String.Format("F{0}", Digits);
            return price.ToString(dataFormat);
        }

    }

    /// <summary>
    /// Process-wide cache of symbols, grown one entry at a time; only valid symbols are stored.
    /// </summary>
    public static class CSymbolCollection
    {
        private static CSymbol[] s_arrCollection = new CSymbol[] { };

        public static CSymbol Get(string pair) {

            int index = IndexOf(pair);
            if(index < 0) {

                CSymbol symbol = RequestSymbol(pair);
                // An invalid lookup is returned to the caller but not cached, so the next call for
                // that name asks the bridge again.
                if (!symbol.IsValid())
                {
                    return symbol;
                }

                index = s_arrCollection.Length;
                Array.Resize(ref s_arrCollection, index + 1);
                s_arrCollection[index] = symbol;
            }

            return s_arrCollection[index];

        }

        /// <summary>
        /// Any bridge exception yields a symbol with a null name, which IsValid reports as invalid.
        /// </summary>
        private static CSymbol RequestSymbol(string pair) {
            CSymbol symbol = new CSymbol();
            try
            {
                SYMBOL requestedSymbol = MQL_SymbolGet(pair);
                symbol.Name = requestedSymbol.Name;
                symbol.Point = requestedSymbol.Point;
                symbol.Pip = requestedSymbol.Pip;
                symbol.Digits = requestedSymbol.Digits;
            }
            catch
            {
                symbol.Name = null;
            }

            return symbol;
        }

        private static int IndexOf(string pair) {
            // Case-insensitive name match; returns -1 when the pair is not cached.
            return Array.FindIndex(s_arrCollection, x => { return 0 == string.Compare(x.Name, pair, true); });
        }
    }
}
