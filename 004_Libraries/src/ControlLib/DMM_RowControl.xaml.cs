using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ClassLib.Core;
using ClassLib.Trading;

namespace ControlLib
{
    /// <summary>
    /// DMM cell row control.
    /// </summary>
    public partial class DMM_RowControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Width of a cell, in pixels
        /// </summary>
        public const double CELL_WIDTH = 34;

        public event OnContextMenuEventHandler OnContextMenu;
        /// <summary>
        /// ticket carries the cell code for cell actions: negative for loss cells, positive for
        /// profit cells, and 0 for row-level actions. value is used only to pass the trailing
        /// distance.
        /// </summary>
        public delegate void OnContextMenuEventHandler(ENUM_ACTION_CODE menuCode, int ticket, string pair, double value = 0);

        public event OnCellClickEventHandler OnCellClick;
        /// <summary>
        /// cellCode is negative for a loss cell, positive for a profit cell, and 0 for the central
        /// cell.
        /// </summary>
        public delegate void OnCellClickEventHandler(string pair, int cellCode);

        private static int s_breakevenExtraPips = 3;

        /// <summary>
        /// Latest profit displayed in pips
        /// </summary>
        public double ProfitInPips { get { return m_prevProfitInPips; } }
        /// <summary>
        /// The start value 10000 floors to a cell index far beyond any normal profit. So the first
        /// ShowPairDetails call without a redraw still takes the full path. ProfitInPips reports
        /// this value until the first draw.
        /// </summary>
        private double m_prevProfitInPips = 10000;

        private DMMRowContent m_currentContent = null;

        /// <summary>
        /// Reflects the current row content
        /// </summary>
        public DMMRowContent RowContent { get { return m_currentContent; } }

        /// <summary>
        /// Main constructor for the control
        /// </summary>
        public DMM_RowControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set the conent of the control
        /// </summary>
        /// <param name="pair">Symbol name</param>
        /// <param name="cellSize">Size of one cell in pips</param>
        public void Initialize(string pair, int cellSize)
        {
            // An empty pair gives default row content, and the label is cleared.
            m_currentContent = string.IsNullOrEmpty(pair) ? new DMMRowContent() : new DMMRowContent(new CSymbol(pair), cellSize);
            PairLBL.Content = string.IsNullOrEmpty(pair) ? null : m_currentContent.Pair;
            // Trailing markers from a previous pair are hidden.
            HideTrailingSL();
        }

        /// <summary>
        /// UI shedule call
        /// </summary>
        public void Update(bool redraw = false)
        {
            ShowPairDetails(redraw);
            UpdateProfitLossContextMenu();
            UpdateCentralContextMenu();
        }

        /// <summary>
        /// Update the view according to new row content
        /// </summary>
        /// <param name="content">New row content</param>
        /// <returns>true if succeeded</returns>
        public bool ShowData(DMMRowContent content, bool needToRedraw = false)
        {
            // m_prevProfitInPips is not reset here. Unless needToRedraw is set, the fast-path
            // check compares the new content against the last value drawn for the previous
            // content. The method always returns true.
            m_currentContent = content;
            PairLBL.Content = string.IsNullOrEmpty(m_currentContent.Pair) ? null : m_currentContent.Pair;
            ShowPairDetails(needToRedraw);
            UpdateProfitLossContextMenu();
            UpdateCentralContextMenu();
            return true;
        }

        /// <summary>
        /// Update profit, loss and postion value in all the cells
       /// </summary>
        /// <param name="needToRedraw">Redwaw everything from scratch</param>
        private void ShowPairDetails(bool needToRedraw = false)
        {
            // Bars grow outward from the centre on either side, so only the magnitude matters. The
            // side comes from the sign of Profit.
            double profitInPips = System.Math.Abs(m_currentContent.ProfitInPips);

            if (!needToRedraw)
            {
                // This is the fast path. It applies when the sign of the last pips value and the
                // sign of Profit agree, and when both values floor to the same cell index. Then
                // only the partly filled cell changes. Example with CellSize 10: going from 23 to
                // 27 gives floor 2 both times, so only cell 3 is resized.
                if (m_prevProfitInPips*m_currentContent.Profit > 0 && Math.Floor(m_prevProfitInPips/m_currentContent.CellSize) == Math.Floor(m_currentContent.ProfitInPips/m_currentContent.CellSize))
                {
                    // This is the zero-based index of the partly filled cell. FillCell takes
                    // one-based numbers, hence the +1 below. Example: 27 pips with CellSize 10
                    // gives index 2, which fills cell 3 with 7 pips.
                    int cellNum = (int)System.Math.Floor(profitInPips / m_currentContent.CellSize);
                    // Profit beyond the last cell draws no bar. The labels, breakeven and trailing
                    // marker below are still refreshed.
                    if (cellNum < DMMRowContent.CELL_AMOUNT)
                    {
                        FillCell(cellNum + 1, profitInPips - cellNum * m_currentContent.CellSize, m_currentContent.Profit < 0);
                    }
                    UpdateProfitLossCells();
                    // ShowBreakeven hides every breakeven grid first, so calling it on each tick
                    // leaves a single drawing. Extra pips count only while ApplyBreakeven is set.
                    ShowBreakeven(m_currentContent.BreakevenPips, m_currentContent.ApplyBreakeven ? m_currentContent.BreakevenExtraPips : 0);
                    if (m_currentContent.TrailingTriggered)
                    {
                        ShowTrailingSL(m_currentContent.TrailingStopLoss);
                    }
                    // Stored so the next fast-path check compares against this tick.
                    m_prevProfitInPips = m_currentContent.ProfitInPips;
                    return;
                }
            }

            bool isEmptyRow = string.IsNullOrEmpty(m_currentContent.Pair);

            // Recorded before the redraw so the next call can use the fast path.
            m_prevProfitInPips = m_currentContent.ProfitInPips;
            // Only the static rule markers and bars are hidden here. The IMG_Blink images stay, so
            // blinking execution results survive a redraw. ShowRules at the end brings back the
            // markers of untriggered rules.
            ClearActiveRowControls();
            // Alerts are cleared only for a row that has a pair but no position. An empty row
            // keeps its alerts, because alerts can be added on empty rows by double-click.
            if (!isEmptyRow && m_currentContent.IsFlatPosition)
            {
                ClearActiveAlerts();
            }

            UpdatePairCell();
            UpdateProfitLossCells();

            int cellCode = 1;
            bool isLoss = true;
            if(!isEmptyRow)
            {
                // The filled side follows the sign of Profit, not of ProfitInPips. For an empty
                // row isLoss stays true, so the loops below treat the loss side first.
                isLoss = m_currentContent.Profit < 0;
                // Every cell except the last gets a full bar, because FillCell clamps to CellSize.
                // Example with CellSize 10 and 27 pips: cells 1 and 2 are full, and cell 3 is 34 *
                // 0.7 = 23.8 px wide.
                while (profitInPips > 0 && cellCode <= DMMRowContent.CELL_AMOUNT)
                {
                    FillCell(cellCode, profitInPips, isLoss);
                    SetCellContextMenu(isLoss, cellCode);

                    profitInPips -= m_currentContent.CellSize;
                    cellCode++;
                }
                if (!m_currentContent.IsFlatPosition)
                {
                    if (m_currentContent.ApplyBreakeven)
                    {
                        ShowBreakeven(m_currentContent.BreakevenPips, m_currentContent.BreakevenExtraPips);
                    }
                    else
                    {
                        HideBreakeven();
                    }
                }
                else if (m_currentContent.BreakevenTriggered) // Position is flat but profit happend to reach the Breakeven level
                {
                    // With no position, a reached breakeven shows as a blinking line at
                    // BreakevenPips plus BreakevenExtraPips. This happens even when ApplyBreakeven
                    // is off.
                    ShowBreakevenBlinkLine(m_currentContent.BreakevenPips + m_currentContent.BreakevenExtraPips);
                }

                if (m_currentContent.TrailingTriggered)
                {
                    ShowTrailingSL(m_currentContent.TrailingStopLoss);
                }
            }

            // The cells left on the filled side, and then every cell on the other side, get their
            // menus. For rows that have not changed kind, SetCellContextMenu returns early, so
            // repeated calls cost only a name lookup.
            while (cellCode <= DMMRowContent.CELL_AMOUNT)
            {
                SetCellContextMenu(isLoss, cellCode);
                cellCode++;
            }

            cellCode = 1;
            while (cellCode <= DMMRowContent.CELL_AMOUNT)
            {
                SetCellContextMenu(!isLoss, cellCode);
                cellCode++;
            }

            // Rule markers are drawn last because ClearActiveRowControls has just hidden them.
            ShowRules();
        }

