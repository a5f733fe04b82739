using System.Windows;

namespace ControlLib
{
	/// <summary>
	/// Message box shown over an owner window; hands on to System.Windows.MessageBox.
	/// </summary>
	public static class MessageBoxEx
	{
		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button)
		{
			return MessageBox.Show(owner, text, caption, button);
		}

		public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			return MessageBox.Show(owner, text, caption, button, icon);
		}
	}
}
