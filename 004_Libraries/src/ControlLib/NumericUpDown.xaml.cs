using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLib
{
	/// <summary>
	/// Number box with up/down buttons. The value is kept at or above MinValue and shown rounded to
	/// DecimalPlaces (the value itself is not rounded); the buttons and the arrow keys step it by MinorDelta. Typed text is taken
	/// as soon as it is a valid number; invalid text reverts when the box loses focus.
	/// ValueChanged is raised whenever the value changes, whether the user or code changed it.
	/// </summary>
	public partial class NumericUpDown : UserControl
	{
		public class ValueChangedRoutedEventArgs : RoutedEventArgs
		{
			internal ValueChangedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
		}
		public delegate void ValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);

		public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
			RoutingStrategy.Bubble, typeof(ValueChangedEventHandler), typeof(NumericUpDown));

		public event ValueChangedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}

		private decimal m_value;
		private decimal m_minValue;
		private int m_decimalPlaces;
		private decimal m_minorDelta = 1;
		private bool m_showingValue;

		public decimal Value
		{
			get { return m_value; }
			set
			{
				ChangeValue(value);
				ShowValue();
			}
		}

		public decimal MinValue
		{
			get { return m_minValue; }
			set
			{
				m_minValue = value;
				Value = m_value;
			}
		}

		public int DecimalPlaces
		{
			get { return m_decimalPlaces; }
			set
			{
				m_decimalPlaces = Math.Max(0, Math.Min(28, value));
				Value = m_value;
			}
		}

		public decimal MinorDelta
		{
			get { return m_minorDelta; }
			set { m_minorDelta = value; }
		}

		public NumericUpDown()
		{
			InitializeComponent();
			ShowValue();
		}

		public void SetFocus()
		{
			valueTB.Focus();
			valueTB.SelectAll();
		}

		/// <summary>
		/// Called when the user typed or stepped a value, before ValueChanged is raised.
		/// </summary>
		protected virtual void OnUserChange()
		{
		}

		private void ChangeValue(decimal value)
		{
			value = Math.Max(value, m_minValue);
			if (value == m_value) { return; }
			m_value = value;
			RaiseEvent(new ValueChangedRoutedEventArgs(ValueChangedEvent, this));
		}

		private void ShowValue()
		{
			m_showingValue = true;
			valueTB.Text = m_value.ToString("F" + m_decimalPlaces, CultureInfo.CurrentCulture);
			m_showingValue = false;
		}

		private void Step(decimal delta)
		{
			OnUserChange();
			ChangeValue(m_value + delta);
			ShowValue();
			valueTB.CaretIndex = valueTB.Text.Length;
		}

		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (m_showingValue) { return; }
			decimal value;
			if (decimal.TryParse(valueTB.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value))
			{
				OnUserChange();
				ChangeValue(value);
			}
		}

		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsKeyboardFocusWithinChanged(e);
			if (!(bool)e.NewValue) { ShowValue(); }
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Up: Step(m_minorDelta); e.Handled = true; break;
				case Key.Down: Step(-m_minorDelta); e.Handled = true; break;
				case Key.Enter: ShowValue(); break;
			}
		}

		private void OnUpClick(object sender, RoutedEventArgs e)
		{
			Step(m_minorDelta);
		}

		private void OnDownClick(object sender, RoutedEventArgs e)
		{
			Step(-m_minorDelta);
		}
	}
}
