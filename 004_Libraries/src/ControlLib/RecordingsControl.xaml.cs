/*
 * Shows the recordings of a strategy statistics collection in a data grid, newest first. Each
 * recording is a RecordingRow that turns its values into display text and keeps the statistics
 * object for the viewer. Update rebuilds the rows from the collection. A double-click, or Open in
 * the context menu, shows the viewer modally. Delete asks for confirmation, removes the recording
 * from the collection by its ID and rebuilds the list. Between the menu opening and the item
 * click, m_menuRow holds the row under the mouse.
 */
#region IMPORTS
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClassLib.Trading;
#endregion IMPORTS

namespace ControlLib
{
	/// <summary>
	/// The recorded strategy statistics (Recordings tab). A row opens in StrategyStats_Viewer.
	/// </summary>
	public partial class RecordingsControl : UserControl
	{
		#region Row

		private class RecordingRow
		{
			public int ID { get; private set; }
			public string Account { get; private set; }
			public string StartTime { get; private set; }
			public string StopTime { get; private set; }
			public int Rules { get; private set; }
			public string ROI { get; private set; }
			public CStrategyStats Stats { get; private set; }

			public RecordingRow(CStrategyStats stats)
			{
				ID = stats.ID;
				Account = stats.AccountID;
				StartTime = TimeToString(stats.StartTimeUTC);
				StopTime = TimeToString(stats.StopTimeUTC);
				// A recording with no rules array counts as 0 rules.
				Rules = stats.ArrStrategyRules == null ? 0 : stats.ArrStrategyRules.Length;
				ROI = stats.ReturnOnInvestment.ToString("F2");
				Stats = stats;
			}

			private static string TimeToString(DateTime time)
			{
				// A time equal to DateTime.MinValue shows as an empty cell. Other times show as
				// year.month.day and a 24-hour time with seconds.
				return time == DateTime.MinValue ? string.Empty : time.ToString("yyyy.MM.dd HH:mm:ss");
			}
		}

		#endregion Row

		private List<RecordingRow> m_rows = new List<RecordingRow>();
		private RecordingRow m_menuRow = null;     // the row whose context menu is open

		public CStrategyStatsCollection StrategyStatsCollection
		{ get; set; }

		#region Constructor(s)

		public RecordingsControl()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		#region Public methods

		public void Clear()
		{
			m_rows.Clear();
			RecordingsDG.ItemsSource = null;
		}

		// Lists the collection's recordings, the latest first
		public void Update()
		{
			m_rows.Clear();
			CStrategyStats[] arrStats = StrategyStatsCollection == null ? null : StrategyStatsCollection.Get();
			if (arrStats != null)
			{
				// Walks the array from its end, so that [a, b, c] is listed as c, b, a.
				for (int i = arrStats.Length - 1; i >= 0; i--)
					m_rows.Add(new RecordingRow(arrStats[i]));
			}
			// Resetting to null first makes the grid read the same List instance again, because a
			// plain List raises no change notifications.
			RecordingsDG.ItemsSource = null;
			RecordingsDG.ItemsSource = m_rows;
		}

		#endregion Public methods

		#region Open & delete

		private RecordingRow RowFromElement(object element)
		{
			// Climbs from the clicked element, such as a cell's text, to its DataGridRow. A click
			// on a header or on the empty area gives null.
			var gridRow = ItemsControl.ContainerFromElement(RecordingsDG, element as DependencyObject) as DataGridRow;
			return gridRow == null ? null : gridRow.Item as RecordingRow;
		}

		private void OpenViewer(RecordingRow row)
		{
			var viewer = new StrategyStats_Viewer(row.Stats);
			viewer.Owner = Window.GetWindow(this);
			viewer.ShowDialog();  // the viewer's Close button sets DialogResult
		}

		private void RecordingsDG_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			RecordingRow row = RowFromElement(e.OriginalSource);
			if (row != null)
				OpenViewer(row);
		}

		private void RecordingsDG_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			m_menuRow = RowFromElement(e.OriginalSource);
			if (m_menuRow == null)
			{
				e.Handled = true;  // no menu outside the rows
				return;
			}
			// Selects the row so the user sees which recording the menu acts on.
			RecordingsDG.SelectedItem = m_menuRow;
		}

		private void Open_Click(object sender, RoutedEventArgs e)
		{
			if (m_menuRow != null)
				OpenViewer(m_menuRow);
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			if (m_menuRow == null || StrategyStatsCollection == null)
				return;

			var answer = MessageBox.Show(string.Format("Delete recording {0}?", m_menuRow.ID), "Recordings", MessageBoxButton.YesNo, MessageBoxImage.Question);
			if (answer != MessageBoxResult.Yes)
				return;

			// The row is rebuilt from the collection afterwards, so it is removed there by ID
			// rather than from m_rows.
			StrategyStatsCollection.Remove(m_menuRow.ID);
			m_menuRow = null;
			Update();
		}

		#endregion Open & delete
	}
}
