using System.Windows;

namespace ControlLib
{
	/// <summary>
	/// Asks to confirm a new order: OK (DialogResult true) or Cancel (false), with a
	/// "do not ask again" check box that counts only when the order is confirmed.
	/// </summary>
	public partial class NewTradeConfirmDlg : Window
	{
		private bool m_disableConfirmation;

		public bool DisableConfrmation
		{
			get { return m_disableConfirmation; }
		}

		public NewTradeConfirmDlg(string message)
		{
			InitializeComponent();
			messageTB.Text = message;
		}

		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			m_disableConfirmation = notAskCB.IsChecked.Value;
			DialogResult = true;
			this.Close();
		}
	}
}
