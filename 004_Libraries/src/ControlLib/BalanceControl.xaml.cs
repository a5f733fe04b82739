/*
 * Displays account balance, profit, equity and used and free margin as formatted text, keeping the
 * last values in fields. Update chains UpdateBalance, UpdateProfit and SetMargin. It then
 * overwrites the equity text with the equity it was given.
 */
using System;
using System.Windows.Controls;

namespace ControlLib
{
    //! Control for the display of account balance, profit and margin
    public partial class BalanceControl : UserControl
    {
        protected double m_balance;
        protected double m_profit;
        protected double m_marginUsed;
        protected double m_marginAvaliable;
        protected string m_accountCurrency = "";

        //! Constructor
        public BalanceControl()
        {
            InitializeComponent();
            // Empties every text block so nothing shows before the first update.
            Clear();
        }

        //! Clear data and UI
        public void Clear()
        {
            m_profit = 0;
            m_balance = 0;
            m_marginUsed = 0;
            m_marginAvaliable = 0;
            m_accountCurrency = string.Empty;
            BalanceTB.Text = string.Empty;
            AccCurrencyTB.Text = string.Empty;
            ProfitTB.Text = string.Empty;
            EquityTB.Text = string.Empty;
            marginUsedTB.Text = string.Empty;
            marginAvilTB.Text = string.Empty;
        }

        //! Update UI
        public void Update(string accCurrency, double balance, double equity, double margine, double freeMargine, double profit)
        {
            UpdateBalance(balance, accCurrency);
            UpdateProfit(profit);
            SetMargin(margine, freeMargine);
            // Runs last so the supplied equity replaces the balance-plus-profit value written by
            // UpdateProfit.
            EquityTB.Text = equity.ToString("# ##0.00");
        }

        //! Update balance
        public void UpdateBalance(double balance, string accCurrency)
        {
            // A zero or negative balance is ignored, leaving the previous balance, currency and
            // texts in place.
            if (balance <= 0)
                return;
            // Truncates to cents rather than rounding: 1234.567 becomes 123456.7, is floored to
            // 123456, and is stored as 1234.56.
            m_balance = Math.Floor(balance * 100) * 0.01;
            m_accountCurrency = accCurrency;
            BalanceTB.Text = m_balance.ToString("# ##0.00");
            AccCurrencyTB.Text = m_accountCurrency;
            // Resets profit to zero, so equity shows the balance alone until UpdateProfit is
            // called again.
            UpdateProfit(0);
        }

        //! Update profit
        public void UpdateProfit(double profit)
        {
            m_profit = profit;
            ProfitTB.Text = m_profit.ToString("# ##0.00");
            // Equity is derived from the stored balance, which stays 0 until a positive balance
            // has been set.
            EquityTB.Text = (m_balance + m_profit).ToString("# ##0.00");
        }

        //! Update margin
        public void SetMargin(double used, double avaliable)
        {
            m_marginUsed = used;
            m_marginAvaliable = avaliable;
            marginUsedTB.Text = m_marginUsed.ToString("# ##0.00");
            marginAvilTB.Text = m_marginAvaliable.ToString("# ##0.00");
        }
    }
}
