using System;

namespace ClassLib.Core
{
    /// <summary>
    /// The DMM grid settings kept between sessions: visible pairs and the current strategy.
    /// </summary>
    public class SDMMSettings
    {
        /// <summary>
        /// These are public fields, which XmlSerializer writes like properties. The initializers
        /// are the defaults for a new instance and for elements missing from an older file. Arrays
        /// left null are not written and read back as null.
        /// </summary>
        public string[] arrVisiblePairs = null;
        public bool ShowOnlyActivePos = false;

        public bool StrategyEnabled = true;
        public CRule[] arrStrategyRules = null;
        public double MaxUsedMargin = 0;
        public double MaxFloatingPL = 0;
        public double MaxPipValue = 0;
        public double CloseByPLMoreThan = 0;
        public double CloseByPLessThan = 0;
        public int RestartAfterWin = 0;
        public int RestartAfterLoss = 0;
        public bool RestartAfterCLoseAll = false;
        public int MaximalSpread = 0;
        public int[] arrAlerts = null;
        public double PointAlert = 0;
        public CAlertBoxParams AlertBoxParams = null;
        public string StartegyFileName = null;
        public DateTime AutoTradeTime = DateTime.MinValue;
        public STimedOrder[] arrTimedOrders = null;
        public DateTime AutoCloseTime = DateTime.MinValue;
        public bool StartRecordingOnTimedOrders = true;
        public int CellSizePips = 5;
        public bool ApplyBreakeven = false;
        public int BreakevenExtraPips = 0;
    }
}
