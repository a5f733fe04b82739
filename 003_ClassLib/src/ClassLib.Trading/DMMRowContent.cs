using System;
using System.Linq;
using System.Collections.Generic;
using ClassLib.Core;

namespace ClassLib.Trading
{
    /// <summary>
    /// Dynamic Money Management Grid main functionality class.
    /// </summary>
    public class DMMRowContent
    {
        // cell's width/height
        public const int CELL_PIP_SIZE = 5;
        // grid window layout 
        public const int CELL_AMOUNT = 9;
        /// <summary>
        /// Rules placed on the grid.
        /// </summary>
        public List<CRule> Rules;
        /// <summary>
        /// True if DMM grid initial values are set.
        /// </summary>
        public bool IsSet;

        private CSymbol m_symbol;
        private CRule[] m_strategyRules;
        private double m_averagePrice;
        private double m_positionLots;
        private bool m_isBuy;
        private double m_profit;
        private double m_profitInPips;
        private double m_prevProfitPips;
        private double m_breakevenPips;
        private bool m_applyBreakeven;
        private bool m_breakevenTriggered;
        private bool m_trailingTriggered;
        private double m_trailingDistance;
        private double m_trailingStopLoss;
        private int m_cellSizePips = CELL_PIP_SIZE;
        private double m_breakevenExtraPips = -1;
        private double m_pipValue = 10.0;
        private double m_pip = 0.0001;
        private string m_priceFormat = "F5";
        /// <summary>
        /// Currency pair.
        /// </summary>
        /// <value>Currency name.</value>
        public string Pair
        {
            // Returns an empty string while no symbol is set.
            get { return ( m_symbol != null ) ? m_symbol.Name : string.Empty; }
        }
        /// <summary>
        /// Cell size in pips.
        /// </summary>
        public int CellSize
        {
            get { return m_cellSizePips; }
        }
        /// <summary>
        /// Returns true if position is BUY, false - SELL.
        /// </summary>
        public bool IsBuy
        {
            get { return m_isBuy; }
        }
        /// <summary>
        /// Pomit value in account currency.
        /// </summary>
        public double PointValue
        {
            get { return ( m_symbol != null ) ? m_symbol.PointValue : 1.0; }
        }
        /// <summary>
        /// Pip value in account currency.
        /// </summary>
        public double PipValue
        {
            get { return ( m_symbol != null ) ? m_symbol.PipValue : 10.0; }
        }
        /// <summary>
        /// Gets total pips value for a current open position.
        /// </summary>
        public double PositionPipValue
        {
            // Uses the pip value stored by Init, which defaults to 10, rather than the PipValue
            // property.
            get { return m_pipValue * m_positionLots; }
        }
        /// <summary>
        /// Total Lots in a current open position.
        /// </summary>
        public double Lots
        {
            get { return m_positionLots; }
        }
        /// <summary>
        /// Returns true if current position (if any) is flat (there is no open position).
        /// </summary>
        public bool IsFlatPosition
        {
            // Zero or negative lots count as flat.
            get { return ( m_positionLots <= 0 ); }
        }
        /// <summary>
        /// Profit (loss) for a current open position in account currency.
        /// </summary>
        public double Profit
        {
            get { return m_profit; }
        }
        /// <summary>
        /// Profit (loss) for a current open position in pips.
        /// </summary>
        public double ProfitInPips
        {
            get { return m_profitInPips; }
        }
        /// <summary>
        /// Pip for the currency.
        /// </summary>
        public double Pip
        {
            get { return ( m_symbol != null ) ? m_symbol.Pip : 1.0; }
        }
        /// <summary>
        /// Array of applyed rules.
        /// </summary>
        public CRule[] StrategyRules
        {
            get { return m_strategyRules; }
        }
        /// <summary>
        /// Average spread in pips.
        /// </summary>
        public double SpreadPips
        {
            // For example, Point 0.00001, Spread 15 and Pip 0.0001 give 1.5 pips.
            get { return ( m_symbol != null ) ? m_symbol.Point * m_symbol.Spread / m_symbol.Pip : 0.0001; }
        }
        /// <summary>
        /// Breakeven level in pips. 
        /// A result of division of negative amount of realized profit by the current position cash flow.
        /// </summary>
        public double BreakevenPips
        {
            get { return m_breakevenPips; }
        }
        public int InitialType = -1;
        public double InitialLots = 0;
        public int RestartAfterWin = 0;
        public int RestartAfterLoss = 0;
        public bool IsRestartAfterCLoseAll = false;
        public ENUM_LAST_OP LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
        public double TotalPL = 0;
        /// <summary>
        /// Row alerts. If any value is greater then 0, alert is active on the current row.
        /// </summary>
        public CRowAlerts RowAlerts;
        public double PointValueAlert = 0;
        public bool IsPointValueAlertActive = false;
        public bool IsChanged = true;
        /// <summary>
        /// Apply breakeven if true.
        /// </summary>
        public bool ApplyBreakeven
        {
            get { return m_applyBreakeven; }
            set { m_applyBreakeven = value; }
        }
        public double BreakevenExtraPips
        {
            get { return m_breakevenExtraPips; }
            set { m_breakevenExtraPips = value; }
        }
        public bool BreakevenTriggered
        {
            get { return m_breakevenTriggered; }
            set { m_breakevenTriggered = value; }
        }
        public bool TrailingTriggered
        {
            get { return m_trailingTriggered; }
            set { m_trailingTriggered = value; }
        }
        public double TrailingDistance
        {
            set { m_trailingDistance = value; }
        }
        public double TrailingStopLoss
        {
            get { return m_trailingStopLoss; }
        }
        public void UpdateTralingStopLoss()
        {
            // Unlike Update, this sets the stop from current profit even if that lowers it. It is
            // 0 when trailing is not triggered.
            m_trailingStopLoss = ( m_trailingTriggered ) ? m_profitInPips - m_trailingDistance : 0.0;
        }
        public bool IsThereTrailingStart()
        {
            return Rules.Where( r => ( r.Type == ENUM_RULE_TYPE.TrailingStart ) ).Count() > 0;
        }
        /// <summary>
        /// Default constructor with zero initial values.
        /// </summary>
        public DMMRowContent()
        {
            m_symbol = null;
            m_cellSizePips = CELL_PIP_SIZE;   // cell size is 5 pips 
            m_profitInPips = 0;
            m_breakevenPips = 0;
            // breakeven and trailing 
            m_applyBreakeven = false;
            m_breakevenExtraPips = -1;
            BreakevenTriggered = false;
            m_trailingTriggered = false;
            m_trailingDistance = 0;
            m_trailingStopLoss = 0;
            IsSet = false;         // DMM grid initial values not set yet
            Rules = new List<CRule>(); // our DMMTools array          
            m_strategyRules = null; // applyed rules            
            // position related data
            m_averagePrice = 0;    // position price is zero         
            m_positionLots = 0;
            m_isBuy = true;
            m_profit = 0.0;
            m_prevProfitPips = 0;   // for trailing tool
            m_pipValue = 10.0;
            m_pip = 0.0001;
            m_priceFormat = "F5";

            InitialLots = 0;
            InitialType = -1;
            RestartAfterWin = 0;
            RestartAfterLoss = 0;
            IsRestartAfterCLoseAll = false;
            LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
            TotalPL = 0.0;
            
            RowAlerts = new CRowAlerts();
            PointValueAlert = 0.0;
            IsPointValueAlertActive = false;
            IsChanged = true;
        }
        /// <summary>
        /// Parameterized constructor. Sets basic currency pair data and intial values for a current open position.
        /// </summary>
        /// <param name="symbol">Currency pair</param>
        /// <param name="cellSize">Cell size in pips</param>
        public DMMRowContent( CSymbol symbol, int cellSize )
            : this()
        {
            // An invalid symbol leaves the row without a symbol, so Update always returns false
            // for it.
            if( symbol != null && symbol.IsValid() ) Init( symbol );
            // set cellSize
            m_cellSizePips = cellSize;
        }
        /// <summary>
        /// Copies from other DMMRowContent object.
        /// </summary>
        /// <param name="content">DMMRowContent object to copy from.</param>
        public DMMRowContent( DMMRowContent content )
        {
            m_symbol = new CSymbol( content.m_symbol );
            m_cellSizePips = content.m_cellSizePips;

            m_profitInPips = content.m_profitInPips;
            m_breakevenPips = content.m_breakevenPips;
            // breakeven and trailing 
            m_applyBreakeven = content.m_applyBreakeven;
            m_breakevenExtraPips = content.m_breakevenExtraPips;
            m_breakevenTriggered = content.m_breakevenTriggered;
            m_trailingTriggered = content.m_trailingTriggered;
            m_trailingDistance = content.m_trailingDistance;
            m_trailingStopLoss = content.m_trailingStopLoss;

            IsSet = content.IsSet;
            // Builds a new list that holds the same CRule objects, so changing a rule affects both
            // rows. Strategy rules, by contrast, are copied one by one.
            Rules = ( content.Rules == null ) ? new List<CRule>() : new List<CRule>( content.Rules.ToArray() );
            m_strategyRules = ( content.m_strategyRules == null ) ? null : content.m_strategyRules.Select( rule => new CRule( rule ) ).ToArray();
            // position related data
            m_averagePrice = content.m_averagePrice;
            m_positionLots = content.m_positionLots;
            m_isBuy = content.m_isBuy;
            m_profit = content.m_profit;
            m_prevProfitPips = content.m_prevProfitPips;
            m_pipValue = content.m_pipValue;
            m_pip = content.m_pip;
            m_priceFormat = content.m_priceFormat;

            InitialLots = content.InitialLots;
            InitialType = content.InitialType;
            RestartAfterWin = content.RestartAfterWin;
            RestartAfterLoss = content.RestartAfterLoss;
            IsRestartAfterCLoseAll = content.IsRestartAfterCLoseAll;            
            LastOperation = content.LastOperation;
            TotalPL = content.TotalPL;
            RowAlerts = new CRowAlerts( content.RowAlerts );
            PointValueAlert = content.PointValueAlert;
            IsPointValueAlertActive = content.IsPointValueAlertActive;
            IsChanged = content.IsChanged;
        }
        /// <summary>
        /// Destructor.
        /// </summary>
        ~DMMRowContent()
        {
            RowAlerts = null;
            m_symbol = null;
            if( m_strategyRules != null )
            {
                Array.Resize<CRule>( ref m_strategyRules, 0 );
                m_strategyRules = null;
            }
        }
        /// <summary>
        /// Initializes row content with data for given symbol.
        /// </summary>
        /// <param name="pair">Currency</param>
        public void Init( string pair )
        {
            Init( new CSymbol( pair ) );
        }
        /// <summary>
        /// Initializes row content with data for a given symbol.
        /// </summary>
        /// <param name="symbol">Currency</param>
        public void Init( CSymbol symbol )
        {
            m_symbol = symbol == null ? null : new CSymbol( symbol );
            m_pipValue = ( symbol == null ) ? 10.0 : symbol.PipValue;
            m_priceFormat = ( symbol == null ) ? "F5" : String.Format( "F{0}", symbol.Digits );
            m_profitInPips = m_prevProfitPips = 0;
            m_breakevenPips = 0;
            // breakeven and trailing 
            m_applyBreakeven = false;
            m_breakevenExtraPips = -1;
            m_breakevenTriggered = false;
            m_trailingTriggered = false;
            m_trailingDistance = 0;
            m_trailingStopLoss = 0;

            IsSet = false;          // DMM initial values not set yet
            // We ought to remove any manually placed DMTools, 
            // because we're starting new dmm grid on given symbol
            if( Rules == null )     // just in case we was created by default constructor,
                Rules = new List<CRule>();  // and Tools array wasn't initialized
            else
            {               
                // Triggered rules survive Init, and only untriggered ones are dropped.
                RemoveUntriggeredRules();
            }
            m_strategyRules = null; // no rules are applyed            
            // position related data
            m_averagePrice = 0;     // position price is zero         
            m_positionLots = 0;
            m_isBuy = false;
            m_profit = 0.0;
            TotalPL = 0.0;
            
            IsChanged = true;
        }
        public void SetFlatPosition()
        {
            // This is marked changed only if a position existed.
            IsChanged = ( m_positionLots != 0.0 );
            m_isBuy = false;
            m_positionLots = 0;
            m_profit = 0.0;
            m_prevProfitPips = 0;
            m_profitInPips = 0;
        }
        /// <summary>
        /// The comparison depends on order: the same rules in a different order count as a change.
        /// </summary>
        public bool IsStrategyChanged( CRule[] arrRules )
        {
            if( m_strategyRules == null && arrRules == null )
            {
                return false;
            }
            if( ( m_strategyRules == null && arrRules != null ) ||
                ( m_strategyRules != null && arrRules == null ) )
            {
                return true;
            }
            if( m_strategyRules.Length != arrRules.Length )
            {
                return true;
            }
            for( int i = 0, n = m_strategyRules.Length; i < n; i++ )
            {
                if( !m_strategyRules[i].Equals( ref arrRules[i] ) )
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsAlertsChanged( ref CRowAlerts alerts )
        {
            if( RowAlerts == null && alerts == null )
            {
                return false;
            }
            if( ( RowAlerts == null && alerts != null ) ||
                ( RowAlerts != null && alerts == null ) )
            {
                return true;
            }
            if( RowAlerts.AllAlerts().Length != alerts.AllAlerts().Length )
            {
                return true;
            }
            // Blink alerts are compared as ordered sequences.
            if( !RowAlerts.AllBlinkAlerts().SequenceEqual( alerts.AllBlinkAlerts() ) )
            {
                return true;
            }
            int[] arr1 = RowAlerts.AllAlerts();
            int[] arr2 = alerts.AllAlerts();
            for( int i = 0, n = arr1.Length; i < n; i++ )
            {
                if( arr1[i] != arr2[i] )
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Updates data for current open position with values from a given CTrade object.
        /// </summary>
        /// <param name="position">A CTrade object with position data.</param>
        /// <returns>True if position is updated, false otherwise.</returns>
        public bool Update( ref CTrade position )
        {
            // check
            if( m_symbol == null || String.IsNullOrEmpty( m_symbol.Name ) ||
                String.Compare( m_symbol.Name, position.Symbol, true ) != 0 )
            {
                return false;
            }
            // updated if any value is changed
            IsChanged = ( m_isBuy != position.IsBuy || m_positionLots != position.Lots || 
                          m_profit != position.Profit || m_profitInPips != position.ProfitPips );
            // update data
            m_isBuy = position.IsBuy;
            m_positionLots = position.Lots;
            m_profit = position.Profit;
            // The old profit must be saved before it is overwritten, because
            // IsTrailingStopLossReached compares both values.
            m_prevProfitPips = m_profitInPips;
            m_profitInPips = position.ProfitPips;
            // update trailing stop loss
            if( TrailingTriggered && m_trailingStopLoss + m_trailingDistance < m_profitInPips )
            {
                m_trailingStopLoss = m_profitInPips - m_trailingDistance;
            }
            return true;
        }
        /// <summary>
        /// Adds or replaces existing tool (if any) with a given type on a given cell. 
        /// A DMM tool with type ENUM_RULE_TYPE_NONE will just remove existing tool from a given cell.
        /// </summary>
        /// <param name="type">Rule type</param>
        /// <param name="cellCode">New tool cell code</param>
        /// <returns>True on success, false on fail.</returns>
        public bool AddReplaceRule( ENUM_RULE_TYPE type, int cellCode )
        {
            // 2.0 is the rule value used when none is given.
            return AddReplaceRule( type, cellCode, 2.0 );
        }
        /// <summary>
        /// Adds or replaces existing tool (if any) with a given type on a given cell. 
        /// A DMM tool with type ENUM_RULE_TYPE_NONE will just remove existing tool from a given cell.
        /// </summary>
        /// <param name="type">Rule type</param>
        /// <param name="cellCode">New tool cell code</param>
        /// <param name="val">Rule value</param>
        /// <returns>True on success, false on fail.</returns>
        public bool AddReplaceRule( ENUM_RULE_TYPE type, int cellCode, double val )
        {
            CRule rule = new CRule( type, cellCode, val );
            double target = rule.TargetPips( m_cellSizePips );
            // A target already passed on the same side is rejected. With ProfitInPips 12, a target
            // of 10 is refused, but -10 or 15 is accepted.
            if( Math.Abs( target ) < Math.Abs( ProfitInPips ) && ProfitInPips * target > 0 )
                return false;
            // check if already exists stop loss or take profit on the other side
            if( ENUM_RULE_TYPE.Close == type && Rules.Where<CRule>( r =>
                r.Type == ENUM_RULE_TYPE.Close &&
                target * r.TargetPips( m_cellSizePips ) > 0 ).Count() > 0 )
            {
                foreach( CRule r in Rules )
                {
                    if( r.Type == ENUM_RULE_TYPE.Close &&
                        target * r.TargetPips( m_cellSizePips ) > 0 )
                    {
                        Rules.Remove( r );
                        break;
                    }
                }
            }
            if( ENUM_RULE_TYPE.TrailingStart == type )
            {
                // Only one TrailingStart is allowed, and only on a non-negative cell code.
                if( cellCode < 0 || IsThereTrailingStart() ) return false;
            }
            // let's find all tools with the same absolute target
            foreach( CRule r in Rules )
            {
                // A rule with the same target pips is overwritten in place, with its flags reset,
                // rather than duplicated. Type None removes it instead, followed by a break for
                // the same enumerator reason.
                if( r.TargetPips( m_cellSizePips ) == target )
                {
                    if( type == ENUM_RULE_TYPE.None )
                    {
                        Rules.Remove( r );
                        break;
                    }
                    else
                    {
                        r.Type = type;
                        r.Value = val;
                        r.IsTriggered = false;
                        r.IsBlinking = false;
                        IsChanged = true;
                        return true;
                    }
                }
            }
            // add
            if( type != ENUM_RULE_TYPE.None )
            {
                Rules.Add( rule );
            }
            // updated!
            IsChanged = true;
            return true;
        }
        /// <summary>
        /// Adds rule to management strategy.
        /// </summary>
        /// <param name="type">Rule type.</param>
        /// <param name="cellCode">Target cell code.</param>
        /// <param name="val">Rule value.</param>
        /// <returns>True on success, false on fail.</returns>
        /// If rule type is CRule.ENUM_RULE_TYPE_NONE, then this rule removes corresponding
        /// rule of any other type added previously with the same cellCode.
        public bool AddRule( ENUM_RULE_TYPE type, int cellCode, double val )
        {
            // check input data
            CRule rule = new CRule( type, cellCode, val );
            // check if already in profit
            if( Math.Abs( rule.TargetPips( m_cellSizePips ) ) < Math.Abs( ProfitInPips ) &&
                ProfitInPips * cellCode > 0 )
                return false;
            // look for tools with the same code
            for( int i = Rules.Count - 1; i >= 0; i-- )
            {
                if( Rules[i].CellCode == cellCode )
                {
                    // check if it's a request for deleting
                    // then delete
                    if( type == ENUM_RULE_TYPE.None )
                    {
                        Rules.RemoveAt( i );
                        // updated!
                        IsChanged = true;
                        return true;
                    }
                    // else delete tools only if it;s already been triggered
                    // otherwise delete the tool with the same code
                    else if( Rules[i].IsTriggered )
                        Rules.RemoveAt( i );
                    else
                        return false;
                }
            }
            //  keep new rule only if it's of other type than NONE
            if( type != ENUM_RULE_TYPE.None )
            {
                // check if already exists stop loss or take profit on the other side
                if( type == ENUM_RULE_TYPE.Close && Rules.Where<CRule>( r =>
                    r.Type == ENUM_RULE_TYPE.Close && cellCode * r.CellCode > 0 ).Count() > 0 )
                {
                    for( int i = Rules.Count - 1; i >= 0; i-- )
                    {
                        if( Rules[i].Type == ENUM_RULE_TYPE.Close &&
                            cellCode * Rules[i].CellCode > 0 )
                        {
                            Rules.RemoveAt( i );
                            break;
                        }
                    }
                }
                Rules.Add( rule );
                // updated!
                IsChanged = true;
            }
            return true;
        }
        /// <summary>
        /// Gets the first conditional order whose level is reached.
        /// </summary>
        /// <param name="idxTriggeredTool">List index of the triggered rule.</param>
        /// <returns>CRule object, or null (if there is any)</returns>
        public CRule GetTriggeredTool( out int idxTriggeredTool )
        {
            idxTriggeredTool = -1;
            for( int i = 0; i < Rules.Count; i++ )
            {
                double target = Rules[i].TargetPips( m_cellSizePips );
                // A rule fires only when profit goes strictly beyond its target on the same side;
                // exactly at the target does not count. Only the first such rule in list order is
                // returned. It is marked triggered so later calls skip it.
                if( !Rules[i].IsTriggered && Math.Abs( ProfitInPips ) > Math.Abs( target ) && target * ProfitInPips > 0 )
                {
                    Rules[i].IsTriggered = true;
                    Rules[i].IsBlinking = true;
                    idxTriggeredTool = i;
                    return Rules[i];
                }
            }
            return null;
        }
        public double UpdateBreakeven()
        {
            return UpdateBreakeven( TotalPL );
        }
        public double UpdateBreakeven( double realizedPL )
        {
            // Returns 0 with no realized PL or no position, which also avoids dividing by zero.
            if( realizedPL == 0.0 || m_positionLots == 0.0 || PositionPipValue <= 0.0 ||
                m_pipValue <= 0.0 || m_pip <= 0.0 )
            {
                m_breakevenPips = 0;
                return m_breakevenPips;
            }
            // This is the pips the open position must earn to offset realized PL. For example,
            // realized -300 with pip value 10 and 2 lots gives 15 pips. A realized gain gives a
            // negative level.
            m_breakevenPips = -realizedPL / PositionPipValue;
            return m_breakevenPips;
        }
        public bool IsBreakevenTriggered()
        {
            if( !ApplyBreakeven ) return false;
            // With the default extra of -1, a breakeven of 15 triggers at 14 pips.
            return BreakevenPips + BreakevenExtraPips <= ProfitInPips;
        }
        public bool IsTrailingStopLossReached()
        {
            if( !TrailingTriggered ) return false;
            double currTrailingStopLoss = m_trailingStopLoss;
            // The stop fires only when profit crosses it: the previous update was above the stop
            // and the current one is at or below it. Remaining below it does not fire again.
            return currTrailingStopLoss < m_prevProfitPips && ProfitInPips <= currTrailingStopLoss;
        }
        /// <summary>
        /// Removes untriggered rules.
        /// </summary>
        protected void RemoveUntriggeredRules()
        {
            if( Rules.Count == 0 ) return;
            for( int i = Rules.Count - 1; i >= 0; i-- )
            {
                if( !Rules[i].IsTriggered )
                {
                    Rules.RemoveAt( i );
                }
            }
        }
        /// <summary>
        /// Removes triggered rules.
        /// </summary>
        protected void RemoveTriggeredRules()
        {
            if( Rules == null || Rules.Count == 0 ) return;
            for( int i = Rules.Count - 1; i >= 0; i-- )
            {
                if( Rules[i].IsTriggered )
                    Rules.RemoveAt( i );
            }
        }
        /// <summary>
        /// Applyes the given rules to the current strategy.
        /// </summary>
        /// <param name="arrRules">An array of rules to be applyed.</param>
        public void ApplyStrategyRules( CRule[] arrRules, int cellSizePips, 
            bool applyBreakeven, int breakevenExtraPips )
        {
            // remove any existing rules
            if( Rules == null ) Rules = new List<CRule>();
            else Rules.Clear();
            m_cellSizePips = cellSizePips;
            // breakeven and trailing
            ApplyBreakeven = applyBreakeven;
            BreakevenExtraPips = breakevenExtraPips;
            BreakevenTriggered = false;
            m_trailingTriggered = false;
            m_trailingStopLoss = 0;
            // arrRules must not be null. Rules were cleared first, so AddRule checks each rule
            // only against this strategy. IsApplied records whether AddRule accepted the rule, and
            // rejected rules are retried later.
            int nRules = arrRules.Length;
            // apply rules
            m_strategyRules = new CRule[nRules];
            for( int i = 0; i < nRules; i++ )
            {                
                m_strategyRules[i] = new CRule( arrRules[i] );
                m_strategyRules[i].IsApplied = AddRule( m_strategyRules[i].Type,
                    m_strategyRules[i].CellCode, m_strategyRules[i].Value );                
            }
            // updated!
            IsChanged = true;
        }
        /// <summary>
        /// Applyes the first remaining rule defined previously by ApplyStrategyRules( CRule[] ... ) method.
        /// </summary>
        /// <returns>
        /// The cell code of the applied rule, or 0 if none was applied.
        /// </returns>
        public int ApplyRemainStrategyRules( )
        {
            // At most one pending rule is applied per call. The result is its cell code, or 0 when
            // none was accepted.
            if( m_strategyRules == null || m_strategyRules.Length == 0 ) return 0;
            for( int i = 0; i < m_strategyRules.Length; i++ )
            {
                if( !m_strategyRules[i].IsApplied )
                {                  
                    m_strategyRules[i].IsApplied = AddRule( m_strategyRules[i].Type,
                        m_strategyRules[i].CellCode, m_strategyRules[i].Value );
                    if( m_strategyRules[i].IsApplied )
                    {
                        IsChanged = true;
                        return m_strategyRules[i].CellCode;
                    }
                }
            }
            return 0;
        }
    }
}
