using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ControlLib
{
	/// <summary>
	/// Text box holding a number. Typed text is taken as soon as it is a valid number;
	/// invalid text reverts when the box loses focus.
	/// </summary>
	public class NumericTextBox : TextBox
	{
		private double m_value;

		public double Value
		{
			get { return m_value; }
			set
			{
				m_value = value;
				ShowValue();
			}
		}

		public NumericTextBox()
		{
			TextAlignment = TextAlignment.Right;
			ShowValue();
		}

		private void ShowValue()
		{
			Text = m_value.ToString(CultureInfo.CurrentCulture);
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			double value;
			if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value)
				&& double.IsFinite(value))
			{
				m_value = value;
			}
		}

		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			ShowValue();
		}
	}
}
