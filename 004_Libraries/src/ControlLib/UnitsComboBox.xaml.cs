using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLib
{
	/// <summary>
	/// Lot-size chooser: an editable combo box offering the usual lot sizes. Typed text is taken
	/// as soon as it is a positive number; invalid text reverts when the box loses focus.
	/// ValueChanged is raised whenever the value changes, whether the user or code changed it.
	/// </summary>
	public partial class UnitsComboBox : UserControl
	{
		public class ValueChangedRoutedEventArgs : RoutedEventArgs
		{
			internal ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
		}
		public delegate void ValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);

		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
			RoutingStrategy.Bubble, typeof(ValueChangedEventHandler), typeof(UnitsComboBox));

		public event ValueChangedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		private static readonly double[] s_usualLots = { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100 };
		private const string LOTS_FORMAT = "0.00##";

		private double m_value;
		private bool m_showingValue;

		public double Value
		{
			get { return m_value; }
			set
			{
				ChangeValue(value);
				ShowValue();
			}
		}

		public UnitsComboBox()
		{
			InitializeComponent();
			foreach (double lots in s_usualLots)
			{
				unitsCB.Items.Add(lots.ToString(LOTS_FORMAT, CultureInfo.CurrentCulture));
			}
			ShowValue();
		}

		private void ChangeValue(double value)
		{
			if (value == m_value) { return; }
			m_value = value;
			RaiseEvent(new ValueChangedRoutedEventArgs(ValueChangedEvent, this));
		}

		private void ShowValue()
		{
			m_showingValue = true;
			unitsCB.Text = m_value.ToString(LOTS_FORMAT, CultureInfo.CurrentCulture);
			m_showingValue = false;
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (m_showingValue) { return; }
			double value;
			if (double.TryParse(unitsCB.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) && value > 0)
			{
				ChangeValue(value);
			}
		}

		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter) { ShowValue(); }
		}

		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsKeyboardFocusWithinChanged(e);
			if (!(bool)e.NewValue) { ShowValue(); }
		}
	}
}
