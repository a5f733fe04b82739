using ClassLib.Core;
using ClassLib.Trading;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Timers;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for DMM_MainControl.xaml
    /// </summary>
    public partial class DMM_MainControl : UserControl
    {
        #region Constants
        public const string TITLE = "DMM Strategy";
        /// <summary>
        /// Base name for suggested strategy files (strategy1, strategy2 and so on), and also the
        /// Name of the context-menu item that opens the strategy dialog, so
        /// OnRowsScrollViewerContextMenuClick matches the clicked item against this constant.
        /// </summary>
        public const string DEFAULT_NAME = "strategy";
        /// <summary>
        /// File extension used by the open and save dialogs and by GetDefaultName when it checks
        /// which numbered file names are already taken.
        /// </summary>
        public const string DEFAULT_EXT = ".str";
        #endregion

        /// <summary>
        /// Signature of OnContextMenu: menuCode is the action, ticket carries a ticket or a cell
        /// code depending on the action, pair may be empty to mean all rows, and param carries an
        /// extra object such as a finished CStrategyStats or a trade collection, or null.
        /// </summary>
        public delegate void OnContextMenuEventHandler(ENUM_ACTION_CODE menuCode, int ticket, String pair, object param);

        #region Private members

        /// <summary>
        /// Settings handed in by Initialize and then edited in place by the dialogs; members that
        /// read it, such as VisiblePairs, ShowOpenPositions and the dialogs, need Initialize to
        /// have run first.
        /// </summary>
        private SDMMSettings m_dmmSettings = null;

        // a list of all DMM row controls' data
        // it will be used for updating data to each DMM row control
        private List<DMMRowContent> m_listRowContents = null;
        /// <summary>
        /// Copies of rows taken off the view by the pair settings or by show-only-active mode,
        /// matched by Pair; when a pair becomes visible again its copy is reused and taken out of
        /// this list, so totals, rules and restart counts survive hiding.
        /// </summary>
        private List<DMMRowContent> m_listRemovedRowContents = null;

        /// <summary>
        /// Cache filled through the ref argument of CSymbol.AllSymbolNames in GetAvailablePairs;
        /// AvailablePairs returns it unchanged once it is non-null.
        /// </summary>
        private String[] m_availablePairs = null;

        // margin used of account
        private double m_marginUsed = 0;
        /// <summary>
        /// Latest positive account balance from UpdateMarginsCntrl, passed to the close-by-P/L
        /// check and to statistics; a zero or negative balance leaves the previous value in place.
        /// </summary>
        private double m_balance = 0;
        /// <summary>
        /// Reference balance for the close-by-P/L check and the equity gauge; it takes the first
        /// positive balance seen while it is zero, and ClearDMMRows puts it back to zero so the
        /// next balance becomes the new reference.
        /// </summary>
        private double m_baseBalance = 0;
        // array of the active tickets
        private int[] m_arrActiveTickets = null;
        
        #endregion 

        #region Protected members

        // activity log entries
        protected ActivityControl m_activityLog = null;

        /// <summary>
        /// Counts rule executions that failed with an error message containing "insufficient"; the
        /// value goes into the statistics when a recording starts and when it finishes.
        /// </summary>
        protected int m_nonSufficientFundsCounter = 0;
        // Statistics
        protected CCurrencyStats[] m_arrCurrencyStats = null;
        /// <summary>
        /// Statistics being recorded between StartRecording and StopRecording; null while no
        /// recording runs, which UpdateStats, UpdateRealizedPL and StopRecording check before using
        /// it.
        /// </summary>
        protected CStrategyStats m_strategyStats = null;
        protected bool m_isStatsRecording = false;

        // timer to open orders at the specified DateTime
        protected System.Timers.Timer m_timedOrdersTimer = null;

        // Alert
        protected List<CAlertParams> m_listAllCurrencyAlerts = null;

        /// <summary>
        /// Performs restarts, spread and restriction checks and rule execution for the rows; this
        /// control only decides when each of these is called and what to do with the result.
        /// </summary>
        protected CExecutor m_executor = new CExecutor();

        #endregion

        #region Options
        /// <summary>
        /// Wires the fixed total row, creates a default strategy and alert parameters and resets
        /// the session counters; the pair rows do not exist until Initialize is called with
        /// settings.
        /// </summary>
        public DMM_MainControl() : base()
        {
            InitializeComponent();

            // The total row sends its cell clicks and menu actions to the same handlers as the
            // pair rows, and those handlers treat an empty pair as all rows.
            DmmRowTotal.OnCellClick += OnCellClicked;
            DmmRowTotal.OnContextMenu += OnContextMenuClick;
            // The total row shows no point, pip-value or point-P/L figures; UpdateRows clears
            // these three labels again after each refresh.
            DmmRowTotal.PointLBL.Content = null;
            DmmRowTotal.PPPLBL.Content = null;
            DmmRowTotal.PointPLBL.Content = null;

            // PairLBL of the total row spans two grid rows and three columns so it can hold the
            // combined P/L that UpdateTotalProfitLoss writes into it.
            Grid.SetRowSpan(DmmRowTotal.PairLBL, 2);
            Grid.SetColumnSpan(DmmRowTotal.PairLBL, 3);

            DmmRowTotal.PairLBL.Margin = new Thickness(1);
            DmmRowTotal.PairLBL.Foreground = Brushes.White;
            DmmRowTotal.PairLBL.FontSize = 16;

            // Default strategy used until Initialize replaces it with one built from the settings,
            // so members reading Strategy find an object before that.
            Strategy = new DMMStrategy();
            AlertParams = new CAlertParams(CAlertBoxParams.DefaultParams);
            m_listAllCurrencyAlerts = new List<CAlertParams>();

            m_isStatsRecording = false;
            m_baseBalance = 0;
            m_nonSufficientFundsCounter = 0;
            // An empty ticket array lets the first Update compute closed tickets with Except
            // without a null check.
            m_arrActiveTickets = new int[0];
            SuspendUpdate = false;

            // Loaded is used to hook the window's Closing event, which needs the control to be
            // placed in a window first.
            Loaded += DMControl_Loaded;
            KeyDown += DMControl_KeyDown;

            InitContextMenu();
        }

        /// <summary>
        /// Raised for actions this control does not handle itself and for notifications such as
        /// strategy name changes, trade view updates and finished statistics; several paths do
        /// nothing when it has no subscriber.
        /// </summary>
        public event OnContextMenuEventHandler OnContextMenu = null;
        #endregion

        #region Simple properties
        /// <summary>
        /// Rules currently on the total row, or null when the total row has no content.
        /// </summary>
        public CRule[] DefaultRules
        {
            get { return DmmRowTotal.RowContent == null ? null : DmmRowTotal.RowContent.Rules.ToArray(); }
        }
        /// <summary>
        /// This and ShowOpenPositions read the settings, so both need Initialize to have set
        /// m_dmmSettings.
        /// </summary>
        public String[] VisiblePairs
        {
            get { return m_dmmSettings.arrVisiblePairs; }
        }
        public Boolean ShowOpenPositions
        {
            get { return m_dmmSettings.ShowOnlyActivePos; }
        }

        public DMMStrategy Strategy { get; set; }
        public CAlertParams AlertParams { get; set; }
        public SDMMSettings DMMSettings
        {
            get { return m_dmmSettings; }
        }
        public Boolean SuspendUpdate { get; set; }

        /// <summary>
        /// Returns the cached symbol list, loading it through GetAvailablePairs on first use.
        /// </summary>
        public String[] AvailablePairs
        {
            get
            {
                if (m_availablePairs != null)
                    return m_availablePairs;

                return GetAvailablePairs();
            }
        }
        /// <summary>
        /// Number of rows holding an open position, or 0 before rows exist; CheckRecordingReminder
        /// compares it with 1 to detect the first open position.
        /// </summary>
        public int TotalPositions
        {
            get 
            {
                return m_listRowContents != null ? m_listRowContents.Where<DMMRowContent>(rowContent => !rowContent.IsFlatPosition)
                                                                  .Select<DMMRowContent, bool>(rowContent => rowContent.IsChanged).Count() : 0; 
            }
        }
        public CScheduledTasks ScheduledTasks { get; set; }

        /// <summary>
        /// Cell size used for the grids, the header labels and rule offsets: the strategy's value
        /// while the strategy is enabled, otherwise the DMMRowContent default.
        /// </summary>
        protected int CellSizePips
        {
            get { return (Strategy == null || !Strategy.IsEnabled) ? DMMRowContent.CELL_PIP_SIZE : Strategy.CellSizePips; }
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Log used for all activity messages; every write checks it for null, so the control also
        /// works without one.
        /// </summary>
        public void SetActivityLog(ActivityControl activityControl)
        {
            m_activityLog = activityControl;
        }


        // initialize all existing DMM row controls with default parameters at first time
        public void Initialize(SDMMSettings settings, ref CTradeCollection tradeCollection)
        {
            // Entry point after construction: stores the settings, builds rows, the auto-trade
            // timer and the total row, applies an enabled strategy and then runs a first Update
            // with the given trades.
            m_dmmSettings = settings;

            String[] arrDmmPairs = null; 
            // In show-only-active mode the rows are the distinct symbols of the given trades, e.g.
            // two EURUSD trades and one USDJPY trade give two rows; otherwise they are the visible
            // pairs from the settings.
            if( m_dmmSettings.ShowOnlyActivePos )
                arrDmmPairs = tradeCollection.Count == 0 ? new String[] { } : tradeCollection.Select(trade => trade.Symbol).Distinct().ToArray();
            else
                arrDmmPairs = settings.arrVisiblePairs; 

            Strategy = new DMMStrategy(settings);
            InitDmmRowControls(arrDmmPairs);    // after the strategy: rows take its cell size
            // Starts, moves or drops the one-shot timer for the strategy's auto-trade time.
            UpdateTimedOrdersTimer();

            // The total row is initialized without a symbol, only with the cell size.
            DmmRowTotal.Initialize(null, CellSizePips);
            DmmRowTotal.Update();

            UpdateRowHeader(CellSizePips);

            // Rules are applied only when the strategy has any; rows are then redrawn and hosts
            // are told the strategy file name, or an empty name when the strategy is off.
            if (Strategy.IsEnabled)
            {
                if (Strategy.ListRules.Count > 0)
                    ApplyStrategy();
                UpdateRows(true);
                // Strategy
                OnContextMenuClick(ENUM_ACTION_CODE.STRATEGY_NAME_CHANGED, 0, Strategy.FileName);
            }
            else
                OnContextMenuClick(ENUM_ACTION_CODE.STRATEGY_NAME_CHANGED, 0, "");


            // Runs the usual change detection so existing positions fill their rows at once.
            Update(ref tradeCollection);
        }

        /// <summary>
        /// Sets the reference balance and logs it with two decimals.
        /// </summary>
        private void InitBaseBalance(double balance)
        {
            m_baseBalance = balance;
            if (m_activityLog != null)
                m_activityLog.Write("Initial balance updated: {0:F2}", m_baseBalance);
        }

        /// <summary>
        /// Clears the last-operation mark on every row, so the next close or new position of each
        /// row is handled as an ordinary one by OnClosePosition and OnNewPosition.
        /// </summary>
        public void ResetLastOperation()
        {
            if(m_listRowContents != null)
            {
                foreach(var item in m_listRowContents)
                    item.LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch: both content lists and the panel are emptied, so
        /// hidden-row copies are lost too; each valid symbol then gets a content object and a row
        /// control appended at the same index.
        /// </summary>
        protected void InitDmmRowControls(String[] arrPairs)
        {
            if (m_listRowContents != null)
            {
                m_listRowContents.Clear();
                m_listRowContents = null;
            }

            m_listRowContents = new List<DMMRowContent>();

            // The panel children are cleared together with the list, keeping list index and panel
            // index paired for every row added below.
            dynamicDmmRowsPanel.Children.Clear();

            if(m_listRemovedRowContents !=null)
            { 
                m_listRemovedRowContents.Clear();
                m_listRemovedRowContents = null;
            }

            m_listRemovedRowContents = new List<DMMRowContent>();

            // With no pairs the header is hidden and both lists stay empty.
            if (arrPairs == null || arrPairs.Length == 0)
            {
                HideRowHeader();   
                return;
            }

            foreach (var pair in arrPairs)
            {
                CSymbol symbol = new CSymbol(pair);

                // Invalid symbols are skipped, so the row count can be smaller than the number of
                // pairs passed in.
                if(!symbol.IsValid())
                    continue;
                {
                    // Each row's grid takes the CellSizePips in effect at creation time.
                    DMMRowContent rowContent = new DMMRowContent(symbol, CellSizePips);

                    m_listRowContents.Add(rowContent);

                    // create a new row control
                    DMM_RowControl dmmRow = new DMM_RowControl();
                    dmmRow.ShowData(rowContent);
                    // The row's events go to the same handlers as the total row, which find the
                    // row by its pair.
                    dmmRow.OnCellClick += OnCellClicked;
                    dmmRow.OnContextMenu += OnContextMenuClick;

                    dynamicDmmRowsPanel.Children.Add(dmmRow);
                }
            }

            ShowRowHeader();
        }

        /// <summary>
        /// Writes the column labels Label_P_1..Label_P_8 and Label_N_1..Label_N_8 as multiples of
        /// the cell size, e.g. 10-pip cells give 10, 20 up to 80 and -10 down to -80; names
        /// FindName cannot resolve to a Label are skipped, and the header is shown.
        /// </summary>
        protected void UpdateRowHeader(int cellPips)
        {
            string name = null;
            for (int idx = 1; idx < 9; idx++)
            {
                name = String.Format("Label_P_{0}", idx);
                object label = RowHeaderGrid.FindName(name);
                if (label != null && label is Label)
                    ((Label)label).Content = (idx * cellPips).ToString();

                name = String.Format("Label_N_{0}", idx);
                label = RowHeaderGrid.FindName(name);
                if (label != null && label is Label)
                    ((Label)label).Content = (-idx * cellPips).ToString();
            }

            RowHeaderGrid.Visibility = Visibility.Visible;
        }

        protected void ShowRowHeader()
        {
            RowHeaderGrid.Visibility = Visibility.Visible;
        }

        protected void HideRowHeader()
        {
            RowHeaderGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Edits the current strategy; nothing changes unless the dialog returns true.
        /// </summary>
        public void StrategySettingsDialog()
        {
            Strategy_SettingsDialog dlg = new Strategy_SettingsDialog(Strategy, AlertParams, m_dmmSettings.arrVisiblePairs, AvailablePairs);
            dlg.Owner = Application.Current.MainWindow;

            Boolean? dialogResult = dlg.ShowDialog();
            if (!dialogResult.HasValue || dialogResult.Value == false)
                return;

            UpdateStategySettings(ref dlg);
        }

        /// <summary>
        /// Same dialog, started from a new default strategy instead of the current one.
        /// </summary>
        public void NewStrategySettingsDialog()
        {
            Strategy_SettingsDialog dlg = new Strategy_SettingsDialog(new DMMStrategy(), AlertParams, m_dmmSettings.arrVisiblePairs, AvailablePairs);
            dlg.Owner = Application.Current.MainWindow;

            Boolean? dialogResult = dlg.ShowDialog();
            if (!dialogResult.HasValue || dialogResult.Value == false)
                return;

            dlg.StrategyRow.IsStrategyChanged = true;   // a new strategy: its rules replace the current ones
            UpdateStategySettings(ref dlg);
        }

        /// <summary>
        /// Lets the user pick a strategy file, loads it and shows it in the settings dialog; it
        /// takes effect only when both dialogs are confirmed, and a file for which DMMStrategy.Load
        /// returns null is ignored.
        /// </summary>
        public void OpenStrategy()
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.InitialDirectory = GetDefaultDirectory();
            dlg.DefaultExt = DEFAULT_EXT;
            dlg.Filter = String.Format("Strategies ({0})|*{0}", DEFAULT_EXT);
            // Suggests strategy1 when there is no current file name, otherwise the name part of
            // the current file's path.
            dlg.FileName = (Strategy == null || Strategy.FileName == null ? String.Format("{0}1", DEFAULT_NAME) : Path.GetFileName(Strategy.FileName));

            bool? dlgRes = dlg.ShowDialog();

            if (!dlgRes.Value)
                return;

            DMMStrategy strategy = DMMStrategy.Load(dlg.FileName);
            if (strategy != null)
            {
                // Keeps the chosen path so later saves and the name notification use it.
                strategy.FileName = dlg.FileName;

                Strategy_SettingsDialog settingsDlg = new Strategy_SettingsDialog(strategy, AlertParams, m_dmmSettings.arrVisiblePairs, AvailablePairs);
                settingsDlg.Owner = Application.Current.MainWindow;

                dlgRes = settingsDlg.ShowDialog();
                if (dlgRes.Value)
                {
                    settingsDlg.StrategyRow.IsStrategyChanged = true;   // an opened strategy: its rules replace the current ones
                    UpdateStategySettings(ref settingsDlg);
                }
            }
        }

        /// <summary>
        /// Fills the cache through the ref argument and returns it.
        /// </summary>
        protected String[] GetAvailablePairs()
        {
            CSymbol.AllSymbolNames(ref m_availablePairs, true);
            return m_availablePairs;
        }

        /// <summary>
        /// Saves the current strategy under a chosen name and reports the file name to hosts; the
        /// suggested name is the current file name or the first free numbered default name.
        /// </summary>
        public void SaveStrategyAs()
        {
            if (Strategy == null)
                return;

            SaveFileDialog dlg = new SaveFileDialog();

            dlg.InitialDirectory = GetDefaultDirectory();
            dlg.DefaultExt = DEFAULT_EXT;
            dlg.Filter = String.Format("Strategies ({0})|*{0}", DEFAULT_EXT);
            dlg.FileName = (String.IsNullOrEmpty(Strategy.FileName)  ? GetDefaultName() : Path.GetFileName(Strategy.FileName));

            if (dlg.ShowDialog().Value == true)
            {
                Strategy.Save(dlg.FileName);
                // The settings and the host notification read Strategy.FileName after Save rather
                // than the dialog's file name.
                m_dmmSettings.StartegyFileName = Strategy.FileName;
                OnContextMenuClick(ENUM_ACTION_CODE.STRATEGY_NAME_CHANGED, 0, Strategy != null ? Strategy.FileName : "");
            }
        }

        /// <summary>
        /// Applies a confirmed settings dialog: either replaces the strategy or updates its limits,
        /// resets rules and alerts where needed, refreshes the header and hosts, and copies the
        /// dialog values into the settings.
        /// </summary>
        protected void UpdateStategySettings(ref Strategy_SettingsDialog dlg)
        {
            // Captured before Strategy may be replaced, since the comparison needs the old
            // strategy's flag.
            Boolean bEnabledChanged = Strategy.IsEnabled != dlg.Strategy.IsEnabled;
            
            if (dlg.IsStrategyChanged)
            {
                // The old strategy's rules are cleared before it is dropped, and a copy of the
                // dialog's strategy becomes current.
                Strategy.ClearRules();
                Strategy = null;
                Strategy = new DMMStrategy(dlg.Strategy);
            }
            else
            {
                // Only restriction values come from the dialog here; rules already placed on rows
                // stay, and alerts are rebuilt only if the dialog reports them changed.
                Strategy.UpdateRestrictions(dlg.Strategy);
                if(dlg.IsAlertsChanged)
                { 
                    ResetStrategyAlerts();
                }
            }
            // The auto-trade time may have changed with the dialog.
            UpdateTimedOrdersTimer();
            if (Strategy.IsEnabled)
            {
                // Rules and alerts are rebuilt only when the strategy was just enabled or
                // replaced; editing limits of a running strategy keeps the rules already laid on
                // rows.
                if (bEnabledChanged || dlg.IsStrategyChanged)
                {
                    RemoveAllRules();
                    RemoveAllAlerts();
                    if (Strategy.ListRules.Count > 0)
                        ApplyStrategy();

                    // Turning the strategy on starts every row's total P/L and breakeven from
                    // zero.
                    if (bEnabledChanged)
                        InitTotalPL();

                    UpdateRows(true);
                }
            }
            else if (!Strategy.IsEnabled && bEnabledChanged)
            {
                RemoveAllRules();
                RemoveAllAlerts(); 
                UpdateRows(true);
            }

            // The cell size may have changed with the strategy, so the header labels are
            // rewritten.
            UpdateRowHeader(CellSizePips);

            OnRulesChanged(null);
            OnContextMenuClick(ENUM_ACTION_CODE.STRATEGY_NAME_CHANGED, 0, Strategy != null ? Strategy.FileName : "");

            // From here the settings are copied from the dialog's strategy, not from Strategy.
            m_dmmSettings.StrategyEnabled = dlg.Strategy.IsEnabled;
            m_dmmSettings.arrStrategyRules = dlg.Strategy.ListRules.ToArray();
            m_dmmSettings.MaxUsedMargin = dlg.Strategy.MaxUsedMargin;
            m_dmmSettings.MaxFloatingPL = dlg.Strategy.MaxFloatingPL;
            m_dmmSettings.MaxPipValue = dlg.Strategy.MaxPipValue;
            m_dmmSettings.CloseByPLMoreThan = dlg.Strategy.CloseByPLMoreThan;
            m_dmmSettings.CloseByPLessThan = dlg.Strategy.CloseByPLessThan;
            m_dmmSettings.MaximalSpread = dlg.Strategy.MaximalSpread;
            m_dmmSettings.arrAlerts = dlg.Strategy.StrategyAlerts.AllAlertCells();
            m_dmmSettings.PointAlert = dlg.Strategy.StrategyAlerts.PointAlert;
            m_dmmSettings.AlertBoxParams = new CAlertBoxParams(dlg.Strategy.StrategyAlerts.AlertBoxParams);
            m_dmmSettings.StartegyFileName = dlg.Strategy.FileName;
            // An auto-trade time is kept only if it is set and not more than 60 seconds in the
            // past; e.g. a time two minutes ago is stored as DateTime.MinValue.
            m_dmmSettings.AutoTradeTime = DateTime.MinValue == dlg.Strategy.AutoTradeTime || dlg.Strategy.AutoTradeTime.AddSeconds(60) < DateTime.Now ? DateTime.MinValue : dlg.Strategy.AutoTradeTime;
            m_dmmSettings.arrTimedOrders = dlg.Strategy.ArrTimedOrders;
            // An auto-close time already in the past is stored as DateTime.MinValue.
            m_dmmSettings.AutoCloseTime = DateTime.MinValue == dlg.Strategy.AutoCloseTime || dlg.Strategy.AutoCloseTime < DateTime.Now ? DateTime.MinValue : dlg.Strategy.AutoCloseTime;
            m_dmmSettings.StartRecordingOnTimedOrders = dlg.Strategy.StartRecordingOnTimedOrders;
            m_dmmSettings.CellSizePips = dlg.Strategy.CellSizePips;
            m_dmmSettings.ApplyBreakeven = dlg.Strategy.ApplyBreakeven;
            m_dmmSettings.BreakevenExtraPips = dlg.Strategy.BreakevenExtraPips;
            // Row restart counters are adjusted only when one of the three restart settings
            // changed.
            Boolean bChangedRestartByWin = m_dmmSettings.RestartAfterWin != dlg.Strategy.RestartAfterWin;
            Boolean bChangedRestartByLoss = m_dmmSettings.RestartAfterLoss != dlg.Strategy.RestartAfterLoss;
            Boolean bChangedCloseAllRestarting = m_dmmSettings.RestartAfterCLoseAll != dlg.Strategy.IsRestartAfterCLoseAll;
            if (bChangedRestartByWin || bChangedRestartByLoss || bChangedCloseAllRestarting)
            {
                // A null row list gives zero iterations.
                int count = m_listRowContents == null ? 0 : m_listRowContents.Count;
                for (int idxRow = 0; idxRow < count; idxRow++)
                {
                    // A row's remaining count keeps the restarts it already used: new total minus
                    // (old total minus remaining), e.g. old 3, remaining 1, new 5 gives 5 - (3 -
                    // 1) = 3; a new total of 0 sets 0. The same rule is used for losses below.
                    if (bChangedRestartByWin)
                        m_listRowContents[idxRow].RestartAfterWin = (dlg.Strategy.RestartAfterWin == 0 ? 0 : dlg.Strategy.RestartAfterWin - (m_dmmSettings.RestartAfterWin - m_listRowContents[idxRow].RestartAfterWin));

                    if (bChangedRestartByLoss)
                        m_listRowContents[idxRow].RestartAfterLoss = (dlg.Strategy.RestartAfterLoss == 0 ? 0 : dlg.Strategy.RestartAfterLoss - (m_dmmSettings.RestartAfterLoss - m_listRowContents[idxRow].RestartAfterLoss));
                    // The close-all restart flag is copied to every row whenever any of the
                    // restart settings changed.
                    m_listRowContents[idxRow].IsRestartAfterCLoseAll = dlg.Strategy.IsRestartAfterCLoseAll;

                    if (m_activityLog != null)
                        m_activityLog.Write("{0}: Restarting updated: After win {1} times; after loss {2} times.", m_listRowContents[idxRow].Pair, m_listRowContents[idxRow].RestartAfterWin, m_listRowContents[idxRow].RestartAfterLoss);
                }

                // The settings take the new totals only after the rows were adjusted, because the
                // adjustment above reads the old totals.
                m_dmmSettings.RestartAfterWin = dlg.Strategy.RestartAfterWin;
                m_dmmSettings.RestartAfterLoss = dlg.Strategy.RestartAfterLoss;
                m_dmmSettings.RestartAfterCLoseAll = dlg.Strategy.IsRestartAfterCLoseAll;

            }

        }

        /// <summary>
        /// Returns the directory part of the path in CAppSettings.StrategiesFolder, creating that
        /// directory if it does not exist.
        /// </summary>
        public static String GetDefaultDirectory()
        {
            FileInfo fileInfo = new FileInfo(CAppSettings.StrategiesFolder);
            fileInfo.Directory.Create();
            return fileInfo.DirectoryName;            
        }

        /// <summary>
        /// Returns the first name strategyN, counting from 1, for which no strategyN.str exists in
        /// the default directory, without the extension; null only if the counter overflows before
        /// a free name is found.
        /// </summary>
        public static String GetDefaultName()
        {
            String folder = GetDefaultDirectory();

            for (int num = 1; num > 0; num++)
            {
                String name = String.Format("{0}{1}", DEFAULT_NAME, num);
                
                if(false == File.Exists(Path.Combine(folder, name + DEFAULT_EXT)))
                    return name;
            }

            return null;
        }

        /// <summary>
        /// Edits visible pairs, show-only-active mode and default alert box parameters, then
        /// updates the rows: switching the mode on shows the pairs of rows with a position, and
        /// with the mode off the selected pairs are shown in their order.
        /// </summary>
        public void DMMSettingsDialog()
        {
            DMM_SettingsDialog dlg = new DMM_SettingsDialog(AvailablePairs, m_dmmSettings.arrVisiblePairs, m_dmmSettings.ShowOnlyActivePos, new CAlertParams(CAlertBoxParams.DefaultParams));

            dlg.Owner = Application.Current.MainWindow;
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            if (dlg.ShowDialog().Value)
            {
                Boolean bPrevShowOnlyPositions = m_dmmSettings.ShowOnlyActivePos;
                m_dmmSettings.arrVisiblePairs = dlg.SelectedPairs;
                m_dmmSettings.ShowOnlyActivePos = dlg.ShowOpenPositions;
                // The default alert parameters are shared; later alerts fired without their own
                // box parameters use them.
                CAlertBoxParams.DefaultParams = dlg.AlertParams;

                // While the mode stays on nothing is rebuilt here, since Update keeps the rows in
                // line with positions.
                if (m_dmmSettings.ShowOnlyActivePos && !bPrevShowOnlyPositions)
                {
                    // Pairs come from current rows that have a position, so a position with no row
                    // is not added here.
                    String[] arrPositionPairs = m_listRowContents.Where(rowContent => !rowContent.IsFlatPosition).Select(rowContent => rowContent.Pair).ToArray();
                    
                    UpdateListOfVisiableRows(arrPositionPairs);

                    return;
                }
                else if(!m_dmmSettings.ShowOnlyActivePos)
                {
                    // UpdateListOfVisiableRows removes, moves and adds rows so they match the
                    // selected pairs.
                    UpdateListOfVisiableRows(dlg.SelectedPairs);
                }
            }
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// The Closing hook can only be attached once the control sits in a window; a control
        /// without a window gets none.
        /// </summary>
        void DMControl_Loaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            if (window != null)
                window.Closing += ThisClosing; 
        }

        /// <summary>
        /// Finishes a running recording so its statistics reach hosts before the window closes.
        /// </summary>
        void ThisClosing(object sender, CancelEventArgs e)
        {
            StopRecording();
        }

        /// <summary>
        /// Called by Update when a flat row gets a position. After [1/2] or reverse the rules and
        /// totals carry on; otherwise rules are rebuilt from the strategy, and unless the position
        /// comes from a restart, restart counters are set, the total P/L is reset and the recording
        /// reminder is checked.
        /// </summary>
        protected void OnNewPosition(ref CTrade position)
        {
            int idxRow = IndexOfDmmRow(position.Symbol);
            if (idxRow >= 0)
            {
                if (m_activityLog != null)
                    m_activityLog.Write("{0}: New position: {1}; Strategy P/L {2:F2}; BE {3:F1}", position.Symbol, position.ToString(), m_listRowContents[idxRow].TotalPL, m_listRowContents[idxRow].BreakevenPips);

                if (ENUM_LAST_OP.LAST_OP_CLOSE_HALF != m_listRowContents[idxRow].LastOperation && ENUM_LAST_OP.LAST_OP_REVERSE != m_listRowContents[idxRow].LastOperation)
                {
                    // A restarted position skips InitializeRestarting and the P/L reset, so the
                    // remaining restart counts keep counting down.
                    if (ENUM_LAST_OP.LAST_OP_RESTART != m_listRowContents[idxRow].LastOperation)
                    {
                        String message = null;
                        // InitializeRestarting gets the new position's lots and type; its message,
                        // if any, is logged.
                        m_executor.InitializeRestarting(Strategy, m_listRowContents[idxRow], position.Lots, position.Type, out message);
                        if (message != null && m_activityLog != null)
                            m_activityLog.Write(message);
                        InitTotalPL(position.Symbol);

                        CheckRecordingReminder();
                    }

                    // Old rules and alerts of the row are dropped before the strategy's rules are
                    // laid out from the new entry.
                    m_listRowContents[idxRow].Rules.Clear();
                    RemoveTriggeredAlertsFor(idxRow);
                    ApplyStrategy(position.Symbol);                    
                }

                // The mark has been used up by this position.
                m_listRowContents[idxRow].LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
            }
        }

        /// <summary>
        /// Adds each closed ticket's profit to its pair's total P/L and to the recording, then logs
        /// it with the row's totals, looking first in visible rows and then in hidden copies; a
        /// failure on one ticket is logged and the loop goes on.
        /// </summary>
        protected void OnCloseTrade(int[] arrClosedTickets)
        {
            for(int idx = 0; idx < arrClosedTickets.Length; idx++)
            {
                try
                {
                    // Loading the trade by ticket may throw; the catch keeps the remaining tickets
                    // going.
                    CTrade closedTrade = new CTrade(arrClosedTickets[idx]);
                    UpdateRealizedPL(closedTrade.Symbol, closedTrade.Profit);

                    if (m_activityLog != null)
                    {
                        int idxClosedPair = IndexOfRowContent(ref m_listRowContents, closedTrade.Symbol);
                        if (idxClosedPair >= 0)
                            m_activityLog.Write("{0}: {1} closed. Strategy P/L {2:F2}; BE {3:F1}", closedTrade.Symbol, closedTrade.ToString(), m_listRowContents[idxClosedPair].TotalPL, m_listRowContents[idxClosedPair].BreakevenPips);
                        else if (0 <= (idxClosedPair = IndexOfRowContent(ref m_listRemovedRowContents, closedTrade.Symbol)))
                            m_activityLog.Write("{0}: {1} closed; Strategy P/L {2:F2}; BE {3:F1}", closedTrade.Symbol, closedTrade.ToString(), m_listRemovedRowContents[idxClosedPair].TotalPL, m_listRemovedRowContents[idxClosedPair].BreakevenPips);
                        else
                            m_activityLog.Write("{0}: {1} closed", closedTrade.Symbol, closedTrade.ToString());
                    }
                }
                catch(Exception ex)
                {
                    if (m_activityLog != null)
                        m_activityLog.Write(" OnCloseTrade() exception: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Called by Update before the row is set flat, with total P/L already including the
        /// realized profit. Decides from the last operation whether the pair's strategy cycle ends:
        /// [x] and, with the option, [x all] first try a restart, [1/2] and reverse keep it going,
        /// anything else ends it.
        /// </summary>
        protected void OnClosePosition(String pair)
        {
            int idxClosedPair = IndexOfDmmRow(pair);
            if ( idxClosedPair < 0)
                return;

            // The log notes whether a restart may follow: a non-negative total uses the win
            // counter, a negative one the loss counter, and a counter of 0 adds nothing.
            if (m_activityLog != null)
                m_activityLog.Write("{0}: Position closed. Strategy P/L {1:F2}; BE {2:F1}; {3}", pair, m_listRowContents[idxClosedPair].TotalPL, m_listRowContents[idxClosedPair].BreakevenPips,
                                    m_listRowContents[idxClosedPair].TotalPL >= 0 ? (m_listRowContents[idxClosedPair].RestartAfterWin == 0 ? "" : "Restarting...") : (m_listRowContents[idxClosedPair].RestartAfterLoss == 0 ? "" : "Restarting...") );

            // The trailing stop line is hidden since the position is gone.
            HideTrailingStopLoss(idxClosedPair);

            Boolean bContinueStrategy = false;
            if (ENUM_LAST_OP.LAST_OP_X == m_listRowContents[idxClosedPair].LastOperation)// closed by [x]
                bContinueStrategy = !IsStrategyForRowRestarted(idxClosedPair);
            else if (ENUM_LAST_OP.LAST_OP_CLOSE_ALL == m_listRowContents[idxClosedPair].LastOperation && Strategy != null && Strategy.IsRestartAfterCLoseAll)
                bContinueStrategy = !IsStrategyForRowRestarted(idxClosedPair); // closed by [xAll]
            else if (ENUM_LAST_OP.LAST_OP_CLOSE_HALF == m_listRowContents[idxClosedPair].LastOperation || ENUM_LAST_OP.LAST_OP_REVERSE == m_listRowContents[idxClosedPair].LastOperation)
                bContinueStrategy = false;// closed by [1/2]
            else
                bContinueStrategy = true;
            
            // An ended cycle clears its P/L and rules here; a restart has already cleared them and
            // laid out fresh rules, and [1/2] or reverse keep them.
            if (bContinueStrategy)
            {
                if (m_activityLog != null)
                    m_activityLog.Write("{0}: Strategy finished. Total P/L {1:F2}", m_listRowContents[idxClosedPair].Pair, m_listRowContents[idxClosedPair].TotalPL);

                m_listRowContents[idxClosedPair].TotalPL = 0;
                m_listRowContents[idxClosedPair].Rules.Clear();
            }
        }

        /// <summary>
        /// Asks the executor to reopen a position from the row's total P/L; when a trade comes
        /// back, the row is marked as restarted, its rules, total and breakeven are cleared, alerts
        /// removed and the strategy laid out again. Returns true when a position was reopened.
        /// </summary>
        private Boolean IsStrategyForRowRestarted(int idxRow)
        {
            double totalPl = m_listRowContents[idxRow].TotalPL;
            String message = null;
            CTrade restartedPosition = m_executor.DoRestart(m_listRowContents[idxRow], totalPl, out message);

            if (message != null && m_activityLog != null)
                m_activityLog.Write(message);

            // The mark is cleared first so a restart that returns no trade leaves no stale mark.
            m_listRowContents[idxRow].LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
            if (restartedPosition != null)
            {
                // OnNewPosition sees this mark and keeps the restart counters.
                m_listRowContents[idxRow].LastOperation = ENUM_LAST_OP.LAST_OP_RESTART;
                m_listRowContents[idxRow].Rules.Clear();
                m_listRowContents[idxRow].TotalPL = 0;
                m_listRowContents[idxRow].UpdateBreakeven(0);
                RemoveTriggeredAlertsFor(idxRow);
                ApplyStrategy(restartedPosition.Symbol); 
            }

            return (restartedPosition != null);
        }

        /// <summary>
        /// Recomputes the remaining strategy rules of the pair whose filled cell changed.
        /// </summary>
        protected void OnFilledCellChanged(String pair)
        {
            ApplyRemainStrategy(pair);
        }

        protected void OnRulesChanged(String pair)
        {            
            UpdateRiskReward();
        }


        /// <summary>
        /// Compares the new trade collection with the state kept from the last call and reacts to
        /// each change; a null collection or missing rows do nothing, and with no rows and no
        /// trades there is nothing to compare.
        /// </summary>
        public void Update(ref CTradeCollection tradeCollection)
        {
            if (m_listRowContents == null || tradeCollection == null)
                return;

            if (m_listRowContents.Count == 0 && tradeCollection.Count == 0)
                return;

            // Open positions drive the rows; the full collection is used only for ticket tracking.
            CTradeCollection activePositions = tradeCollection.GetPosCollection();

            // get position symbols
            String[] arrPositionSymbols = activePositions == null || activePositions.Count == 0  ? new string[] { } : activePositions.Select(pos => pos.Symbol).ToArray();

            // this flag is true if individual data needs to be updated (and all rows to be redrawn)
            Boolean needRedrawAll = false;
            // dataUpdated marks structural changes (new, closed, resized or reversed positions)
            // that need a full redraw and fresh currency stats; needRedrawAll marks pip changes or
            // closed tickets.
            Boolean dataUpdated = false;
            int idxRowContent = -1;
            // Get an array of tickets
            int[] arrTickets = tradeCollection.Select(trade => trade.Ticket).ToArray();
            // Get tickets that are in m_ArrActiveTickets but not in arrTickets
            int[] arrClosedTickets = m_arrActiveTickets.Except(arrTickets).ToArray();
            // Tickets known at the last recorded update but absent now are closed; their realized
            // profit is booked before closed pairs are handled, so OnClosePosition sees the final
            // total P/L.
            if (arrClosedTickets.Length > 0)
            {
                OnCloseTrade(arrClosedTickets);
                // Closed tickets alone already require a redraw.
                needRedrawAll = true;
            }

            // Checks whether position is closed, or just current or open initial position (if sum of profit like transaction costs (or swap) is also 0
            // find rows needs to be closed and update total PL 
            String[] arrClosedPairs = m_listRowContents.Where(rowContent => !rowContent.IsFlatPosition)
                                                        .Select(rowContent => rowContent.Pair)
                                                        .ToArray();
            // With no positions at all every row with a position counts as closed; e.g. open rows
            // EURUSD and GBPUSD with positions [EURUSD] leave GBPUSD.
            arrClosedPairs = arrClosedPairs.Length == 0 || arrPositionSymbols.Length == 0 ? arrClosedPairs : arrClosedPairs.Except(arrPositionSymbols).ToArray();
            if (arrClosedPairs.Length > 0)
            {
                // iterate over all rows and close rows which are filled already 
                foreach(var pair in arrClosedPairs)
                {
                    idxRowContent = IndexOfDmmRow(pair);
                    // OnClosePosition reads the row's last operation and totals, so it must run
                    // before SetFlatPosition.
                    if (-1 != idxRowContent)
                    {
                        OnClosePosition(pair);
                        // Once flat, a later position on the row is treated as new by the loop
                        // below.
                        m_listRowContents[idxRowContent].SetFlatPosition();
                    }
                }

                dataUpdated = true;
            }


            // In show-only-active mode rows are rebuilt when a position closed or a position
            // symbol has no open row.
            if (DMMSettings.ShowOnlyActivePos)
            {
                // check and update rows
                if (arrClosedPairs.Length > 0 || arrPositionSymbols.Except(m_listRowContents.Where<DMMRowContent>(rowContent => !rowContent.IsFlatPosition).Select<DMMRowContent, string>(rowContent => rowContent.Pair)).Count() > 0)
                {
                    UpdateListOfActivePairRows(arrPositionSymbols);
                }

            }
            //--- P/L: 
            double totalProfitPL = 0;
            double totalLossPL = 0;

            // iterate over all positions and redraw those rows
            for (int idx = 0; idx < activePositions.Count; idx++)
            {
                // Positions without a row are not shown and are left out of the profit and loss
                // totals below.
                CTrade pos = activePositions[idx];

                idxRowContent = IndexOfRowContent(ref m_listRowContents, pos.Symbol);

                // if such DMM row exists
                if (-1 != idxRowContent)
                {
                    // The checks are exclusive and ordered: a new position, a change of direction,
                    // a change of lots, or only a change of pips; only the last case looks for
                    // triggered rules.
                    if (m_listRowContents[idxRowContent].IsFlatPosition)
                    {
                        // The content is updated before OnNewPosition logs it and lays out rules
                        // for it.
                        m_listRowContents[idxRowContent].Update(ref pos);
                        OnNewPosition(ref pos);
                        dataUpdated = true;
                    }
                    else if (m_listRowContents[idxRowContent].IsBuy != pos.IsBuy)
                    {
                        m_listRowContents[idxRowContent].Update(ref pos);
                        // Breakeven is recomputed from the running total because direction or lots
                        // changed.
                        m_listRowContents[idxRowContent].UpdateBreakeven(m_listRowContents[idxRowContent].TotalPL);
                        dataUpdated = true;
                    }
                    else if (m_listRowContents[idxRowContent].Lots != pos.Lots)
                    {
                        m_listRowContents[idxRowContent].Update(ref pos);
                        m_listRowContents[idxRowContent].UpdateBreakeven(m_listRowContents[idxRowContent].TotalPL);
                        dataUpdated = true;
                    }
                    else if (m_listRowContents[idxRowContent].ProfitInPips != pos.ProfitPips)
                    {
                        // update D-row (just update data)
                        m_listRowContents[idxRowContent].Update(ref pos);
                        // pips have changed
                        // redraw all rows
                        if (!CPendingTasks.Exists(m_listRowContents[idxRowContent].Pair))
                            CheckTriggeredRule(idxRowContent);

                        // A pip change redraws rows; triggered rules were checked just above
                        // unless CPendingTasks already holds a task for the pair, which keeps a
                        // queued attempt from being repeated.
                        needRedrawAll = true;
                    }
                    // Profit and loss are summed separately; a profit of exactly 0 counts as
                    // profit.
                    if (activePositions[idx].Profit >= 0)
                        totalProfitPL += activePositions[idx].Profit;
                    else
                        totalLossPL += activePositions[idx].Profit;
                }
            }

            // if true, redraw all control
            //  if false, we know that some row is changed. we've already changed contents and only need to show them 
            if (needRedrawAll || dataUpdated)
            {
                // Tickets are recorded only when something changed, so closed-ticket detection
                // compares with the last recorded set.
                m_arrActiveTickets = arrTickets;

                UpdateRows(dataUpdated);
                UpdateRiskReward();
                
                // Currency stats are rebuilt from positions only on structural changes and updated
                // with current P/L on each refresh.
                if(dataUpdated)
                    SetupCurrencyStats(ref activePositions);

                UpdateCurrencyStats(ref activePositions);
                UpdateCurrencyGauges();
                UpdateTotalProfitLoss(totalProfitPL, totalLossPL);

                UpdateStats();
                //- Close by P/L
                CheckCloseByPL(Strategy, m_balance, totalProfitPL + totalLossPL);
                // Point Value Alert
                CheckPipValueAlert();
            }
        }

        /// <summary>
        /// Runs at most one rule for a row whose pips changed: a reached breakeven goes first, then
        /// a reached trailing stop, otherwise whatever rule the row reports as triggered.
        /// </summary>
        protected void CheckTriggeredRule(int index)
        {
            CRule trigger = null;
            int idxRule = -1;

            if (m_listRowContents[index].IsBreakevenTriggered())
            {
                // The stop level is breakeven plus extra pips, rounded away from zero to whole
                // cells: with 10-pip cells, 23.5 gives 3, -23.5 gives -3, 4 gives 1 and 0 is
                // raised to 1.
                double newSL = m_listRowContents[index].BreakevenPips + m_listRowContents[index].BreakevenExtraPips;

                int pipsByStep = (int)Math.Ceiling(Math.Abs(newSL) / CellSizePips);
                if(newSL < 0)
                {
                    pipsByStep = -pipsByStep;
                }
                else if(pipsByStep == 0)
                {
                    pipsByStep = 1;
                }

               trigger = new CRule(ENUM_RULE_TYPE.Breakeven, pipsByStep);
            }
            else if (m_listRowContents[index].IsTrailingStopLossReached())
            {
                // The trailing stop level is converted to cells the same way.
                double newSL = m_listRowContents[index].TrailingStopLoss;
                
                int pipsByStep = (int)Math.Ceiling(Math.Abs(newSL) / CellSizePips);
                if(newSL < 0)
                {
                    pipsByStep = -pipsByStep;
                }
                else if(pipsByStep == 0)
                {
                    pipsByStep = 1;
                }

                trigger = new CRule(ENUM_RULE_TYPE.TrailingStopLoss, pipsByStep);
            }
            else
                trigger = m_listRowContents[index].GetTriggeredTool(out idxRule);

            if (trigger != null)
            {
                // SuspendUpdate stays true while the rule is checked and executed and is set back
                // at the end.
                SuspendUpdate = true;
                String errorMessage = null; 
                // A spread above the strategy's maximum queues the rule in CPendingTasks instead
                // of running it; when the spread passes, the rule restrictions are checked, and
                // their failure drops the rule with only an error message.
                Boolean bExecuted = m_executor.CheckSpreadRestrictions(Strategy == null ? 0 : Strategy.MaximalSpread, m_listRowContents[index], trigger, out errorMessage);
                if (bExecuted)
                    bExecuted = m_executor.CheckRuleRestrictions(Strategy, m_listRowContents[index], trigger, PLGGC.Value, MarginGGC.Value, out errorMessage);
                else
                    CPendingTasks.Add(Strategy == null ? 0 : Strategy.MaximalSpread, Strategy == null ? 0 : Strategy.MaxPipValue, m_listRowContents[index], trigger);

                if (bExecuted)
                {
                    // A successful breakeven disarms further breakeven checks, and a successful
                    // trailing start arms the trailing stop at the rule's distance.
                    bExecuted = m_executor.ExecuteRule(Strategy == null ? 0 : Strategy.MaxPipValue, trigger, m_listRowContents[index], out errorMessage);

                    if (bExecuted && ENUM_RULE_TYPE.Breakeven == trigger.Type)
                    {
                        m_listRowContents[index].ApplyBreakeven = false;
                        m_listRowContents[index].BreakevenTriggered = true;
                    }

                    if (bExecuted && ENUM_RULE_TYPE.TrailingStart == trigger.Type)
                    {
                        m_listRowContents[index].TrailingTriggered = true;
                        m_listRowContents[index].TrailingDistance = trigger.Value;
                        m_listRowContents[index].UpdateTralingStopLoss();
                    }

                    // A failure mentioning insufficient funds is only counted; any other failure
                    // is queued to be tried again.
                    if (!bExecuted)
                    {
                        if( !String.IsNullOrEmpty(errorMessage) && errorMessage.IndexOf("insufficient") >= 0) // insufficient funds
                        {
                            m_nonSufficientFundsCounter++;
                        }
                        else
                           CPendingTasks.Add(Strategy == null ? 0 : Strategy.MaximalSpread, Strategy == null ? 0 : Strategy.MaxPipValue, m_listRowContents[index], trigger);
                    }
                }
                // Any error message is logged, and an alert box is fired when the rule did not
                // run.
                if (errorMessage != null)
                {
                    if (m_activityLog != null)
                        m_activityLog.Write(errorMessage);

                    if (!bExecuted)
                    {
                        // No box parameters are passed, so the current defaults are used.
                        FireAlert( "DMM execution error" , errorMessage, null); 
                    }
                }

                // The index comes from GetTriggeredTool, so breakeven and trailing triggers, which
                // leave it at -1, mark no rule.
                if (0 <= idxRule && idxRule < m_listRowContents[index].Rules.Count)
                    m_listRowContents[index].Rules[idxRule].IsExecFailed = !bExecuted;

                SuspendUpdate = false;
            }
        }

        /// <summary>
        /// Makes the rows match arrPairs in content and order. Unlisted rows are removed after
        /// copying them to the hidden list; each listed pair is then moved to its index, restored
        /// from a hidden copy or created new. Returns true if anything changed, and sets the header
        /// by the resulting row count.
        /// </summary>
        protected bool UpdateListOfVisiableRows(String[] arrPairs)
        {
            bool flag = false;

            String[] arrRowContents = m_listRowContents.Select(rowContent => rowContent.Pair).ToArray();

            String[] arrExtra = arrRowContents.Except(arrPairs).ToArray();
           
            if (arrExtra.Length > 0)
            {
                foreach(var pair in arrExtra)
                {
                    int index = IndexOfDmmRow(pair);
                    if (index >= 0)
                    {
                        // A pair that already has a hidden copy has it overwritten with the
                        // current state; otherwise a new copy is added.
                        int idxRemovedRow = IndexOfRowContent(ref m_listRemovedRowContents, pair);
                        if (idxRemovedRow >= 0)
                        {
                            m_listRemovedRowContents[idxRemovedRow] = new DMMRowContent(m_listRowContents[index]);
                        }
                        else
                        {
                            // A row hidden for the first time has its breakeven and trailing
                            // triggers cleared before the copy is taken.
                            m_listRowContents[index].TrailingTriggered = false;
                            m_listRowContents[index].BreakevenTriggered = false;
                            m_listRemovedRowContents.Add(new DMMRowContent(m_listRowContents[index]));
                        }
                        
                        m_listRowContents[index] = null;
                        m_listRowContents.RemoveAt(index);

                        // The control at the same index is removed, keeping list and panel
                        // aligned.
                        dynamicDmmRowsPanel.Children.RemoveAt(index);
                    }
                }
                flag = true;
            }
            for (int idx = 0; idx < arrPairs.Length; idx++)
            {
                // Removals happened first, so a listed pair at another index is moved; e.g. rows
                // [A, B] and arrPairs [B, A] move B to index 0, after which A is already at 1.
                int rowIndex = IndexOfDmmRow(arrPairs[idx]);
                if (idx != rowIndex)
                {
                    if (rowIndex >= 0)
                    {
                        // Content and control are moved together so list and panel stay aligned.
                        DMMRowContent rowContent = new DMMRowContent(m_listRowContents[rowIndex]);
                        m_listRowContents[rowIndex] = null;

                        m_listRowContents.RemoveAt(rowIndex);
                        m_listRowContents.Insert(idx, rowContent);

                        DMM_RowControl rowControl = (DMM_RowControl)dynamicDmmRowsPanel.Children[rowIndex];
                        dynamicDmmRowsPanel.Children.RemoveAt(rowIndex);
                        dynamicDmmRowsPanel.Children.Insert(idx, rowControl);
                    }
                    else
                    {
                        DMMRowContent rowContent = null;

                        // A pair shown again takes its hidden copy, which then leaves the hidden
                        // list.
                        int idxRemovedCopy = IndexOfRowContent(ref m_listRemovedRowContents, arrPairs[idx]);
                        if (0 <= idxRemovedCopy)
                        {
                            // Get saved data
                            rowContent = new DMMRowContent(m_listRemovedRowContents[idxRemovedCopy]);
                            // Remove from list of removed row contents
                            m_listRemovedRowContents.RemoveAt(idxRemovedCopy);
                        }
                        else // Create new
                        {
                            CSymbol symbol = new CSymbol(arrPairs[idx]);

                            // An invalid new symbol gets no row.
                            if (!symbol.IsValid())
                                continue;

                            rowContent = new DMMRowContent(symbol, CellSizePips);
                        }

                        DMM_RowControl dmmRow = new DMM_RowControl();
                        dmmRow.ShowData(rowContent);
                        dmmRow.OnCellClick += OnCellClicked;
                        dmmRow.OnContextMenu += OnContextMenuClick;

                        dynamicDmmRowsPanel.Children.Insert(idx, dmmRow);

                        m_listRowContents.Insert(idx, rowContent);
                    }

                    flag = true; 
                }                
            }

            if (flag)
            {
                if (dynamicDmmRowsPanel.Children.Count > 0)
                    ShowRowHeader();
                else
                    HideRowHeader();               
            }

            return flag;
        }

        /// <summary>
        /// Returns the content with this pair from the list, or fresh empty content for the pair if
        /// none matches; the list itself is not changed.
        /// </summary>
        private DMMRowContent GetRowContentByPair(String pair, ref List<DMMRowContent> listRowContents)
        {
            foreach(var rowContent in listRowContents)
            { 
                if(rowContent.Pair.Equals(pair))
                    return rowContent;
            }

            return new DMMRowContent(new CSymbol(pair), CellSizePips);
        }

        /// <summary>
        /// Brings rows in line with open positions in show-only-active mode. If any row's pair has
        /// no position, all rows are rebuilt in position order, reusing content for kept pairs and
        /// hiding the rest; otherwise only pairs with no row are appended. Returns true when rows
        /// changed.
        /// </summary>
        protected bool UpdateListOfActivePairRows(String[] arrPositionPairs)
        {
            // Working copy of the position pairs; pairs that already have a row are taken out of
            // it.
            List<String> lstPositions = new List<string>(arrPositionPairs);

            bool updated = false;
            bool anyClosed = false;
            // excludes all rows from lstPositions
            for(int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                // After this loop the list holds only position pairs that have no row yet.
                if(lstPositions.Contains(m_listRowContents[idx].Pair))
                    lstPositions.Remove(m_listRowContents[idx].Pair);
                else
                    anyClosed = true;
            }

            // Any row without a position forces a full rebuild; panel and list are emptied
            // together and refilled in step.
            if(anyClosed)
            {
                // need to redraw all rows
                List<DMMRowContent> lstCloned = new List<DMMRowContent>(m_listRowContents);

                dynamicDmmRowsPanel.Children.Clear();
                m_listRowContents.Clear();
                
                for (int idx = 0; idx < arrPositionPairs.Length; idx++)
                {
                    DMM_RowControl dmmRow = new DMM_RowControl();

                    // In the rebuild, a pair without an existing row gets fresh content, not its
                    // hidden copy.
                    DMMRowContent rowContent = GetRowContentByPair( arrPositionPairs[idx], ref lstCloned);

                    // Taken out of the clone so what remains afterwards are the rows to hide.
                    lstCloned.Remove(rowContent);

                    dmmRow.ShowData(rowContent);
                    dmmRow.RestoreAlerts();
                    dmmRow.OnCellClick += OnCellClicked;
                    dmmRow.OnContextMenu += OnContextMenuClick;

                    dynamicDmmRowsPanel.Children.Add(dmmRow);
                    m_listRowContents.Add(rowContent);
                }

                // Rows no longer shown are saved as hidden copies, replacing an older copy of the
                // same pair.
                if (lstCloned.Count > 0)
                {
                    foreach(var rowContent in lstCloned)
                    {
                        int idxRemovedCopy = IndexOfRowContent(ref m_listRemovedRowContents, rowContent.Pair);
                        if (0 <= idxRemovedCopy)
                        {
                            // Get saved data
                            m_listRemovedRowContents[idxRemovedCopy] = new DMMRowContent(rowContent);
                        }
                        else // Create new
                        {
                            m_listRemovedRowContents.Add(new DMMRowContent(rowContent));
                        }
                    }
                    lstCloned.Clear();
                }

                lstCloned = null;

                updated = true;
            }
            else if(lstPositions.Count > 0)
            {
                // Only missing position pairs are appended, restored from a hidden copy or
                // created; existing rows keep their places.
                foreach(var pair in lstPositions)
                {
                    DMMRowContent rowContent = null;

                    int idxRemovedCopy = IndexOfRowContent(ref m_listRemovedRowContents, pair);
                    if (0 <= idxRemovedCopy)
                    {
                        // Get saved data
                        rowContent = new DMMRowContent(m_listRemovedRowContents[idxRemovedCopy]);
                        // Remove from list of removed row contents
                        m_listRemovedRowContents.RemoveAt(idxRemovedCopy);
                    }
                    else // Create new
                    {
                        CSymbol symbol = new CSymbol(pair);

                        if (!symbol.IsValid())
                            continue;

                        rowContent = new DMMRowContent(symbol, CellSizePips);
                    }
                    // Create a new dmmRow
                    DMM_RowControl dmmRow = new DMM_RowControl();
                    dmmRow.ShowData(rowContent);
                    dmmRow.RestoreAlerts();
                    dmmRow.OnCellClick += OnCellClicked;
                    dmmRow.OnContextMenu += OnContextMenuClick;

                    dynamicDmmRowsPanel.Children.Add(dmmRow);

                    m_listRowContents.Add(rowContent);

                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Update all rows that have changed data (IsChanged == true)
        /// </summary>
        protected void UpdateRows(bool needToRedraw = false)
        {
            int panelCount = dynamicDmmRowsPanel.Children.Count;
            int rowContentCount = m_listRowContents.Count;

            // The loop stops at the shorter of panel and list; each changed row is refreshed and
            // its IsChanged flag cleared.
            for (int idx = 0; idx < panelCount && idx < rowContentCount; idx++)
            {
                if (m_listRowContents[idx].IsChanged && dynamicDmmRowsPanel.Children[idx] is DMM_RowControl)
                {
                    UpdateRow(idx, needToRedraw);
                    m_listRowContents[idx].IsChanged = false;
                }
            }

            // The total row is refreshed on each call and its point labels cleared again, as in
            // the constructor.
            DmmRowTotal.Update(needToRedraw);
            DmmRowTotal.PointLBL.Content = null;
            DmmRowTotal.PPPLBL.Content = null;
            DmmRowTotal.PointPLBL.Content = null;

            // A full redraw also recomputes the total P/L from the rows and shows the header only
            // while rows exist.
            if (needToRedraw)
            {
                UpdateTotalProfitLoss(double.NaN, double.NaN);

                if (dynamicDmmRowsPanel.Children.Count > 0)
                    ShowRowHeader();
                else
                    HideRowHeader();
            }
        }

        /// <summary>
        /// Updates data at a selected DMM row control
        /// Checks if pips are changed, refreshes cell, when P/L changes over 1 pip
        /// </summary>
        protected void UpdateRow(int idxRow)
        {
            UpdateRow(idxRow, false);
        }

        /// <summary>
        /// Refreshes one row control and, when the P/L moves into another cell, re-evaluates the
        /// remaining rules and fires a cell alert set on the newly entered cell.
        /// </summary>
        protected void UpdateRow(int idxRow, Boolean redraw)
        {
            DMM_RowControl dmmRow = dynamicDmmRowsPanel.Children[idxRow] as DMM_RowControl;
            if (dmmRow == null)
                return;

            double prevPL = dmmRow.ProfitInPips;
            double newPL = m_listRowContents[idxRow].ProfitInPips;

            // Cells are counted with Floor, e.g. with 10-pip cells 9 pips is cell 0, 12 pips cell
            // 1 and -3 pips cell -1; only a change of cell triggers the work below.
            int prevFilledCell = (int)Math.Floor((prevPL / CellSizePips));
            int newFilledCell = (int)Math.Floor((newPL / CellSizePips));

            bool needToRefresh = prevFilledCell != newFilledCell;

            if (needToRefresh)
            {
                // update strategy applying at current row (removes the triggered or unnecessary)
                OnFilledCellChanged(m_listRowContents[idxRow].Pair);

                // Cell codes skip 0: a filled cell n of 0 or more is code n + 1, a negative one
                // keeps its value, so 12 pips gives code 2 and -3 pips code -1.
                int newSelectedCell = newFilledCell >= 0 ? newFilledCell + 1 : newFilledCell;

                // Firing alert
                if (dmmRow.GetAlert(newSelectedCell))
                {
                    // The message shows the inner edge of the cell: code 2 gives 10 pips, code -2
                    // gives -10, and codes 1 and -1 give 0.
                    String message = String.Format("{0} P/L reached {1:F1} pips",
                                                    m_listRowContents[idxRow].Pair,
                                                    (newSelectedCell > 0 ? (newSelectedCell - 1) * CellSizePips : (newSelectedCell + 1) * CellSizePips));

                    // The strategy's own alert box parameters are used for cell alerts.
                    FireAlert( "Box Alert" , message, Strategy.StrategyAlerts.AlertBoxParams); // + P/L, - P/L
                    
                    // Fired alert should not be fired more than one time
                    dmmRow.SetAlert(newSelectedCell, false, true);
                }
            }

            dmmRow.ShowData(m_listRowContents[idxRow], redraw);
        }

        /// <summary>
        /// Takes account figures from the host: keeps the last positive balance, sets the reference
        /// balance from the first positive balance after start or ClearDMMRows, and refreshes the
        /// gauges; a positive initBalance replaces the reference for the equity gauge only.
        /// </summary>
        public void UpdateMarginsCntrl(ref CAccount account, double initBalance = 0)
        {
            m_marginUsed = account.Margine;

            if (account.Balance > 0)
            {
                m_balance = account.Balance;

                if (0 == m_baseBalance)
                    InitBaseBalance(account.Balance);

            }

            UpdateUsedMarginGauge(ref account);
            UpdateFloatingPLGauge(ref account, initBalance > 0 ? initBalance : m_baseBalance);
        }

        protected void UpdateUsedMarginGauge(ref CAccount account)
        {
            // Used margin as a percentage of free plus used margin, e.g. 500 used and 1500 free
            // give 25; 0 when the sum is not positive.
            double percent = (account.FreeMargine + account.Margine) > 0 ? (100 * (account.Margine / (account.FreeMargine + account.Margine))) : 0;
            MarginGGC.Value = percent;
        }

        protected void UpdateFloatingPLGauge(ref CAccount account, double initBalance)
        {
            // Floating P/L as a percentage of balance, e.g. balance 10000 and equity 10250 give
            // 2.5; the equity gauge measures the same against the reference balance, and each is 0
            // without a positive base.
            PLGGC.Value = account.Balance > 0 ? ((100 * (account.Equity - account.Balance)) / account.Balance) : 0;
            EquityPLGGC.Value = initBalance > 0 ? ((100 * (account.Equity - initBalance)) / initBalance) : 0;
        }

        /// <summary>
        /// If profit and loss is NaN, the common total equity and loss will be calculated. Else, the loss and profit variables will be use instead
        /// </summary>
        protected void UpdateTotalProfitLoss(double profit, double loss)
        {
            // NaN means the totals are summed from open rows, splitting positive row profits from
            // the rest; e.g. rows +30, -12 and +5 give 35 and -12.
            if (double.IsNaN(profit) || double.IsNaN(loss))
            {
                profit = 0;
                loss = 0;

                for (int idxRow = 0; idxRow < m_listRowContents.Count; idxRow++)
                {
                    if (m_listRowContents[idxRow].IsFlatPosition)
                        continue;

                    if (m_listRowContents[idxRow].Profit > 0)
                        profit += m_listRowContents[idxRow].Profit;
                    else
                        loss += m_listRowContents[idxRow].Profit;
                }
            }

            double totalProfit = profit + loss;

            DmmRowTotal.PairLBL.Content = totalProfit.ToString("F2");
            // The combined P/L is shown on green only when above 0; zero and losses show on red.
            DmmRowTotal.PairLBL.Background = totalProfit > 0 ? Brushes.Green : Brushes.Red;

            DmmRowTotal.LostValbl.Content = loss.ToString("F2");
            DmmRowTotal.LostValbl.Background = new SolidColorBrush(Color.FromRgb(149, 8, 1));

            DmmRowTotal.ProfitValLbl.Content = profit.ToString("F2");
            DmmRowTotal.ProfitValLbl.Background = new SolidColorBrush(Color.FromRgb(57, 137, 40));
        }

        /// <summary>
        /// Rebuilds per-currency shares from the positions; with no positions the stats are null
        /// and the gauges read 0.
        /// </summary>
        protected void SetupCurrencyStats(ref CTradeCollection posCollection)
        {
            m_arrCurrencyStats = null;
            if (posCollection != null && posCollection.Count > 0)
            {
                m_arrCurrencyStats = CCurrencyStats.GetAccountCurrenciesStats(ref posCollection);
            }
        }

        protected void UpdateCurrencyStats(ref CTradeCollection posCollection)
        {
            if (m_arrCurrencyStats != null && posCollection != null)
            {
                CCurrencyStats.UpdateCurrencyPL(ref posCollection, ref m_arrCurrencyStats);
            }
        }

        /// <summary>
        /// All eight gauges are reset and then set from the stats, so a currency absent from the
        /// stats shows 0; currencies other than these eight are ignored.
        /// </summary>
        protected void UpdateCurrencyGauges()
        {
            audGGC.Value = 0;
            cadGGC.Value = 0;
            chfGGC.Value = 0;
            eurGGC.Value = 0;
            gbpGGC.Value = 0;
            jpyGGC.Value = 0;
            nzdGGC.Value = 0;
            usdGGC.Value = 0;

            audGGC.PL = 0;
            cadGGC.PL = 0;
            chfGGC.PL = 0;
            eurGGC.PL = 0;
            gbpGGC.PL = 0;
            jpyGGC.PL = 0;
            nzdGGC.PL = 0;
            usdGGC.PL = 0;

            // update all gauges with currency stats
            if (m_arrCurrencyStats != null)
            {
                foreach (var currencyStats in m_arrCurrencyStats)
                {
                    switch (currencyStats.Currency)
                    {
                        case "AUD":
                            audGGC.Value = currencyStats.PartInAccount;
                            audGGC.PL = currencyStats.PL;
                            break;
                        case "CAD":
                            cadGGC.Value = currencyStats.PartInAccount;
                            cadGGC.PL = currencyStats.PL;
                            break;
                        case "CHF":
                            chfGGC.Value = currencyStats.PartInAccount;
                            chfGGC.PL = currencyStats.PL;
                            break;
                        case "EUR":
                            eurGGC.Value = currencyStats.PartInAccount;
                            eurGGC.PL = currencyStats.PL;
                            break;
                        case "GBP":
                            gbpGGC.Value = currencyStats.PartInAccount;
                            gbpGGC.PL = currencyStats.PL;
                            break;
                        case "JPY":
                            jpyGGC.Value = currencyStats.PartInAccount;
                            jpyGGC.PL = currencyStats.PL;
                            break;
                        case "NZD":
                            nzdGGC.Value = currencyStats.PartInAccount;
                            nzdGGC.PL = currencyStats.PL;
                            break;
                        case "USD":
                            usdGGC.Value = currencyStats.PartInAccount;
                            usdGGC.PL = currencyStats.PL;
                            break;
                    }
                }
            }
        }

        protected void UpdateRiskReward()
        {
        }

        private void CalcRiskReward(out double risk, out double reward)
        {
            risk = 0;
            reward = 0; 
        }
        #endregion

        #region Protected funtions
        /// <summary>
        /// Builds the context menu of the row area; each item's Name is the key
        /// OnRowsScrollViewerContextMenuClick maps to an action code.
        /// </summary>
        protected void InitContextMenu()
        {
            ContextMenu csMenu = new ContextMenu();

            csMenu.Items.Add(new MenuItem() { Header = "New Market Order", Name = "open", Icon = GetMenuImage("new-market-order-icon.png") });
            csMenu.Items.Add(new MenuItem() { Header = "Close All Trades", Name = "closeall", Icon = GetMenuImage("close-all-trades-icon.png") });
            csMenu.Items.Add(new Separator());
            csMenu.Items.Add(new MenuItem() { Header = "Visible Pairs", Name = "settings", Icon = GetMenuImage("visual-pairs-icons.png") });
            csMenu.Items.Add(new MenuItem() { Header = "Strategy", Name = DEFAULT_NAME, Icon = GetMenuImage("strategy-icon.png") });

            // add event handler
            csMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnRowsScrollViewerContextMenuClick));

            DmmRowsScrollViewer.ContextMenu = csMenu;
        }

        /// <summary>
        /// Handles clicks bubbling up from the menu items; with no OnContextMenu subscriber none of
        /// the items acts, including the two that open this control's own dialogs.
        /// </summary>
        protected void OnRowsScrollViewerContextMenuClick(object sender, RoutedEventArgs args)
        {
            MenuItem item = args.Source as MenuItem;
            if (item == null || OnContextMenu == null)
                return;

            if (item.Name.Equals("open"))
            {
                OnContextMenuClick(ENUM_ACTION_CODE.NEW_TRADE, 0, null);
            }
            else if (item.Name.Equals("closeall"))
            {
                OnContextMenuClick(ENUM_ACTION_CODE.CLOSE_ALL_TRADES, 0, null);
            }
            else if (item.Name.Equals("settings"))
            {
                OnContextMenuClick(ENUM_ACTION_CODE.DMM_SETTINGS, 0, null);
            }
            else if (item.Name.Equals(DEFAULT_NAME))
            {
                OnContextMenuClick(ENUM_ACTION_CODE.DMM_STRATEGY, 0, null);
            }
        }

        /// <summary>
        /// Loads a menu icon from the images folder of the ControlLib assembly through a pack URI.
        /// </summary>
        public static Image GetMenuImage(String imageFileName)
        {
            Image img = new Image();
            img.Source = new BitmapImage(new Uri("pack://application:,,,/ControlLib;component/images/" + imageFileName));

            return img;
        }
        /// <summary>
        /// Common context menu procedure: fires an event of context menu
        /// </summary>
        public void OnContextMenuClick(ENUM_ACTION_CODE menuCode, int ticket, String pair, double value = 0)
        {
            // Dispatches actions from rows, the total row, menus and this control itself. For rule
            // and cell-alert actions the ticket argument carries the cell code and an empty pair
            // means all rows; anything not handled here is forwarded to OnContextMenu.
            switch (menuCode)
            {                 
                case ENUM_ACTION_CODE.ADD_RULE_HALF:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Half, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_DOUBLE:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Double, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_3X:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE._3x, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_4X:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE._4x, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_TRAILING:
                    // The trailing distance is at least 1.
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.TrailingStart, Math.Max(1, value));
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_EQUAL:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Equal, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_CLOSE:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Close, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_REVERSE:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Reverse, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_REVERSE2X:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.Reverse2x, 0);
                    break;
                case ENUM_ACTION_CODE.ADD_RULE_REVERSEHALF:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.ReverseHalf, 0);
                    break;
                case ENUM_ACTION_CODE.REMOVE_RULE:
                    AddReplaceRule(pair, ticket, ENUM_RULE_TYPE.None, 0);
                    break;
                
                case ENUM_ACTION_CODE.ADD_CELL_ALERT:
                    AddCellAlert(pair, ticket);
                    break;
                case ENUM_ACTION_CODE.REMOVE_CELL_ALERT:
                    RemoveCellAlert(pair, ticket);
                    break;
                case ENUM_ACTION_CODE.ADD_PIPVALUE_ALERT:
                    AddPipValueAlert(pair);
                    break;
                case ENUM_ACTION_CODE.REMOVE_PIPVALUE_ALERT:
                    RemovePipValueAlert(pair);
                    break;
                case ENUM_ACTION_CODE.DMM_STRATEGY:
                    StrategySettingsDialog();
                    break;
                case ENUM_ACTION_CODE.DMM_SETTINGS:
                    DMMSettingsDialog();
                    break;
                case ENUM_ACTION_CODE.APPLY_BREAKEVEN:
                    // For breakeven the ticket argument is the extra pips, and a negative value
                    // switches breakeven off.
                    ApplyBreakeven(pair, ticket >= 0, ticket);
                    break;
                default:
                    {
                        // A manual close clears the row's last operation, so OnClosePosition
                        // treats the close as the end of the strategy cycle.
                        if (ENUM_ACTION_CODE.CLOSE_POSITION == menuCode)
                        {
                            int idxRow = IndexOfDmmRow(pair);
                            if (idxRow >= 0)
                                m_listRowContents[idxRow].LastOperation = ENUM_LAST_OP.LAST_OP_NONE;
                        }

                        // Forwarded with no extra parameter; internal calls such as
                        // STRATEGY_NAME_CHANGED pass the file name as pair.
                        if (OnContextMenu != null)
                            OnContextMenu(menuCode, ticket, pair, null);
                        
                        break;
                    }
            }
        }

        /// <summary>
        /// A click on a cell may clear the row's blinking markers and triggered alerts.
        /// </summary>
        protected void OnCellClicked(String pair, int cellCode)
        {
            RemoveBlinkingIcons(pair, cellCode);
        }

        /// <summary>
        /// Edits the alert list shared by all eight currency gauges: alerts whose price is gone
        /// from the dialog's list are removed from every gauge, then each alert in the returned
        /// list is added to every gauge and stored.
        /// </summary>
        private void OnCommonCurrencyAlertClick(object sender, RoutedEventArgs e)
        {
            AlertListDialog dlg = new AlertListDialog(m_listAllCurrencyAlerts);

            dlg.Title = "All Currencies";
            dlg.Owner = Application.Current.MainWindow;

            if (dlg.ShowDialog().Value)
            {

                if (m_listAllCurrencyAlerts.Count > 0)
                {
                    foreach(var alertParams in m_listAllCurrencyAlerts)
                    {
                        if (-1 == IndexOfAlert(dlg.ListAlertParams, alertParams.Price))
                            RemoveAllCurrenciesAlert(alertParams.Price);
                    }
                }

                m_listAllCurrencyAlerts.Clear();

                foreach(var alertParams in dlg.ListAlertParams)
                {
                    AddAllCurrenciesAlert(alertParams);
                    m_listAllCurrencyAlerts.Add(alertParams);
                }
            }
            dlg = null;
        }

        /// <summary>
        /// Alerts are matched by exact price.
        /// </summary>
        private int IndexOfAlert(List<CAlertParams> listAlertParams, double price)
        {
            return listAlertParams.FindIndex(x => x.Price == price);
        }

        private void RemoveAllCurrenciesAlert(double price)
        {
            audGGC.RemoveAlert(price);
            cadGGC.RemoveAlert(price);
            chfGGC.RemoveAlert(price);
            eurGGC.RemoveAlert(price);
            gbpGGC.RemoveAlert(price);
            jpyGGC.RemoveAlert(price);
            nzdGGC.RemoveAlert(price);
            usdGGC.RemoveAlert(price);
        }

        private void AddAllCurrenciesAlert(CAlertParams alertParams)
        {
            audGGC.AddAlert(alertParams);
            cadGGC.AddAlert(alertParams);
            chfGGC.AddAlert(alertParams);
            eurGGC.AddAlert(alertParams);
            gbpGGC.AddAlert(alertParams);
            jpyGGC.AddAlert(alertParams);
            nzdGGC.AddAlert(alertParams);
            usdGGC.AddAlert(alertParams);
        }

        /// <summary>
        /// Asks the host to close all trades, only when tickets are tracked and someone listens.
        /// </summary>
        private void CloseAllTrades_Click(object sender, RoutedEventArgs e)
        {
            if (m_arrActiveTickets.Length > 0 && OnContextMenu != null)
                OnContextMenu(ENUM_ACTION_CODE.CLOSE_ALL_TRADES, 0, null, null);
        }

        /// <summary>
        /// Closes all trades when the executor finds the floating P/L beyond the strategy's limits
        /// relative to the reference balance; it needs a strategy with at least one limit, a
        /// reference and a positive current balance, and a non-zero P/L.
        /// </summary>
        protected void CheckCloseByPL(DMMStrategy strategy, double balance, double pl)
        {
            if (strategy == null || 0 == m_baseBalance || 0 == pl || balance <= 0 || (strategy.CloseByPLMoreThan == 0 && strategy.CloseByPLessThan == 0))
            {
                return;
            }

            String message = null;
            if (m_executor.IsCloseByPLTriggered(Strategy, m_baseBalance, balance, pl, out message))
            {
                if (message != null && m_activityLog != null)
                    m_activityLog.Write(message);

                // Open rows are marked first so OnClosePosition applies the
                // restart-after-close-all rule to them.
                SetLastOpOfNotflatRowsTo(ENUM_LAST_OP.LAST_OP_CLOSE_ALL);
                SuspendUpdate = true;
                Boolean bClosed = false;
                try
                {
                    // A throwing CloseAll counts as not closed and is logged.
                    bClosed = CTrade.CloseAll();
                }
                catch
                {
                    if (m_activityLog != null)
                        m_activityLog.Write("Closing all trades failed");
                }
                if (bClosed)
                {
                    // Only after a successful close are rows emptied and the reference balance
                    // reset.
                    ClearDMMRows();
                }
                // SuspendUpdate is cleared whether or not the close succeeded.
                SuspendUpdate = false;
            }
        }

        /// <summary>
        /// Resets the reference balance and runs Update with an empty collection, so every recorded
        /// ticket is booked as closed and every open row is closed and set flat.
        /// </summary>
        public void ClearDMMRows()
        {
            m_baseBalance = 0;
            CTradeCollection tradeCollection = new CTradeCollection();
            Update(ref tradeCollection);
        }

        protected void SetLastOpOfNotflatRowsTo(ENUM_LAST_OP lastOp)
        {
            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (!m_listRowContents[idx].IsFlatPosition)
                    m_listRowContents[idx].LastOperation = lastOp;
            }
        }

        /// <summary>
        /// Places a rule type (None removes) at a cell on one pair's row or, for an empty pair, on
        /// the total row and every open row, then recomputes remaining rules, redraws and signals a
        /// rule change.
        /// </summary>
        private void AddReplaceRule(String pair, int cellCode, ENUM_RULE_TYPE type, double value = 0)
        {
            // Offset of the cell's inner edge: code n above 1 gives (n - 1) * cell, n below -1
            // gives (n + 1) * cell, and codes 1 and -1 give 1 and -1; e.g. code 3 with 10-pip
            // cells is 20.
            double delta = cellCode > 0 ? ((cellCode - 1) * CellSizePips) : ((cellCode + 1) * CellSizePips);
            if (cellCode == -1)
                delta = -1;
            else if (cellCode == 1)
                delta = 1;

            // An empty pair also puts the rule on the total row, without the passed-edge test
            // below.
            if (String.IsNullOrEmpty(pair))
                DmmRowTotal.RowContent.AddReplaceRule(type, cellCode, value);
                
            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                // An empty pair selects rows with a position; a named pair selects its row even
                // when flat.
                if ((String.IsNullOrEmpty(pair) && !m_listRowContents[idx].IsFlatPosition)
                    || (!String.IsNullOrEmpty(pair) && pair.Equals(m_listRowContents[idx].Pair)))
                {
                    // A row takes the rule only if its P/L has not passed that edge: opposite
                    // sign, or a larger distance than the current pips; e.g. at 25 pips code 3
                    // (20) is refused and code 4 (30) accepted.
                    if (Math.Sign( m_listRowContents[idx].ProfitInPips ) != Math.Sign( delta ) ||
                        Math.Abs(delta) > Math.Abs(m_listRowContents[idx].ProfitInPips))
                        m_listRowContents[idx].AddReplaceRule(type, cellCode, value);
                }
            }

            // Remaining rules of all open rows are recomputed before the redraw.
            ApplyRemainStrategy();
            UpdateRows(true);
            OnRulesChanged(pair);
        }

        /// <summary>
        /// Adds a cell alert to one pair's row or, for an empty pair, to the total row and each
        /// open row; a named pair's row gets one only while it has a position.
        /// </summary>
        protected void AddCellAlert(String pair, int cellCode)
        {
            Boolean bAllRows = String.IsNullOrEmpty(pair);
            if(bAllRows)
                AddCellAlert(-1, cellCode); // All Rows Total
            for(int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (bAllRows || pair.Equals(m_listRowContents[idx].Pair))
                {
                    if (!m_listRowContents[idx].IsFlatPosition)
                        AddCellAlert(idx, cellCode);
                }
            }
        }

        /// <summary>
        /// Sets a cell alert on row idxRow when that cell has not been passed, with the same test
        /// as AddReplaceRule; an index outside the panel, such as -1, means the total row, which
        /// gets the alert without the test.
        /// </summary>
        protected void AddCellAlert(int idxRow, int cellCode)
        {
            
            // Same inner-edge offset as in AddReplaceRule, here as an int.
            int delta = cellCode > 0 ? ((cellCode - 1) * CellSizePips) : ((cellCode + 1) * CellSizePips);
            if (cellCode == -1)
                delta = -1;
            else if (cellCode == 1)
                delta = 1;
            
            if (0 <= idxRow && idxRow < dynamicDmmRowsPanel.Children.Count)
            {
                if (dynamicDmmRowsPanel.Children[idxRow] is DMM_RowControl &&
                    (Math.Sign(m_listRowContents[idxRow].ProfitInPips) != Math.Sign(delta) ||
                    Math.Abs(delta) > Math.Abs(m_listRowContents[idxRow].ProfitInPips)))
                {
                    ((DMM_RowControl)dynamicDmmRowsPanel.Children[idxRow]).SetAlert(cellCode, true, false);
                    // IsChanged makes the next UpdateRows refresh this row.
                    m_listRowContents[idxRow].IsChanged = true;
                }
            }
            else
                DmmRowTotal.SetAlert(cellCode, true, false);

        }

        /// <summary>
        /// Rebuilds strategy alerts: all alerts are removed first, then while the strategy is
        /// enabled its cell and pip-value alerts are laid on each open row and on the total row.
        /// </summary>
        protected void ResetStrategyAlerts()
        {
            RemoveAllAlerts();

            if (Strategy == null || !Strategy.IsEnabled || Strategy.StrategyAlerts == null)
                return;

            // The cell list is read once and applied to each open row, then to the total row
            // through index -1.
            int[] arrAlertCells = Strategy.StrategyAlerts.AllAlertCells();
            int nRows = m_listRowContents == null ? 0 : m_listRowContents.Count;
            for (int idxRow = 0; idxRow < nRows ; idxRow++)
            {
                if (!m_listRowContents[idxRow].IsFlatPosition)
                    ApplyRowAlerts(idxRow, arrAlertCells, Strategy.StrategyAlerts.PointAlert);
            }
            ApplyRowAlerts(-1, arrAlertCells, Strategy.StrategyAlerts.PointAlert);
        }

        /// <summary>
        /// Adds the given cell alerts and sets the pip-value alert when pointAlert is above 0,
        /// clearing it otherwise; index -1 or any index outside the panel means the total row.
        /// </summary>
        protected void ApplyRowAlerts(int idxRow, int[] arrAlertCellCodes, double pointAlert)
        {
            for (int idxCell = 0; arrAlertCellCodes != null && idxCell < arrAlertCellCodes.Length; idxCell++)
            {
                AddCellAlert(idxRow, arrAlertCellCodes[idxCell]);
            }

            if (0 <= idxRow && idxRow < dynamicDmmRowsPanel.Children.Count)
            {
                if (dynamicDmmRowsPanel.Children[idxRow] is DMM_RowControl)
                {
                    ((DMM_RowControl)dynamicDmmRowsPanel.Children[idxRow]).SetPipValueAlert((pointAlert > 0), (pointAlert > 0 ? pointAlert : 0), null);
                    m_listRowContents[idxRow].IsChanged = true;
                }
            }
            else
                DmmRowTotal.SetPipValueAlert((pointAlert > 0), (pointAlert > 0 ? pointAlert : 0), null);
        }

        /// <summary>
        /// Removes cell and pip-value alerts from open rows and then, through the null pair, from
        /// every row and the total row's cells.
        /// </summary>
        protected void RemoveAllAlerts()
        {
            int nRows = m_listRowContents == null ? 0 : m_listRowContents.Count;

            // remove alerts for all cells
            for (int i = 0; i < nRows ; i++)
            {
                // Flat rows are skipped here but are covered by the null-pair call below, which
                // reaches every row.
                if (!m_listRowContents[i].IsFlatPosition)
                    RemoveAlertsFor(m_listRowContents[i].Pair);
            }

            RemoveAlertsFor(null);
        }

        /// <summary>
        /// Clears cell codes 1 to CELL_AMOUNT and their negatives plus the pip-value alert; a null
        /// pair clears cells on all rows and the total row and pip-value alerts on all rows.
        /// </summary>
        protected void RemoveAlertsFor(String pair)
        {
            for(int idxCell = 1; idxCell <= DMMRowContent.CELL_AMOUNT; idxCell++)
            {
                RemoveCellAlert(pair, idxCell);
                RemoveCellAlert(pair, -idxCell);
            }

            RemovePipValueAlert(pair);
        }

        /// <summary>
        /// Clears every cell alert and the pip-value alert on one row control and marks the row for
        /// refresh; used when a new position or a restart starts the strategy over.
        /// </summary>
        protected void RemoveTriggeredAlertsFor(int idxRow)
        {
            // The index must be valid for the panel; a child that is not a row control is left
            // alone.
            if (dynamicDmmRowsPanel.Children[idxRow] is DMM_RowControl)
            {
                DMM_RowControl dmmRow = dynamicDmmRowsPanel.Children[idxRow] as DMM_RowControl;
                for (int idxCell = 1; idxCell <= DMMRowContent.CELL_AMOUNT; idxCell++)
                {
                    dmmRow.SetAlert(idxCell, false, false);
                    dmmRow.SetAlert(-idxCell, false, false);
                }

                dmmRow.SetPipValueAlert(false, 0, false);
                m_listRowContents[idxRow].IsChanged = true;
            }
        }

        /// <summary>
        /// The total row is cleared only for an empty pair; the loop then clears the matching row
        /// or all rows.
        /// </summary>
        protected void RemoveCellAlert(String pair, int cellCode)
        {
            Boolean bAllRows = String.IsNullOrEmpty(pair);

            if (bAllRows)
            {
                DmmRowTotal.SetAlert(cellCode, false, null);                
            }

            for (int idx = 0; idx < m_listRowContents.Count ; idx++)
            {
                if (bAllRows || pair.Equals(m_listRowContents[idx].Pair))
                {
                    // The panel index equals the list index, so the matching control is found by
                    // the same idx.
                    if (dynamicDmmRowsPanel.Children[idx] is DMM_RowControl)
                    {
                        ((DMM_RowControl)dynamicDmmRowsPanel.Children[idx]).SetAlert(cellCode, false, null);
                        m_listRowContents[idx].IsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a pip value and sets it as alert on the pair's row, or on each open row for an
        /// empty pair, then checks at once so a value already reached fires.
        /// </summary>
        protected void AddPipValueAlert(String pair)
        {
            DMM_PipValueAlertDialog dlg = new DMM_PipValueAlertDialog();
            dlg.Owner = System.Windows.Application.Current.MainWindow;

            Boolean? dResult = dlg.ShowDialog();
            double pipValue = dlg.PipValue;
            // A cancelled dialog or a pip value of 0 or less adds nothing.
            if (dResult.Value && pipValue > 0)
            {
                for (int idx = 0; idx < m_listRowContents.Count; idx++)
                {
                    // A named pair matches its row even when flat; an empty pair matches open
                    // rows.
                    if ((pair == m_listRowContents[idx].Pair) ||
                        (String.IsNullOrEmpty(pair) && !m_listRowContents[idx].IsFlatPosition))
                    {
                        if (dynamicDmmRowsPanel.Children[idx] is DMM_RowControl)
                        {
                            ((DMM_RowControl)dynamicDmmRowsPanel.Children[idx]).SetPipValueAlert(true, pipValue, null);
                            m_listRowContents[idx].IsChanged = true;
                        }
                    }
                }

                CheckPipValueAlert();
            }
        }

        /// <summary>
        /// An empty pair clears the alert on every row, open or flat.
        /// </summary>
        protected void RemovePipValueAlert(String pair)
        {
            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if ((pair == m_listRowContents[idx].Pair) ||
                    (String.IsNullOrEmpty(pair)))
                {
                    if (dynamicDmmRowsPanel.Children[idx] is DMM_RowControl)
                    {
                        ((DMM_RowControl)dynamicDmmRowsPanel.Children[idx]).SetPipValueAlert(false, 0, null);
                        m_listRowContents[idx].IsChanged = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fires an alert for each open row whose position pip value, rounded to 2 decimals,
        /// reached its alert value, then switches that alert off; e.g. 9.996 rounds to 10.00 and
        /// fires for an alert of 10.
        /// </summary>
        protected void CheckPipValueAlert()
        {
            double pipAlert = 0;
            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (m_listRowContents[idx].IsFlatPosition)
                    continue; 

                if (dynamicDmmRowsPanel.Children[idx] is DMM_RowControl && 
                    ((DMM_RowControl)dynamicDmmRowsPanel.Children[idx]).GetPipValueAlert(out pipAlert) &&
                    Math.Round(m_listRowContents[idx].PositionPipValue, 2) >= pipAlert)
                {
                    String message = String.Format("{0} Position Pip Value reached {1:F2}", m_listRowContents[idx].Pair, m_listRowContents[idx].PositionPipValue);

                    FireAlert("Point Value Alert", message, null);
                    ((DMM_RowControl)dynamicDmmRowsPanel.Children[idx]).SetPipValueAlert(false, 0, true);
                    m_listRowContents[idx].IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Sets the breakeven flag and extra pips on the pair's row; an empty pair changes nothing.
        /// </summary>
        protected void ApplyBreakeven(String pair, bool apply, int extraPips)
        {
            if (pair.Length == 0)
                return;

            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (pair.Equals(m_listRowContents[idx].Pair))
                {
                    m_listRowContents[idx].ApplyBreakeven = apply;
                    m_listRowContents[idx].BreakevenExtraPips = extraPips;
                    continue;
                }
            }
        }

        /// <summary>
        /// Index of the visible row for the pair, or -1 if none or if rows do not exist yet; this
        /// index is also the panel child index.
        /// </summary>
        protected int IndexOfDmmRow(String pair)
        {
            // When rows exist, pair must be non-null, since Equals is called on it for each row.
            if (m_listRowContents == null || m_listRowContents.Count <= 0)
                return -1;

            return m_listRowContents.FindIndex(x => pair.Equals(x.Pair));
        }

        /// <summary>
        /// Same lookup in any content list, such as the hidden copies.
        /// </summary>
        protected int IndexOfRowContent(ref List<DMMRowContent> listContents, String pair)
        {
            if (listContents == null || listContents.Count <= 0)
                return -1;

            return listContents.FindIndex(x => pair.Equals(x.Pair));
        }

        /// <summary>
        /// A click on a cell with a blinking rule marker or a triggered alert clears all blinking
        /// markers, triggered alerts and the trailing stop line of that row.
        /// </summary>
        protected void RemoveBlinkingIcons(String pair, int cellNum)
        {
            int idxRow = IndexOfDmmRow(pair);
            if (idxRow < 0)
                return;

            if (dynamicDmmRowsPanel.Children[idxRow] is DMM_RowControl)
            {
                DMM_RowControl dmmRow = dynamicDmmRowsPanel.Children[idxRow] as DMM_RowControl;
                if (dmmRow.HasBlinkingFunction(cellNum) || dmmRow.HasTriggeredAlert(cellNum))
                {
                    dmmRow.HideBlinkingFunctions();
                    dmmRow.RemoveTriggeredAlerts();
                    dmmRow.HideTrailingSL();
                }
            }
        }

        protected Boolean TriggeredRule(CRule rule)
        {
            return rule.IsTriggered;
        }

        /// <summary>
        /// Ctrl+S with no other modifier opens the strategy dialog.
        /// </summary>
        void DMControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.S)
                StrategySettingsDialog();
        }
        //=============================
        public void ApplyStrategy(String pair = null)
        {
            // Lays the enabled strategy's rules and alerts on open rows, all of them or only the
            // given pair, and on the total row; without rules nothing happens.
            if (Strategy == null || !Strategy.IsEnabled || Strategy.ListRules.Count == 0)
                return;

            int nRows = m_listRowContents == null ? 0 : m_listRowContents.Count;
            CRule[] lstRules = Strategy.ListRules.ToArray();

            for (int idx = 0; idx < nRows; idx++)
            {
                if (m_listRowContents[idx].IsFlatPosition)
                    continue;

                // A null pair applies to every open row.
                if (pair == null || m_listRowContents[idx].Pair == pair)
                {
                    m_listRowContents[idx].ApplyStrategyRules(lstRules, Strategy.CellSizePips, Strategy.ApplyBreakeven, Strategy.BreakevenExtraPips);
                    // Any trailing stop line left from an earlier cycle is hidden.
                    HideTrailingStopLoss(m_listRowContents[idx].Pair);
                    if (Strategy.StrategyAlerts != null)
                        ApplyRowAlerts(idx, Strategy.StrategyAlerts.AllAlertCells(), Strategy.StrategyAlerts.PointAlert);
                }
            }

            // The total row gets the rules even when only one pair was asked for.
            DmmRowTotal.RowContent.ApplyStrategyRules(lstRules, Strategy.CellSizePips, Strategy.ApplyBreakeven, Strategy.BreakevenExtraPips);
            if (Strategy.StrategyAlerts != null)
                ApplyRowAlerts(-1, Strategy.StrategyAlerts.AllAlertCells(), Strategy.StrategyAlerts.PointAlert);
        }


        /// <summary>
        /// Applies Strategy on the selected row (if pair is null, the strategy will be applied to all rows)
        /// </summary>
        protected bool ApplyRemainStrategy()
        {
            return ApplyRemainStrategy(null);
        }

        /// <summary>
        /// Lets each open row, or the given pair's row, recompute its remaining strategy rules; a
        /// non-zero result is a cell code, which gets a cell alert when the strategy has an alert
        /// on it. Returns true if any row reported a cell.
        /// </summary>
        protected bool ApplyRemainStrategy(String pair)
        {
            if (m_listRowContents == null || m_listRowContents.Count == 0)
                return false;

            // Without an enabled strategy that has rules, nothing is recomputed and false is
            // returned.
            if (Strategy == null || !Strategy.IsEnabled || Strategy.ListRules.Count == 0)
                return false;

            bool updated = false;

            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (m_listRowContents[idx].IsFlatPosition)
                    continue;

                if (String.IsNullOrEmpty(pair) || pair.Equals(m_listRowContents[idx].Pair))
                {
                    int alertCell = m_listRowContents[idx].ApplyRemainStrategyRules();

                    if (alertCell != 0)
                    {
                        updated = true;
                        if (Strategy.StrategyAlerts != null && Strategy.StrategyAlerts.GetAlert(alertCell))
                            AddCellAlert(idx, alertCell);
                    }
                }
            }

            return updated;
        } 

        /// <summary>
        /// Clears rules on all rows and on the total row, which has its own content, then redraws.
        /// </summary>
        protected void RemoveAllRules()
        {
            if (m_listRowContents == null || m_listRowContents.Count == 0)
                return;

            for (int i = 0; i < m_listRowContents.Count; i++)
                m_listRowContents[i].Rules.Clear();

            DmmRowTotal.RowContent.Rules.Clear();

            UpdateRows(true);
        }

        protected void HideTrailingStopLoss(String pair)
        {
            HideTrailingStopLoss(IndexOfDmmRow(pair));
        }

        /// <summary>
        /// Index -1 does nothing; any other index must be a valid panel index.
        /// </summary>
        protected void HideTrailingStopLoss(int idxRow)
        {
            if (-1 != idxRow)
            {
                DMM_RowControl dmmRow = dynamicDmmRowsPanel.Children[idxRow] as DMM_RowControl;
                if (dmmRow != null)
                    dmmRow.HideTrailingSL();
            }
        }

        /// <summary>
        /// The toggle button starts or stops recording, and its tooltip names the next action.
        /// </summary>
        private void StatsRecording_Click(object sender, RoutedEventArgs e)
        {
            if (StatsRecordingBtn.IsChecked.Value == true)
            {
                StartRecording();
                StatsRecordingBtn.ToolTip = "Stop Recording";
            }
            else
            {
                StopRecording();
                StatsRecordingBtn.ToolTip = "Start Recording";
            }
        }

        /// <summary>
        /// Starts a new statistics record with the strategy's settings, current gauge values,
        /// balance and failure counter.
        /// </summary>
        private void StartRecording()
        {
            double usedMargin = 0;
            double floatingPL = 0;
            double risk = 0;
            double reward = 0;
            GetStatsValues(ref usedMargin, ref floatingPL, ref risk, ref reward);

            m_strategyStats = new CStrategyStats( Strategy == null ? null : Strategy.StrategyToString(),
                                                  Strategy != null && Strategy.IsEnabled,
                                                  Strategy == null ? 0 : Strategy.MaxUsedMargin,
                                                  Strategy == null ? 0 : Strategy.MaxFloatingPL,
                                                  Strategy == null ? 0 : Strategy.MaxPipValue,
                                                  Strategy == null ? 0 : Strategy.CloseByPLMoreThan,
                                                  Strategy == null ? 0 : Strategy.CloseByPLessThan,
                                                  usedMargin, floatingPL, risk, reward, 
                                                  m_balance,
                                                  m_nonSufficientFundsCounter );

            // Open pairs are registered with 0 so the record lists them from the start.
            for (int idx = 0; idx < m_listRowContents.Count; idx++)
            {
                if (!m_listRowContents[idx].IsFlatPosition)
                    m_strategyStats.UpdatePairProfitLoss(m_listRowContents[idx].Pair, 0);
            }
        }

        /// <summary>
        /// Restarts recording and sets the button to the recording state.
        /// </summary>
        public void RestartRecording()
        {
            // A running record is finished and sent to hosts before the new one replaces it.
            if(StatsRecordingBtn.IsChecked.Value == true)
            {
                StopRecording();
            }
            StartRecording();
            StatsRecordingBtn.IsChecked = true;
            StatsRecordingBtn.ToolTip = "Stop Recording";
        }

        /// <summary>
        /// Books realized profit on the row's total and, while recording, on the pair's statistics.
        /// </summary>
        public void UpdateRealizedPL(String pair, double realizedPL)
        {
            UpdatePairRealizedPL(pair, realizedPL);
            if( m_strategyStats != null )
                m_strategyStats.UpdatePairProfitLoss(pair, realizedPL);
        }

        /// <summary>
        /// Feeds the current gauge values into a running record.
        /// </summary>
        private void UpdateStats()
        {
            if (m_strategyStats != null)
            {
                double usedMargin = 0;
                double floatingPL = 0;
                double risk = 0;
                double reward = 0;
                GetStatsValues(ref usedMargin, ref floatingPL, ref risk, ref reward);
                m_strategyStats.Update(usedMargin, floatingPL, risk, reward);
            }
        }

        /// <summary>
        /// Finishes a running record, sends it to hosts as NEW_STRATEGY_STATS with the record as
        /// parameter, and drops it.
        /// </summary>
        private void StopRecording()
        {
            if (m_strategyStats != null)
            {
                double usedMargin = 0;
                double floatingPL = 0;
                double risk = 0;
                double reward = 0;
                GetStatsValues(ref usedMargin, ref floatingPL, ref risk, ref reward);

                // The final record takes the same gauge values plus balance and the failure
                // counter.
                m_strategyStats.Finish(usedMargin, floatingPL, risk, reward, m_balance, m_nonSufficientFundsCounter);

                if (OnContextMenu != null)
                    OnContextMenu(ENUM_ACTION_CODE.NEW_STRATEGY_STATS, 0, null, m_strategyStats);

                // Dropping it stops UpdateStats and UpdateRealizedPL from writing to it.
                m_strategyStats = null;
            }
        }

        /// <summary>
        /// Statistics read used margin and floating P/L from the gauges; risk and reward are
        /// recorded as 0.
        /// </summary>
        protected void GetStatsValues(ref double usedMargin, ref double floatingPL, ref double risk, ref double reward)
        {
            usedMargin = MarginGGC.Value;
            floatingPL = PLGGC.Value;
            risk = 0;
            reward = 0;
        }

        /// <summary>
        /// Cleared when the user turns the reminder off in its dialog.
        /// </summary>
        protected bool m_enableRecordingReminder = true;

        /// <summary>
        /// Offers to start recording when the first position opens under an enabled strategy with
        /// rules and no recording runs; the dialog is queued on the dispatcher so it opens after
        /// the current update finishes.
        /// </summary>
        protected void CheckRecordingReminder()
        {
            if (m_enableRecordingReminder == false)
                return;

            if (StatsRecordingBtn.IsChecked.Value == true)
                return;

            if (Strategy == null || !Strategy.IsEnabled || Strategy.ListRules.Count == 0)
                return;

            // TotalPositions is 1 only when this is the sole open row.
            if (TotalPositions == 1)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                                                                {
                                                                                    ShowRecordRemindDialog();
                                                                                }
                                                                            ));
            }
        }

        protected void ShowRecordRemindDialog()
        {
            StrategyStats_RemindDialog dlg = new StrategyStats_RemindDialog();
            dlg.Owner = System.Windows.Application.Current.MainWindow;

            bool? result = dlg.ShowDialog();
            // The user's choice to be reminded again applies to later positions.
            m_enableRecordingReminder = dlg.IsReminderEnable;

            // Confirming starts recording and sets the button as if the user had pressed it.
            if (result.Value == true)
            {
                StartRecording();
                StatsRecordingBtn.IsChecked = true;
                StatsRecordingBtn.ToolTip = "Stop Recording";
            }
        }

        /// <summary>
        /// Resets total P/L and breakeven of the given pair's row, or of all rows for null; a null
        /// row list gives no iterations.
        /// </summary>
        public void InitTotalPL(string pair = null)
        {
            for (int idx = m_listRowContents == null ? 0 : m_listRowContents.Count; 0 <= --idx; )
            {
                if (pair == null || m_listRowContents[idx].Pair.Equals(pair))
                {
                    m_listRowContents[idx].TotalPL = 0;
                    m_listRowContents[idx].UpdateBreakeven(0);
                }
            }
        }


        /// <summary>
        /// Adds realized profit to the pair's running total; breakeven follows the total until it
        /// has been triggered.
        /// </summary>
        protected void UpdatePairRealizedPL(String pair, double realizedPL)
        {
            int idx = IndexOfDmmRow(pair);
            if (idx >= 0)
            {
                m_listRowContents[idx].TotalPL += realizedPL;

                if (!m_listRowContents[idx].BreakevenTriggered)
                    m_listRowContents[idx].UpdateBreakeven(m_listRowContents[idx].TotalPL);
            }
        }
        //================================= 
        protected void FireAlert(String title, String message, CAlertBoxParams boxParams)
        {
            // Shows an alert box without blocking the caller: a new thread hands the work back to
            // the UI thread with Dispatcher.Invoke, so the box appears once the UI thread is free.
            Thread alertThread = new Thread( delegate() 
                                            {
                                                Dispatcher.Invoke( (ThreadStart)delegate()
                                                {
                                                    // Uses the given box parameters, or the current
                                                    // defaults when none are given.
                                                    CAlertParams alertParams = boxParams == null ? new CAlertParams(CAlertBoxParams.DefaultParams) : new CAlertParams(boxParams);
                                                    // When no window is to be shown, the sound is played
                                                    // once.
                                                    if(!alertParams.ShowAlertWin)
                                                        alertParams.PlaySoundOnce = true;

                                                    alertParams.ShowAlertBox(title, message);
                                                    alertParams.Dispose();
                                                    alertParams = null;
                                                });}
                                            );

            alertThread.Start();
        }

        /// <summary>
        /// Keeps one one-shot timer aimed at the strategy's auto-trade time: created when a future
        /// time appears, given the new remaining time when it changes, and stopped and released
        /// when the time is unset or past.
        /// </summary>
        public void UpdateTimedOrdersTimer()
        {
            DateTime time = Strategy == null ? DateTime.MinValue : Strategy.AutoTradeTime;

            // Milliseconds until the time, e.g. 90 seconds ahead gives 90000; 0 for a past or
            // unset time.
            double timeSpan = time > DateTime.Now ? time.Subtract(DateTime.Now).TotalMilliseconds : 0;
            // The timer is created only for a future time, and AutoReset false makes it fire once.
            if (m_timedOrdersTimer == null && timeSpan > 0)
            {
                m_timedOrdersTimer = new System.Timers.Timer();
                m_timedOrdersTimer.Interval = timeSpan;
                m_timedOrdersTimer.Enabled = true;
                m_timedOrdersTimer.AutoReset = false;
                m_timedOrdersTimer.Elapsed += TimedOrdersTimer_Elapsed;
            }
            else if (m_timedOrdersTimer != null)
            {
                if (timeSpan > 0)
                {
                    m_timedOrdersTimer.Interval = timeSpan;
                }
                else
                {
                    // Without a future time the timer is stopped, disposed and the field cleared,
                    // so a later call can create a new one.
                    m_timedOrdersTimer.Stop();
                    m_timedOrdersTimer.Dispose();
                    m_timedOrdersTimer = null;
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread: timed orders are created on a new thread, and the timer is
        /// released on the UI thread.
        /// </summary>
        private void TimedOrdersTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Thread thrCreate = new Thread( new ThreadStart(CreateTimedOrders));
            thrCreate.Start();
            // the field belongs to the UI thread (UpdateTimedOrdersTimer); release this timer there unless it was replaced
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_timedOrdersTimer != sender)
                    return;
                m_timedOrdersTimer.Stop();
                m_timedOrdersTimer.Dispose();
                m_timedOrdersTimer = null;
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// Opens the strategy's enabled timed orders with positive volume on a worker thread,
        /// writing log lines through the dispatcher; orders failing on spread or on opening are
        /// queued in CPendingTasks, failed restrictions only logged.
        /// </summary>
        public void CreateTimedOrders()
        {
            // Strategy must be set; a missing or empty order list does nothing.
            if (Strategy.ArrTimedOrders == null || Strategy.ArrTimedOrders.Length == 0)
                return;

            // SuspendUpdate is true while orders are being opened; the early return above happens
            // before it is set.
            SuspendUpdate = true;
            String message = null;
            Boolean flag = true;

            // Recording is restarted on the UI thread when the strategy asks for it.
            if( Strategy.StartRecordingOnTimedOrders )
                this.Dispatcher.BeginInvoke(new Action( () => { RestartRecording(); }), DispatcherPriority.Normal);


            String[] arrSelectedSymbols = new String[] { };
            // Selected symbol names; an order whose pair is not among them is skipped with a log
            // line.
            CSymbol.AllSymbolNames(ref arrSelectedSymbols, true);

            CTradeCollection activeTrades = new CTradeCollection();
            // Active trades are loaded so each opened trade can be added and sent to hosts with
            // UPDATE_TRADES_VIEW.
            activeTrades.GetActiveTrades();

            foreach (STimedOrder timedOrder in Strategy.ArrTimedOrders)
            {
                // Disabled orders and orders without a positive volume are ignored.
                if (timedOrder.IsEnabled && timedOrder.Volume > 0)
                {
                    if (!CSymbol.IsSymbolSelected(timedOrder.Pair, arrSelectedSymbols))
                    {
                        if (m_activityLog != null)
                        {
                            this.Dispatcher.Invoke( DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order failed: the symbol should be selected in the MT4 Market Watch", timedOrder.Pair); }));
                        }
                        continue;
                    }

                    CSymbol symbol = new CSymbol(timedOrder.Pair);
                    if (!symbol.IsValid())
                    {
                        if (m_activityLog != null)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order failed: the symbol is invalid", timedOrder.Pair); }));
                        }
                        continue;
                    }

                    // Volume is taken as lots when InLots is set, otherwise divided by the pair's
                    // pip value first, e.g. 20 with pip value 10 gives 2, and NormalizeOrderLots
                    // then adjusts the result.
                    double lots = symbol.NormalizeOrderLots(timedOrder.InLots ? timedOrder.Volume : timedOrder.Volume / symbol.PipValue);

                    int cmd = timedOrder.IsBuy ? (int)OrderType.OP_BUY : (int)OrderType.OP_SELL;
                    // The rule carries the lots signed by direction, negative for sells, for the
                    // spread check and for pending tasks.
                    CRule orderRule = new CRule(ENUM_RULE_TYPE.NewTimedOrder, 0, (cmd == (int)OrderType.OP_BUY) ? lots : -lots);

                    int idxPair = IndexOfDmmRow(timedOrder.Pair);
                    // With a position already open: same direction and no more lots than the order
                    // opens only the difference, e.g. 0.3 open and 0.5 timed opens 0.2, and equal
                    // lots open nothing; otherwise the position is closed first and the full lots
                    // are opened.
                    if (idxPair >= 0 && !m_listRowContents[idxPair].IsFlatPosition)
                    { 
                        // Pair's position opened
                        if (m_listRowContents[idxPair].IsBuy == timedOrder.IsBuy && m_listRowContents[idxPair].Lots <= lots)
                        {
                            // same direction && less volume
                            lots -= m_listRowContents[idxPair].Lots;
                            if (0 == lots) // nothing left to open
                            {
                                if (m_activityLog != null)
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order: the position exists", timedOrder.Pair); }));
                                }
                                continue;
                            }
                        }
                        else
                        {
                            // Close position (opposite direction || current lots < timed lots)
                            try
                            {
                                // The pair's position is closed through CTrade.ClosePosition
                                // before the order opens; a failure skips the order.
                                CTrade.ClosePosition(timedOrder.Pair, 100);
                                if (m_activityLog != null)
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order: the current position closed", timedOrder.Pair); }));
                                }
                            }
                            catch (Exception ex)
                            {
                                if (m_activityLog != null)
                                {
                                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order: closing the current position failed: {1}", timedOrder.Pair, ex.Message); }));
                                }
                                continue;
                            }
                        }
                    }
                    // Spread and restriction checks need the pair's row, so a pair without a row
                    // is opened without them.
                    if (idxPair >= 0)
                    {
                        // A spread above the maximum queues the order as a pending task instead of
                        // opening it now.
                        if (!m_executor.CheckSpreadRestrictions(Strategy == null ? 0 : Strategy.MaximalSpread, m_listRowContents[idxPair], orderRule, out message))
                        {
                            if (m_activityLog != null && !String.IsNullOrEmpty(message))
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write(message); }));
                            }
                            CPendingTasks.Add(Strategy == null ? 0 : Strategy.MaximalSpread, Strategy == null ? 0 : Strategy.MaxPipValue, m_listRowContents[idxPair], orderRule);
                            continue;
                        }

                        // The restriction check gets the volume in the unit used when InLots is
                        // off: lots times the pip value, or the volume unchanged; e.g. 2 lots at
                        // pip value 10 give 20.
                        if (!m_executor.CheckNewOrderRestrictions(Strategy, m_listRowContents[idxPair], timedOrder.InLots ? timedOrder.Volume * symbol.PipValue : timedOrder.Volume, PLGGC.Value, MarginGGC.Value, out message))
                        {
                            if (m_activityLog != null && !String.IsNullOrEmpty(message))
                            {
                                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0} timed order: {1}", timedOrder.Pair, message); }));
                            }
                            continue;
                        }
                    }
                    CTrade trade = null;
                    try
                    {
                        trade = CTrade.OpenTrade(timedOrder.Pair, cmd, lots, 0, 0, 0);
                        // Success needs a returned trade that reports itself valid.
                        flag = trade != null && trade.IsValid;
                    }
                    catch (Exception ex)
                    {
                        if (m_activityLog != null)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0}: creating timed order failed: {1}", timedOrder.Pair, ex.Message); }));
                        }
                        // A failed open is queued with the row, or with fresh content for a pair
                        // without a row.
                        CPendingTasks.Add(Strategy == null ? 0 : Strategy.MaximalSpread, Strategy == null ? 0 : Strategy.MaxPipValue, (0 <= idxPair && idxPair < m_listRowContents.Count) ? m_listRowContents[idxPair] : new DMMRowContent(new CSymbol(timedOrder.Pair), DMMRowContent.CELL_PIP_SIZE), orderRule);
                        flag = false;
                    }

                    if (flag == true)
                    {
                        // The opened trade joins the loaded collection and the host is asked to
                        // refresh its trade view.
                        activeTrades.Add(trade);
                        OnContextMenu(ENUM_ACTION_CODE.UPDATE_TRADES_VIEW, 0, null, activeTrades);
                        if (m_activityLog != null)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { m_activityLog.Write("{0}: Timed order {1} opened", timedOrder.Pair, trade.ToString()); }));
                        }
                    }
                }
            }

            SuspendUpdate = false;
        }

        /// <summary>
        /// Returns true once when the strategy's auto-close time is reached, then clears it; a time
        /// more than 60 seconds past is cleared without firing, so a late check does not close
        /// positions.
        /// </summary>
        public bool IsClosePositionsTimeReached()
        {
            if (Strategy != null && Strategy.IsEnabled && Strategy.AutoCloseTime > DateTime.MinValue)
            {
                // E.g. a close time of 12:00:00 checked at 12:00:30 fires, while the same time
                // checked at 12:01:30 is dropped.
                if (Strategy.AutoCloseTime.AddSeconds(60) < DateTime.Now)
                {
                    Strategy.AutoCloseTime = DateTime.MinValue;
                }
            }

            // Fires at or after the close time within that window, clearing the time so it fires
            // only once.
            if (Strategy != null && 
                Strategy.IsEnabled && Strategy.AutoCloseTime > DateTime.MinValue && 
                DateTime.Now >= Strategy.AutoCloseTime)
            {
                if (m_activityLog != null)
                    m_activityLog.Write("Close positions time {0} is reached.", Strategy.AutoCloseTime.ToString("G"));

                Strategy.AutoCloseTime = DateTime.MinValue;

                return true;
            }


            return false;
        }

        private String LastOpToString(ENUM_LAST_OP op)
        {
            String str = string.Empty;
            switch(op)
            {
                case (ENUM_LAST_OP.LAST_OP_X):
                    str = "by [x]";
                    break;
                case (ENUM_LAST_OP.LAST_OP_CLOSE_HALF):
                    str = "by [1/2]";
                    break; 
                case (ENUM_LAST_OP.LAST_OP_CLOSE_ALL):
                    str = "by [x all]";
                    break;
                case (ENUM_LAST_OP.LAST_OP_REVERSE):
                    str = "by [R]";
                    break;
                case (ENUM_LAST_OP.LAST_OP_RESTART):
                    str = "by [re-start]";
                    break;
                default:
                    str = "by [N/A]";
                    break;
            }

            return str;
        }
        #endregion
    }
}