        /// <summary>
        /// Set the cell width according number of pips and the profit or (loss) nature of the data
        /// </summary>
        /// <param name="cellNum">Cell Number 1 through 9</param>
        /// <param name="pips">Profit/Loss value in pips, cannot be greater than cell size</param>
        /// <param name="isLoss">Profit or Loss flag</param>
        private void FillCell(int cellNum, double pips, bool isLoss)
        {
            // An empty row has no bars.
            if(string.IsNullOrEmpty(m_currentContent.Pair))
            {
                return; // Flat position - nothing needs to be done
            }

            object maybe = null;
            string cellName = isLoss ? "Lost" : "Profit";
            cellName += cellNum.ToString();

            // Clamping keeps one bar within its cell. Overflow is drawn by the following cells.
            if (pips > m_currentContent.CellSize)
            {
                pips = m_currentContent.CellSize; // normalize
            }

            maybe = this.FindName(cellName + "ValPNL");
            if (maybe != null && maybe is Grid)
            {
                ((Grid)maybe).Width = CELL_WIDTH * (pips/m_currentContent.CellSize); // set relative value
            }
        }

        /// <summary>
        /// Update position full details in the central cell
        /// </summary>
        private void UpdatePairCell()
        {
            PairLBL.Content = m_currentContent.Pair;

            if (m_currentContent.IsFlatPosition)
            {
                PairLBL.Foreground = Brushes.White;
                PointLBL.Content = string.Empty;
            }
            else
            {
                // Green marks a buy, red a sell.
                PairLBL.Foreground = m_currentContent.IsBuy ? new SolidColorBrush(System.Windows.Media.Color.FromRgb(57, 138, 41)) : new SolidColorBrush(System.Windows.Media.Color.FromRgb(209, 0, 0));
                PointLBL.Content = m_currentContent.PositionPipValue.ToString("F2");
            }
        }

