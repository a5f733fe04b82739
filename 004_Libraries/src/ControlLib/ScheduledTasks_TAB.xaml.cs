/*
 * Shows the name and state of the running schedule and the times of its current strategy. Each of
 * the four button clicks is passed on as an event, with this control as the sender.
 * UpdateControlsOnStart and UpdateControlsOnStop switch the Run and Stop buttons so that one of
 * them is enabled. UpdateState fills in the state and strategy fields while the schedule runs.
 */
#region IMPORTS
using System;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
#endregion IMPORTS

namespace ControlLib
{
	/// <summary>
	/// The Scheduled tab: New/Open/Run/Stop buttons and the state of the running schedule.
	/// </summary>
	public partial class ScheduledTasks_TAB : UserControl
	{
		/// <summary>
		/// A TimeSpan custom format needs its colons escaped. For example, 9 h 5 min shows as
		/// "09:05:00".
		/// </summary>
		private const string TIME_FORMAT = @"hh\:mm\:ss";

		public event RoutedEventHandler OnNewButton = null;
		public event RoutedEventHandler OnOpenButton = null;
		public event RoutedEventHandler OnRunButton = null;
		public event RoutedEventHandler OnStopButton = null;

		#region Constructor(s)

		public ScheduledTasks_TAB()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		#region Public methods

		// Called on each timer tick while a schedule runs: the state and the current (next) strategy
		public void UpdateState(ENUM_RUNNIG_STATE state, ScheduledStrategy strategy)
		{
			StateTB.Text = StateToString(state);
			// A null strategy blanks the name and both time fields.
			StrategyNameTB.Text = strategy == null ? string.Empty : strategy.StrategyName;
			StartTimeTB.Text = strategy == null ? string.Empty : strategy.StartTimeSpan.ToString(TIME_FORMAT);
			StopTimeTB.Text = strategy == null ? string.Empty : strategy.StopTimeSpan.ToString(TIME_FORMAT);
		}

		public void UpdateControlsOnStart(string scheduledName)
		{
			ScheduleNameTB.Text = scheduledName;
			StateTB.Text = "Started";
			// The chained assignment clears all three strategy fields at once.
			StrategyNameTB.Text = StartTimeTB.Text = StopTimeTB.Text = string.Empty;
			RunButton.IsEnabled = false;
			StopButton.IsEnabled = true;
		}

		public void UpdateControlsOnStop()
		{
			ScheduleNameTB.Text = StateTB.Text = string.Empty;
			StrategyNameTB.Text = StartTimeTB.Text = StopTimeTB.Text = string.Empty;
			RunButton.IsEnabled = true;
			StopButton.IsEnabled = false;
		}

		#endregion Public methods

		#region Helpers & handlers

		private static string StateToString(ENUM_RUNNIG_STATE state)
		{
			switch (state)
			{
				case ENUM_RUNNIG_STATE.WAIT_START:
					return "Waiting for the start time";
				case ENUM_RUNNIG_STATE.START_TIME:
					return "Starting";
				case ENUM_RUNNIG_STATE.WAIT_STOP:
					return "Running, waiting for the stop time";
				case ENUM_RUNNIG_STATE.STOP_TIME:
					return "Stopping";
				default:
					// Any value not listed above, including a state with nothing to run, shows
					// this text.
					return "No strategy scheduled";
			}
		}

		private void NewButton_Click(object sender, RoutedEventArgs e)
		{
			// With no subscriber, the click does nothing.
			if (OnNewButton != null)
				OnNewButton(this, e);
		}

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			if (OnOpenButton != null)
				OnOpenButton(this, e);
		}

		private void RunButton_Click(object sender, RoutedEventArgs e)
		{
			if (OnRunButton != null)
				OnRunButton(this, e);
		}

		private void StopButton_Click(object sender, RoutedEventArgs e)
		{
			if (OnStopButton != null)
				OnStopButton(this, e);
		}

		#endregion Helpers & handlers
	}
}
