using System.Windows;
using System.ComponentModel;

namespace ControlLib
{
    //! Window for the display of balance statistics
    public partial class BalanceChartWindow : Window
    {
        //! Get the chart control
        public BalanceChart ChartControl { get { return chartControl; } }

        //! Constructor
        public BalanceChartWindow()
        {
            InitializeComponent();
            chartControl.SetParent(this);
            Topmost = false;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // In case of Cancel window remains visible
            if (IsVisible)
            {
                // Cancelling and hiding keeps this instance and its chart alive so it can be shown
                // again; a close while already hidden goes through.
                e.Cancel = true;
                // Just hide the form
                Hide();
            }
            // Otherwise window will be closed
            base.OnClosing(e);
        }
    }
}