        /// <summary>
        /// Update Profit or Loss value in the respective cells
        /// </summary>
        private void UpdateProfitLossCells()
        {
            // With no position both value labels are blanked.
            if (m_currentContent.IsFlatPosition)
            {
                LostValbl.Content = "";
                LostValbl.Background = Brushes.Black;

                ProfitValLbl.Content = "";
                ProfitValLbl.Background = Brushes.Black;
            }
            else
            {
                if (m_currentContent.Profit < 0)
                {
                    LostValbl.Content = m_currentContent.Profit.ToString("F2");
                    LostValbl.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(149, 8, 1));
                    ProfitValLbl.Content = "";
                    ProfitValLbl.Background = Brushes.Black;
                }
                else
                {
                    LostValbl.Content = "";
                    LostValbl.Background = Brushes.Black;
                    ProfitValLbl.Content = m_currentContent.Profit.ToString("F2");
                    ProfitValLbl.Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(57, 137, 40));
                }
            }
        }

        /// <summary>
        /// Display markers (function icons) according to rule state on cell borders
        /// </summary>
        private void ShowRules()
        {
            if (m_currentContent.Rules == null)
                return;

            object maybe = null, maybeBlink = null;
            foreach (CRule rule in m_currentContent.Rules)
            {
                // Rules whose code lies beyond the last cell have no marker.
                if (System.Math.Abs(rule.CellCode) > DMMRowContent.CELL_AMOUNT) continue;

                string cellName = string.Format("{0}{1}", rule.CellCode < 0 ? "Lost" : "Profit", System.Math.Abs(rule.CellCode));

                maybe = this.FindName(cellName + "IMG"); // Main cell marker control
                maybeBlink = this.FindName(cellName + "IMG_Blink"); // Marker control that will blink to display execution result
                if (maybe != null && maybe is Image && maybeBlink != null && maybeBlink is Image)
                {
                    Image imgMarker = (maybe as Image);
                    Image imgBlink = (maybeBlink as Image);
                    // A triggered rule's static marker is hidden. Its blink image shows only while
                    // IsBlinking is set.
                    imgMarker.Visibility = rule.IsTriggered ? Visibility.Hidden : Visibility.Visible; // hide marker for a triggered rule
                    imgMarker.ToolTip = null;
                    imgBlink.Visibility = (rule.IsTriggered && rule.IsBlinking) ? Visibility.Visible : Visibility.Hidden; // show blinking control for a triggered rule

                    switch (rule.Type)
                    {
                        // Close
                        case ENUM_RULE_TYPE.Close:
                            if (!rule.IsTriggered)
                            {
                                // The Resources indexer looks only in this control's own
                                // dictionary and returns null for a missing key. FindResource
                                // searches up the tree and throws if the key is absent.
                                imgMarker.Source = (ImageSource)this.Resources["DMCloseRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMCloseRowFailBlink") : (Style)this.FindResource("DMCloseRowBlink");
                            }
                            break;

                        // Increase
                        case ENUM_RULE_TYPE.Double:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMIncreaseRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMIncreaseRowFailBlink") : (Style)this.FindResource("DMIncreaseRowBlink");
                            }
                            break;

                        // Decrease
                        case ENUM_RULE_TYPE.Half:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMDecreaseRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMHalfRowFailBlink") : (Style)this.FindResource("DMDecreaseRowBlink");
                            }
                            break;

                        // Equal
                        case ENUM_RULE_TYPE.Equal:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMEqualRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMEqualRowFailBlink") : (Style)this.FindResource("DMEqualRowBlink");
                            }
                            break;

                        // Retry
                        case ENUM_RULE_TYPE.Reverse:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMRetryRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMRetryRowFailBlink") : (Style)this.FindResource("DMRetryRowBlink");
                            }
                            break;

                        // Retry2x
                        case ENUM_RULE_TYPE.Reverse2x:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMRetry2xRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMRetry2xRowFailBlink") : (Style)this.FindResource("DMRetry2xRowBlink");
                            }
                            break;

                        // RetryHalf
                        case ENUM_RULE_TYPE.ReverseHalf:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMRetryHalfRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMRetryHalfRowFailBlink") : (Style)this.FindResource("DMRetryHalfRowBlink");
                            }
                            break;

                        // IncreaseX3 (Increase3x)
                        case ENUM_RULE_TYPE._3x:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMIncreaseThreeRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMIncreaseThreeRowFailBlink") : (Style)this.FindResource("DMIncreaseThreeRowBlink");
                            }
                            break;

                        // IncreaseX4 (Increase4x)
                        case ENUM_RULE_TYPE._4x:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMIncreaseFourRow"];
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMIncreaseFourRowFailBlink") : (Style)this.FindResource("DMIncreaseFourRowBlink");
                            }
                            break;

                        // TRAILING_STOP
                        case ENUM_RULE_TYPE.TrailingStart:
                            if (!rule.IsTriggered)
                            {
                                imgMarker.Source = (ImageSource)this.Resources["DMTrailingStopRow"];
                                // The distance is shown truncated to whole pips.
                                imgMarker.ToolTip = string.Format("TS distance {0}", (int)rule.Value);
                            }
                            else if (rule.IsBlinking)
                            {
                                imgBlink.Style = rule.IsExecFailed ? (Style)this.FindResource("DMTrailingStopRowFailBlink") : (Style)this.FindResource("DMTrailingStopRowBlink");
                            }
                            break;

                        // Rule types without a case show neither image.
                        default:
                            imgMarker.Visibility = Visibility.Hidden;
                            imgBlink.Visibility = Visibility.Hidden;
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Hide all cells, clear Profit and Loss values and pair info
        /// </summary>
        private void ClearRowControls()
        {
            // Unlike ClearActiveRowControls, this also hides the blink images.
            for (int cellCode = -1; cellCode >= -DMMRowContent.CELL_AMOUNT; cellCode--)
            {
                HideCellControls(cellCode);
            }

            for (int cellCode = 1; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                HideCellControls(cellCode);
            }

            LostValbl.Content = "";
            ProfitValLbl.Content = "";
            PairLBL.Content = "";
            PointLBL.Content = "";
            PointPLBL.Content = "";
            PPPLBL.Content = "";
        }

        /// <summary>
        /// Hide cells as well as rule function markers
        /// </summary>
        private void ClearActiveRowControls()
        {
            // The blink images stay visible, so the results of executed rules outlive a redraw.
            for (int cellCode = 1; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                HideActiveCellControls(-cellCode);
                HideActiveCellControls(cellCode);
            }

            LostValbl.Content = "";
            ProfitValLbl.Content = "";
            PairLBL.Content = "";
            PointLBL.Content = "";
            PointPLBL.Content = "";
            PPPLBL.Content = "";
        }

        /// <summary>
        /// Hide cell
        /// </summary>
        /// <param name="cellCode">Cell code loss(negative values), profit(positive), 0 (central cell) </param>
        private void HideCellControls(int cellCode)
        {
            string cellCodeName = string.Format("{0}{1}", cellCode < 0 ? "Lost" : "Profit", System.Math.Abs(cellCode));

            object maybe = this.FindName(cellCodeName + "IMG");
            if (maybe != null && maybe is Image)
            {
                if (System.Windows.Visibility.Hidden != ((Image)maybe).Visibility)
                {
                    ((Image)maybe).Visibility = Visibility.Hidden;
                }
            }

            maybe = this.FindName(cellCodeName + "IMG_Blink");
            if (maybe != null && maybe is Image)
            {
                if (System.Windows.Visibility.Hidden != ((Image)maybe).Visibility)
                {
                    ((Image)maybe).Visibility = Visibility.Hidden;
                }
            }

            maybe = this.FindName(cellCodeName + "ValPNL");
            if (maybe != null && maybe is Grid)
            {
                ((Grid)maybe).Width = 0;
            }

            HideCellBreakeven(cellCode);
            HideCellTrailingSL(cellCode);
        }

        /// <summary>
        /// Hide cell without rule function indicator
        /// </summary>
        /// <param name="cellCode">Cell code loss(negative values), profit(positive), 0 (central cell)</param>
        private void HideActiveCellControls(int cellCode)
        {
            string cellCodeName = string.Format("{0}{1}", cellCode < 0 ? "Lost" : "Profit", System.Math.Abs(cellCode));

            object maybe = this.FindName(cellCodeName + "IMG");
            if (maybe != null && maybe is Image)
            {
                if (System.Windows.Visibility.Hidden != ((Image)maybe).Visibility)
                {
                    ((Image)maybe).Visibility = Visibility.Hidden;
                }
            }

            maybe = this.FindName(cellCodeName + "ValPNL");
            if (maybe != null && maybe is Grid)
            {
                ((Grid)maybe).Width = 0;
            }

            HideCellBreakeven(cellCode);
            HideCellTrailingSL(cellCode);
        }

        public bool HasBlinkingFunction(int cellCode)
        {
            // A triggered breakeven counts as a blinking function of the cell where BreakevenPips
            // plus BreakevenExtraPips falls.
            if(m_currentContent.BreakevenTriggered && cellCode == CellCodeFromPips(m_currentContent.BreakevenPips + m_currentContent.BreakevenExtraPips))
            {
                return true;
            }

            string cellCodeName = string.Format("{0}{1}IMG_Blink", cellCode < 0 ? "Lost" : "Profit", System.Math.Abs(cellCode));
            object maybe = this.FindName(cellCodeName);
            // Otherwise only the rule's blink image decides. Alert blink images are not checked.
            return maybe != null && maybe is Image && !(System.Windows.Visibility.Hidden == ((Image)maybe).Visibility);
        }

        /// <summary>
        /// Hide all rule function indicators (blink icons)
        /// </summary>
        public void HideBlinkingFunctions()
        {
            // Only rule blink images are hidden here. Alert blink images, which have the "Alert"
            // prefix, stay.
            for (int cellCode = 1; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                HideBlinkingCellFunction(-cellCode);
                HideBlinkingCellFunction(cellCode);
            }

            // Disable blinking flag for all triggered rules
            int count = m_currentContent.Rules.Count;
            // Rules is read without a null check, so the row content must hold a rule list here.
            for (int i = 0; i < count; i++)
            {
                m_currentContent.Rules[i].IsBlinking = false;
            }

            // If there is triggered  breakeven it is shown as line - hide this line
            if(m_currentContent.BreakevenTriggered)
            {
                HideBreakeven();
                // Resetting the flag keeps the next full redraw from drawing the blink line again.
                m_currentContent.BreakevenTriggered = false;
            }
        }

        /// <summary>
        /// Hide the rule function indicator
        /// </summary>
        /// <param name="cellCode">Aproprite cell code</param>
        private void HideBlinkingCellFunction(int cellCode)
        {
            string cellCodeName = string.Format("{0}{1}IMG_Blink", cellCode < 0 ? "Lost" : "Profit", Math.Abs(cellCode));
            object maybe = this.FindName(cellCodeName);
            if (maybe != null && maybe is Image)
            {
                if (System.Windows.Visibility.Hidden != ((Image)maybe).Visibility)
                {
                    ((Image)maybe).Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Assing context menu to loss/profit labels (left and right cells)
        /// If menu is already assigned - update appropriate items state.
        /// </summary>
        private void UpdateProfitLossContextMenu()
        {
            if (LostValbl.ContextMenu == null)
            {
                ContextMenu cm = new ContextMenu();

                MenuItem mi = new MenuItem();
                mi.Header = "Quick Market Order";
                mi.Name = "open";
                mi.Icon = DMM_MainControl.GetMenuImage("new-market-order-icon.png");
                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = "Close Position";
                mi.Name = "close";
                mi.IsEnabled = !m_currentContent.IsFlatPosition;
                mi.Icon = DMM_MainControl.GetMenuImage("close-trades-icon.png");
                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = "Close All Trades";
                mi.Name = "closeall";
                mi.Icon = DMM_MainControl.GetMenuImage("close-all-trades-icon.png");
                cm.Items.Add(mi);

                cm.Items.Add(new Separator());

                mi = new MenuItem();
                mi.Header = "Visible Pairs";
                mi.Name = "settings";
                mi.Icon = DMM_MainControl.GetMenuImage("visual-pairs-icons.png");
                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = "Strategy";
                mi.Name = "strategy";
                mi.Icon = DMM_MainControl.GetMenuImage("strategy-icon.png");
                cm.Items.Add(mi);

                cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));
                LostValbl.ContextMenu = cm;
                ProfitValLbl.ContextMenu = cm;
            }
            else
            {
                bool hasPosition = !m_currentContent.IsFlatPosition;
                ((MenuItem)LostValbl.ContextMenu.Items[1]).IsEnabled = hasPosition;
                ((MenuItem)ProfitValLbl.ContextMenu.Items[1]).IsEnabled = hasPosition;
            }
        }

        /// <summary>
        /// Assing context menu to central cell (again when the row gains or loses its pair).
        /// If menu is already assigned - update appropriate items state.
        /// </summary>
        private void UpdateCentralContextMenu()
        {
            // The menu is rebuilt when none exists or when its kind no longer matches the row. A
            // menu for a pair row starts with "open", and a menu for an empty row starts with
            // "point_alert". So the rebuild happens when the "open" check equals the empty-pair
            // check.
            if (centralGRD.ContextMenu == null || ((MenuItem)centralGRD.ContextMenu.Items[0]).Name.Equals("open") == string.IsNullOrEmpty(m_currentContent.Pair))
            {
                ContextMenu cm = new ContextMenu();

                if (!string.IsNullOrEmpty(m_currentContent.Pair))
                {
                    double value = 0;
                    bool isAlert = GetPipValueAlert(out value);

                    MenuItem mi = new MenuItem();
                    mi.Header = "Quick Market Order";
                    mi.Name = "open";
                    mi.Icon = DMM_MainControl.GetMenuImage("new-market-order-icon.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Close Position";
                    mi.Name = "close";
                    mi.IsEnabled = !m_currentContent.IsFlatPosition;
                    mi.Icon = DMM_MainControl.GetMenuImage("close-trades-icon.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Close All Trades";
                    mi.Name = "closeall";
                    mi.Icon = DMM_MainControl.GetMenuImage("close-all-trades-icon.png");
                    cm.Items.Add(mi);

                    cm.Items.Add(new Separator());

                    mi = new MenuItem();
                    mi.Header = "Add Alert";
                    mi.Name = "point_alert";
                    mi.IsEnabled = !isAlert;
                    mi.Icon = DMM_MainControl.GetMenuImage("add-alert-context-icon.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Remove Alert";
                    mi.Name = "remove_point_alert";
                    mi.IsEnabled = isAlert;
                    mi.Icon = DMM_MainControl.GetMenuImage("remove-alert-context-icon.png");
                    cm.Items.Add(mi);

                    cm.Items.Add(new Separator());

                    mi = new MenuItem();
                    mi.Header = "Visible Pairs";
                    mi.Name = "settings";
                    mi.Icon = DMM_MainControl.GetMenuImage("visual-pairs-icons.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Strategy";
                    mi.Name = "strategy";
                    mi.Icon = DMM_MainControl.GetMenuImage("strategy-icon.png");
                    cm.Items.Add(mi);
                }
                else
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = "Add Alert";
                    mi.FontWeight = FontWeights.ExtraBold;
                    mi.Name = "point_alert";
                    mi.Icon = DMM_MainControl.GetMenuImage("add-alert-context-icon.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Remove Alert";
                    mi.Name = "remove_point_alert";
                    mi.Icon = DMM_MainControl.GetMenuImage("remove-alert-context-icon.png");
                    cm.Items.Add(mi);

                    cm.Items.Add(new Separator());

                    mi = new MenuItem();
                    mi.Header = "Visible Pairs";
                    mi.Name = "settings";
                    mi.Icon = DMM_MainControl.GetMenuImage("visual-pairs-icons.png");
                    cm.Items.Add(mi);

                    mi = new MenuItem();
                    mi.Header = "Strategy";
                    mi.Name = "strategy";
                    mi.Icon = DMM_MainControl.GetMenuImage("strategy-icon.png");
                    cm.Items.Add(mi);
                }
                cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));
                centralGRD.ContextMenu = cm;
            }
            else
            {
                if (!string.IsNullOrEmpty(m_currentContent.Pair))
                {
                    double value = 0;
                    bool isAlert = GetPipValueAlert(out value);
                    ((MenuItem)centralGRD.ContextMenu.Items[1]).IsEnabled = !m_currentContent.IsFlatPosition;

                    ((MenuItem)centralGRD.ContextMenu.Items[4]).IsEnabled = !isAlert;
                    ((MenuItem)centralGRD.ContextMenu.Items[5]).IsEnabled = isAlert;

                }
            }
        }

        /// <summary>
        /// Assing context menu to cell border (again when the row gains or loses its pair)
        /// </summary>
        /// <param name="isLoss">Loss cell = true, false - Profit cell</param>
        /// <param name="cellNum">Cell number starts with 1</param>
        private void SetCellContextMenu(bool isLoss, int cellNum)
        {
            string cellCodeName = string.Format("{0}{1}PNL", isLoss ? "Lost" : "Profit", cellNum);
            object maybe = this.FindName(cellCodeName);
            // The menu is kept when item 2 already matches the row's kind. A pair row has
            // "beMenuItem" at index 2, and an empty row has the "alert_" item there. Only a row
            // that gains or loses its pair forces a rebuild.
            if (maybe == null || !(maybe is Border) || ((Border)maybe).ContextMenu != null && ((MenuItem)((Border)maybe).ContextMenu.Items[2]).Name.Equals("beMenuItem") != string.IsNullOrEmpty(m_currentContent.Pair))
            {
                return;
            }

            Border cell = (Border)maybe;
            bool isEmptyRow = string.IsNullOrEmpty(m_currentContent.Pair);

            ContextMenu cm = new ContextMenu();

            MenuItem subMenu = new MenuItem();
            subMenu.Header = "Add rule";
            subMenu.IsEnabled = true;
            subMenu.Icon = DMM_MainControl.GetMenuImage("add-rule-icon.png");

            MenuItem mi = new MenuItem();
            mi.Header = "Double";
            mi.Icon = DMM_MainControl.GetMenuImage("double-icon.png");
            // Item names follow the pattern action_side_cellNum, with side "n" for loss and "p"
            // for profit. OnContextMenuClick splits on '_' to recover the action and the cell
            // code, so action words must not contain '_'.
            mi.Name = string.Format("double_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "3x";
            mi.Icon = DMM_MainControl.GetMenuImage("3x-icon.png");
            mi.Name = string.Format("e3x_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "4x";
            mi.Icon = DMM_MainControl.GetMenuImage("4x-icon.png");
            mi.Name = string.Format("e4x_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "1/2";
            mi.Icon = DMM_MainControl.GetMenuImage("half-icon.png");
            mi.Name = string.Format("half_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Close";
            mi.Icon = DMM_MainControl.GetMenuImage("close-rule-icon.png");
            mi.Name = string.Format("close_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Reverse";
            mi.Icon = DMM_MainControl.GetMenuImage("reverse-icon.png");
            mi.Name = string.Format("reverse_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Reverse 2x";
            mi.Icon = DMM_MainControl.GetMenuImage("reverse-2x-icon.png");
            mi.Name = string.Format("reverse2x_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Reverse 1/2";
            mi.Icon = DMM_MainControl.GetMenuImage("reverse-0.5-icon.png");
            mi.Name = string.Format("reverseHalf_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            // Trailing must stay the last submenu item, because OnCellContextMenuOpening enables
            // it through index Count - 1. It is created disabled and enabled only when the menu
            // opens.
            mi = new MenuItem();
            mi.Header = "Trailing";
            mi.IsEnabled = false;
            mi.Icon = DMM_MainControl.GetMenuImage("5x-icon.png");
            mi.Name = string.Format("trailing_{0}_{1}", isLoss ? "n" : "p", cellNum);
            subMenu.Items.Add(mi);

            cm.Items.Add(subMenu);

            mi = new MenuItem();
            mi.Header = "Remove rule";
            mi.IsEnabled = true;
            mi.Icon = DMM_MainControl.GetMenuImage("remove-rule-icon.png");
            mi.Name = string.Format("remove_{0}_{1}", isLoss ? "n" : "p", cellNum);
            cm.Items.Add(mi);

            // Breakeven exists only on pair rows. This shifts every later index by one, and the
            // index-2 check at the top of this method relies on that shift.
            if (!isEmptyRow)
            {
                cm.Items.Add(NewBreakevenMenuItem());
            }

            mi = new MenuItem();
            mi.Header = "Add Alert";
            mi.IsEnabled = true;
            mi.Icon = DMM_MainControl.GetMenuImage("add-alert-context-icon.png");
            mi.Name = string.Format("alert_{0}_{1}", isLoss ? "n" : "p", cellNum);
            cm.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Remove Alert";
            mi.IsEnabled = true;
            mi.Icon = DMM_MainControl.GetMenuImage("remove-alert-context-icon.png");
            mi.Name = string.Format("removeAlert_{0}_{1}", isLoss ? "n" : "p", cellNum);
            cm.Items.Add(mi);

            if (!isEmptyRow)
            {
                cm.Items.Add(new Separator());

                mi = new MenuItem();
                mi.Header = "Quick Market Order";
                mi.Name = "open";
                mi.Icon = DMM_MainControl.GetMenuImage("new-market-order-icon.png");
                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = "Close Position";
                mi.Name = "close";
                mi.IsEnabled = !m_currentContent.IsFlatPosition;
                mi.Icon = DMM_MainControl.GetMenuImage("close-trades-icon.png");
                cm.Items.Add(mi);

                mi = new MenuItem();
                mi.Header = "Close All Trades";
                mi.Name = "closeall";
                mi.Icon = DMM_MainControl.GetMenuImage("close-all-trades-icon.png");
                cm.Items.Add(mi);
            }

            cm.Items.Add(new Separator());

            mi = new MenuItem();
            mi.Header = "Visible Pairs";
            mi.Name = "settings";
            mi.Icon = DMM_MainControl.GetMenuImage("visual-pairs-icons.png");
            cm.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = "Strategy";
            mi.Name = "strategy";
            mi.Icon = DMM_MainControl.GetMenuImage("strategy-icon.png");
            cm.Items.Add(mi);

            // MenuItem.ClickEvent bubbles, so this one handler also receives clicks from the items
            // inside the "Add rule" submenu.
            cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));

            cell.ContextMenu = cm;
            // The handler is removed first so that rebuilding the menu does not stack handlers.
            // Delegates compare by method and target, so the new delegate instance matches the one
            // added before.
            cell.RemoveHandler(Border.ContextMenuOpeningEvent, new RoutedEventHandler(OnCellContextMenuOpening));
            cell.AddHandler(Border.ContextMenuOpeningEvent, new RoutedEventHandler(OnCellContextMenuOpening));
        }

        /// <summary>
        /// Update context menu items - disable if inapporpriate
        /// </summary>
        /// <param name="sender">"Border" container for the cell</param>
        /// <param name="args">routed events arguments</param>
        private void OnCellContextMenuOpening(object sender, RoutedEventArgs args)
        {
            if (sender == null || !(sender is Border))
            {
                return;
            }

            Border cell = (Border)sender;
            int cellCode = GetCellCodeFromName(cell.Name);

            // 0 means the Border name did not parse as Lost<n>PNL or Profit<n>PNL.
            if (cellCode == 0)
            {
                return;
            }

            bool isEmptyRow = string.IsNullOrEmpty(m_currentContent.Pair);
            int ruleCount=0;

            if (isEmptyRow)// Row data hasn't been provided
            {
                ((MenuItem)cell.ContextMenu.Items[0]).IsEnabled = true;//add rule
                ((MenuItem)cell.ContextMenu.Items[1]).IsEnabled = true;//remove rule

                ruleCount = ((MenuItem)cell.ContextMenu.Items[0]).Items.Count;
                if (ruleCount > 0)
                {
                    ((MenuItem)((MenuItem)cell.ContextMenu.Items[0]).Items[ruleCount - 1]).IsEnabled = cellCode>0 && (!m_currentContent.IsThereTrailingStart());// Trailing stop enabled for profit cells only, and only if there isn't active trailing start rule
                }
            }
            else
            {
                bool isPosFlat = m_currentContent.IsFlatPosition; // Row data contains a position
                // ProfitInPips of 0 maps to code +1, so profit cell 1 always counts as covered.
                // Example with CellSize 10 and -23 pips: the code is -3, so loss cells -1 to -3
                // are covered.
                int posCellCode = CellCodeFromPips(m_currentContent.ProfitInPips);
                // Rules can be added only beyond the current position bar. On the profit side that
                // means a higher code, and on the loss side a lower (more negative) code.
                bool isOverPosition = cellCode > 0 ? posCellCode >= cellCode : posCellCode <= cellCode; // check wether this cell under (loss) or above(profit) position data
                bool hasRule = HasRule(cellCode); // Chek wether there is a rule for the cell in question
                bool isAlert = GetAlert(cellCode); // Check wether there is an alert set for the cell in question

                ((MenuItem)cell.ContextMenu.Items[0]).IsEnabled = !isPosFlat && !isOverPosition; // Rule menu item works only on cells under position data                       
                ((MenuItem)cell.ContextMenu.Items[1]).IsEnabled = hasRule; // Remove Rule menu item works only if there is a rule for this cell
                UpdateBreakevenMenuItem((MenuItem)cell.ContextMenu.Items[2]);
                ruleCount = ((MenuItem)cell.ContextMenu.Items[0]).Items.Count;
                if (ruleCount > 0)
                {
                    ((MenuItem)((MenuItem)cell.ContextMenu.Items[0]).Items[ruleCount - 1]).IsEnabled = !isPosFlat && cellCode > 0 && !isOverPosition && !m_currentContent.IsThereTrailingStart();// Trailing stop enabled for profit cells only, and only if there isn't active trailing start rule
                }
                ((MenuItem)cell.ContextMenu.Items[3]).IsEnabled = !isPosFlat && !isAlert; // Add Alert menu item works on all cells but only if row contains data and there is no alert for the cell in question
                ((MenuItem)cell.ContextMenu.Items[4]).IsEnabled = isAlert; // Remove alert works only if there is an alert for the cell in question

                ((MenuItem)cell.ContextMenu.Items[7]).IsEnabled = !isPosFlat; // close cell is available for all cells for open/close actions but only if row actually contains a position
            }
        }

        /// <summary>
        /// Assing context menu for all cells
        /// </summary>
        protected void SetAllCellsContextMenu()
        {
            for (int cellNum = 1; cellNum <= DMMRowContent.CELL_AMOUNT; cellNum++)
            {
                SetCellContextMenu(true, cellNum);
                SetCellContextMenu(false, cellNum);
            }
        }

        // Create "breakeven" menu item
        private MenuItem NewBreakevenMenuItem()
        {
            MenuItem item = new MenuItem();
            item.Name = "beMenuItem";
            item.IsCheckable = true;
            item.Tag = "breakeven";
            UpdateBreakevenMenuItem(item);
            return item;
        }

        // update "breakeven" menu content
        private void UpdateBreakevenMenuItem(MenuItem item)
        {
            item.Header = m_currentContent.ApplyBreakeven ? string.Format("Breakeven + {0} pips", (int)m_currentContent.BreakevenExtraPips) : "Breakeven";
            item.IsEnabled = !m_currentContent.IsFlatPosition;
            item.IsChecked = m_currentContent.ApplyBreakeven;
        }

        /// <summary>
        /// Context menu selection handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnContextMenuClick(Object sender, RoutedEventArgs args)
        {
            MenuItem sourceMenu = args.Source as MenuItem;
            // With no subscriber every click is ignored. That includes the breakeven item, whose
            // dialog is then never opened.
            if (sourceMenu == null || OnContextMenu == null)
            {
                return;
            }

            string pair = "";
            if (m_currentContent != null && !string.IsNullOrEmpty(m_currentContent.Pair))
            {
                pair = m_currentContent.Pair;
            }

            if (sourceMenu.Name.Equals("open"))
            {
                OnContextMenu(ENUM_ACTION_CODE.NEW_TRADE, 0, pair);
            }
            else if (sourceMenu.Name.Equals("close"))
            {
                OnContextMenu(ENUM_ACTION_CODE.CLOSE_POSITION, 0, pair);
            }
            else if (sourceMenu.Name.Equals("closeall"))
            {
                // Closing all trades is not tied to one pair, so no pair is passed.
                OnContextMenu(ENUM_ACTION_CODE.CLOSE_ALL_TRADES, 0, null);
            }
            else if (sourceMenu.Name.Equals("strategy"))
            {
                OnContextMenu(ENUM_ACTION_CODE.DMM_STRATEGY, 0, pair);
            }
            else if (sourceMenu.Name.Equals("settings"))
            {
                OnContextMenu(ENUM_ACTION_CODE.DMM_SETTINGS, 0, pair);
            }
            else if (sourceMenu.Name.Equals("point_alert"))
            {
                OnContextMenu(ENUM_ACTION_CODE.ADD_PIPVALUE_ALERT, 0, pair);
            }
            else if (sourceMenu.Name.Equals("remove_point_alert"))
            {
                OnContextMenu(ENUM_ACTION_CODE.REMOVE_PIPVALUE_ALERT, 0, pair);
            }
            else if (sourceMenu.Name.Equals("beMenuItem"))
            {
                // The extra pips are truncated to whole pips for the dialog.
                BreakevenSettings_dialog dlg = new BreakevenSettings_dialog(m_currentContent.ApplyBreakeven, (int)m_currentContent.BreakevenExtraPips);
                dlg.Owner = Application.Current.MainWindow;
                if ((bool)dlg.ShowDialog())
                {
                    m_currentContent.ApplyBreakeven = dlg.IsChecked;
                    m_currentContent.BreakevenExtraPips = dlg.ExtraPips;
                    // Breakeven settings are written into the row content and redrawn locally. No
                    // event is raised for them.
                    ShowBreakeven(m_currentContent.BreakevenPips, m_currentContent.ApplyBreakeven ? m_currentContent.BreakevenExtraPips : 0);

                }
            }
            else if (!m_currentContent.IsFlatPosition || string.IsNullOrEmpty(pair))
            {
                // Cell menu  
                if(sourceMenu.Name == null)
                {
                    return;
                }
                // Example: "double_n_3" gives cell code -3 and ADD_RULE_DOUBLE.
                string[] words = sourceMenu.Name.Split('_');
                if (words == null || words.Length < 3)
                {
                    return;
                }

                int cellCode = 0;
                if (!Int32.TryParse(words[2], out cellCode))
                {
                    return;
                }
                if (words[1] == "n")
                {
                    cellCode = -cellCode;
                }

                if (words[0] == "half")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_HALF, cellCode, pair);
                }
                else if (words[0] == "double")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_DOUBLE, cellCode, pair);
                }
                else if (words[0] == "e3x")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_3X, cellCode, pair);
                }
                else if (words[0] == "e4x")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_4X, cellCode, pair);
                }
                else if (words[0] == "equal")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_EQUAL, cellCode, pair);
                }
                else if (words[0] == "close")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_CLOSE, cellCode, pair);
                }
                else if (words[0] == "reverse")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_REVERSE, cellCode, pair);
                }
                else if (words[0] == "reverse2x")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_REVERSE2X, cellCode, pair);
                }
                else if (words[0] == "reverseHalf")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_REVERSEHALF, cellCode, pair);
                }
                else if (words[0] == "trailing")
                {
                    // The default distance is CellSize * (cellCode - 1), but at least 1. Example
                    // with CellSize 10: cell 3 gives 20, and cell 1 gives 0, which is raised to 1.
                    // Trailing is enabled only on profit cells, so cellCode is positive here.
                    Strategy_TrailingDistanceDialog tdlg = new Strategy_TrailingDistanceDialog(System.Math.Max(1,m_currentContent.CellSize*(cellCode-1)));
                    tdlg.Owner = Window.GetWindow(this);
                    tdlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    if ((bool)tdlg.ShowDialog())
                    {
                        OnContextMenu(ENUM_ACTION_CODE.ADD_RULE_TRAILING, cellCode, pair, tdlg.TrailingDistance);
                    }
                }
                else if (words[0] == "remove")
                {
                    OnContextMenu(ENUM_ACTION_CODE.REMOVE_RULE, cellCode, pair);
                }
                else if (words[0] == "property")
                {
                    OnContextMenu(ENUM_ACTION_CODE.EDIT_RULE, cellCode, pair);
                }
                else if (words[0] == "alert")
                {
                    OnContextMenu(ENUM_ACTION_CODE.ADD_CELL_ALERT, cellCode, pair);
                }
                else if (words[0] == "removeAlert")
                {
                    OnContextMenu(ENUM_ACTION_CODE.REMOVE_CELL_ALERT, cellCode, pair);
                }
            }
        }

        /// <summary>
        /// Create icon for menu item
        /// </summary>
        /// <param name="resourceName">Icon name from the resource</param>
        /// <param name="width">Desired width</param>
        /// <param name="height">Desired height</param>
        /// <returns></returns>
        protected Path GetMenuIcon(string resourceName, double width = 16, double height = 16)
        {
            // FindResource throws if the geometry key is missing.
            return new Path
            {
                Width = width,
                Height = height,
                SnapsToDevicePixels = true,
                Stretch = Stretch.Fill,
                Data = (Geometry)this.FindResource(resourceName),
                Fill = new SolidColorBrush(Colors.Black),
            };
        }

        // Mouse click handler for cell borders
        private void OnCellClicked(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Border))
            {
                return;
            }
            string cellName = ((Border)sender).Name;

            bool isLoss = cellName.Contains("Lost");
            // Stripping the known parts leaves only the number. Example: "Lost3PNL" gives "3",
            // then -3.
            string num = cellName.Replace("PNL", "").Replace("Lost", "").Replace("Profit", "");
            int cellCode = 0;
            if (Int32.TryParse(num, out cellCode))
            {
                // This rejects 0 and names whose number failed to parse.
                if (cellCode > 0)
                {
                    cellCode = isLoss ? -cellCode : cellCode;

                    // On a pair row each click is reported, including both clicks of a
                    // double-click. On an empty row only a double-click adds an alert.
                    if (!string.IsNullOrEmpty(m_currentContent.Pair))
                    {
                        if (OnCellClick != null)
                        {
                            OnCellClick(m_currentContent.Pair, cellCode);
                        }
                    }
                    else if (e.ClickCount > 1 && OnContextMenu != null)
                    {
                        OnContextMenu(ENUM_ACTION_CODE.ADD_CELL_ALERT, cellCode, "");
                    }
                }
            }
        }

        /// <summary>
        /// Mouse click handle for central border
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMiddleCellClicked(object sender, MouseButtonEventArgs e)
        {
            // A double-click on an empty row asks for a pip value alert. On a pair row any click
            // is reported with cell code 0.
            if (OnContextMenu != null && e.ClickCount > 1 && m_currentContent != null && string.IsNullOrEmpty(m_currentContent.Pair))
            {
                OnContextMenu(ENUM_ACTION_CODE.ADD_PIPVALUE_ALERT, 0, "");
            }
            else if (m_currentContent != null && !string.IsNullOrEmpty(m_currentContent.Pair) && OnCellClick != null)
            {
                OnCellClick(m_currentContent.Pair, 0);
            }
        }

        /// <summary>
        /// Get current alert state for a cell with specified cell code
        /// </summary>
        /// <param name="cellCode">cell code</param>
        /// <returns>cell alert state</returns>
        public bool GetAlert(int cellCode)
        {
            return m_currentContent.RowAlerts.GetAlert(cellCode);
        }

        /// <summary>
        /// Set alert state for a cell with specified cell code and display  new state in the UI
        /// </summary>
        /// <param name="cellCode">cell code</param>
        /// <param name="isAlert">alernts state</param>
        /// <param name="blinkAlert">wether alert should be blinking one or lince state only</param>
        /// <returns></returns>
        public bool SetAlert(int cellCode, bool isAlert, bool? blinkAlert = null)
        {
            // Setting an alert always clears its blink. When an alert is removed, a null
            // blinkAlert leaves the blink image as it was.
            if (isAlert)
            {
                blinkAlert = false;
            }
            // RowAlerts is updated even when the image is not found, in which case false is
            // returned.
            m_currentContent.RowAlerts.SetAlert(cellCode, isAlert, blinkAlert);

            // Unlike the cell-name builders, code 0 takes the "Lost" prefix here. Callers skip
            // code 0 for cell alerts.
            string cellCodeName = string.Format("Alert{0}{1}IMG", cellCode > 0 ? "Profit" : "Lost", System.Math.Abs(cellCode));
            object maybe = this.FindName(cellCodeName);
            if (maybe != null && maybe is Image)
            {
                bool isActiveAlert = (((Image)maybe).Visibility == Visibility.Visible);
                if (isAlert != isActiveAlert)
                {
                    ((Image)maybe).Visibility = isAlert ? Visibility.Visible : Visibility.Hidden;
                }

                if (blinkAlert != null)
                {
                    cellCodeName += "_Blink";
                    maybe = this.FindName(cellCodeName);
                    if (maybe != null && maybe is Image)
                    {
                        bool isBlinkActive = (((Image)maybe).Visibility == Visibility.Visible);
                        if ((bool)blinkAlert != isBlinkActive)
                        {
                            ((Image)maybe).Visibility = (bool)blinkAlert ? Visibility.Visible : Visibility.Hidden;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clear all cells alert states (no blinking)
        /// </summary>
        protected void ClearActiveAlerts()
        {
            // The blink is left untouched, so triggered alerts keep blinking. ClearAllAlerts hides
            // them as well.
            for (int cellCode = -DMMRowContent.CELL_AMOUNT; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                if (cellCode == 0) continue;
                SetAlert(cellCode, false);
            }

            SetPipValueAlert(false, 0);
        }

        /// <summary>
        /// Clear all cells alert states
        /// </summary>
        protected void ClearAllAlerts()
        {
            for (int cellCode = -DMMRowContent.CELL_AMOUNT; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                if (cellCode == 0)
                    continue;
                SetAlert(cellCode, false, false);
            }

            // Passing false for the blink hides triggered indicators too.
            SetPipValueAlert(false, 0, false);
        }

        /// <summary>
        /// Check wether there is a triggered alert for the cell with specified code
        /// </summary>
        /// <param name="cellCode">cell code</param>
        /// <returns></returns>
        public bool HasTriggeredAlert(int cellCode)
        {
            if (cellCode == 0)
            {
                // the centre cell answers for the pip value alert, which RowAlerts does not record
                object maybe = this.FindName("AlertPointValueIMG_Blink");
                return maybe != null && maybe is Image && (System.Windows.Visibility.Visible == ((Image)maybe).Visibility);
            }
            return m_currentContent.RowAlerts.HasTriggeredAlert(cellCode);
        }

        /// <summary>
        /// Remove al triggered alerts, hide blinking signal
        /// </summary>
        /// <returns>Alerts removed</returns>
        public int RemoveTriggeredAlerts()
        {
            int alertCount = 0;
            for (int cellCode = -DMMRowContent.CELL_AMOUNT; cellCode <= DMMRowContent.CELL_AMOUNT; cellCode++)
            {
                // Code 0 stands for the pip value alert in the central cell. Its image is counted
                // together with the cell alerts.
                string cellCodeName = cellCode == 0 ? "AlertPointValueIMG_Blink" : string.Format("Alert{0}{1}IMG_Blink", cellCode > 0 ? "Profit" : "Lost", System.Math.Abs(cellCode));
                object maybe = this.FindName(cellCodeName);
                if (maybe != null && maybe is Image && (System.Windows.Visibility.Visible == (((Image)maybe).Visibility)))
                {
                    ((Image)maybe).Visibility = Visibility.Hidden;
                    alertCount++;
                }
            }
            // Only the cell alerts are cleared in RowAlerts. The pip value alert fields of the row
            // content are not changed here.
            m_currentContent.RowAlerts.RemoveTriggeredAlerts();
            return alertCount;
        }

        /// <summary>
        /// Set alert for pip value as a whole
        /// </summary>
        /// <param name="isAlert">Alert flag</param>
        /// <param name="alertValue">Target alert value</param>
        /// <param name="blinkAlert">Flas that signals the alert is actviated</param>
        /// <returns></returns>
        public bool SetPipValueAlert(bool isAlert, double alertValue, bool? blinkAlert = null)
        {
            // A pip value alert is refused for a pair row that has no position. An empty row may
            // still hold one.
            if (isAlert && !string.IsNullOrEmpty(m_currentContent.Pair) && m_currentContent.IsFlatPosition)
                return false; // alerts only can be set for live tarding transaction D10007275

            // A new alert always starts without the triggered blink.
            if (isAlert)
            {
                blinkAlert = false;
            }

            object maybe = this.FindName("AlertPointValueIMG");
            if (maybe != null && maybe is Image)
            {
                bool isActiveAlert = (((Image)maybe).Visibility == Visibility.Visible);
                if (isAlert != isActiveAlert)
                {
                    ((Image)maybe).Visibility = isAlert ? Visibility.Visible : Visibility.Hidden;
                    // The menu is refreshed only after the image changes. GetPipValueAlert, which
                    // the menu uses for Add and Remove Alert, reads that image's visibility.
                    UpdateCentralContextMenu();

                }
                // The value is kept only while the alert is set. Clearing it drops the value to 0,
                // so RestoreAlerts skips it afterwards.
                m_currentContent.PointValueAlert = isAlert ? alertValue : 0;
                m_currentContent.IsPointValueAlertActive = isAlert;

                if (blinkAlert != null)
                {
                    maybe = this.FindName("AlertPointValueIMG_Blink");
                    if (maybe != null && maybe is Image)
                    {
                        bool isBlinkActive = (((Image)maybe).Visibility == Visibility.Visible);
                        if ((bool)blinkAlert != isBlinkActive)
                        {
                            ((Image)maybe).Visibility = (bool)blinkAlert ? Visibility.Visible : Visibility.Hidden;
                        }
                    }
                    // A blinking (triggered) alert is no longer active. Setting an alert forces
                    // blinking off, which marks it active again.
                    m_currentContent.IsPointValueAlertActive = !(bool)blinkAlert;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get current state and alert pip value for values as a whole
        /// </summary>
        /// <param name="alertValue">Alert value to return</param>
        /// <returns>Alert state</returns>
        public bool GetPipValueAlert(out double alertValue)
        {
            // The value is returned even when no alert is shown. The state comes from the image,
            // not from IsPointValueAlertActive.
            alertValue = m_currentContent.PointValueAlert;

            object maybe = this.FindName("AlertPointValueIMG");
            if (maybe == null || !(maybe is Image))
            {
                return false;
            }
            return (((Image)maybe).Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Restore alert state and display corresponding indicators
        /// </summary>
        public void RestoreAlerts()
        {
            foreach (int alert in m_currentContent.RowAlerts.AllAlerts())
            {
                // Plain alerts are shown first. Triggered ones then hide their static image and
                // show only the blink.
                SetAlert(alert, true, false);
            }

            foreach (int blinkAlert in m_currentContent.RowAlerts.AllBlinkAlerts())
            {
                SetAlert(blinkAlert, false, true);
            }

            if (m_currentContent.PointValueAlert > 0)
            {
                // An active alert shows its static image, and an inactive one shows only the
                // blink.
                SetPipValueAlert(m_currentContent.IsPointValueAlertActive, m_currentContent.PointValueAlert, !m_currentContent.IsPointValueAlertActive);
            }
        }

        /// <summary>
        /// Get state of the rule for the cell with specified code
        /// </summary>
        /// <param name="cellCode">Cell code</param>
        /// <returns>Rule flag</returns>
        private bool HasRule(int cellCode)
        {
            // Code 0 maps to the "Lost" prefix here.
            string cellCodeName = string.Format("{0}{1}IMG", cellCode > 0 ? "Profit" : "Lost", System.Math.Abs(cellCode));
            object maybe = this.FindName(cellCodeName); // Main cell marker control
            if (maybe == null || !(maybe is Image))
                return false;

            // A triggered rule has its marker hidden, so it does not count as a rule here.
            return ((Image)maybe).Visibility == Visibility.Visible;
        }

        // Hide all breakeven icons
        private void HideBreakeven()
        {
            for (int cellNum = 1; cellNum <= DMMRowContent.CELL_AMOUNT; cellNum++)
            {
                HideCellBreakeven(-cellNum);
                HideCellBreakeven(cellNum);
            }
        }

        // Create breakeven grid name for specified cell
        private string BreakevenGridName(int cellNum)
        {
            return string.Format("{0}{1}Breakeven", cellNum < 0 ? "Lost" : "Profit", System.Math.Abs(cellNum));
        }

        // Hide breakeven indicator for specified cell
        // cellCode - negative numbers for loss, positive ones for profit cells
        private void HideCellBreakeven(int cellCode)
        {
            Grid beGrid = FindName(BreakevenGridName(cellCode)) as Grid;
            if (beGrid != null)
            {
                HideBreakeven(ref beGrid);
            }
        }

        /// <summary>
        /// Smart show Breakeven function. Actual shape will depend on BE levels configuration
        /// </summary>
        /// <param name="BEPips">Breakeven level </param>
        /// <param name="extraBEPips">Extra BE level</param>
        private void ShowBreakeven(double BEPips, double extraBEPips = 0)
        {
            // Any earlier line or zone is hidden first, so only one breakeven drawing is shown.
            HideBreakeven();

            // Both values at zero mean no breakeven is set.
            if (0 == BEPips && 0 == extraBEPips) // not set
                return;

            // Only the start level is checked for visibility. The extra pips can reach past the
            // last cell.
            if (Math.Abs(CellCodeFromPips(BEPips)) > DMMRowContent.CELL_AMOUNT)
                return; // not visible

            if (0 == extraBEPips) // Breakeven Line
            {
                ShowBreakevenLine(BEPips);
            }
            else // Breakeven zone
            {
                ShowBreakevenZone(BEPips, BEPips + extraBEPips);
            }
        }

        /// <summary>
        /// Set breakeven line in appropriate cell as indicated by breakeven "BEPips"(pip from central line)
        /// </summary>
        /// <param name="bePips">Breakeven value pips</param>
        /// <returns>true if succeeded</returns>
        private bool ShowBreakevenLine(double bePips)
        {
            int cellNum = CellCodeFromPips(bePips);
            Grid beGrid = FindName(BreakevenGridName(cellNum)) as Grid;
            if (beGrid == null)
            {
                return false;
            }

            return SetBreakevenLine(ref beGrid, PipsToCellX(bePips));
        }

        /// <summary>
        /// Set breakeven zone as indicated by starting and ending breakeven points (in pips from la central line)
        /// </summary>
        /// <param name="beStartPips">Starting pips</param>
        /// <param name="beEndPips">ending pips</param>
        /// <returns>true if succeded</returns>
        private bool ShowBreakevenZone(double beStartPips, double beEndPips)
        {
            // Sorting the bounds lets a negative extra value draw a zone toward the loss side.
            double startPips = Math.Min(beStartPips, beEndPips);
            double endPips = Math.Max(beStartPips, beEndPips);

            // CellCodeFromPips never returns 0, so a zone that crosses the central line goes from
            // code -1 directly to code 1.
            int startingCell = CellCodeFromPips(startPips); // Starting cell normalized code - (-9..9) means entire range, zero means zone starts in profit cell
            int endingCell = CellCodeFromPips(endPips); // Ending cell normalize code - (-9..9) means entire range, zero means zone ens in the loss cell

            Grid beGrid = FindName(BreakevenGridName(startingCell)) as Grid;
            // Only the starting grid is checked. A grid that has not been laid out yet
            // (ActualHeight 0) makes the whole zone fail.
            if (beGrid == null || 0 == beGrid.ActualHeight)
            {
                return false;
            }

            bool retVal = true;
            if (startingCell == endingCell)
            {
                retVal = SetMiddleBreakevenZone(ref beGrid, PipsToCellX(startPips), PipsToCellX(endPips)); // BE zone within one cell
            }
            else
            {
                // On the loss side x is mirrored, so a right-aligned part still covers the stretch
                // toward the central line. Example with CellSize 10 and start -5: x is 18, and the
                // width is 34 - 18 = 16.
                retVal = SetRightBreakevenZone(ref beGrid, PipsToCellX(startPips)); // Starting at middle of the cell and goes till the end

                // The fill stops at the first grid that fails to take its style.
                for (int cellNum = startingCell + 1; retVal && cellNum <= endingCell; cellNum++) // Coloring full cells
                {
                    // Crossing from -1 to 1 passes through 0, which names no cell.
                    if (cellNum == 0) continue;// this means zone starts with the loss cell

                    beGrid = FindName(BreakevenGridName(cellNum)) as Grid;
                    if (beGrid != null)
                    {
                        if (cellNum < endingCell)
                        {
                            retVal = SetCellAsBreakevenZone(ref beGrid); // Full cell fill
                        }
                        else
                        {
                            retVal = SetLeftBreakevenZone(ref beGrid, PipsToCellX(endPips)); // ending somewhere in the middle of the cell
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Set breakeven bliking line in appropriate cell as indicated by breakeven "BEPips"(pip from central line)
        /// </summary>
        /// <param name="bePips">Breakeven value pips</param>
        /// <returns>true if succeeded</returns>
        private bool ShowBreakevenBlinkLine(double bePips)
        {
            HideBreakeven();

            // A zero level has no line to show.
            if (0 == bePips)
                return false; // should not be

            if (Math.Abs(CellCodeFromPips(bePips)) > DMMRowContent.CELL_AMOUNT)
                return false; // not visible

            int cellNum = CellCodeFromPips(bePips);
            Grid beGrid = FindName(BreakevenGridName(cellNum)) as Grid;
            if (beGrid == null)
            {
                return false;
            }
            return SetBreakevenBlinkLine(ref beGrid, PipsToCellX(bePips));
        }

        /// <summary>
        /// High breakeven indicator in specified grid
        /// </summary>
        /// <param name="beGrid">Grid where breakeven should be hidden</param>
        private void HideBreakeven(ref Grid beGrid)
        {
            beGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Set breakeven line at (<b>x</b>,0) in specified grid
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="x">Distance from left margin</param>
        /// <returns>true if succeeded</returns>
        private bool SetBreakevenLine(ref Grid beGrid, double x)
        {
            // A line is a grid 2 px wide, offset x from the cell's left edge.
            return UpdateBEGrid(ref beGrid, "BreakEven", System.Windows.HorizontalAlignment.Left, 2, new Thickness(x, 0, 0, 0));
        }

        /// <summary>
        /// Set breakeven blinkg line at (<b>x</b>,0) in specified grid
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="x">Distance from left margin</param>
        /// <returns>true if succeeded</returns>
        private bool SetBreakevenBlinkLine(ref Grid beGrid, double x)
        {
            return UpdateBEGrid(ref beGrid, "BreakEvenBlink", System.Windows.HorizontalAlignment.Left, 2, new Thickness(x, 0, 0, 0));
        }

        /// <summary>
        /// Set left breakeven zone for specified grid, breakeven color will sligthtly overlap the grid from the left up to <b>endX</b>
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="endX">Breakeven indicator width</param>
        /// <returns>true is succeeded</returns>
        private bool SetLeftBreakevenZone(ref Grid beGrid, double endX)
        {
            return UpdateBEGrid(ref beGrid, "LeftAlignedBE", System.Windows.HorizontalAlignment.Left, endX, new Thickness(0));
        }

        /// <summary>
        /// Set right breakeven zone for specified grid,  breakeven color will slightly overlap the grid from <b>startX</b> to the right edge of the enclosing cell border
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="startX">Horizontal starting position of the breakeven zone</param>
        /// <returns>True is succeeded</returns>
        private bool SetRightBreakevenZone(ref Grid beGrid, double startX)
        {
            // The zone runs from startX to the right edge: width CELL_WIDTH - startX.
            return UpdateBEGrid(ref beGrid, "RightAlignedBE", System.Windows.HorizontalAlignment.Right, CELL_WIDTH - startX, new Thickness(0));
        }

        /// <summary>
        /// Set in-cell breakeven zone where breakeven color overlaps grid area from <b>startX</b> to <b>endX</b> coordinats
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="startX">Starting X coordinate</param>
        /// <param name="endX">Ending X coordinate</param>
        /// <returns>true if succeeded</returns>
        private bool SetMiddleBreakevenZone(ref Grid beGrid, double startX, double endX)
        {
            // The zone runs from startX to endX within one cell.
            return UpdateBEGrid(ref beGrid, "WithindBE", System.Windows.HorizontalAlignment.Left, endX - startX, new Thickness(startX, 0, 0, 0));
        }

        /// <summary>
        /// Set breakeven indicator that overlaps the entire grid area slightly bleeding into the neibors.
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <returns>true is succeeded</returns>
        private bool SetCellAsBreakevenZone(ref Grid beGrid)
        {
            return UpdateBEGrid(ref beGrid, "WholeCellBE", System.Windows.HorizontalAlignment.Stretch, CELL_WIDTH, new Thickness(0));
        }

        /// <summary>
        /// Apply configurated breakeven styling to specified grid
        /// </summary>
        /// <param name="beGrid">Breakeven grid</param>
        /// <param name="styleName">Style name</param>
        /// <param name="alignment">Horzontal alignment</param>
        /// <param name="width">Width of the breakeven style</param>
        /// <param name="margin">Thickness determining the position inside thegrid</param>
        /// <returns>true if succeeded</returns>
        private bool UpdateBEGrid(ref Grid beGrid, string styleName, System.Windows.HorizontalAlignment alignment, double width, Thickness margin)
        {
            // The grid's first child must be a UserControl, which carries the style. If it is
            // missing, or the style resource is missing, the grid is hidden and false is returned.
            if (beGrid.Children.Count > 0 && beGrid.Children[0] is UserControl)
            {
                UserControl userControl = (beGrid.Children[0] as UserControl);

                // TryFindResource returns null for a missing key instead of throwing.
                object maybe = this.TryFindResource(styleName);
                if (maybe != null && maybe is Style)
                {
                    userControl.Style = (Style)maybe;
                    beGrid.HorizontalAlignment = alignment;
                    beGrid.Margin = margin;
                    beGrid.Width = width;
                    beGrid.Visibility = System.Windows.Visibility.Visible;
                    return true;
                }
            }
            HideBreakeven(ref beGrid);
            return false;
        }

        /// <summary>
        /// Show Trailing stop loss marker at specifited position, calling this method will hide stop loss marker if it was visible in another cell.
        /// Provided pips value will indicate actual cell since the cell is not known. However anyway the row should be update afterwards to
        /// reflect current data position.<br/>
        /// Use <B>Update</B> method to update the entire row.
        /// </summary>
        /// <param name="stopLoss">Stop loss position in pips from aligned data price</param>
        private void ShowTrailingSL(double stopLoss)
        {
            if (Math.Abs(CellCodeFromPips(stopLoss)) > DMMRowContent.CELL_AMOUNT)
                return; // not visible

            int cellNum = CellCodeFromPips(stopLoss);
            Grid trailingGrid = FindName(TrailingSLGridName(cellNum)) as Grid;
            if (trailingGrid != null)
            {
                if (trailingGrid.Visibility != System.Windows.Visibility.Visible)
                {
                    // Only the neighbour with the next lower code is hidden: 3 hides 2, 1 hides
                    // -1, and -2 hides -3. That neighbour is hidden only when this cell's marker
                    // becomes visible.
                    HideCellTrailingSL((1 == cellNum) ? -1 : cellNum - 1);
                    trailingGrid.Visibility = System.Windows.Visibility.Visible;
                }
                // The offset is updated on every call, so the marker also moves within its cell.
                trailingGrid.Margin = new Thickness(PipsToCellX(stopLoss), 0, 0, 0);
            }
        }

        // Create Stop Loss grid name
        // cellNum - negative numbers for loss, positive ones for profit cells
        private string TrailingSLGridName(int cellNum)
        {
            return string.Format("{0}{1}TrailingSL", cellNum < 0 ? "Lost" : "Profit", System.Math.Abs((cellNum)));
        }

        /// <summary>
        /// Hide all SL markers
        /// </summary>
        public void HideTrailingSL()
        {
            for (int cellNum = 1; cellNum <= DMMRowContent.CELL_AMOUNT; cellNum++)
            {
                HideCellTrailingSL(-cellNum);
                HideCellTrailingSL(cellNum);
            }
        }

        /// <summary>
        /// Hide SL marker for the cell with specifiid cell code
        /// </summary>
        /// <param name="cellCode">Cell code - negative number means Loss cell number, positive number - Profit</param>
        /// <returns>true if marker was displayed and got hides</returns>
        private bool HideCellTrailingSL(int cellCode)
        {
            Grid trailingGrid = FindName(TrailingSLGridName(cellCode)) as Grid;
            if (trailingGrid != null)
            {
                trailingGrid.Visibility = System.Windows.Visibility.Hidden;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get cell code from provided pips from the central line
        /// </summary>
        /// <param name="pips">Pips from the central margin - positive number for profit, negative for loss</param>
        /// <returns></returns>
        private int CellCodeFromPips(double pips)
        {
            // CellSize must be non-zero. The result is never 0: pips in [0, CellSize) give +1, and
            // negative pips give -1 or lower. Example with CellSize 10: 0 gives 1, 9.9 gives 1, 10
            // gives 2, -0.1 gives -1, and -10 gives -2.
            return ((int)Math.Floor(Math.Abs(pips) / m_currentContent.CellSize) + 1) * (pips >= 0 ? + 1 : -1);
        }


        /// <summary>
        /// Covert pips to the horizontal position in a cell
        /// </summary>
        /// <param name="pips">Pip value in pips from the central line</param>
        /// <returns>Horizontal position in coloured cell</returns>
        private double PipsToCellX(double pips)
        {
            double actualPips = Math.Abs(pips);
            // Only the part past the last whole cell counts. Example with CellSize 10: 27 becomes
            // 7, and an exact 20 becomes 0.
            if (actualPips >= m_currentContent.CellSize) // normalize - convert to the last uncomplited pips - cut the ending completed cells
            {
                actualPips %= m_currentContent.CellSize;
            }
            // Example with CellSize 10 and 27 pips: 34 * 7 / 10 = 23.8, then one pixel less gives
            // 22.8. On the loss side -27 gives 34 - 22.8 = 11.2.
            double x = CELL_WIDTH * actualPips / m_currentContent.CellSize;
            // Any position of 1 px or more shifts one pixel to the left.
            if (x >= 1) x--;
            if (x >= CELL_WIDTH-1) x--;
            // Compensate for the mirrored pips on "loss" side
            return pips >= 0 ? x : CELL_WIDTH - x;
        }

        /// <summary>
        /// reaqul cell code from the name of the cell
        /// </summary>
        /// <param name="name">Cell codename</param>
        /// <returns>Cell code</returns>
        private int GetCellCodeFromName(string name)
        {
            string num = null;
            bool isLoss = true;

            if (name.StartsWith("Lost"))
            {
                isLoss = true;
                num = name.Substring(4);
            }
            else if (name.StartsWith("Profit"))
            {
                isLoss = false;
                num = name.Substring(6);
            }
            else
            {
                return 0;
            }

            // The name is assumed to end with the three characters "PNL". A shorter remainder
            // makes Substring throw.
            num = num.Substring(0, num.Length - 3);// Erase "PNL" from the name
            int cellNum = 0;
            if (!Int32.TryParse(num, out cellNum))
            {
                return 0;
            }
            return !isLoss ? cellNum : -cellNum;
        }
    }
}
