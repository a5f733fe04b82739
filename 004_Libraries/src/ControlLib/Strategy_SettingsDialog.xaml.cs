/*
 * Edits one DMMStrategy in a WPF dialog. The constructors and Load push a strategy's values into
 * the numeric boxes, check boxes and child tabs (StrategyRow, RestartRules, StrategyAlertsTab,
 * TimedOrdersTab). The Strategy getter, OK, Save and Save As copy the edited values back.
 * StrategyRow.Strategy is the shared state: every handler reads and writes that one instance, and
 * Load swaps it through InitStrategy. OK runs date checks that can keep the window open before it
 * sets DialogResult. The changed flags exposed here tell the caller which parts to reapply.
 */
using ClassLib.Core;
using ClassLib.Trading;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ControlLib
{
    public partial class Strategy_SettingsDialog : Window
    {
        #region Members

        #endregion

        #region Properties

        /// <summary>
        /// Reading this property has side effects. It writes every control's current value onto
        /// StrategyRow.Strategy, including the timed-order fields from TimedOrdersTab, and returns
        /// that same instance. Cell size and breakeven are assigned unconditionally here, and
        /// IsStrategyChanged is not touched.
        /// </summary>
        public DMMStrategy Strategy
        {
            get
            {
                // IsChecked is a nullable bool, so .Value throws if the check box is ever in its
                // indeterminate state.
                StrategyRow.Strategy.IsEnabled = IsEnabledCB.IsChecked.Value;
                StrategyRow.Strategy.MaxUsedMargin = MaxUsedMargin.Value;
                StrategyRow.Strategy.MaxFloatingPL = MaxFloatingPL.Value;
                StrategyRow.Strategy.MaxPipValue = MaxPIPValue.Value;
                StrategyRow.Strategy.CloseByPLMoreThan = CloseByPLMoreThan.Value;
                StrategyRow.Strategy.CloseByPLessThan = CloseByPLessThan.Value;
                // The cast to int drops any fractional part the numeric box may hold.
                StrategyRow.Strategy.MaximalSpread = (int) MaximalSpredNum.Value;
                StrategyRow.Strategy.CellSizePips = (int)CellSizeNum.Value;
                StrategyRow.Strategy.ApplyBreakeven = BreakevenCB.IsChecked.Value;
                StrategyRow.Strategy.BreakevenExtraPips = (int)BreakevenExtraPipsNum.Value; 
                // A new CStrategyAlerts is built from the tab's alerts object on each read.
                StrategyRow.Strategy.StrategyAlerts = new CStrategyAlerts(StrategyAlertsTab.StrategyAlerts);
                StrategyRow.Strategy.AutoTradeTime = TimedOrdersTab.AutoTradeTime;
                StrategyRow.Strategy.ArrTimedOrders = TimedOrdersTab.ArrTimedOrders;
                StrategyRow.Strategy.AutoCloseTime = TimedOrdersTab.AutoCloseTime;
                StrategyRow.Strategy.StartRecordingOnTimedOrders = TimedOrdersTab.AutoRecording;
                // RestartRules.Get receives the strategy only after all other fields have been
                // assigned.
                RestartRules.Get(StrategyRow.Strategy);
                return StrategyRow.Strategy;
            }
        }

        /// <summary>
        /// Taken straight from the alerts tab, not from the strategy.
        /// </summary>
        public CAlertBoxParams AlertBoxParams { get { return StrategyAlertsTab.StrategyAlerts.AlertBoxParams; } }

        /// <summary>
        /// Raised by StrategyRow itself, and forced true by OnOKClick when cell size or breakeven
        /// changes, and by Load.
        /// </summary>
        public bool IsStrategyChanged { get { return StrategyRow.IsStrategyChanged; } }
        public bool IsRestartParamsChanged { get { return RestartRules.IsChanged; } }
        public bool IsAlertsChanged { get { return StrategyAlertsTab.IsChanged; } }

        #endregion

        #region Constructor, destructor

        /// <summary>
        /// Edits a fresh default DMMStrategy. The timed orders tab gets null pair lists, and the
        /// title keeps whatever the markup sets.
        /// </summary>
        public Strategy_SettingsDialog()
        {
            InitializeComponent();

            DMMStrategy defaultStrategy = new DMMStrategy();
            StrategyRow.InitStrategy(defaultStrategy);
            
            InitStrategyControls(defaultStrategy);
            RestartRules.Init(defaultStrategy);
            StrategyAlertsTab.Init(defaultStrategy.StrategyAlerts);
            TimedOrdersTab.Init(defaultStrategy.ArrTimedOrders, defaultStrategy.AutoTradeTime, defaultStrategy.AutoCloseTime, 
                                null, null, defaultStrategy.StartRecordingOnTimedOrders);


            // Rule backgrounds in the alerts tab are refreshed only when the user switches tabs.
            this.tabListControl.SelectionChanged += TabListControl_SelectionChanged;
        }

        /// <summary>
        /// The title shows the strategy's file name without folder or extension; for example,
        /// FileName "C:\Strategies\grid1.ext" gives "TITLE: grid1".
        /// </summary>
        public Strategy_SettingsDialog(DMMStrategy strategy, CAlertParams alertParams, string[] arrPairs, string[] arrAvailablePairs)
        {
            InitializeComponent();

            Title = strategy.FileName == null ? DMM_MainControl.TITLE : string.Format("{0}: {1}", DMM_MainControl.TITLE, Path.GetFileNameWithoutExtension(strategy.FileName));

            // The row is initialised before the controls, so if CellSizeNum_ValueChanged fires
            // while CellSizeNum is set, StrategyRow.Strategy is already non-null and the labels
            // get updated.
            StrategyRow.InitStrategy(strategy);

            InitStrategyControls(strategy);
            RestartRules.Init(strategy);
            StrategyAlertsTab.Init(strategy.StrategyAlerts);
            TimedOrdersTab.Init(strategy.ArrTimedOrders, strategy.AutoTradeTime, strategy.AutoCloseTime, 
                                arrPairs, arrAvailablePairs, strategy.StartRecordingOnTimedOrders);

            this.tabListControl.SelectionChanged += TabListControl_SelectionChanged;
        }

        #endregion

        #region Methods

        private void InitStrategyControls(DMMStrategy strategy)
        {
            IsEnabledCB.IsChecked = strategy.IsEnabled;
            MaxUsedMargin.Value = strategy.MaxUsedMargin;
            MaxFloatingPL.Value = strategy.MaxFloatingPL;
            MaxPIPValue.Value = strategy.MaxPipValue;
            CloseByPLMoreThan.Value = strategy.CloseByPLMoreThan;
            CloseByPLessThan.Value = strategy.CloseByPLessThan;
            MaximalSpredNum.Value = strategy.MaximalSpread;
            CellSizeNum.Value = strategy.CellSizePips;
            BreakevenCB.IsChecked = strategy.ApplyBreakeven;
            // While breakeven is off, the extra-pips box shows 0 whatever the strategy stores.
            BreakevenExtraPipsNum.Value = strategy.ApplyBreakeven ? strategy.BreakevenExtraPips : 0;
        }

        /// <summary>
        /// Copies the limit values, then changes cell size and breakeven only when they differ,
        /// raising IsStrategyChanged. Each warning below returns early and keeps the dialog open
        /// when the user picks the go-back answer. The strategy fields have already been written at
        /// that point.
        /// </summary>
        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            StrategyRow.Strategy.IsEnabled = IsEnabledCB.IsChecked.Value;
            StrategyRow.Strategy.MaxUsedMargin = MaxUsedMargin.Value;
            StrategyRow.Strategy.MaxFloatingPL = MaxFloatingPL.Value;
            StrategyRow.Strategy.MaxPipValue = MaxPIPValue.Value;
            StrategyRow.Strategy.CloseByPLMoreThan = CloseByPLMoreThan.Value;
            StrategyRow.Strategy.CloseByPLessThan = CloseByPLessThan.Value;
            StrategyRow.Strategy.MaximalSpread = (int) MaximalSpredNum.Value;

            // For example, a strategy at 10 with the box at 12 becomes 12 and is flagged changed;
            // with the box at 10, nothing happens.
            if (StrategyRow.Strategy.CellSizePips != ((int)CellSizeNum.Value))
            {
                StrategyRow.Strategy.CellSizePips = (int)CellSizeNum.Value;
                StrategyRow.IsStrategyChanged = true;
            }
            // Breakeven counts as changed when it is toggled, or when it stays on and the extra
            // pips differ. Editing the pips box while breakeven stays off is ignored, and pips are
            // stored as 0 whenever breakeven is off.
            if(StrategyRow.Strategy.ApplyBreakeven != BreakevenCB.IsChecked.Value
                || (StrategyRow.Strategy.ApplyBreakeven
                && StrategyRow.Strategy.BreakevenExtraPips != (int)BreakevenExtraPipsNum.Value))
            {
                StrategyRow.Strategy.ApplyBreakeven = BreakevenCB.IsChecked.Value;
                StrategyRow.Strategy.BreakevenExtraPips = BreakevenCB.IsChecked.Value ? (int)BreakevenExtraPipsNum.Value : 0; 
                StrategyRow.IsStrategyChanged = true;
            }
            RestartRules.Get(StrategyRow.Strategy);
            StrategyRow.Strategy.StrategyAlerts = new CStrategyAlerts(StrategyAlertsTab.StrategyAlerts);
            
            // DateTime.MinValue means no time is set. Answering Yes keeps the dialog open so a new
            // time can be entered, while No continues toward closing.
            if(TimedOrdersTab.AutoTradeTime > DateTime.MinValue && TimedOrdersTab.AutoTradeTime < DateTime.Now)
            {
                MessageBoxResult result = MessageBox.Show(this, "The time set has already expired.\r\nDo you want to set a new time?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                    return;
            }
            // The 60-second margin means a selected time less than a minute ahead does not trigger
            // this prompt.
            if (TimedOrdersTab.SelectedAutoTradeTime > DateTime.Now.AddSeconds(60) && !TimedOrdersTab.TimedOrdersEnable)
            {
                MessageBoxResult result = MessageBox.Show(this, "The time is set, however the Timed Trades is not active.\r\nDo you want to activate the Timed Trades?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if(result == MessageBoxResult.Yes)
                    return;
            }
            // Here OK keeps the dialog open, and Cancel lets it close with DialogResult true.
            if (TimedOrdersTab.AutoTradeTime > DateTime.MinValue && !IsEnabledCB.IsChecked.Value)
            {
                MessageBoxResult result = MessageBox.Show(this, "Timed Trades is active, however the Strategy is not enabled.\r\nIf you want to enable the Strategy do so in the Functions tab.", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.OK)
                    return;
            }
            if (TimedOrdersTab.AutoCloseTime > DateTime.MinValue && TimedOrdersTab.AutoCloseTime < DateTime.Now)
            {
                MessageBoxResult result = MessageBox.Show(this, "The Close positions time set has already expired.\r\nDo you want to set a new time?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                    return;
            }

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TabListControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes null instead of a rules array when no strategy is loaded.
            StrategyAlertsTab.UpdateRulesBackground(StrategyRow.Strategy == null ? null : StrategyRow.Strategy.ListRules.ToArray());
        }


        /// <summary>
        /// Makes the icon toggle buttons act as a single-choice group. The clicked button is forced
        /// checked, and every other ToggleButton in IconButtonsGrid is cleared by name. A name like
        /// "IconButton_3" gives Substring(11) = "3", which selects rule type 3. int.Parse throws if
        /// the suffix is not an integer.
        /// </summary>
        private void IconButtonClick(object sender, RoutedEventArgs e)
        {
            if(!(sender is ToggleButton))
            {
                return;
            }

            ToggleButton selectedBtn = sender as ToggleButton;
            selectedBtn.IsChecked = true;

            foreach (var obj in IconButtonsGrid.Children)
            {
                if(obj is ToggleButton)
                {
                    ToggleButton btn = obj as ToggleButton;
                    if(btn.Name != selectedBtn.Name)
                    {
                        btn.IsChecked = false;
                    }
                }
            }

            if(selectedBtn.Name.StartsWith("IconButton_"))
            {
                string btnIndexStr = selectedBtn.Name.Substring(11); 
                ENUM_RULE_TYPE newType = (ENUM_RULE_TYPE)(int.Parse(btnIndexStr));
                StrategyRow.SelectedIconType = newType;
            }
        }
        /// <summary>
        /// Reading Strategy first pushes all control values into StrategyRow.Strategy. The strategy
        /// is then saved to its known file, or the handler falls through to Save As when it has
        /// none.
        /// </summary>
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            DMMStrategy strategy = Strategy;

            if (StrategyRow.Strategy.FileName != null)
            {
                StrategyRow.Strategy.Save(StrategyRow.Strategy.FileName);
            }
            else
            {
                OnSaveAsClick(sender, e);
            }
        }

        private void OnSaveAsClick(object sender, RoutedEventArgs e)
        {
            // Offers the current file name, or a generated default name when the strategy has
            // none.
            SaveFileDialog dlg = new SaveFileDialog()
            {
                InitialDirectory = DMM_MainControl.GetDefaultDirectory(),
                DefaultExt = DMM_MainControl.DEFAULT_EXT,
                Filter = String.Format("Strategies ({0})|*{0}", DMM_MainControl.DEFAULT_EXT),
                FileName = StrategyRow.Strategy.FileName == null ? DMM_MainControl.GetDefaultName() : Path.GetFileName(StrategyRow.Strategy.FileName)
            };
            
            // ShowDialog returns a nullable bool; cancelling gives false, so nothing is saved.
            if (dlg.ShowDialog().Value)
            {
                DMMStrategy strategy = Strategy;
                strategy.Save(dlg.FileName);
                Title = string.Format("{0}: {1}", DMM_MainControl.TITLE, Path.GetFileNameWithoutExtension(dlg.FileName));
            }
        }

        private void OnLoadClick(object sender, RoutedEventArgs e)
        {
            // With no file name yet, the suggested name is DEFAULT_NAME followed by "1".
            OpenFileDialog dlg = new OpenFileDialog
            {
                InitialDirectory = DMM_MainControl.GetDefaultDirectory(),
                DefaultExt = DMM_MainControl.DEFAULT_EXT,
                Filter = String.Format("Strategies ({0})|*{0}", DMM_MainControl.DEFAULT_EXT),
                FileName = StrategyRow.Strategy.FileName == null ? string.Format("{0}1", DMM_MainControl.DEFAULT_NAME) : Path.GetFileName(StrategyRow.Strategy.FileName)
            };

            if (dlg.ShowDialog().Value)
            {
                Load(dlg.FileName);
                // Assigned after Load so that it lands on the strategy StrategyRow now holds.
                StrategyRow.Strategy.FileName = dlg.FileName;
                Title = string.Format("{0}: {1}", DMM_MainControl.TITLE, Path.GetFileNameWithoutExtension(dlg.FileName));
            }
        }
        /// <summary>
        /// A null result from DMMStrategy.Load leaves every control and the row unchanged. On
        /// success, the changed flags are forced true so the caller reapplies everything. Timed
        /// trade and close times reset to MinValue (none), and the pair lists are passed as null.
        /// </summary>
        private void Load(string fileName)
        {
            DMMStrategy loadedStrategy = DMMStrategy.Load(fileName);
            if (loadedStrategy != null)
            {
                InitStrategyControls(loadedStrategy);

                StrategyRow.InitStrategy(loadedStrategy);
                StrategyRow.IsStrategyChanged = true;
                RestartRules.Init(loadedStrategy);
                RestartRules.IsChanged = true;
                StrategyAlertsTab.Init(loadedStrategy.StrategyAlerts);
                TimedOrdersTab.Init(loadedStrategy.ArrTimedOrders, DateTime.MinValue, DateTime.MinValue,
                                    null, null, loadedStrategy.StartRecordingOnTimedOrders);
            }
        }

        #endregion

        /// <summary>
        /// Keeps the cell-size-dependent labels in the row and the alerts tab in step with the box.
        /// The null check skips this while no strategy is set yet.
        /// </summary>
        private void CellSizeNum_ValueChanged(object sender, NumericUpDown.ValueChangedRoutedEventArgs e)
        {
            if (StrategyRow.Strategy != null)
            {
                int cellSize = (int)CellSizeNum.Value;
                StrategyRow.InitializeLabels(cellSize);
                StrategyAlertsTab.InitializeLabels(cellSize);
            }
        }
    }
}
