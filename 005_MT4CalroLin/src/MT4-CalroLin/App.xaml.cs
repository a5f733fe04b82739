using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace MT4_CalroLin
{
	// App: loads the settings of the last session and shows the main window (StartupUri)
	public partial class App : Application
	{
		private const string TITLE = "Exit Manager";

		// one copy a user session: a second start asks the running one to come to the foreground and shuts down
		private const string SHOW_EVENT_NAME = "MT4 Exit Manager - show";
		private readonly EventWaitHandle m_showEvent;

		public CAppSettings AppSettings { get; private set; }

		public App()
		{
			bool isFirst;
			m_showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, SHOW_EVENT_NAME, out isFirst);
			if (!isFirst)
			{
				m_showEvent.Set();
				Shutdown();  // before Run: WPF then skips OnStartup and the main window
				return;
			}
			ThreadPool.RegisterWaitForSingleObject(m_showEvent, (state, timedOut) =>
				Dispatcher.BeginInvoke(new Action(() => (MainWindow as MainWindow)?.BringToForeground())), null, Timeout.Infinite, false);
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			AppSettings = CAppSettings.Load<CAppSettings>();
			base.OnStartup(e);
		}

		// shows the current strategy's file name in the main window's title
		public void UpdateWindowTitle(string strategyFileName)
		{
			if (MainWindow != null)
			{
				MainWindow.Title = string.IsNullOrEmpty(strategyFileName) ? TITLE : string.Format("{0} - {1}", TITLE, Path.GetFileName(strategyFileName));
			}
		}
	}
}
