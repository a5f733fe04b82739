using System;

namespace ClassLib.Core
{
    /// <summary>
    /// A rule placed in a cell of a pair's row: what to do when the position's profit reaches the cell.
    /// Cell codes are 1..9 on the profit side and -1..-9 on the loss side.
    /// </summary>
    [Serializable]
    public class CRule
    {
        #region public properties

        public ENUM_RULE_TYPE Type { get; set; }
        public int CellCode { get; set; }
        public double Value { get; set; }
        /// <summary>
        /// IsTriggered and the flags below are run-time state. The copy constructor copies them,
        /// but Equals ignores them.
        /// </summary>
        public bool IsTriggered { get; set; }
        public bool IsBlinking { get; set; }
        public bool IsApplied { get; set; }
        public bool IsExecFailed { get; set; }
        #endregion

        #region constructors

        /// <summary>
        /// XmlSerializer needs this constructor to read arrStrategyRules back from the settings
        /// file. CellCode and Value start at 0.
        /// </summary>
        public CRule()
        {
            Type = ENUM_RULE_TYPE.None;
        }

        public CRule(ENUM_RULE_TYPE type, int cellCode, double value = 0)
        {
            Type = type;
            CellCode = cellCode;
            Value = value;
        }

        public CRule(CRule rule)
        {
            Type = rule.Type;
            CellCode = rule.CellCode;
            Value = rule.Value;
            IsTriggered = rule.IsTriggered;
            IsBlinking = rule.IsBlinking;
            IsApplied = rule.IsApplied;
            IsExecFailed = rule.IsExecFailed;
        }
        #endregion

        #region methods

        // the profit (loss) in pips at which the rule triggers: the near edge of its cell
        public double TargetPips(int cellSizePips)
        {
            // Cells 1 and -1 touch zero, so their target is one pip rather than 0.
            if (-1 == CellCode || 1 == CellCode)
                return CellCode;
            // With 5-pip cells, code 2 gives 5, code 3 gives 10 and code -3 gives -10.
            return CellCode > 0 ? (CellCode - 1) * cellSizePips : (CellCode + 1) * cellSizePips;
        }

        public string TypeToString()
        {
            switch (Type)
            {
                case ENUM_RULE_TYPE.Close: return "X";
                case ENUM_RULE_TYPE.Double: return "2x";
                case ENUM_RULE_TYPE.Half: return "1/2";
                case ENUM_RULE_TYPE.Reverse: return "R";
                case ENUM_RULE_TYPE.Reverse2x: return "R2x";
                case ENUM_RULE_TYPE.ReverseHalf: return "R1/2";
                case ENUM_RULE_TYPE.Equal: return "=";
                case ENUM_RULE_TYPE._3x: return "3x";
                case ENUM_RULE_TYPE._4x: return "4x";
                case ENUM_RULE_TYPE.TrailingStart: return "TS";
                case ENUM_RULE_TYPE.Breakeven: return "BE";
                case ENUM_RULE_TYPE.TrailingStopLoss: return "TSL";
                // The sign of Value gives the direction, and its absolute value is the volume that
                // ToString prints.
                case ENUM_RULE_TYPE.NewTimedOrder: return Value >= 0 ? "Buy" : "Sell";
                default: return string.Empty;
            }
        }

        // breakeven and trailing stop loss rules are given their level in pips instead of the cell size
        public string ToString(int cellSizePips)
        {
            if (ENUM_RULE_TYPE.Breakeven == Type || ENUM_RULE_TYPE.TrailingStopLoss == Type)
                return string.Format("{0} at {1} pips", TypeToString(), cellSizePips);
            if (ENUM_RULE_TYPE.NewTimedOrder == Type)
                return string.Format("{0} {1:F2}", TypeToString(), Math.Abs(Value));
            // For example, Half in cell 4 with 5-pip cells prints "1/2 at 15 pips".
            return string.Format("{0} at {1:F0} pips", TypeToString(), TargetPips(cellSizePips));
        }

        /// <summary>
        /// Compares type, cell and value only, with exact double equality on Value. This is an
        /// overload, not an override of object.Equals, so List.Contains and other collection
        /// lookups do not use it.
        /// </summary>
        public bool Equals(ref CRule rule)
        {
            return rule != null && Type == rule.Type && CellCode == rule.CellCode && Value == rule.Value;
        }
        #endregion
    }
}
