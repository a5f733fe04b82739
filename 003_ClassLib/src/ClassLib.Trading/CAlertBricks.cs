/*
 * Captures a strategy's settings as a flat struct that can be written to and read back from XML.
 * The constructor reads every setting from a DMMStrategy: rule list, risk limits, restart
 * counters, alert cells, alert box parameters, timed orders and breakeven settings. The XmlInclude
 * attributes register the rule and alert-box types with XmlSerializer.
 */
using System.Xml.Serialization;
using ClassLib.Core;

namespace ClassLib.Trading
{
    /// <summary>
    /// XmlSerializer must know these element types in advance to write and read the rule array and
    /// the alert box parameters.
    /// </summary>
    [XmlInclude(typeof(CRule))]
    [XmlInclude(typeof(CAlertBoxParams))]
    public struct SStrategyParams {

        public CRule[] arrRules;

        public bool IsEnabled ;
        public double MaxUsedMargin ;
        public double MaxFloatingPL ;
        public double MaxPipValue ;
        public double CloseByPLMoreThan ;
        public double CloseByPLessThan ;
        public int RestartAfterWin ;
        public int RestartAfterLoss ;
        public bool IsRestartAfterCLoseAll ;
        public int MaximalSpread ;
        public int[] arrAlertBricks ;
        public double PointAlert ;
        public CAlertBoxParams AlertBoxParams ;
        public STimedOrder[] ArrTimedOrders ;
        public bool StartRecordingOnTimedOrders ;

        public int CellSizePips ;
        public bool ApplyBreakeven ;
        public int BreakevenExtraPips;


        public SStrategyParams(DMMStrategy strategy) {

            // ToArray gives the struct its own array, so later edits to the strategy's rule list
            // do not change this snapshot.
            arrRules = strategy.ListRules.ToArray();
            IsEnabled = strategy.IsEnabled;
            MaxUsedMargin = strategy.MaxUsedMargin;
            MaxFloatingPL = strategy.MaxFloatingPL;
            MaxPipValue = strategy.MaxPipValue;
            CloseByPLMoreThan = strategy.CloseByPLMoreThan;
            CloseByPLessThan = strategy.CloseByPLessThan;
            RestartAfterWin = strategy.RestartAfterWin;
            RestartAfterLoss = strategy.RestartAfterLoss;
            IsRestartAfterCLoseAll = strategy.IsRestartAfterCLoseAll;
            MaximalSpread = strategy.MaximalSpread;
            arrAlertBricks = strategy.StrategyAlerts.AllAlertCells();
            PointAlert = strategy.StrategyAlerts.PointAlert;
            // A new CAlertBoxParams is built from the strategy's instance rather than sharing that
            // reference.
            AlertBoxParams = new CAlertBoxParams(strategy.StrategyAlerts.AlertBoxParams);
            // Arrays are reference types, so this field and the strategy hold the same timed-order
            // array.
            ArrTimedOrders = strategy.ArrTimedOrders;
            StartRecordingOnTimedOrders = strategy.StartRecordingOnTimedOrders;
            CellSizePips = strategy.CellSizePips;
            ApplyBreakeven = strategy.ApplyBreakeven;
            BreakevenExtraPips = strategy.BreakevenExtraPips;
        }
    }
}
