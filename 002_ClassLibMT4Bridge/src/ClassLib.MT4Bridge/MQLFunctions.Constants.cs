namespace ClassLib.MT4Bridge
{
    public partial class MQLFunctions
    {
        // trade operations (OrderSend, OpenTrade)
        public const int OP_BUY = 0;
        /// <summary>
        /// Same values as ClassLib.Core.OrderType.
        /// </summary>
        public const int OP_SELL = 1;

        // MarketInfo() modes
        public const int MODE_POINT = 11;
        /// <summary>
        /// Like MODE_POINT, these are sent unchanged as MarketInfo's type argument, so they must
        /// keep the numbers the other end of the pipe expects.
        /// </summary>
        public const int MODE_TICKVALUE = 16;
        public const int MODE_TICKSIZE = 17;
        public const int MODE_MINLOT = 23;
        public const int MODE_LOTSTEP = 24;
        public const int MODE_MAXLOT = 25;
        public const int MODE_MARGINREQUIRED = 32;
    }
}
