/*
 * Lets the user edit a strategy's alerts. Eighteen clickable cells, coded -9..-1 and 1..9, each
 * switch an alert shown as a red "!". A numeric box holds the point alert, and four check boxes
 * hold the alert window options. Init builds a working copy of the given alerts plus a snapshot of
 * it, then shows them. Cell clicks write straight into the working copy, while the box and check
 * boxes are read back only when StrategyAlerts or IsChanged is read. CreateCells must run before
 * InitializeLabels and Init, since both index the dictionaries it fills.
 */
using ClassLib.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ControlLib
{
    /// <summary>
    /// Alerts tab of the strategy dialog: the strategy's cell alerts on a row of cells like Strategy_RowControl's
    /// (cell codes -9..-1, 1..9; a click sets or removes the alert), the position pip value alert,
    /// and how the alerts are shown.
    /// </summary>
    public partial class Strategy_AlertsControl : UserControl
    {
        #region Members

        /// <summary>
        /// Cells per side: CreateCells makes 2 * 9 = 18 cells, as code 0 is skipped.
        /// </summary>
        public const int CELLS_AMOUNT = 9;

        protected static readonly Brush RuleCellBrush = Brushes.LightSteelBlue;
        protected static readonly Brush EmptyCellBrush = Brushes.Transparent;

        /// <summary>
        /// Working copy, built anew by each Init. Cell clicks update it at once; point alert and
        /// box options reach it only through GetAlertsFromControls.
        /// </summary>
        protected CStrategyAlerts m_strategyAlerts = null;
        protected CStrategyAlerts m_initAlerts = null;          // the alerts given to Init, to tell whether anything changed

        /// <summary>
        /// These three maps share the same keys, the cell codes, because CreateCells fills them
        /// together.
        /// </summary>
        protected Dictionary<int, Border> m_cells = new Dictionary<int, Border>();
        protected Dictionary<int, Label> m_labels = new Dictionary<int, Label>();
        protected Dictionary<int, TextBlock> m_alertMarks = new Dictionary<int, TextBlock>();

        #endregion

        #region Properties

        // The edited alerts
        public CStrategyAlerts StrategyAlerts
        {
            get
            {
                // Only cell clicks change m_strategyAlerts as they happen, so the other controls
                // are read in first.
                GetAlertsFromControls();
                return m_strategyAlerts;
            }
        }

        public bool IsChanged
        {
            get
            {
                GetAlertsFromControls();

                // Cells are compared as sets, so order and repeats don't count: {3, -2} against
                // {-2, 3} is no change.
                int[] cells = m_strategyAlerts.AllAlertCells();
                int[] initCells = m_initAlerts.AllAlertCells();

                CAlertBoxParams box = m_strategyAlerts.AlertBoxParams;
                CAlertBoxParams initBox = m_initAlerts.AlertBoxParams;

                return !new HashSet<int>(cells).SetEquals(initCells)
                    || m_strategyAlerts.PointAlert != m_initAlerts.PointAlert
                    || box.PlaySound != initBox.PlaySound
                    || box.PlaySoundOnce != initBox.PlaySoundOnce
                    || box.ShowAlertWin != initBox.ShowAlertWin
                    || box.AutoCloseAlertWin != initBox.AutoCloseAlertWin;
            }
        }

        #endregion

        #region Initialization

        public Strategy_AlertsControl()
        {
            InitializeComponent();
            CreateCells();
            // Needs m_labels filled, so it comes after CreateCells.
            InitializeLabels(ClassLib.Trading.DMMRowContent.CELL_PIP_SIZE);

            PointAlertNum.MinValue = 0.0M;
            PointAlertNum.DecimalPlaces = 2;
            PointAlertNum.MinorDelta = 0.1M;

            // Gives both alert fields a default object before any caller's Init, so the properties
            // never see null.
            Init(null);
        }

        public void Init(CStrategyAlerts strategyAlerts)
        {
            // A null argument gives default alerts; otherwise a new object is built from the given
            // one's cells, point alert and box params.
            m_strategyAlerts = (strategyAlerts == null) ? new CStrategyAlerts()
                : new CStrategyAlerts(strategyAlerts.AllAlertCells(), strategyAlerts.PointAlert, strategyAlerts.AlertBoxParams);
            m_initAlerts = new CStrategyAlerts(m_strategyAlerts);

            // Every cell is set, so marks left from an earlier Init are cleared too.
            foreach (int cellCode in m_cells.Keys)
                ShowAlert(cellCode, m_strategyAlerts.GetAlert(cellCode));

            // A negative point alert is shown as 0, the box's MinValue.
            PointAlertNum.Value = (decimal)Math.Max(0.0, m_strategyAlerts.PointAlert);

            CAlertBoxParams box = m_strategyAlerts.AlertBoxParams;
            soundCB.IsChecked = box.PlaySound;
            soundOnceCB.IsChecked = box.PlaySoundOnce;
            alertCB.IsChecked = box.ShowAlertWin;
            alertWinAutoCloseCB.IsChecked = box.AutoCloseAlertWin;
        }

        // Labels above the cells, in pips: i * cellPips above the cells with codes +-(i + 1), as in Strategy_RowControl
        public void InitializeLabels(int cellPips)
        {
            // Runs for i = 1..8, labelling cells ±2..±9; cells 1 and -1 keep empty labels. With
            // cellPips 10, cell 9 gets "80" and cell -3 gets "-20".
            for (int i = 1; i < CELLS_AMOUNT; i = i + 1)
            {
                m_labels[i + 1].Content = (i * cellPips).ToString();
                m_labels[-i - 1].Content = (-i * cellPips).ToString();
            }
        }

        // Cells holding one of the rules get another background; null clears them all
        public void UpdateRulesBackground(CRule[] rules)
        {
            foreach (KeyValuePair<int, Border> cell in m_cells)
            {
                // Null rules are skipped; a rule whose CellCode matches no cell changes nothing.
                bool hasRule = (rules != null && rules.Any(rule => rule != null && rule.CellCode == cell.Key));
                cell.Value.Background = hasRule ? RuleCellBrush : EmptyCellBrush;
            }
        }

        #endregion

        #region Methods

        // Cells from -9 to -1, then 1 to 9, each with its label above it and an alert mark inside
        protected void CreateCells()
        {
            // Skipping 0 gives the codes -9..-1, 1..9, added to CellsPanel in that order.
            for (int i = -CELLS_AMOUNT; i <= CELLS_AMOUNT; i = i + 1)
            {
                if (i == 0)
                    continue;

                TextBlock alertMark = new TextBlock
                {
                    Text = "!",
                    FontWeight = FontWeights.Bold,
                    FontSize = 16,
                    Foreground = Brushes.Red,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Visibility = Visibility.Hidden
                };

                // Tag carries the cell code to OnCellClick.
                Border cell = new Border
                {
                    Width = 30,
                    Height = 30,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Background = EmptyCellBrush,
                    Tag = i,
                    Child = alertMark
                };
                cell.MouseLeftButtonDown += OnCellClick;

                Label label = new Label { HorizontalContentAlignment = HorizontalAlignment.Center };

                StackPanel column = new StackPanel();
                column.Children.Add(label);
                column.Children.Add(cell);
                CellsPanel.Children.Add(column);

                m_cells[i] = cell;
                m_labels[i] = label;
                m_alertMarks[i] = alertMark;
            }
        }

        protected void ShowAlert(int cellCode, bool isAlert)
        {
            // A code that is not a cell throws KeyNotFoundException from the dictionary indexer.
            m_alertMarks[cellCode].Visibility = isAlert ? Visibility.Visible : Visibility.Hidden;
        }

        protected void GetAlertsFromControls()
        {
            m_strategyAlerts.PointAlert = (double)PointAlertNum.Value;

            // Builds a new params object rather than changing the current one, so the object the
            // old AlertBoxParams refers to keeps its values. IsChanged compares against those
            // values if m_initAlerts holds the same object.
            CAlertBoxParams box = new CAlertBoxParams(m_strategyAlerts.AlertBoxParams);
            // Nullable.Value throws InvalidOperationException if a check box is in its
            // indeterminate (null) state.
            box.PlaySound = soundCB.IsChecked.Value;
            box.PlaySoundOnce = soundOnceCB.IsChecked.Value;
            box.ShowAlertWin = alertCB.IsChecked.Value;
            box.AutoCloseAlertWin = alertWinAutoCloseCB.IsChecked.Value;
            m_strategyAlerts.AlertBoxParams = box;
        }

        private void OnCellClick(object sender, MouseButtonEventArgs e)
        {
            Border cell = sender as Border;
            if (cell == null || !(cell.Tag is int))
                return;

            int cellCode = (int)cell.Tag;
            // Toggles: a cell with an alert loses it, one without gains it.
            bool isAlert = !m_strategyAlerts.GetAlert(cellCode);

            m_strategyAlerts.SetAlert(cellCode, isAlert);
            ShowAlert(cellCode, isAlert);
        }

        #endregion
    }
}
