/*
 * Maps linearly between a price range and a vertical coordinate range, where TopPrice sits at TopX
 * and BotPrice at BotX. X turns a price into a coordinate and Price turns a coordinate back into a
 * price; both return 0 when either range has zero width or the input lies outside it.
 */
namespace ControlLib
{
    public class CPriceScale
    {
        public  double    TopPrice
        { get; set; }

        public double   BotPrice
        { get; set; }

        public double   TopX
        { get; set; }

        public double   BotX
        { get; set; }

        protected CPriceScale()
        {
            TopPrice = 0;
            BotPrice = 0;
            TopX = 0;
            BotX = 0;
        }

        public CPriceScale(double topPrice, double botPrice, double topX, double botX)
        {
            TopPrice = topPrice;
            BotPrice = botPrice;
            TopX = topX;
            BotX = botX;
        }

        public CPriceScale(CPriceScale priceScale)
        {
            TopPrice = priceScale.TopPrice;
            BotPrice = priceScale.BotPrice;
            TopX = priceScale.TopX;
            BotX = priceScale.BotX;
        }

        public double   X(double price)
        {
            // The range test expects BotPrice <= TopPrice, so only prices inside [BotPrice,
            // TopPrice] get a real coordinate.
            if (TopPrice == BotPrice || TopX == BotX || !(BotPrice <= price && price <= TopPrice))
                return 0;
            // Example: TopPrice 100, BotPrice 0, TopX 0, BotX 200, price 25 gives 0 + 200 * 75 /
            // 100 = 150.
            return TopX + (BotX - TopX) * (TopPrice - price) / (TopPrice - BotPrice);
        }

        public double   Price(double x)
        {
            if (TopPrice == BotPrice || TopX == BotX || !(TopX <= x && x <= BotX))
                return 0;
            // Inverse of X: with the same scale, x 150 gives 0 + 100 * 50 / 200 = 25.
            return BotPrice + (TopPrice - BotPrice) * (BotX - x) / (BotX - TopX);
        }
    }
}
