using System;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ClassLib.Core;

namespace ControlLib
{
	/// <summary>
	/// An alert at a price (or value), with the way it is shown: sound, alert window.
	/// ShowAlertBox shows the alert window modally; Dispose stops a sound that is still repeating.
	/// </summary>
	public class CAlertParams : CAlertBoxParams, IDisposable
	{
		#region Members

		protected const int SOUND_REPEAT_SECONDS = 2;		// pause between two sounds when the sound repeats
		protected const int AUTO_CLOSE_SECONDS = 5;			// life time of an alert window that closes by itself

		protected DispatcherTimer m_soundTimer = null;
		protected DispatcherTimer m_closeTimer = null;
		protected Window m_alertWindow = null;

		#endregion

		#region Properties

		public double Price { get; set; }

		#endregion

		#region Constructors

		public CAlertParams(CAlertBoxParams boxParams) : base(boxParams)
		{
			Price = 0.0;
		}

		public CAlertParams(CAlertParams alertParams) : base(alertParams)
		{
			Price = alertParams.Price;
		}

		#endregion

		#region Methods

		// Plays the sound (once, or every few seconds until the window is closed or the alert disposed)
		// and shows the alert window; returns when the window is closed.
		public void ShowAlertBox(string title, string message)
		{
			Stop();

			if (PlaySound)
			{
				SystemSounds.Exclamation.Play();

				if (!PlaySoundOnce)
				{
					m_soundTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(SOUND_REPEAT_SECONDS) };
					m_soundTimer.Tick += (sender, e) => SystemSounds.Exclamation.Play();
					m_soundTimer.Start();
				}
			}

			if (ShowAlertWin)
			{
				m_alertWindow = CreateAlertWindow(title, message);
				m_alertWindow.Closed += (sender, e) =>
				{
					m_alertWindow = null;		// closed already: Stop must not close it again
					Stop();
				};

				if (AutoCloseAlertWin)
				{
					m_closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(AUTO_CLOSE_SECONDS) };
					m_closeTimer.Tick += (sender, e) => Stop();
					m_closeTimer.Start();
				}

				m_alertWindow.ShowDialog();
			}
		}

		public void Dispose()
		{
			Stop();
		}

		// Stops the sound and the timers, and closes the alert window if it is still open.
		protected void Stop()
		{
			if (m_soundTimer != null)
			{
				m_soundTimer.Stop();
				m_soundTimer = null;
			}

			if (m_closeTimer != null)
			{
				m_closeTimer.Stop();
				m_closeTimer = null;
			}

			if (m_alertWindow != null)
			{
				Window window = m_alertWindow;
				m_alertWindow = null;
				window.Close();
			}
		}

		protected static Window CreateAlertWindow(string title, string message)
		{
			Window window = new Window
			{
				Title = title,
				SizeToContent = SizeToContent.WidthAndHeight,
				ResizeMode = ResizeMode.NoResize,
				MinWidth = 250,
				Topmost = true,
				ShowInTaskbar = true
			};

			Window owner = (Application.Current != null) ? Application.Current.MainWindow : null;
			if (owner != null && owner.IsVisible)
			{
				window.Owner = owner;
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			Button okButton = new Button
			{
				Content = "OK",
				MinWidth = 75,
				Margin = new Thickness(0, 12, 0, 0),
				HorizontalAlignment = HorizontalAlignment.Right,
				IsDefault = true,
				IsCancel = true
			};
			okButton.Click += (sender, e) => window.Close();

			StackPanel panel = new StackPanel { Margin = new Thickness(12) };
			panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
			panel.Children.Add(okButton);
			window.Content = panel;

			return window;
		}

		#endregion
	}
}
