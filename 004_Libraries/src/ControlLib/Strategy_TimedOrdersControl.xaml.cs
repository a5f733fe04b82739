/*
 * Edits a strategy's list of timed orders, with an optional automatic trade time and an optional
 * automatic close time. Init fills the date and time pickers and their check boxes, and copies the
 * given orders, or builds one order per given symbol with the minimum lot as its volume. It then
 * fills the instrument combo box with symbols that have no order yet and lays the orders out as
 * child controls across two stack panels. Each child control holds its own edited order, so
 * GetTimedOrders copies those back into m_listTimedOrders before any add, remove or read. The list
 * and the panels' children must stay in the same order for that copy to reach the right entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using ClassLib.Core;
using ClassLib.Trading;
using ClassLib.MT4Bridge;

namespace ControlLib
{
	/// <summary>
	/// Interaction logic for Strategy_TimedOrdersControl.xaml
	/// </summary>
	public partial class Strategy_TimedOrdersControl : UserControl
	{
		/// <summary>
		/// Combo box item that shows the symbol with '/' in place of '_' but keeps the raw symbol
		/// for AddInstrument.
		/// </summary>
		private class InstrumentItem
		{
			public string instrument { get; set; }

			public InstrumentItem()
			{
				instrument = null;
			}

			public InstrumentItem( string instr )
			{
				instrument = instr;
			}

			public override string ToString()
			{   
				// For example "EUR_USD" is shown as "EUR/USD".
				return instrument.Replace('_','/');
			}
		}

		/// <summary>
		/// Master order list, null until Init. Its order matches the left panel's children followed
		/// by the right panel's children.
		/// </summary>
		List<STimedOrder>	m_listTimedOrders = null;
		/// <summary>
		/// Private copy of the symbols passed to Init, reused each time the combo box is rebuilt.
		/// </summary>
		string[]			m_arrAvailableSymbols = null;

		public STimedOrder[] ArrTimedOrders
		{
			get
			{
				// Pulls edits from the child controls first, so the array reflects what is on
				// screen. Returns null before Init.
				GetTimedOrders();
				return (m_listTimedOrders != null) ? m_listTimedOrders.ToArray() : null;
			}
		}

		public DateTime AutoTradeTime
		{
			// DateTime.MinValue means auto trading is disabled, whatever the pickers show.
			get { return enableAutoTrading.IsChecked.Value ? m_autoTradeTime : DateTime.MinValue; }
		}

		public DateTime SelectedAutoTradeTime
		{
			get { return m_autoTradeTime; }
		}

		public DateTime AutoCloseTime
		{
			get { return enableAutoClosing.IsChecked.Value ? m_autoCloseTime : DateTime.MinValue; }
		}

		public DateTime SelectedAutoCloseTime
		{
			get { return m_autoCloseTime; }
		}

		public bool TimedOrdersEnable
		{
			get { return enableAutoTrading.IsChecked.Value; }
		}

		public bool AutoRecording
		{
			get { return autoRecordingCB.IsChecked.Value; }
		}

		/// <summary>
		/// Combines the date picker's date with the time picker's time. If no date is selected, the
		/// default DateTime date (year 1) is used.
		/// </summary>
		private DateTime m_autoTradeTime
		{
			get
			{
				DateTime dTime = autoDatePicker.SelectedDate.GetValueOrDefault().Date;
				return dTime.Add(autoTimePicker.SelectedTime);
			}
		}

		private DateTime m_autoCloseTime
		{
			get
			{
				DateTime dTime = autoCloseDatePicker.SelectedDate.GetValueOrDefault().Date;
				return dTime.Add(autoCloseTimePicker.SelectedTime);
			}
		}

		public Strategy_TimedOrdersControl()
		{
			InitializeComponent();
		}

		public void Init( STimedOrder[] arrTimedOrders, DateTime autoTradeTime, DateTime autoCloseTime, string[] arrDMMSymbols, string[] arrAvailableSymbols, bool autoRecording = true )
		{
			autoRecordingCB.IsChecked = autoRecording;

			// A missing or past trade time resets the pickers to today at the current whole hour
			// and turns auto trading off; at 14:37 they show today at 14:00.
			if ( (DateTime.MinValue == autoTradeTime) || (autoTradeTime <= DateTime.Now) )
			{
				autoDatePicker.SelectedDate = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day );
				autoTimePicker.SelectedTime = new TimeSpan( DateTime.Now.Hour, 0, 0 );
				enableAutoTrading.IsChecked = false;
			}
			else
			{
				autoDatePicker.SelectedDate = new DateTime( autoTradeTime.Year, autoTradeTime.Month, autoTradeTime.Day );
				autoTimePicker.SelectedTime = new TimeSpan( autoTradeTime.Hour, autoTradeTime.Minute, autoTradeTime.Second );
				enableAutoTrading.IsChecked = true;
			}

			// A close time is kept only if it lies more than 60 seconds ahead. Otherwise the
			// pickers show today at midnight and auto closing is off.
			if ( (DateTime.MinValue == autoCloseTime) || (autoCloseTime <= DateTime.Now.AddSeconds(60)) )
			{
				autoCloseDatePicker.SelectedDate = new DateTime( DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day );
				autoCloseTimePicker.SelectedTime = new TimeSpan( 0, 0, 0 );
				enableAutoClosing.IsChecked = false;
			}
			else
			{
				autoCloseDatePicker.SelectedDate = new DateTime( autoCloseTime.Year, autoCloseTime.Month, autoCloseTime.Day );
				autoCloseTimePicker.SelectedTime = new TimeSpan( autoCloseTime.Hour, autoCloseTime.Minute, autoCloseTime.Second );
				enableAutoClosing.IsChecked = true;
			}

			m_listTimedOrders = (arrTimedOrders == null) ? new List<STimedOrder>() : new List<STimedOrder>( arrTimedOrders );
			// Default orders are built only when none were given. If MarketInfo throws, the order
			// keeps whatever volume the STimedOrder constructor set.
			if ( (m_listTimedOrders.Count == 0) && (arrDMMSymbols != null) && (arrDMMSymbols.Length > 0) )
			{
				foreach ( string dmmSymbol in arrDMMSymbols )
				{
					STimedOrder sTimedOrder = new STimedOrder( dmmSymbol );
					try
					{
						sTimedOrder.Volume = MQLFunctions.MarketInfo( dmmSymbol, MQLFunctions.MODE_MINLOT ); // Min volume for {dmmSymbol} instrument lot
					}
					catch ( Exception )
					{
					}

					m_listTimedOrders.Add( sTimedOrder );
				}
			}

			if ( arrAvailableSymbols != null )
			{
				m_arrAvailableSymbols = new string[ arrAvailableSymbols.Length ];
				arrAvailableSymbols.CopyTo( m_arrAvailableSymbols, 0 );
				// Must follow the assignment of m_listTimedOrders, which the combo filter reads. A
				// null symbol array leaves the combo box untouched.
				InitInstrumentsCombobox( m_arrAvailableSymbols );
			}

			CreateOrderControls(m_listTimedOrders);
		}

		protected void InitInstrumentsCombobox( string[] arrAvailableSymbols )
		{
			int nSymbols = (arrAvailableSymbols == null) ? 0 : arrAvailableSymbols.Length;
			// Remembers the previous selection position; with no selection (-1) it falls back to
			// the first item.
			int nLastSelectedInstrumentIndex = Math.Max( 0, instrumentsCB.SelectedIndex );
			instrumentsCB.Items.Clear();

			for ( int i = 0; i < nSymbols; ++i )
			{
				string instrName = arrAvailableSymbols[i];
				// Leaves out symbols that already have an order, compared case-insensitively.
				if ( IndexOf(instrName, m_listTimedOrders.ToArray()) < 0 )
				{
					instrumentsCB.Items.Add( new InstrumentItem(instrName) );
				}
			}
			if ( instrumentsCB.Items.Count > 0 )
			{
				instrumentsCB.SelectedIndex = nLastSelectedInstrumentIndex;
			}
		}

		protected void CreateOrderControls( List<STimedOrder> listTimedOrders )
		{
			int nTimedOrders = m_listTimedOrders.Count;
			// The first half, rounded up, goes to the left panel: 5 orders put 3 on the left and 2
			// on the right. GetTimedOrders relies on this split.
			int nVisibleOrders = ((nTimedOrders % 2 == 0) ? nTimedOrders / 2 : (nTimedOrders + 1) / 2);

			// Fresh child controls replace the old ones, so callers first pull edits with
			// GetTimedOrders, or those edits are lost.
			leftStackPanel.Children.Clear();
			for ( int i = 0; i < nVisibleOrders; ++i )
			{
				Strategy_PairDirVolumeControl ctrlPairDirVolume = new Strategy_PairDirVolumeControl( m_listTimedOrders[i] );
				ctrlPairDirVolume.OnRemoveSymbol += OrderControl_OnRemoveInstrument;
				leftStackPanel.Children.Add( ctrlPairDirVolume );
			}
			rightStackPanel.Children.Clear();
			for ( int i = nVisibleOrders; i < nTimedOrders; ++i )
			{
				Strategy_PairDirVolumeControl ctrlPairDirVolume = new Strategy_PairDirVolumeControl( m_listTimedOrders[i] );
				ctrlPairDirVolume.OnRemoveSymbol += OrderControl_OnRemoveInstrument;
				rightStackPanel.Children.Add( ctrlPairDirVolume );
			}
		}

		private void AddInstrument( string instrument )
		{
			// A symbol that already has an order is ignored.
			if ( IndexOf(instrument, m_listTimedOrders.ToArray()) < 0 )
			{
				GetTimedOrders();
				m_listTimedOrders.Add( new STimedOrder(instrument) );
				CreateOrderControls( m_listTimedOrders );
			}
		}

		private void AddButton_Click( object sender, RoutedEventArgs e )
		{
			object item = instrumentsCB.SelectedItem;
			if ( item is InstrumentItem )
			{
				AddInstrument( ((InstrumentItem) item).instrument );
				// Rebuilds the combo box so the added symbol drops out of it.
				InitInstrumentsCombobox( m_arrAvailableSymbols );
			}
		}

		private void OrderControl_OnRemoveInstrument( string instrument )
		{
			// Syncs before the lookup so the removal works on current values and the list indices
			// still match the panels.
			GetTimedOrders();
			int instrIndx = IndexOf( instrument, m_listTimedOrders.ToArray() );
			if ( instrIndx >= 0 )
			{
				m_listTimedOrders.RemoveAt( instrIndx );
				InitInstrumentsCombobox( m_arrAvailableSymbols );
				CreateOrderControls( m_listTimedOrders );
			}
		}

		private int IndexOf( string pair, STimedOrder[] arrTimedOrders )
		{
			if ( (null == arrTimedOrders) || (arrTimedOrders.Length == 0) )
			{
				return -1;
			}
			for ( int i = 0; i < arrTimedOrders.Length; ++i )
			{
				// Case-insensitive comparison that returns the first match.
				if ( String.Compare( pair, arrTimedOrders[i].Pair, true ) == 0 )
				{
					return i;
				}
			}
			return -1;
		}

		private void GetTimedOrders()
		{
			if ( m_listTimedOrders == null )
			{
				return;
			}

			int nTimedOrders = m_listTimedOrders.Count;
			int nLeftControls = leftStackPanel.Children.Count;
			int nRightControls = rightStackPanel.Children.Count;

			// Left child i maps to list index i, and right child i maps to nLeftControls + i.
			// Children beyond the list's count, and children of any other type, are skipped.
			for ( int i = 0; (i < nLeftControls) && (i < nTimedOrders); ++i )
			{
				if ( leftStackPanel.Children[i] is Strategy_PairDirVolumeControl )
				{
					m_listTimedOrders[i] = ((Strategy_PairDirVolumeControl) leftStackPanel.Children[i]).TimedOrder;
				}
			}

			for ( int i = 0; (i < nRightControls) && (nLeftControls + i < nTimedOrders); ++i )
			{
				if ( rightStackPanel.Children[i] is Strategy_PairDirVolumeControl )
				{
					m_listTimedOrders[nLeftControls + i] = ((Strategy_PairDirVolumeControl) rightStackPanel.Children[i]).TimedOrder;
				}
			}
		}

		/// <summary>
		/// The times are read from the pickers whenever the properties are queried, so these
		/// handlers do nothing.
		/// </summary>
		private void autoTimePicker_SelectedTimeChanged( object sender, TimeSelectedChangedRoutedEventArgs e )
		{

		}

		private void autoDatePicker_SelectedDateChanged( object sender, SelectionChangedEventArgs e )
		{

		}

		private void autoCloseTimePicker_SelectedTimeChanged( object sender, TimeSelectedChangedRoutedEventArgs e )
		{

		}

		private void autoCloseDatePicker_SelectedDateChanged( object sender, SelectionChangedEventArgs e )
		{

		}
	}
}
