/*
 * Edits a rule strategy through a grid of cells, negative on one side and positive on the other,
 * each holding a stack of up to seven icon slots. InitStrategy loads a strategy and draws its
 * rules as icons. After that, each cell click either places the selected rule type as the cell's
 * next icon and adds a matching rule, or, when no type is selected, hides the cell's top icon and
 * removes that cell's last rule. The strategy is changed only after the matching icon change
 * succeeds. IsStrategyChanged records whether edits happened since the last load.
 */
using ClassLib.Trading;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using ClassLib.Core;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for Strategy_RowControl.xaml
    /// </summary>
    public partial class Strategy_RowControl : UserControl
    {
        #region Variable declaration
        /// <summary>
        /// Cells per side. Image cells are indexed 0 to 8, so cell index k maps to cell code k+1 on
        /// the positive side and -(k+1) on the negative side.
        /// </summary>
        public const int CELLS_AMOUNT = 9;
        /// <summary>
        /// Icon slots stacked in each cell. This caps the icons per cell, and so the rules added by
        /// clicks, at seven.
        /// </summary>
        public const int ROWS_AMOUNT = 7;
        /// <summary>
        /// The strategy being edited, which stays null until InitStrategy runs.
        /// </summary>
        public DMMStrategy Strategy { get; set; }
        /// <summary>
        /// Rule type placed by the next cell click; None switches clicks to removing icons.
        /// </summary>
        protected ENUM_RULE_TYPE m_selectedIconType;
        protected bool m_isStrategyChanged;

        public ENUM_RULE_TYPE SelectedIconType
        {
            set { m_selectedIconType = value; }
        }

        /// <summary>
        /// Set by clearing or by any click that reaches the end of OnCellClick, reset by
        /// InitStrategy, and writable by callers.
        /// </summary>
        public bool IsStrategyChanged
        {
            get { return m_isStrategyChanged; }
            set { m_isStrategyChanged = value; }
        }
        #endregion

        #region Initialization
        public Strategy_RowControl()
        {
            InitializeComponent();
            // Labels take their cell size from DMMRowContent.CELL_PIP_SIZE here, not from any
            // strategy's CellSizePips.
            InitializeLabels(DMMRowContent.CELL_PIP_SIZE);

            Strategy = null;
            m_selectedIconType = ENUM_RULE_TYPE.None;
            m_isStrategyChanged = false;
        }

        ~Strategy_RowControl()
        {
            // Clears the rules of whatever strategy this control holds when it is finalized.
            if (Strategy != null)
            {
                Strategy.ClearRules();
            }
            Strategy = null;
        }

        public void InitStrategy(DMMStrategy strategy)
        {
            // Edits go to a new DMMStrategy built from the argument, or an empty one when the
            // argument is null, rather than to the passed instance.
            Strategy = (strategy == null) ? new DMMStrategy() : new DMMStrategy(strategy);

            m_isStrategyChanged = false;

            // Clearing the form and showing icons.
            RemoveAllIcons();
            // Icons are hidden first so that ShowIcon finds free slots starting again at row 0.
            ShowStrategyIcons();
        }
        #endregion

        #region UI Event Handling
        public void InitializeLabels(int cellPips)
        {
            string strName = null;
            object labelObject;

            // i runs from 1 to 8; with cellPips 10, Label_P_3 shows "30" and Label_N_3 shows
            // "-30". Names with no matching Label are skipped.
            for (int i = 1; i < Strategy_RowControl.CELLS_AMOUNT; i = i + 1)
            {
                // Initializing positive labels.
                strName = String.Format("Label_P_{0}", i);
                labelObject = RootStackPanel.FindName(strName);
                if (labelObject != null && labelObject is Label)
                {
                    (labelObject as Label).Content = (i * cellPips).ToString();
                }

                // Initializing negative labels.
                strName = String.Format("Label_N_{0}", i);
                labelObject = RootStackPanel.FindName(strName);
                if (labelObject != null && labelObject is Label)
                {
                    (labelObject as Label).Content = (-i * cellPips).ToString();
                }
            }
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rules and icons are cleared together so that the grid keeps matching the strategy.
            Strategy.ClearRules();
            RemoveAllIcons();

            m_isStrategyChanged = true;
        }

        private void OnCellClick(object sender, MouseButtonEventArgs e)
        {
            if ((sender is Border) == false) { return; }

            string strName = (sender as Border).Name;
            int cellCode = 0;

            if (strName.StartsWith("Cell_N_"))
            {
                // Turns the Border name's suffix into a negative code, e.g. "Cell_N_0" gives -1
                // and "Cell_N_8" gives -9. Code 0 is never produced, so the sign always tells the
                // side. Int32.Parse throws if the suffix is not an integer.
                cellCode = -Int32.Parse(strName.Substring("Cell_N_".Length)) - 1;
            }
            else if (strName.StartsWith("Cell_P_"))
            {
                // For example, "Cell_P_2" gives code 3.
                cellCode = Int32.Parse(strName.Substring("Cell_P_".Length)) + 1;
            }
            else
            {
                return;
            }

            // Place new rules.
            if (m_selectedIconType != ENUM_RULE_TYPE.None)
            {
                double trailingDistance = 0.0;

                // Trailing rules need user input.
                if (ENUM_RULE_TYPE.TrailingStart == m_selectedIconType)
                {
                    // An early return here leaves the change flag as it was.
                    if (false == IsPlacingTrailingAllowed(cellCode))
                    {
                        return;
                    }

                    // Show the trailing dialog.
                    var dialog = new Strategy_TrailingDistanceDialog(Math.Max(1, Strategy.CellSizePips * (cellCode - 1)));
                    Window owner = Window.GetWindow(this);
                    dialog.Owner = owner;
                    System.Windows.Point clickPos = e.GetPosition(owner);
                    // Places the dialog 12 units right of and 8 below the click point, measured
                    // from the owner window's position.
                    dialog.Left = owner.Left + clickPos.X + 12.0;
                    dialog.Top = owner.Top + clickPos.Y + 8.0;
                    var dialogRes = dialog.ShowDialog();

                    // Cancel the process.
                    if (!dialogRes.HasValue || !dialogRes.Value) { return; }

                    // Confirm the process.
                    trailingDistance = dialog.TrailingDistance;
                }

                // The rule is added only if the cell had a free slot. When all seven slots are
                // visible, nothing is added, but the flag is still set below.
                if (ShowIcon(m_selectedIconType, cellCode)) {
                    Strategy.AddRule(m_selectedIconType, cellCode, trailingDistance);
                }
            }
            // Remove the last rule placed on this cell.
            else
            {
                // A rule is removed only when an icon was actually hidden, so clicking an empty
                // cell leaves the strategy untouched.
                if (RemoveLastIcon(cellCode))
                {
                    Strategy.RemoveLastRule(cellCode);
                }
            }

            m_isStrategyChanged = true;
        }
        #endregion

        #region Logic Functions
        /// <summary>
        /// A trailing start may go only on a positive cell, and only one may exist per strategy.
        /// </summary>
        protected bool IsPlacingTrailingAllowed(int cellCode)
        {
            // Makes sense place trailing only on positive cell.
            if (cellCode < 0) { return false; }

            foreach (CRule aRule in Strategy.ListRules)
            {
                if (ENUM_RULE_TYPE.TrailingStart == aRule.Type)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Program Feature functions
        protected void RemoveAllIcons()
        {
            Image theImage = null;

            // Visits every slot on both sides and nulls the Source as well as hiding the image.
            for (int row = 0; row < Strategy_RowControl.ROWS_AMOUNT; row = row + 1)
            {
                for (int cell = 0; cell < Strategy_RowControl.CELLS_AMOUNT; cell = cell + 1)
                {
                    // Removing at Negative cells.
                    theImage = FindImage(false, row, cell);
                    if (theImage != null && theImage.Visibility != Visibility.Hidden)
                    {
                        theImage.Source = null;
                        theImage.Visibility = Visibility.Hidden;
                    }

                    // Removing at Positive cells.
                    theImage = FindImage(true, row, cell);
                    if (theImage != null && theImage.Visibility != Visibility.Hidden)
                    {
                        theImage.Source = null;
                        theImage.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        protected bool RemoveLastIcon(int cellCode)
        {
            bool isPositive = (cellCode > 0);
            int cell = Math.Abs(cellCode) - 1;

            // Scans from the top row down. Because ShowIcon fills the lowest free row, this
            // removes the most recently shown icon.
            for (int row = Strategy_RowControl.ROWS_AMOUNT - 1; row >= 0; row = row - 1)
            {
                Image theImage = FindImage(isPositive, row, cell);
                if (theImage != null && Visibility.Hidden != theImage.Visibility)
                {
                    // Found something.
                    theImage.Source = null;
                    theImage.Visibility = Visibility.Hidden;
                    return true;
                }
            }
            return false;
        }

        protected bool ShowStrategyIcons()
        {
            bool isSuccess = true;

            foreach (CRule aRule in Strategy.ListRules)
            {
                if (false == ShowIcon(aRule.Type, aRule.CellCode)) { isSuccess = false; }
            }

            return isSuccess;
        }

        protected bool ShowIcon(ENUM_RULE_TYPE type, int cellCode)
        {
            bool isPositive = (cellCode > 0);

            for (int row = 0; row < Strategy_RowControl.ROWS_AMOUNT; row = row + 1)
            {
                // Fills the first hidden slot from row 0 upward; with rows 0 and 1 visible, the
                // new icon goes into row 2.
                Image theImage = FindImage(isPositive, row, Math.Abs(cellCode) - 1);
                if (theImage != null && Visibility.Hidden == theImage.Visibility)
                {
                    // Found something.
                    theImage.Source = GetImageSource(type);
                    theImage.Visibility = Visibility.Visible;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds names such as IMG_2_P_4. It returns null when no element has that name or the
        /// element is not an Image, and callers then skip the slot.
        /// </summary>
        protected Image FindImage(bool isPositiveCell, int row, int cell)
        {
            // Get the image object inside.
            string strImageName = String.Format("IMG_{0}_{1}_{2}",
                row,
                (isPositiveCell ? "P" : "N"),
                cell);

            object objImage = RootStackPanel.FindName(strImageName);
            if (objImage == null || (objImage is Image) == false)
            {
                return null;
            }

            return objImage as Image;
        }

        protected DrawingImage GetImageSource(ENUM_RULE_TYPE type)
        {
            // Maps a rule type to a drawing from this control's resources. None and any unlisted
            // type give null, as does an entry that is not a DrawingImage.
            switch (type)
            {
                case ENUM_RULE_TYPE.Close:
                    return Resources["DMClose"] as DrawingImage;
                case ENUM_RULE_TYPE.Double:
                    return Resources["DMIncrease"] as DrawingImage;
                case ENUM_RULE_TYPE.Half:
                    return Resources["DMHalf"] as DrawingImage;
                case ENUM_RULE_TYPE.Equal:
                    return Resources["DMEqual"] as DrawingImage;
                case ENUM_RULE_TYPE.Reverse:
                    return Resources["DMRetry"] as DrawingImage;
                case ENUM_RULE_TYPE.Reverse2x:
                    return Resources["DMRetry2x"] as DrawingImage;
                case ENUM_RULE_TYPE.ReverseHalf:
                    return Resources["DMRetryHalf"] as DrawingImage;
                case ENUM_RULE_TYPE._3x:
                    return Resources["DMIncreaseThree"] as DrawingImage;
                case ENUM_RULE_TYPE._4x:
                    return Resources["DMIncreaseFour"] as DrawingImage;
                case ENUM_RULE_TYPE.TrailingStart:
                    return Resources["DMTrailingStop"] as DrawingImage;
                default:
                    return null;
            }
        }
        #endregion
    }
}
