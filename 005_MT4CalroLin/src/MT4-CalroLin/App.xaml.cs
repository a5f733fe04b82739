using System.IO;
using System.Windows;

namespace MT4_CalroLin
{
	// App: loads the settings of the last session and shows the main window (StartupUri)
	public partial class App : Application
	{
		private const string TITLE = "Exit Manager";

		public CAppSettings AppSettings { get; private set; }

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
