/*
 * Loads a schedule into CScheduledTasks and builds one TaskRow for each scheduled strategy. Each
 * row is a Grid of controls created in code and added to TasksPanel. Add and Remove change m_rows
 * and the panel together. The schedule object is refilled from the rows only on Save, after every
 * row passes the checks. Save asks for a file name when the dialog opened without one, then writes
 * the schedule. It sets DialogResult to true only when writing succeeds.
 */
#region IMPORTS
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
using Microsoft.Win32;
#endregion IMPORTS

namespace ControlLib
{
	/// <summary>
	/// Edits a schedule (.sch): strategy files, each with a daily start and stop time.
	/// </summary>
	public partial class ScheduledTasksDialog : Window
	{
		#region Row

		// One scheduled strategy: file, start and stop pickers, and its Remove button
		private class TaskRow
		{
			/// <summary>
			/// Holds the row's five controls in columns 0 to 4. Column 0, the file name, takes the
			/// remaining width.
			/// </summary>
			public Grid Panel { get; private set; }
			public TextBox FileTB { get; private set; }
			public TimePicker StartTP { get; private set; }
			public TimePicker StopTP { get; private set; }
			public Button BrowseButton { get; private set; }
			public Button RemoveButton { get; private set; }

			private string m_fileName;
			public string FileName
			{
				get { return m_fileName; }
				set
				{
					m_fileName = value;
					// The box shows only the bare name, so folder\Trend.str shows as "Trend". The
					// full path goes into the tooltip.
					FileTB.Text = Path.GetFileNameWithoutExtension(value);
					FileTB.ToolTip = value;
				}
			}

