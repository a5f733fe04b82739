/*
 * Holds a strategy as a list of rules keyed by cell code, together with account limits, restart
 * counters, timed-order settings and alert data, and carries those rules out on open positions.
 * DMMStrategy is built from defaults, from another strategy, from SDMMSettings or from an XML file
 * through SStrategyParams, and it is saved back the same way. CExecutor takes a rule and a
 * DMMRowContent row, checks the spread, floating P/L and used margin limits before any rule that
 * adds exposure, then closes, scales or reverses the pair's position through CTrade. It also keeps
 * restart counters on the row and reopens the initial lot size after a win or loss, and decides
 * when account P/L measured against a base balance should close everything. The closing-type rules
 * Close, Half, ReverseHalf, Breakeven, Equal and TrailingStopLoss always skip the limit checks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

using ClassLib.MT4Bridge;
using ClassLib.Core;

namespace ClassLib.Trading
{
    /// <summary>
    /// Mutable strategy settings. The margin, floating P/L, pip value and spread limits treat zero
    /// or less as switched off, because each check first requires the limit to be above zero.
    /// </summary>
    [Serializable()]
    public class DMMStrategy
    {
        // if strategy is enabled (true), restrictionand rules apply; otherwise, they are ignored.
        public bool IsEnabled { get; set; }

        // List of rules
        public List<CRule> ListRules { get; set; }

        /// <summary>
        /// Compared with the used margin passed to CheckRuleRestrictions and
        /// CheckNewOrderRestrictions; a value of zero or less turns this check off.
        /// </summary>
        public double MaxUsedMargin { get; set; }
        /// <summary>
        /// Compared directly with the floating P/L argument, so only a value above the limit
        /// blocks. For example, with a limit of 500, a floating P/L of 600 blocks and one of -600
        /// does not.
        /// </summary>
        public double MaxFloatingPL { get; set; }
        /// <summary>
        /// Checked against the whole position's pip value in CheckNewOrderRestrictions, which
        /// refuses the order outright instead of reducing lots.
        /// </summary>
        public double MaxPipValue { get; set; }

        // close all and start from the beginning
        //  if profit is equals or more than this value (% of Account balance)
        public double CloseByPLMoreThan { get; set; }

        // close all and start from the beginning
        //  if loss is equals or more than this value (% of Account balance)
        public double CloseByPLessThan { get; set; }

        // Re-start after a win using exactly the same lot size as defined
        // by the current row.
        // 0 = No restart; postive = restart in the same direction; negative = restart in the opposite direction
        public int RestartAfterWin { get; set; }

        // If the value is less then 0, use Abs value of RestartAfterWin
        public int RestartAfterWinTimes { get { return Math.Abs(RestartAfterWin); } }

        // Re-start after a win using exactly the same direction as the current row
        public bool RestartAfterWinIsSameDir { get { return RestartAfterWin > 0; } }

        // Re-start after a lost using exactly the same lot size as defined
        // by the current row.
        // 0 = No restart; postive = restart in the same direction; negative = restart in the opposite direction
        public int RestartAfterLoss { get; set; }

        // If the value is less then 0, use Abs value of RestartAfterLoss
        public int RestartAfterLossTimes { get { return Math.Abs(RestartAfterLoss); } }

        // Re-start after a loss using exactly the same direction
        public bool RestartAfterLossIsSameDir { get { return RestartAfterLoss > 0; } }

        // If restart after win is applied and current position is closed by other
        // restrictions, start figuring out if we need to restart or not
        public bool IsRestartAfterCLoseAll { get; set; }

        /// <summary>
        /// Compared in pips with content.SpreadPips, and only for rules that add exposure. A spread
        /// equal to the limit still passes because the test is strictly greater.
        /// </summary>
        public int MaximalSpread { get; set; }

        /// <summary>
        /// Copies of a strategy clone this object through the CStrategyAlerts copy constructor
        /// instead of sharing it.
        /// </summary>
        public CStrategyAlerts StrategyAlerts { get; set; }

        /// <summary>
        /// Save sets this only after the file was written without error. Load never sets it, so a
        /// loaded strategy starts with null here.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// DateTime.MinValue means no time is set. The copy constructor, the settings constructor
        /// and UpdateRestrictions reset a time more than 60 seconds in the past to MinValue.
        /// </summary>
        public DateTime AutoTradeTime { get; set; }
        /// <summary>
        /// Both copy paths assign the same array reference, so a copied strategy and its source
        /// share one set of timed orders.
        /// </summary>
        public STimedOrder[] ArrTimedOrders { get; set; }

        /// <summary>
        /// Follows the same 60-second expiry rule as AutoTradeTime. Load leaves it at MinValue.
        /// </summary>
        public DateTime AutoCloseTime { get; set; }

        public bool StartRecordingOnTimedOrders { get; set; }

        /// <summary>
        /// Pip distance of one cell step. CellCodeToTarget multiplies codes by it, and
        /// StrategyToString passes it to CRule.TargetPips.
        /// </summary>
        public int CellSizePips { get; set; }

        public bool ApplyBreakeven { get; set; }
        public int BreakevenExtraPips { get; set; }


        /// <summary>
        /// Defaults: every limit, restart counter and breakeven setting is zero or false, apart
        /// from IsEnabled and StartRecordingOnTimedOrders, which start true. The cell size comes
        /// from DMMRowContent.CELL_PIP_SIZE.
        /// </summary>
        public DMMStrategy()
        {
            IsEnabled = true;
            ListRules = new List<CRule>();

            MaxUsedMargin = 0;
            MaxFloatingPL = 0;
            MaxPipValue = 0;

            CloseByPLMoreThan = 0;
            CloseByPLessThan = 0;

            RestartAfterWin = 0;
            RestartAfterLoss = 0;
            IsRestartAfterCLoseAll = false;

            MaximalSpread = 0;
            StrategyAlerts = new CStrategyAlerts();
            FileName = null;

            AutoTradeTime = DateTime.MinValue;
            ArrTimedOrders = null;

            AutoCloseTime = DateTime.MinValue;

            StartRecordingOnTimedOrders = true;

            CellSizePips = DMMRowContent.CELL_PIP_SIZE;

            ApplyBreakeven = false;
            BreakevenExtraPips = 0;
        }

        /// <summary>
        /// Builds a new rule list holding the source's elements, so adding or removing rules on the
        /// copy leaves the source list unchanged. Alerts are cloned, while the timed-order array is
        /// shared.
        /// </summary>
        public DMMStrategy(DMMStrategy strategy)
        {
            IsEnabled = strategy.IsEnabled;
            ListRules = strategy.ListRules != null ? new List<CRule>(strategy.ListRules.ToArray()) : new List<CRule>();

            MaxUsedMargin = strategy.MaxUsedMargin;
            MaxFloatingPL = strategy.MaxFloatingPL;
            MaxPipValue = strategy.MaxPipValue;

            CloseByPLMoreThan = strategy.CloseByPLMoreThan;
            CloseByPLessThan = strategy.CloseByPLessThan;

            RestartAfterWin = strategy.RestartAfterWin;
            RestartAfterLoss = strategy.RestartAfterLoss;
            IsRestartAfterCLoseAll = strategy.IsRestartAfterCLoseAll;

            MaximalSpread = strategy.MaximalSpread;

            StrategyAlerts = new CStrategyAlerts(strategy.StrategyAlerts);
            FileName = strategy.FileName;

            // A set time is kept only if adding 60 seconds does not place it before now. For
            // example, at 12:00:00 a time of 11:59:30 is kept (12:00:30 is not earlier), but
            // 11:58:30 becomes MinValue (11:59:30 is earlier).
            AutoTradeTime = DateTime.MinValue != strategy.AutoTradeTime && !(strategy.AutoTradeTime.AddSeconds(60) < DateTime.Now) ? strategy.AutoTradeTime : DateTime.MinValue;
            ArrTimedOrders = strategy.ArrTimedOrders;

            AutoCloseTime = DateTime.MinValue != strategy.AutoCloseTime && !(strategy.AutoCloseTime.AddSeconds(60) < DateTime.Now) ? strategy.AutoCloseTime : DateTime.MinValue;

            StartRecordingOnTimedOrders = strategy.StartRecordingOnTimedOrders;

            CellSizePips = strategy.CellSizePips;

            ApplyBreakeven = strategy.ApplyBreakeven;
            BreakevenExtraPips = strategy.BreakevenExtraPips;
        }

        /// <summary>
        /// Maps settings fields one to one. A null rule array gives an empty list, and the alert
        /// data is assembled from three separate settings fields.
        /// </summary>
        public DMMStrategy(SDMMSettings settings)
        {
            IsEnabled = settings.StrategyEnabled;
            ListRules = settings.arrStrategyRules != null ? new List<CRule>(settings.arrStrategyRules) : new List<CRule>();

            MaxUsedMargin = settings.MaxUsedMargin;
            MaxFloatingPL = settings.MaxFloatingPL;
            MaxPipValue = settings.MaxPipValue;

            CloseByPLMoreThan = settings.CloseByPLMoreThan;
            CloseByPLessThan = settings.CloseByPLessThan;

            RestartAfterWin = settings.RestartAfterWin;
            RestartAfterLoss = settings.RestartAfterLoss;
            IsRestartAfterCLoseAll = settings.RestartAfterCLoseAll;

            MaximalSpread = settings.MaximalSpread;
            StrategyAlerts = new CStrategyAlerts(settings.arrAlerts, settings.PointAlert, settings.AlertBoxParams);

            FileName = settings.StartegyFileName;

            // This is the same 60-second rule as in the copy constructor, written as its negation:
            // unset or stale gives MinValue, otherwise the time is kept.
            AutoTradeTime = DateTime.MinValue == settings.AutoTradeTime || settings.AutoTradeTime.AddSeconds(60) < DateTime.Now ? DateTime.MinValue : settings.AutoTradeTime;
            ArrTimedOrders = settings.arrTimedOrders;

            AutoCloseTime = DateTime.MinValue == settings.AutoCloseTime || settings.AutoCloseTime.AddSeconds(60) < DateTime.Now ? DateTime.MinValue : settings.AutoCloseTime;

            StartRecordingOnTimedOrders = settings.StartRecordingOnTimedOrders;

            CellSizePips = settings.CellSizePips;

            ApplyBreakeven = settings.ApplyBreakeven;
            BreakevenExtraPips = settings.BreakevenExtraPips;
        }


        /// <summary>
        /// Copies every setting except ListRules, so the strategy keeps its current rules while the
        /// limits, restart counters, alerts and times follow the given strategy.
        /// </summary>
        public void UpdateRestrictions(DMMStrategy strategy)
        {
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

            StrategyAlerts = new CStrategyAlerts(strategy.StrategyAlerts);
            FileName = strategy.FileName;

            AutoTradeTime = DateTime.MinValue != strategy.AutoTradeTime && !(strategy.AutoTradeTime.AddSeconds(60) < DateTime.Now) ? strategy.AutoTradeTime : DateTime.MinValue;
            ArrTimedOrders = strategy.ArrTimedOrders;

            AutoCloseTime = DateTime.MinValue != strategy.AutoCloseTime && !(strategy.AutoCloseTime.AddSeconds(60) < DateTime.Now) ? strategy.AutoCloseTime : DateTime.MinValue;

            StartRecordingOnTimedOrders = strategy.StartRecordingOnTimedOrders;

            CellSizePips = strategy.CellSizePips;

            ApplyBreakeven = strategy.ApplyBreakeven;
            BreakevenExtraPips = strategy.BreakevenExtraPips;
        }

        public void ClearRules()
        {
            ListRules.Clear();
        }

        /// <summary>
        /// Appends without checking for duplicates, so several rules may share one cell code.
        /// StrategyToString lists them in the order they were added.
        /// </summary>
        public void AddRule(ENUM_RULE_TYPE type, int cellCode, double value = 0)
        {
            ListRules.Add(new CRule(type, cellCode, value));
        }

        /// <summary>
        /// Scans from the end, so only the most recently added rule with that cell code is removed.
        /// Returns false when no rule has the code.
        /// </summary>
        public bool RemoveLastRule(int cellCode)
        {
            for (int i = ListRules.Count - 1; i >= 0; --i)
            {
                if (cellCode == ListRules[i].CellCode)
                {
                    ListRules.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }


        //
        // CellCode to Target 
        //
        protected double CellCodeToTarget(int cellCode)
        {
            // Codes 1 and -1 map straight to 1 and -1. Any other code moves one step toward zero
            // before scaling: with CellSizePips 10, code 3 gives 20 and code -3 gives -20. Code 0
            // takes the negative branch and gives +CellSizePips.
            double ret = 0;
            if (-1 == cellCode)
            {
                ret = -1;
            }
            else if (1 == cellCode)
            {
                ret = 1;
            }
            else
            {
                ret = cellCode > 0 ? (cellCode - 1) * CellSizePips : (cellCode + 1) * CellSizePips;
            }
            return ret;
        }

        //
        // Convert Strategy to list-view lines
        // 
        public string[] StrategyToString()
        {
            // Produces one line per cell code that has rules. An empty or null rule list gives an
            // empty array.
            var res = new List<string>();

            if (ListRules != null && ListRules.Count > 0)
            {
                // Sorting only finds the smallest and largest codes. The loop then visits every
                // integer between them, so codes without rules produce no line, and code 0 is
                // always skipped.
                var cellCodes = ListRules.OrderBy(rule => rule.CellCode).Select(rule => rule.CellCode).ToArray();
                var firstCode = cellCodes[0];
                var lastCode = cellCodes[cellCodes.Length - 1];
                var cellSizePips = CellSizePips;
                for (int thisCode = firstCode; thisCode <= lastCode; ++thisCode)
                {
                    if (0 != thisCode)
                    {
                        var rules = ListRules.Where(rule => rule.CellCode == thisCode).ToArray();
                        if (rules.Length > 0)
                        {
                            // The line starts with the first rule's target in whole pips and a
                            // tab, followed by each rule's type text plus a trailing space, in
                            // list order.
                            var str = string.Format("{0:F0}\t", rules[0].TargetPips(cellSizePips));
                            foreach (var rule in rules)
                                str += string.Format("{0} ", rule.TypeToString());
                            res.Add(str);
                        }
                    }
                }
            }

            return res.ToArray();
        }

        #region Load/Save strategy from/to filr
        //
        // Save rule defintion  to file
        //
        public bool Save(string fileName)
        {
            // Serializes a SStrategyParams snapshot of this strategy. StreamWriter(fileName)
            // creates or overwrites the file. Any exception returns false and leaves FileName
            // unchanged.
            var strategyParams = new SStrategyParams(this);
            StreamWriter writer = null;
            try
            {
                writer = new StreamWriter(fileName);
                XmlSerializer serializer = new XmlSerializer(typeof(SStrategyParams));
                serializer.Serialize(writer, strategyParams);
                writer.Close();
            }
            catch
            {
                // Closes the writer on failure as well, so the file handle is not left open after
                // a partial write.
                if (writer != null)
                    writer.Close();
                return false;
            }
            FileName = fileName;
            return true;
        }

        //
        // Load rule defintion from file
        //
        public static DMMStrategy Load(string fileName)
        {
            // Returns null on any read or deserialization error, and also when the XML does not
            // deserialize to SStrategyParams.
            DMMStrategy strategy = null;
            object obj = null;
            StreamReader reader = null;

            // The serializer is built outside the try block, so an exception while constructing it
            // reaches the caller instead of turning into null.
            XmlSerializer serializer = new XmlSerializer(typeof(SStrategyParams));
            try
            {
                reader = new StreamReader(fileName);
                obj = serializer.Deserialize(reader);
                reader.Close();
            }
            catch
            {
                if (reader != null)
                    reader.Close();
                return null;
            }

            if (obj is SStrategyParams strategyParams)
            {
                // Starts from the default constructor, so fields not read from the file keep their
                // defaults: FileName stays null and AutoTradeTime and AutoCloseTime stay MinValue.
                // The default alerts object is filled by Init rather than replaced.
                strategy = new DMMStrategy();

                strategy.ListRules = new List<CRule>(strategyParams.arrRules);
                strategy.IsEnabled = strategyParams.IsEnabled;

                strategy.MaxUsedMargin = strategyParams.MaxUsedMargin;
                strategy.MaxFloatingPL = strategyParams.MaxFloatingPL;
                strategy.MaxPipValue = strategyParams.MaxPipValue;

                strategy.CloseByPLMoreThan = strategyParams.CloseByPLMoreThan;
                strategy.CloseByPLessThan = strategyParams.CloseByPLessThan;

                strategy.RestartAfterWin = strategyParams.RestartAfterWin;
                strategy.RestartAfterLoss = strategyParams.RestartAfterLoss;
                strategy.IsRestartAfterCLoseAll = strategyParams.IsRestartAfterCLoseAll;

                strategy.MaximalSpread = strategyParams.MaximalSpread;

                strategy.ArrTimedOrders = strategyParams.ArrTimedOrders;
                strategy.StartRecordingOnTimedOrders = strategyParams.StartRecordingOnTimedOrders;

                strategy.StrategyAlerts.Init(strategyParams.arrAlertBricks, strategyParams.PointAlert, strategyParams.AlertBoxParams);
                strategy.CellSizePips = strategyParams.CellSizePips;

                strategy.ApplyBreakeven = strategyParams.ApplyBreakeven;
                strategy.BreakevenExtraPips = strategyParams.BreakevenExtraPips;
            }

            return strategy;
        }
        #endregion Load/Save rule defintion from/to file
    }


    public partial class CExecutor
    {
        //
        // Execute a single rule for a given symbol
        //
        public bool ExecuteRule(double strategyMaxPipValue, CRule rule, DMMRowContent content, out string message)
        {
            // Each branch leaves a short result in message, and the block after the switch wraps
            // it with the pair and the rule text, giving either an "executed" or a "failed" form.
            message = string.Empty;
            var pair = content.Pair;
            CTrade trade_new = null;
            CTrade trade = null;
            bool result = true;
            // Reset first, so the caller sees LAST_OP_NONE unless a closing, half or reverse
            // branch records something else.
            content.LastOperation = ENUM_LAST_OP.LAST_OP_NONE;

            try
            {
                // The current position is read once before the switch. A null position means
                // nothing is open, and most branches then do nothing but still report success.
                trade = CTrade.GetPosition(pair);                                  // get postion for a given symbol
            }
            catch (Exception e)
            {
                message = string.Format("{0}: execution of {1}; GetPosition({2}) failed: {3}", content.Pair, rule.ToString(content.CellSize), pair, e.Message);
                return false;
            }

            switch (rule.Type)
            {
            case ENUM_RULE_TYPE.Close:
            case ENUM_RULE_TYPE.Breakeven:
            case ENUM_RULE_TYPE.TrailingStopLoss:
                {
                    // Close, Breakeven and TrailingStopLoss all close the position with argument
                    // 100 and differ only in the label used in the final message. The result is
                    // whatever ClosePosition returns.
                    content.LastOperation = ENUM_LAST_OP.LAST_OP_X;
                    try
                    {
                        result = CTrade.ClosePosition(pair, 100);           // close earlier opened position
                        message = null == trade ? "no position." : string.Format("#{0} closed.", trade.Ticket);
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE.Equal:
                // Equal acts only on an open position with positive profit. Otherwise it leaves
                // the position alone and still counts as executed, because result stays true.
                if (null == trade || trade.Profit <= 0)
                {
                    message = "not in profit: position kept.";
                    break;
                }
                // Jumps into the Close branch, so a profitable Equal also records LAST_OP_X.
                goto case ENUM_RULE_TYPE.Close;                             // in profit: close the position

            case ENUM_RULE_TYPE.Half:
                {
                    content.LastOperation = ENUM_LAST_OP.LAST_OP_CLOSE_HALF;
                    try
                    {
                        result = CTrade.ClosePosition(pair, 50);           // close earlier opened position
                        // When the close succeeded but CTrade.IsClosedPartially is false, it is
                        // recorded as a full close (X), and the message drops the word
                        // "partially".
                        if (result && !CTrade.IsClosedPartially)
                        {
                            content.LastOperation = ENUM_LAST_OP.LAST_OP_X;
                        }
                        message = null == trade ? "no position." : string.Format("#{0} closed {1}", trade.Ticket, ENUM_LAST_OP.LAST_OP_CLOSE_HALF == content.LastOperation ? "partially" : "");
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE.Double:
                {
                    try
                    {
                        if (null != trade)
                        {
                            // The target is twice the current lots, capped by pip value, and only
                            // the difference is opened in the same direction. For example, 0.2
                            // lots gives a target of 0.4; with a pip value of 10 per lot and a cap
                            // of 3, this becomes 0.3, so 0.1 is opened.
                            var newLots = CheckMaxPipValue(strategyMaxPipValue, content, 2 * trade.Lots, out message);
                            // If the cap leaves the target at or below the current lots, nothing
                            // opens, result stays true and message carries only the cap text.
                            if (newLots > trade.Lots)
                            {
                                // open new trade
                                trade_new = CTrade.OpenTrade(pair, trade.Type, newLots - trade.Lots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("Opened {0}", trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE._3x:
                {
                    try
                    {
                        if (null != trade)
                        {
                            // Same as Double with a factor of three: 0.2 lots targets 0.6 before
                            // the pip-value cap.
                            var newLots = CheckMaxPipValue(strategyMaxPipValue, content, 3 * trade.Lots, out message);
                            if (newLots > trade.Lots)
                            {
                                // open new trade
                                trade_new = CTrade.OpenTrade(pair, trade.Type, newLots - trade.Lots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("Opened {0}", trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE._4x:
                {
                    try
                    {
                        if (null != trade)
                        {
                            // Same as Double with a factor of four: 0.2 lots targets 0.8 before
                            // the pip-value cap.
                            var newLots = CheckMaxPipValue(strategyMaxPipValue, content, 4 * trade.Lots, out message);
                            if (newLots > trade.Lots)
                            {
                                // open new trade
                                trade_new = CTrade.OpenTrade(pair, trade.Type, newLots - trade.Lots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("Opened {0}", trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE.Reverse:
                {
                    try
                    {
                        if (null != trade)
                        {
                            // Recorded before closing, so LAST_OP_REVERSE stays set even if the
                            // close or the reopen fails.
                            content.LastOperation = ENUM_LAST_OP.LAST_OP_REVERSE;
                            result = CTrade.ClosePosition(pair, 100);                                  // close earlier opened position
                            if (result)
                            {
                                // and then open new trade
                                trade_new = CTrade.OpenTrade(pair, CTrade.OP_BUY == trade.Type ? CTrade.OP_SELL : CTrade.OP_BUY, trade.Lots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("#{0} closed; new {1} opened", trade.Ticket, trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE.Reverse2x:
                {
                    try
                    {
                        if (null != trade)
                        {
                            content.LastOperation = ENUM_LAST_OP.LAST_OP_REVERSE;
                            // The cap is computed from the position before it is closed. For
                            // example, 0.5 lots targets 1.0, and a cap may lower that.
                            var newLots = CheckMaxPipValue(strategyMaxPipValue, content, 2 * trade.Lots, out message);
                            result = CTrade.ClosePosition(pair, 100);                                  // close earlier opened position
                            // The new order opens only if the close succeeded and the capped lot
                            // size is positive. A failed close skips the reopen and returns false.
                            if (result && newLots > 0)
                            {
                                // and then open new trade
                                trade_new = CTrade.OpenTrade(pair, CTrade.OP_BUY == trade.Type ? CTrade.OP_SELL : CTrade.OP_BUY, newLots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("#{0} closed; {1} opened.", trade.Ticket, trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;

            case ENUM_RULE_TYPE.ReverseHalf:
                {
                    try
                    {
                        if (null != trade)
                        {
                            content.LastOperation = ENUM_LAST_OP.LAST_OP_REVERSE;
                            result = CTrade.ClosePosition(pair, 100);                                  // close earlier opened position
                            if (result)
                            {
                                // and then open new trade
                                trade_new = CTrade.OpenTrade(pair, CTrade.OP_BUY == trade.Type ? CTrade.OP_SELL : CTrade.OP_BUY, 0.5 * trade.Lots);
                                if (null == trade_new || !trade_new.IsValid)
                                {
                                    result = false;
                                }
                                else
                                    message = string.Format("#{0} closed; {1} opened.", trade.Ticket, trade_new.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        result = false;
                        message = e.Message;
                    }
                }
                break;
            }

            if (result)
            {
                if (ENUM_RULE_TYPE.Breakeven == rule.Type)
                {
                    // Breakeven rules are labelled with the rounded sum of breakeven and extra
                    // pips, for example 12.4 + 3 giving 15, rather than the cell size.
                    message = string.Format("{0}: {1} executed. {2}",
                        content.Pair, rule.ToString((int)Math.Round(content.BreakevenPips + content.BreakevenExtraPips)), message);
                }
                else if (ENUM_RULE_TYPE.TrailingStopLoss == rule.Type)
                {
                    message = string.Format("{0}: {1} executed. {2}",
                        content.Pair, rule.ToString((int)Math.Round(content.TrailingStopLoss)), message);
                }
                else
                {
                    message = string.Format("{0}: {1} executed. {2}",
                        content.Pair, rule.ToString(content.CellSize), message);
                }
            }
            else
            {
                // Failures always use the cell size label, whatever the rule type.
                message = string.Format("{0}: execution of {1} failed: {2}", content.Pair, rule.ToString(content.CellSize), message);
            }

            return result;
        }


        //
        // Check if strategy restrictions apply?
        //
        public bool CheckSpreadRestrictions(double strategyMaximalSpread, DMMRowContent content, CRule rule, out string message)
        {
            // Applies only the spread limit, with the same exemption for closing-type rules as
            // CheckRuleRestrictions.
            ENUM_RULE_TYPE ruleType = rule.Type;
            message = null;

            if (ENUM_RULE_TYPE.Close == ruleType || ENUM_RULE_TYPE.Half == ruleType
                || ENUM_RULE_TYPE.ReverseHalf == ruleType
                || ENUM_RULE_TYPE.Breakeven == ruleType
                || ENUM_RULE_TYPE.Equal == ruleType
                || ENUM_RULE_TYPE.TrailingStopLoss == ruleType)
            {
                // no restrictions on closing orders
                return true;
            }

            // A limit of zero or less disables the check.
            if (strategyMaximalSpread > 0 && content.SpreadPips > strategyMaximalSpread)
            {
                message = string.Format("{0}: Executing {1} failed: Spread {2:F1} exceeded max value", content.Pair, rule.ToString(content.CellSize), content.SpreadPips);
                return false;
            }

            return true;
        }

        //
        // Check if strategy restrictions apply?
        //
        public bool CheckRuleRestrictions(DMMStrategy strategy, DMMRowContent content, CRule rule, double floatingPL, double usedMargin, out string message)
        {
            // Checks spread, floating P/L and used margin in that order and stops at the first one
            // exceeded, which sets message.
            ENUM_RULE_TYPE ruleType = rule.Type;
            var pair = content.Pair;
            message = null;

            if (ENUM_RULE_TYPE.Close == ruleType || ENUM_RULE_TYPE.Half == ruleType
                || ENUM_RULE_TYPE.ReverseHalf == ruleType
                || ENUM_RULE_TYPE.Breakeven == ruleType
                || ENUM_RULE_TYPE.Equal == ruleType
                || ENUM_RULE_TYPE.TrailingStopLoss == ruleType)
            {
                // no restrictions on closing orders
                return true;
            }

            // A null strategy means no limits, so every rule passes.
            if (null != strategy)
            {
                if (strategy.MaximalSpread > 0 && content.SpreadPips > strategy.MaximalSpread)
                {
                    message = string.Format("{0}: Executing {1} failed: Spread {2:F1} exceeded max value", pair, rule.ToString(content.CellSize), content.SpreadPips);
                    return false;
                }

                if (strategy.MaxFloatingPL > 0 && floatingPL > strategy.MaxFloatingPL)
                {
                    message = string.Format("{0}: Executing {1} failed: Max Floating P/L exceeded", pair, rule.ToString(content.CellSize));
                    return false;
                }

                if (strategy.MaxUsedMargin > 0 && usedMargin > strategy.MaxUsedMargin)
                {
                    message = string.Format("{0}: Executing {1} failed: Max Used Margin exceeded", pair, rule.ToString(content.CellSize));
                    return false;
                }
            }

            return true;
        }


        //
        // Check Max Pip Value
        //
        private double CheckMaxPipValue(double strategyMaxPipValue, DMMRowContent content, double lots, out string message)
        {
            // Returns the lot size to use. When the limit would be exceeded, it returns the
            // largest lots that fit and sets a warning message.
            message = string.Empty;
            // Example: a pip value of 10 per lot, a limit of 25 and 3 lots gives 30 > 25, so 2.5
            // lots are returned. A pip value or limit of zero or less leaves the lots unchanged.
            if (strategyMaxPipValue > 0 && content.PipValue > 0 && (content.PipValue * lots > strategyMaxPipValue))
            {
                message = string.Format("{0}: Max Pip Value {1:F1} exceeded. ", content.Pair, strategyMaxPipValue);
                return strategyMaxPipValue / content.PipValue;
            }
            return lots;
        }

        //
        // Check if the account worth enough for closing all
        //
        public bool IsCloseByPLTriggered(DMMStrategy strategy, double baseBalance, double balance, double pl, out string message)
        {
            // Returns true when equity has moved from baseBalance by at least the configured
            // percentage in either direction.
            message = null;

            // Zero P/L, a zero base balance, a balance of zero or less, or both thresholds at zero
            // always give false. Zero P/L gives false even when the balance already differs from
            // the base.
            if (null == strategy || 0 == baseBalance || 0 == pl || balance <= 0 || 0 == strategy.CloseByPLMoreThan && 0 == strategy.CloseByPLessThan)
                return false;

            bool ret = false;

            // Example: a base of 10000, a balance of 10000 and a P/L of 250 give equity 10250,
            // diff 250 and 2.5%; with CloseByPLMoreThan set to 2 this triggers.
            var equity = balance + pl;
            var diff = equity - baseBalance;
            var restriction_value = 100.0 * diff / baseBalance;

            // The upper bound is tested first, so at most one message is produced.
            if (0 != strategy.CloseByPLMoreThan && restriction_value >= strategy.CloseByPLMoreThan)
            {
                ret = true;
                message = string.Format("PL {0:F2}% ({1:F2}{2}{3:F2}) reached upper restriction {4:F2}%. Closing all positions...",
                    restriction_value, baseBalance, diff < 0 ? "" : "+", diff, strategy.CloseByPLMoreThan);
            }
            else if (0 != strategy.CloseByPLessThan && restriction_value <= -Math.Abs(strategy.CloseByPLessThan))
            {
                // The lower bound uses the negative absolute value, so a setting of 3 or -3 both
                // trigger at -3% or worse. The message shows the setting as stored.
                ret = true;
                message = string.Format("PL {0:F2}% ({1:F2}{2}{3:F2}) reached lower restriction {4:F2}%. Closing all positions...",
                    restriction_value, baseBalance, diff < 0 ? "" : "+", diff, strategy.CloseByPLessThan);
            }
            return ret;
        }



        //
        // re-start after win or loss are applied
        //
        public void InitializeRestarting(DMMStrategy strategy, DMMRowContent rowContent, double lots, int type, out string message)
        {
            // Records what DoRestart later reopens. Nothing happens when the strategy or the row
            // is null.
            message = null;

            if (null == strategy || null == rowContent)
                return;

            // Counters are copied onto the row so each row counts down on its own, independent of
            // the strategy.
            rowContent.InitialLots = lots;
            rowContent.InitialType = type;
            rowContent.RestartAfterWin = strategy.RestartAfterWin;
            rowContent.RestartAfterLoss = strategy.RestartAfterLoss;

            rowContent.IsRestartAfterCLoseAll = strategy.IsRestartAfterCLoseAll;

            // The message is set only when at least one counter is nonzero.
            if (0 != rowContent.RestartAfterWin || 0 != rowContent.RestartAfterLoss)
            {
                message = string.Format("{0}: Restarting initialized: After win {1} times; after loss {2} times.", rowContent.Pair, rowContent.RestartAfterWin, rowContent.RestartAfterLoss);
            }
        }

        //
        // re-start after win or loss are applied
        //
        public void UpdateRestarting(DMMStrategy strategy, DMMRowContent rowContent, out string message)
        {
            // Refreshes only rows already initialized with positive lots. Counters are reset to
            // the strategy values, which discards restarts the row has already used.
            message = null;

            if (null == strategy || null == rowContent)
                return;

            if (rowContent.InitialLots > 0)
            {
                rowContent.RestartAfterWin = strategy.RestartAfterWin;
                rowContent.RestartAfterLoss = strategy.RestartAfterLoss;
                rowContent.IsRestartAfterCLoseAll = strategy.IsRestartAfterCLoseAll;
                message = string.Format("{0}: Restarting updated: After win {1} times; after loss {2} times.", rowContent.Pair, rowContent.RestartAfterWin, rowContent.RestartAfterLoss);
            }
        }

        //
        // re-start after win or loss are applied
        //
        public CTrade DoRestart(DMMRowContent rowContent, double pl, out string message)
        {
            message = null;
            // -1 marks that no restart is due.
            int type = -1;
            CTrade trade_new = null;
            rowContent.LastOperation = ENUM_LAST_OP.LAST_OP_NONE;

            // A restart needs initialized lots and a stored buy or sell type. Otherwise nothing
            // happens and null is returned.
            if (rowContent.InitialLots > 0
                && (CTrade.OP_BUY == rowContent.InitialType || CTrade.OP_SELL == rowContent.InitialType)                             // buy or sell
                )
            {
                // A P/L of exactly zero counts as a win.
                if (pl >= 0)
                {
                    var restart = rowContent.RestartAfterWin;
                    if (0 != restart)
                    {
                        // A positive counter restarts in the initial direction and a negative one
                        // in the opposite direction. Example: RestartAfterLoss -2 with an initial
                        // buy opens a sell and leaves -1; the next loss leaves 0, which stops
                        // further restarts.
                        type = restart > 0 ? (CTrade.OP_BUY == rowContent.InitialType ? CTrade.OP_BUY : CTrade.OP_SELL) : (CTrade.OP_BUY != rowContent.InitialType ? CTrade.OP_BUY : CTrade.OP_SELL);
                        // The counter moves toward zero before the order is tried, so a failed
                        // open still uses up one restart.
                        rowContent.RestartAfterWin = restart > 0 ? restart - 1 : restart + 1;               // reduce the counter
                    }
                }
                else
                {
                    var restart = rowContent.RestartAfterLoss;
                    if (0 != restart)
                    {
                        type = restart > 0 ? (CTrade.OP_BUY == rowContent.InitialType ? CTrade.OP_BUY : CTrade.OP_SELL) : (CTrade.OP_BUY != rowContent.InitialType ? CTrade.OP_BUY : CTrade.OP_SELL);
                        rowContent.RestartAfterLoss = restart > 0 ? restart - 1 : restart + 1;              // reduce the counter
                    }
                }

                if (-1 != type)
                {
                    // and then open new trade
                    try
                    {
                        // Always reopens with the stored initial lots, not the size of the
                        // position that was just closed.
                        trade_new = CTrade.OpenTrade(rowContent.Pair, type, rowContent.InitialLots);
                    }
                    catch (Exception e)
                    {
                        trade_new = null;
                        message = e.Message;
                    }

                    // Success needs a non-null trade that reports IsValid. Otherwise the row goes
                    // back to LAST_OP_NONE, and the message gives the direction, the lots and any
                    // exception text.
                    if (null != trade_new && trade_new.IsValid)
                    {
                        rowContent.LastOperation = ENUM_LAST_OP.LAST_OP_RESTART;
                        rowContent.UpdateBreakeven(0);
                        message = string.Format("{0}: Restarting {1}", rowContent.Pair, trade_new.ToString());
                    }
                    else
                    {
                        rowContent.LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
                        message = string.Format("{0}: Restarting of {1} {2:F2} failed: {3}", rowContent.Pair, (CTrade.OP_BUY == type) ? "buy" : "sell", rowContent.InitialLots, message);
                    }
                }
            }
            // Null when no restart was due or when the open failed.
            return trade_new;
        }

        //
        // Check if strategy restrictions apply?
        //
        public bool CheckNewOrderRestrictions(DMMStrategy strategy, DMMRowContent rowContent, double positionPipValue, double floatingPL, double usedMargin, out string message)
        {
            // Checks floating P/L, used margin and position pip value in that order, and the first
            // one exceeded refuses the order. A limit of zero or less disables its check.
            message = null;

            if (strategy.MaxFloatingPL > 0 && floatingPL > strategy.MaxFloatingPL)
            {
                message = string.Format("Floating P/L {0:F2} exceeded max value", floatingPL);
                return false;
            }

            if (strategy.MaxUsedMargin > 0 && usedMargin > strategy.MaxUsedMargin)
            {
                message = string.Format("Used Margin {0:F2} exceeded max value", usedMargin);
                return false;
            }

            // Unlike CheckMaxPipValue, this check refuses the new order instead of shrinking it to
            // fit.
            if (strategy.MaxPipValue > 0 && positionPipValue > strategy.MaxPipValue)
            {
                message = string.Format("Pip Value {0:F2} exceeded max value", positionPipValue);
                return false;
            }

            return true;
        }
    }
}
