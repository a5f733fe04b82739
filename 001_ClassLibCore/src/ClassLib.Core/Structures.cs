/*
 * Plain value types for order settings: a timed order for one pair, and the defaults for the new
 * order dialog.
 */
namespace ClassLib.Core
{
    public struct STimedOrder
    {
        public string Pair;
        public bool IsEnabled;
        public bool IsBuy;
        public double Volume;
        public bool InLots;

        /// <summary>
        /// Gives a disabled buy of zero volume counted in lots; the parameterless default instead
        /// leaves IsBuy and InLots false.
        /// </summary>
        public STimedOrder(string pair)
        {
            Pair = pair;
            IsEnabled = false;
            IsBuy = true;
            Volume = 0.0;
            InLots = true;
        }

        public STimedOrder(string pair, bool isEnabled, bool isBuy, double volume, bool inLots)
        {
            Pair = pair;
            IsEnabled = isEnabled;
            IsBuy = isBuy;
            Volume = volume;
            InLots = inLots;
        }
    }
}

namespace ClassLib.Core
{
    // new order dialog defaults
    public struct SDefalutOrderParams
    {
        public double Lots;
        public double VolumeInPipValue;
        /// <summary>
        /// Tells whether MarketTP and MarketSL are read as pips, price, risk or profit.
        /// </summary>
        public EOrderParamType SLTPType;
        public double MarketTP;
        public double MarketSL;
        public bool DisableConfirmation;
        public bool DisableSuccessMessage;
    }
}