			public TaskRow(ScheduledStrategy strategy)
			{
				Panel = new Grid() { Margin = new Thickness(0, 1, 0, 1) };
				Panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
				Panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
				// Columns with the same SharedSizeGroup name share one width across the rows
				// inside a shared-size scope, which lets the time and Remove columns line up.
				Panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = "StartCol" });
				Panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = "StopCol" });
				Panel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto, SharedSizeGroup = "RemoveCol" });

				FileTB = new TextBox() { IsReadOnly = true, Margin = new Thickness(2, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
				BrowseButton = new Button() { Content = "...", MinWidth = 24, Margin = new Thickness(2, 0, 2, 0), ToolTip = "Choose the strategy file" };
				StartTP = new TimePicker() { Margin = new Thickness(2, 0, 2, 0), SelectedTime = strategy.StartTimeSpan };
				StopTP = new TimePicker() { Margin = new Thickness(2, 0, 2, 0), SelectedTime = strategy.StopTimeSpan };
				RemoveButton = new Button() { Content = "Remove", MinWidth = 60, Margin = new Thickness(2, 0, 2, 0) };

				// Array order sets the column: the element at index i goes into column i.
				UIElement[] cells = { FileTB, BrowseButton, StartTP, StopTP, RemoveButton };
				for (int i = 0; i < cells.Length; i++)
				{
					Grid.SetColumn(cells[i], i);
					Panel.Children.Add(cells[i]);
				}

				// Set last, because the FileName setter writes into FileTB, which must already
				// exist.
				FileName = strategy.StrategyFileName;
			}

			public ScheduledStrategy ToStrategy()
			{
				// Built from the pickers' current values, so the edits made in this row are what
				// gets saved.
				return new ScheduledStrategy(FileName, StartTP.SelectedTime, StopTP.SelectedTime);
			}
		}

		#endregion Row

		private CScheduledTasks m_scheduledTasks;
		private string m_fileName;              // null for a new schedule until it is saved
		private List<TaskRow> m_rows = new List<TaskRow>();

		#region Constructor(s)

		public ScheduledTasksDialog(string fileName)
		{
			InitializeComponent();

			m_fileName = fileName;
			m_scheduledTasks = new CScheduledTasks(fileName);
			// A file name was given, but FileName is null afterwards; this is taken as a failed
			// read. The dialog still opens and lists whatever the schedule object enumerates.
			if (fileName != null && m_scheduledTasks.FileName == null)
			{
				MessageBox.Show(string.Format("The schedule {0} could not be read.", fileName), CScheduledTasks.TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			foreach (ScheduledStrategy strategy in m_scheduledTasks)
				AddRow(strategy);

			UpdateTitle();
		}

		#endregion Constructor(s)

		#region Rows

		private void AddRow(ScheduledStrategy strategy)
		{
			var row = new TaskRow(strategy);
			// Each lambda captures its own row, so a button acts only on the row it belongs to.
			row.BrowseButton.Click += (sender, e) =>
			{
				string file = BrowseStrategyFile(row.FileName);
				if (file != null)
					row.FileName = file;
			};
			row.RemoveButton.Click += (sender, e) =>
			{
				m_rows.Remove(row);
				TasksPanel.Children.Remove(row.Panel);
			};
			m_rows.Add(row);
			TasksPanel.Children.Add(row.Panel);
		}

		// Asks for a strategy file (.str) in the strategies folder; null if cancelled
		private string BrowseStrategyFile(string currentFile)
		{
			var dlg = new OpenFileDialog();
			// A new row starts in the default strategies folder; an existing row starts in its
			// current file's folder.
			dlg.InitialDirectory = string.IsNullOrEmpty(currentFile) ? DMM_MainControl.GetDefaultDirectory() : Path.GetDirectoryName(currentFile);
			dlg.DefaultExt = DMM_MainControl.DEFAULT_EXT;
			dlg.Filter = string.Format("Strategies ({0})|*{0}", DMM_MainControl.DEFAULT_EXT);
			dlg.FileName = string.IsNullOrEmpty(currentFile) ? null : Path.GetFileName(currentFile);

			// ShowDialog returns bool?, so only an explicit true returns the chosen path.
			return dlg.ShowDialog(this) == true ? dlg.FileName : null;
		}

		private void UpdateTitle()
		{
			// The title reads "<TITLE> - New" until a file name is known, then "<TITLE> -
			// name.sch".
			Title = string.Format("{0} - {1}", CScheduledTasks.TITLE, m_fileName == null ? "New" : Path.GetFileName(m_fileName));
		}

		#endregion Rows

		#region Buttons

		private void Add_Click(object sender, RoutedEventArgs e)
		{
			string file = BrowseStrategyFile(null);
			if (file == null)
				return;

			// by default from the next full hour, for one hour
			TimeSpan start = TimeSpan.FromHours((DateTime.Now.Hour + 1) % 24);
			// The hours wrap at midnight. At 23:40, the hour 23 gives a start of (24 % 24) = 00:00
			// and a stop of (25 % 24) = 01:00.
			TimeSpan stop = TimeSpan.FromHours((DateTime.Now.Hour + 2) % 24);
			AddRow(new ScheduledStrategy(file, start, stop));
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			foreach (TaskRow row in m_rows)
			{
				// Every row is checked before anything changes. The first failing row shows its
				// message and ends Save, with the schedule object unchanged.
				string error = null;
				if (string.IsNullOrEmpty(row.FileName))
					error = "A row has no strategy file.";
				else if (row.StartTP.SelectedTime == row.StopTP.SelectedTime)
					error = string.Format("{0}: the start and stop times are the same.", row.FileTB.Text);
				if (error != null)
				{
					MessageBox.Show(this, error, CScheduledTasks.TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
			}

			// The schedule is rebuilt from the rows in display order.
			m_scheduledTasks.Clear();
			foreach (TaskRow row in m_rows)
				m_scheduledTasks.Add(row.ToStrategy());

			string fileName = m_fileName;
			if (fileName == null)
			{
				var dlg = new SaveFileDialog();
				dlg.InitialDirectory = CScheduledTasks.GetDefaultDirectory();
				dlg.DefaultExt = CScheduledTasks.DEFAULT_EXT;
				dlg.Filter = string.Format("{0} ({1})|*{1}", CScheduledTasks.TITLE, CScheduledTasks.DEFAULT_EXT);
				dlg.FileName = CScheduledTasks.GetDefaultName() + CScheduledTasks.DEFAULT_EXT;
				// Cancelling the file dialog leaves this dialog open, but m_scheduledTasks already
				// holds the edited rows.
				if (dlg.ShowDialog(this) != true)
					return;
				fileName = dlg.FileName;
			}

			if (!m_scheduledTasks.Save(fileName))
			{
				MessageBox.Show(this, string.Format("The schedule could not be saved to {0}.", fileName), CScheduledTasks.TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// The path is remembered only after a successful write. Setting DialogResult then
			// closes the dialog.
			m_fileName = fileName;
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion Buttons
	}
}
