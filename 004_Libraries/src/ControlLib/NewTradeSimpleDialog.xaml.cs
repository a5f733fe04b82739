/*
 * A WPF window that lets the user pick a symbol and a lot size, then open a market buy or sell.
 * The constructor fills the symbol list, creates m_symbol for the selected pair and seeds the lot
 * box from a static value shared by all instances. Changing the selection replaces m_symbol. Buy
 * and Sell call OpenTrade, which stores the result for NewTrade.
 */
using System;
using System.Windows;
using ClassLib.Trading;

namespace ControlLib
{
	public partial class NewTradeSimpleDialog : Window
	{
		/// <summary>
		/// Zero means not yet set, so the first dialog that has a symbol seeds it from
		/// NormalizeOrderLots(0.0).
		/// </summary>
		protected static double s_lotSize;

		protected CSymbol m_symbol;
		protected CTrade m_newTrade;
		public CTrade NewTrade
		{
			get { return m_newTrade; }
		}

		public NewTradeSimpleDialog( string pair = null)
		{
			InitializeComponent();
			// Becomes the requested pair when it is listed, otherwise the first symbol, or null
			// when the list is empty.
			pair = InitPairListbox( pair);
			m_symbol = pair == null ? null : new CSymbol( pair);
			if( 0.0 == s_lotSize && m_symbol != null)
			{	// Set default starting value
				s_lotSize = m_symbol.NormalizeOrderLots( 0.0);
			}
			lotsCB.Value = s_lotSize;
		}
		protected string InitPairListbox( string pair)
		{
			string result = null;
			string[] symbols = null;
			CSymbol.AllSymbolNames( ref symbols, true);
			symbolComboBox.Items.Clear();
			symbolComboBox.SelectedIndex = -1;
			for( int k = 0; k < symbols.Length; k++)
			{
				symbolComboBox.Items.Add( symbols[ k]);
				// Case-insensitive, so "eurusd" selects "EURUSD" while result keeps the caller's
				// spelling.
				if( pair != null && string.Compare( symbols[ k], pair, true) == 0)
				{
					symbolComboBox.SelectedIndex = k;
					result = pair;
				}
			}
			if( result == null && symbols.Length > 0)
			{
				symbolComboBox.SelectedIndex = 0;
				result = symbols[ 0];
			}
			System.Array.Resize( ref symbols, 0);
			return result;
		}
		private void titleBar_MouseLeftButtonDown( object sender, System.Windows.Input.MouseButtonEventArgs e)
		{	// drag whole by title bar
			DragMove();
		}
		private void SymbolComboBox_SelectionChanged( object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			string symbolName = symbolComboBox.SelectedItem as string;
			if( symbolName == null)
			{
				return;
			}
			// Reselecting the current symbol, ignoring case, keeps the existing CSymbol.
			if( m_symbol != null &&
				string.Compare( symbolName, m_symbol.Name, true) == 0)
			{
				return;
			}
			if( m_symbol != null)
			{
				m_symbol = null;
			}
			m_symbol = new CSymbol( symbolName);
		}
		private void OnBuyMarket( object sender, RoutedEventArgs e)
		{
			if( OpenTrade( CTrade.OP_BUY))
			{
				DialogResult = true;
				// Saved only after a successful open, so the next dialog starts with this lot
				// size.
				s_lotSize = lotsCB.Value;
				Close();
			}
		}
		private void OnSellMarket( object sender, RoutedEventArgs e)
		{
			if( OpenTrade( CTrade.OP_SELL))
			{
				DialogResult = true;
				s_lotSize = lotsCB.Value;
				Close();
			}
		}
		private void OnCancel( object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			s_lotSize = lotsCB.Value;
			Close();
		}
		/// <summary>
		/// Returns false when no symbol is set or when CTrade.OpenTrade throws, showing the message
		/// and leaving the dialog open.
		/// </summary>
		private bool OpenTrade( int type)
		{
			if( m_symbol == null)
			{
				return false;
			}
			double lotSize = lotsCB.Value;
			try
			{
				m_newTrade = CTrade.OpenTrade( m_symbol.Name, type, lotSize, 0.0, 0.0, 0);
			}
			catch( Exception e)
			{
				MessageBox.Show( e.Message, "Error", MessageBoxButton.OK);
				return false;
			}
			return true;
		}
	} // public partial class NewTradeSimpleDialog

} // namespace ControlLib
