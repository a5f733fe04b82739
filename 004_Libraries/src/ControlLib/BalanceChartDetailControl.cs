/*
 * Shows the detail values for one balance chart point through a templated control. The static
 * constructor ties the control to its default style. OnApplyTemplate then looks up the named
 * template parts and stores them in fields. Update writes a date and three values into those
 * fields, switching labels and number formats between absolute and percentage mode. Update has a
 * visible effect only after a template supplying those parts has been applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ControlLib
{
    //! Control for the detailed values of a balance chart point
    [TemplatePart(Name = c_closeAllRowPart, Type = typeof(RowDefinition))]
    [TemplatePart(Name = c_datetimeTBLPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_balanceLblPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_balanceTBLPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_equityLblPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_equityTBLPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_closeAllLblPart, Type = typeof(TextBlock))]
    [TemplatePart(Name = c_closeAllTBLPart, Type = typeof(TextBlock))]
    public class BalanceChartDetailControl : Control
    {
        // Template part names
        private const string c_closeAllRowPart = "PART_closeAllRow";
        private const string c_datetimeTBLPart = "PART_datetimeTB";
        private const string c_balanceLblPart = "PART_balanceLbl";
        private const string c_balanceTBLPart = "PART_balanceTB";
        private const string c_equityLblPart = "PART_equityLbl";
        private const string c_equityTBLPart = "PART_equityTB";
        private const string c_closeAllLblPart = "PART_closeAllLbl";
        private const string c_closeAllTBLPart = "PART_closeAllTB";

        // Template parts
        protected RowDefinition m_closeAllRow;
        protected TextBlock m_dateTimeTB;
        protected TextBlock m_balanceLabel;
        protected TextBlock m_balanceTB;
        protected TextBlock m_equityLabel;
        protected TextBlock m_equityTB;
        protected TextBlock m_closeAllLabel;
        protected TextBlock m_closeAllTB;
        #region Constructor
        //! Static constructor
        static BalanceChartDetailControl()
        {
            // Makes the theme style keyed to this type supply the control's template, which is
            // where the named parts below come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BalanceChartDetailControl), new FrameworkPropertyMetadata(typeof(BalanceChartDetailControl)));
        }

        //! Default constructor
        public BalanceChartDetailControl()
        {
        }
        #endregion Constructor
        #region UI
        //! Update data
        public void Update(DateTime dt, double balance, double equity, double closeAllPercent, bool isPercentage)
        {
            // Each part is checked for null because Update may run before OnApplyTemplate, or with
            // a template lacking that part; such parts are skipped. A MaxHeight of 0 collapses the
            // close-all row in absolute mode.
            if (m_closeAllRow != null)
                m_closeAllRow.MaxHeight = isPercentage == true ? 32 : 0;
            if (m_dateTimeTB != null)
                m_dateTimeTB.Text = dt.ToString("MM.dd.yyyy HH:mm");
            if (m_balanceLabel != null)
                m_balanceLabel.Text = isPercentage == true ? "Rel Balance" : "Balance ";
            if (m_balanceTB != null)
                m_balanceTB.Text = isPercentage == true ? (0.01 * balance).ToString("0.0000 %") : balance.ToString("# ##0.00");
            if (m_equityLabel != null)
                m_equityLabel.Text = isPercentage == true ? "Floating P/L" : "Equity";
            if (m_equityTB != null)
                m_equityTB.Text = isPercentage == true ? (0.01 * equity).ToString("0.0000 %") : equity.ToString("# ##0.00");
            if (m_closeAllLabel != null)
                m_closeAllLabel.Text = isPercentage == true ? "Equity" : string.Empty;
            if (m_closeAllTB != null)
                m_closeAllTB.Text = isPercentage == true ? (0.01 * closeAllPercent).ToString("0.0000 %") : string.Empty;
        }

        //! Attach to visual tree after applying template
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Parts are looked up again on every template application, so the fields refer to the
            // elements of the template currently applied.
            AttachToVisualTree();
        }

        //! Attach to visual tree
        private void AttachToVisualTree()
        {
            // Each name must match a named element in the template; a part that is missing or of
            // another type leaves its field null.
            m_closeAllRow = GetTemplateChild(c_closeAllRowPart) as RowDefinition;
            m_dateTimeTB = GetTemplateChild(c_datetimeTBLPart) as TextBlock;
            m_balanceLabel = GetTemplateChild(c_balanceLblPart) as TextBlock;
            m_balanceTB = GetTemplateChild(c_balanceTBLPart) as TextBlock;
            m_equityLabel = GetTemplateChild(c_equityLblPart) as TextBlock;
            m_equityTB = GetTemplateChild(c_equityTBLPart) as TextBlock;
            m_closeAllLabel = GetTemplateChild(c_closeAllLblPart) as TextBlock;
            m_closeAllTB = GetTemplateChild(c_closeAllTBLPart) as TextBlock;
        }
        #endregion UI
    }
}
