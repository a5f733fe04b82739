// TEMPORARY placeholders (group A), replaced by the real controls; never on main.
using System;
using System.Windows;
using System.Windows.Controls;
namespace ControlLib
{
    public class NumericUpDown : UserControl
    {
        public class ValueChangedRoutedEventArgs : RoutedEventArgs { }
        public delegate void ValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);
        public event ValueChangedEventHandler ValueChanged;
        public decimal Value { get; set; }
        public decimal MinValue { get; set; }
        public int DecimalPlaces { get; set; }
        public decimal MinorDelta { get; set; }
        public void SetFocus() { }
    }
    public class NumericUpDownAuto : UserControl
    {
        public class ValueChangedRoutedEventArgs : RoutedEventArgs { }
        public delegate void ValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);
        public event ValueChangedEventHandler ValueChanged;
        public decimal Value { get; set; }
        public decimal MinValue { get; set; }
        public int DecimalPlaces { get; set; }
        public decimal MinorDelta { get; set; }
        public bool IsAssigned { get; set; }
        public void SetFocus() { }
    }
    public class NumericTextBox : TextBox { public double Value { get; set; } }
    public class UnitsComboBox : UserControl
    {
        public class ValueChangedRoutedEventArgs : RoutedEventArgs { }
        public delegate void ValueChangedEventHandler(object sender, ValueChangedRoutedEventArgs e);
        public event ValueChangedEventHandler ValueChanged;
        public double Value { get; set; }
    }
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs { }
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
    public class TimePicker : UserControl
    {
        public event TimeSelectedChangedEventHandler SelectedTimeChanged;
        public TimeSpan SelectedTime { get; set; }
    }
    public class NewTradeConfirmDlg : Window
    {
        public NewTradeConfirmDlg(string message) { }
        public bool DisableConfrmation { get; set; }
    }
    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button) { return MessageBox.Show(owner, text, caption, button); }
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon) { return MessageBox.Show(owner, text, caption, button, icon); }
    }
    public enum eGaugeStyle { Default }
}
