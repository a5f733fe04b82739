using System;
using System.Windows;
using System.Windows.Controls;

namespace ControlLib
{
	public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
	{
		internal TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
	}
	public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);

	/// <summary>
	/// Time of day entry: hours and minutes. SelectedTimeChanged is raised whenever the time
	/// changes, whether the user or code changed it.
	/// </summary>
	public partial class TimePicker : UserControl
	{
		public static readonly RoutedEvent SelectedTimeChangedEvent = EventManager.RegisterRoutedEvent("SelectedTimeChanged",
			RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

		public event TimeSelectedChangedEventHandler SelectedTimeChanged
		{
			add { AddHandler(SelectedTimeChangedEvent, value); }
			remove { RemoveHandler(SelectedTimeChangedEvent, value); }
		}

		private TimeSpan m_time;
		private bool m_showingTime;

		/// <summary>
		/// Gets or sets the time of day; only its hours and minutes are kept.
		/// </summary>
		public TimeSpan SelectedTime
		{
			get { return m_time; }
			set
			{
				ChangeTime(new TimeSpan(value.Hours, value.Minutes, 0));
				ShowTime();
			}
		}

		public TimePicker()
		{
			InitializeComponent();
			for (int i = 0; i < 60; ++i)
			{
				if (i < 24) { hoursCB.Items.Add(i.ToString("00")); }
				minutesCB.Items.Add(i.ToString("00"));
			}
			ShowTime();
		}

		private void ChangeTime(TimeSpan time)
		{
			if (time == m_time) { return; }
			m_time = time;
			RaiseEvent(new TimeSelectedChangedRoutedEventArgs(SelectedTimeChangedEvent, this));
		}

		private void ShowTime()
		{
			m_showingTime = true;
			hoursCB.SelectedIndex = m_time.Hours;
			minutesCB.SelectedIndex = m_time.Minutes;
			m_showingTime = false;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			e.Handled = true;	// keep it from reaching an enclosing selector (a TabControl)
			if (m_showingTime || hoursCB.SelectedIndex < 0 || minutesCB.SelectedIndex < 0) { return; }
			ChangeTime(new TimeSpan(hoursCB.SelectedIndex, minutesCB.SelectedIndex, 0));
		}
	}
}
