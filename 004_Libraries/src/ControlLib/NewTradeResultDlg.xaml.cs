/*
 * Shows a created trade's success message; OK returns the do-not-show checkbox state as
 * DialogResult.
 */
using System.Windows;


namespace ControlLib
{
	public partial class NewTradeResultDlg : Window
	{
		public NewTradeResultDlg(string trade)
		{
			InitializeComponent();
			messageTB.Text = string.Format("{0} created successfully", trade);
		}

		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			DialogResult = notShowCB.IsChecked.Value;
			this.Close();
		}
	}
}
