/*
 * Mirrors a trade collection in the grid through a collection of TradeRow objects that the grid is
 * bound to. Initiate rebuilds all rows. Update removes the rows whose ticket is no longer in the
 * collection, refreshes the others in place through Set and appends rows for new tickets, so a row
 * object lives as long as its ticket does. The context menu records the row under the mouse. Its
 * Close item passes that row's ticket and symbol to the OnContextMenu subscriber.
 */
#region IMPORTS
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
using ClassLib.Trading;
#endregion IMPORTS

namespace ControlLib
{
	/// <summary>
	/// The open-trades list (Trades tab). Its row menu closes a trade.
	/// </summary>
	public partial class TradesDataGrid : UserControl
	{
		#region Row

		// One displayed trade; refreshed in place so the grid keeps its selection
		private class TradeRow : INotifyPropertyChanged
		{
			/// <summary>
			/// Every field except Ticket is text formatted once in Set. The grid shows these
			/// strings as they are.
			/// </summary>
			public int Ticket { get; private set; }
			public string Symbol { get; private set; }
			public string Type { get; private set; }
			public string Lots { get; private set; }
			public string OpenPrice { get; private set; }
			public string StopLoss { get; private set; }
			public string TakeProfit { get; private set; }
			public string ClosePrice { get; private set; }
			public string Profit { get; private set; }
			public string Pips { get; private set; }

			public event PropertyChangedEventHandler PropertyChanged;

			public TradeRow(CTrade trade)
			{
				Set(trade);
			}

			/// <summary>
			/// Prices use a format derived from Pip. For 0.0001, -log10 gives 4, rounded and plus
			/// one is "F5". A Pip of 0 or below falls back to "G".
			/// </summary>
			public void Set(CTrade trade)
			{
				// a pip of 0.0001 means 5 digits, 0.01 means 3
				string digits = trade.Pip > 0 ? "F" + ((int)Math.Round(-Math.Log10(trade.Pip)) + 1) : "G";

				Ticket = trade.Ticket;
				Symbol = trade.Symbol;
				Type = trade.IsBuy ? "Buy" : "Sell";
				Lots = trade.Lots.ToString("F2");
				OpenPrice = trade.OpenPrice.ToString(digits);
				// A stop loss or take profit of 0 or below shows as an empty cell.
				StopLoss = trade.StopLoss > 0 ? trade.StopLoss.ToString(digits) : string.Empty;
				TakeProfit = trade.TakeProfit > 0 ? trade.TakeProfit.ToString(digits) : string.Empty;
				ClosePrice = trade.ClosePrice.ToString(digits);
				Profit = trade.Profit.ToString("F2");
				Pips = trade.ProfitPips.ToString("F1");

				// empty name: every property changed
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
			}
		}

		#endregion Row

		/// <summary>
		/// Bound once as the grid's ItemsSource in the constructor. Clear, Initiate and Update only
		/// change its contents.
		/// </summary>
		private NotifiableCollection<TradeRow> m_rows = new NotifiableCollection<TradeRow>();
		private TradeRow m_menuRow = null;     // the row whose context menu is open

		public event DMM_MainControl.OnContextMenuEventHandler OnContextMenu = null;

		#region Constructor(s)

		public TradesDataGrid()
		{
			InitializeComponent();
			TradesDG.ItemsSource = m_rows;
		}

		#endregion Constructor(s)

		#region Public methods

		public void Clear()
		{
			m_rows.Clear();
		}

		public void Initiate(CTradeCollection tradeCollection)
		{
			m_rows.Clear();
			if (tradeCollection == null)
				return;

			foreach (CTrade trade in tradeCollection)
				m_rows.Add(new TradeRow(trade));
		}

		// The collection is shared with the caller: it is only read
		public void Update(ref CTradeCollection tradeCollection)
		{
			if (tradeCollection == null)
			{
				m_rows.Clear();
				return;
			}

			// closed trades
			for (int i = m_rows.Count - 1; i >= 0; i--)
			{
				// Walks backwards so that RemoveAt does not shift rows that have not been checked
				// yet. A negative IndexOf means the ticket has gone.
				if (tradeCollection.IndexOf(m_rows[i].Ticket) < 0)
					m_rows.RemoveAt(i);
			}

			// changed and new trades
			foreach (CTrade trade in tradeCollection)
			{
				// A linear search by ticket. An unknown ticket is appended at the end, so new
				// trades follow the existing rows whatever their order in the collection.
				TradeRow row = FindRow(trade.Ticket);
				if (row == null)
					m_rows.Add(new TradeRow(trade));
				else
					row.Set(trade);
			}
		}

		#endregion Public methods

		#region Context menu

		private TradeRow FindRow(int ticket)
		{
			foreach (TradeRow row in m_rows)
			{
				if (row.Ticket == ticket)
					return row;
			}
			return null;
		}

		private void TradesDG_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Climbs from the clicked element to its DataGridRow. A header or the empty area gives
			// no row, and no menu opens.
			var gridRow = ItemsControl.ContainerFromElement(TradesDG, e.OriginalSource as DependencyObject) as DataGridRow;
			m_menuRow = gridRow == null ? null : gridRow.Item as TradeRow;
			if (m_menuRow == null)
			{
				e.Handled = true;  // no menu outside the rows
				return;
			}

			TradesDG.SelectedItem = m_menuRow;
			// The menu names the ticket it will close, for example "Close Trade #12345".
			CloseTradeMI.Header = string.Format("Close Trade #{0}", m_menuRow.Ticket);
		}

		private void CloseTrade_Click(object sender, RoutedEventArgs e)
		{
			// Acts on the row stored when the menu opened, not on the current selection. The last
			// argument is always null here.
			if (m_menuRow != null && OnContextMenu != null)
				OnContextMenu(ENUM_ACTION_CODE.CLOSE_TRADE, m_menuRow.Ticket, m_menuRow.Symbol, null);
		}

		#endregion Context menu
	}
}
