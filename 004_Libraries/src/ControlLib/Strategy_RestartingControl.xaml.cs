using ClassLib.Trading;
using System;
using System.Windows.Controls;

namespace ControlLib
{
    /// <summary>
    /// Restarting tab of the strategy dialog: how many times a row restarts after a win and after a loss,
    /// in which direction, and whether a Close All counts as a close that restarts.
    /// </summary>
    public partial class Strategy_RestartingControl : UserControl
    {
        #region Members

        // values at Init (or when IsChanged was reset), to tell whether the user changed anything
        protected int m_initRestartAfterWin = 0;
        protected int m_initRestartAfterLoss = 0;
        protected bool m_initRestartAfterCloseAll = false;
        /// <summary>
        /// When true, IsChanged reports a change whatever the controls hold, until it is set to
        /// false.
        /// </summary>
        protected bool m_isChanged = false;

        #endregion

        #region Properties

        public bool IsChanged
        {
            get
            {
                // The comparison uses signed restart values, so flipping the direction counts only
                // when times is nonzero. With 0 times, both directions give 0.
                return m_isChanged
                    || m_initRestartAfterWin != GetRestart(WinTimesNum, WinSameDirRB)
                    || m_initRestartAfterLoss != GetRestart(LossTimesNum, LossSameDirRB)
                    || m_initRestartAfterCloseAll != RestartAfterCloseAllCB.IsChecked.Value;
            }
            set
            {
                m_isChanged = value;
                // Resetting re-snapshots the current control values as the new baseline.
                if (!value)
                    StoreInitValues();
            }
        }

        #endregion

        #region Constructor

        public Strategy_RestartingControl()
        {
            InitializeComponent();

            InitTimesNum(WinTimesNum);
            InitTimesNum(LossTimesNum);
        }

        #endregion

        #region Methods

        public void Init(DMMStrategy strategy)
        {
            SetRestart(WinTimesNum, WinSameDirRB, WinOppositeDirRB, strategy.RestartAfterWin);
            SetRestart(LossTimesNum, LossSameDirRB, LossOppositeDirRB, strategy.RestartAfterLoss);
            RestartAfterCloseAllCB.IsChecked = strategy.IsRestartAfterCLoseAll;

            // Comes after the controls are filled, so the snapshot holds the strategy's values.
            IsChanged = false;
        }

        // Writes the edited values into the strategy
        public void Get(DMMStrategy strategy)
        {
            strategy.RestartAfterWin = GetRestart(WinTimesNum, WinSameDirRB);
            strategy.RestartAfterLoss = GetRestart(LossTimesNum, LossSameDirRB);
            strategy.IsRestartAfterCLoseAll = RestartAfterCloseAllCB.IsChecked.Value;
        }

        protected void StoreInitValues()
        {
            m_initRestartAfterWin = GetRestart(WinTimesNum, WinSameDirRB);
            m_initRestartAfterLoss = GetRestart(LossTimesNum, LossSameDirRB);
            m_initRestartAfterCloseAll = RestartAfterCloseAllCB.IsChecked.Value;
        }

        protected static void InitTimesNum(NumericUpDown timesNum)
        {
            timesNum.MinValue = 0;
            timesNum.DecimalPlaces = 0;
            timesNum.MinorDelta = 1;
        }

        // restart value: 0 = no restart; +n = n times in the same direction; -n = n times in the opposite direction
        protected static void SetRestart(NumericUpDown timesNum, RadioButton sameDirRB, RadioButton oppositeDirRB, int restart)
        {
            // restart = -3 shows 3 with opposite direction checked. 0 shows 0 with the same
            // direction checked.
            timesNum.Value = Math.Abs(restart);
            sameDirRB.IsChecked = (restart >= 0);
            oppositeDirRB.IsChecked = (restart < 0);
        }

        protected static int GetRestart(NumericUpDown timesNum, RadioButton sameDirRB)
        {
            int times = Math.Abs((int)Math.Round(timesNum.Value, MidpointRounding.AwayFromZero)); // as the box shows it
            // Reverses SetRestart. 3 times with opposite direction gives -3.
            return sameDirRB.IsChecked.Value ? times : -times;
        }

        #endregion
    }
}
