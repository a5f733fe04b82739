/*
 * Main window of a desktop trading client that reaches an MT4 terminal through a pipe bridge and
 * shows account balance, trades, a balance/equity chart and an automated DMM strategy table. Once
 * the window renders, startup checks for an update, validates the subscription and connects, then
 * wires trade events and starts a one-shot 200 ms timer. Each tick updates the trade collection
 * and posts UI refreshes, pending tasks and scheduled strategy work through the Dispatcher, then
 * restarts the timer. A ManualResetEventSlim keeps only one refresh in flight, and m_isStopped
 * ends ticking on close.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using ClassLib.Core;
using ClassLib.MT4Bridge;
using ClassLib.Trading;
using ControlLib;
using Microsoft.Win32;
using Application = System.Windows.Application;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using RowDefinition = System.Windows.Controls.RowDefinition;
using File = System.IO.File;
using System.Windows.Controls;
using System.Threading;

namespace MT4_CalroLin
{
	// MainWindow
	public partial class MainWindow : Window
	{
		#region Attributes

		/// <summary>
		/// Interval of the update timer. AutoReset is false, so the next tick is scheduled only
		/// after the current handler finishes, and ticks never overlap.
		/// </summary>
		private const int UPDATE_TIMER_STEP = 200; // milliseconds
		private const int HISTORY_BALANCE_DAYS = 1;  // 1 day => 1 minute

		/// <summary>
		/// Days-left threshold for the warning dialog in CheckSubscription. With 3 days left the
		/// dialog is shown; with 4 it is not.
		/// </summary>
		private const int SUBCRIPTION_WARNING_DAYS = 3;  // warn user when subscription has 3 days left

		private const string HELP_URL = "https://www.tradehelp-docs.example/docs";

		/// <summary>
		/// Account snapshot created in the constructor and refreshed on connect and on each trade
		/// change. It feeds the balance control, the chart, the margin display and the new-trade
		/// dialog.
		/// </summary>
		private ClassLib.Trading.CAccount m_account;
		private ControlLib.BalanceChartWindow m_balanceGraph;
		/// <summary>
		/// Live trade list, shared by reference with the trades and DMM controls. It stays null
		/// until OnConnected, and the timer handler checks for that before updating.
		/// </summary>
		private ClassLib.Trading.CTradeCollection m_tradeCollection;

		/// <summary>
		/// One-shot timer created in OnConnected and disposed in OnClosing. The Elapsed handler
		/// restarts it itself.
		/// </summary>
		private System.Timers.Timer m_updateTimer;
		/// <summary>
		/// Set once, in OnClosing. It makes the timer handler return without rescheduling, and
		/// makes TradeCollection_OnChanged skip UI work while still releasing m_resetEvent.
		/// </summary>
		private bool m_isStopped;
		#endregion
		/// <summary>
		/// Gate between the timer handler and the UI refresh; it is signaled when no refresh is
		/// pending. The timer waits on it and resets it. It is set again either at once, when
		/// Update reports no change, or at the end of TradeCollection_OnChanged. It starts signaled
		/// and is also set at the end of OnConnected.
		/// </summary>
		private System.Threading.ManualResetEventSlim m_resetEvent = new(true);

		#region UI Timer

		// Timed functions will be called when update timer is fired (UI thread)
		private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Once closing has begun, the handler neither works nor restarts the timer, so ticking
			// stops for good.
			if (m_isStopped)
			{
				return;
			}

			if (!dmmControl.SuspendUpdate && m_tradeCollection != null)
			{
				// Update trades and refresh UI only if update thread is not started
				// to eliminate extra update thread calls when update thread takes
				// longer than timer elapse
				m_resetEvent.Wait();
				// The preceding Wait blocks until the previous UI refresh has finished; resetting
				// here claims the gate for this update.
				m_resetEvent.Reset();
				// When Update reports a change, the posted refresh sets the gate after it
				// finishes. Otherwise the gate is set here at once, so the next tick is not
				// blocked.
				if (m_tradeCollection.Update())
				{
					Dispatcher.BeginInvoke(() =>
					{
						TradeCollection_OnChanged();
					}, System.Windows.Threading.DispatcherPriority.Normal);

				}
				else
				{
					m_resetEvent.Set();
				}

				// Pending tasks run on every tick that has a collection, whether or not trades
				// changed.
				Dispatcher.BeginInvoke(() =>
				{
					ExecutePendingTask();
				}, System.Windows.Threading.DispatcherPriority.Normal);
			}

			// Scheduled strategies are polled only while ScheduledRun_Click has installed a
			// schedule. ScheduledStop_Click sets it back to null.
			if (!dmmControl.SuspendUpdate && (dmmControl.ScheduledTasks != null))
			{
				Dispatcher.BeginInvoke(() =>
				{
					ExecuteScheduledTasks();
				}, System.Windows.Threading.DispatcherPriority.Normal);
			}
			// sender is the update timer itself. Restarting it here gives a fixed pause after each
			// run rather than a fixed rate.
			var timer = sender as System.Timers.Timer;

			timer.Start();  // schedule next event	
		}

		#endregion

		#region UI trade callbacks/handlers

		// m_tradeCollection has changed
		protected void TradeCollection_OnChanged()
		{
			// Pushes the refreshed account and trade list to every view, then asks the DMM control
			// whether its close-positions time has come.
			if (!m_isStopped)
			{
				m_account?.Refresh();

				balanceControl.Update(m_account.Currency, m_account.Balance, m_account.Equity, m_account.Margine, m_account.FreeMargine, m_account.Profit);
				// driect access to the (shared) collection, control doesn't change it ;-)
				tradesControl.Update(ref m_tradeCollection);
				tabTrades.Header = $"Trades ({m_tradeCollection.Count})";
				m_balanceGraph.ChartControl.UpdateBalance(m_account.Balance, DateTime.Now);
				// The second argument is true when equity equals balance, which is when open
				// trades carry no floating profit or loss.
				m_balanceGraph.ChartControl.UpdateEquity(m_account.Equity, m_account.Equity == m_account.Balance);
				dmmControl.Update(ref m_tradeCollection);
				dmmControl.UpdateMarginsCntrl(ref m_account, m_balanceGraph.ChartControl.InitBalance);
				// When the DMM close time is reached, all trades are closed synchronously here on
				// the UI thread. The Close All menu path uses a background thread instead.
				if (dmmControl.IsClosePositionsTimeReached())
				{
					CloseAllTrade();
				}

			}
			// Set even when stopped, so a timer thread blocked in Wait is released.
			m_resetEvent.Set();
		}

		// pending tasks
		protected void ExecutePendingTask()
		{
			// Run returns true when it executed something and hands back a message to log;
			// otherwise nothing is written.
			string executedMessage = null;

			// due to pending order(s) trades may be closed/created so we must reevaluate
			if (CPendingTasks.Run(out executedMessage))
			{
				WriteToActivity(executedMessage);
			}
		}


		/// <summary>
		/// Drives a started schedule. Each tick it reads the schedule state and updates its
		/// control. At a start time it loads and starts the current strategy; at a stop time it
		/// installs an empty strategy and closes all trades.
		/// </summary>
		private void ExecuteScheduledTasks()
		{
			if (dmmControl.ScheduledTasks == null)
			{
				return;
			}

			if (dmmControl.ScheduledTasks.Count == 0)
			{
				return;
			}
			var state = dmmControl.ScheduledTasks.State();
			var strategy = dmmControl.ScheduledTasks[dmmControl.ScheduledTasks.CurrentStrategyIndex];
			scheduledTasksControl.UpdateState(state, strategy);
			if (ENUM_RUNNIG_STATE.START_TIME == state)
			{
				var filename = strategy.StrategyFileName;
				// Load may return null; in that case nothing starts and only the state display
				// changes.
				dmmControl.Strategy = DMMStrategy.Load(filename);
				if (dmmControl.Strategy != null)
				{
					activityCtrl.Write("Scheduled startegy {0} is being started...", strategy.StrategyName);
					// The file name is copied onto the loaded strategy so a later Save writes back
					// to the same file.
					dmmControl.Strategy.FileName = filename;
					dmmControl.CreateTimedOrders();
					dmmControl.RestartRecording();
				}

			}
			else if (ENUM_RUNNIG_STATE.STOP_TIME == state)
			{
				activityCtrl.Write("Scheduled startegy {0} is being stopped...", strategy.StrategyName);
				dmmControl.Strategy = new DMMStrategy();
				// DMM updates stay suspended while CloseAll runs, so the timer handler neither
				// updates trades nor runs tasks over the closing trades. Updates resume even if
				// closing threw.
				dmmControl.SuspendUpdate = true;
				bool res = false;
				try
				{
					res = CTrade.CloseAll();
				}
				catch
				{
					activityCtrl.Write("Closing all trades failed");
				}
				// DMM rows are cleared only when CloseAll reports success. A false result or an
				// exception leaves them in place.
				if (res)
				{
					dmmControl.ClearDMMRows();
				}

				dmmControl.SuspendUpdate = false;

			}
		}
		// OnNewTrade
		private void TradeCollection_OnNewTrade(ClassLib.Trading.CTrade trade)
		{
			// Posted to the Dispatcher so the journal control is touched only on the UI thread.
			Dispatcher.BeginInvoke(() =>
			{
				JournalWrite("New {0} ok", trade.ToString());
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		// OnTradeClosed
		private void TradeCollection_OnTradeClosed(ClassLib.Trading.CTrade trade)
		{
			var sMessage = string.Format("{0} closed", trade.ToString());
			// The close reason comes from tags in the trade comment. For example, a comment
			// containing "[sl]" logs "<trade> closed by SL". "[sl]" is checked first, so it wins
			// if both tags appear; with neither tag only "closed" is logged.
			if (trade.Comment.IndexOf("[sl]") >= 0)
			{
				sMessage = string.Format("{0} by SL", sMessage);
			}
			else if (trade.Comment.IndexOf("[tp]") >= 0)
			{
				sMessage = string.Format("{0} by TP", sMessage);
			}
			Dispatcher.BeginInvoke(() =>
			{
				JournalWrite(sMessage);
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		#endregion


		#region UI Connection Checmark Control

		/// <summary>
		/// Handler for the pipe's lost-connection event; the image swap is posted to the UI thread.
		/// </summary>
		protected void ConnectionLost()
		{
			Dispatcher.BeginInvoke(() =>
			{
				ShowConnectionImage(false);
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		protected void ConnectionRestored()
		{
			Dispatcher.BeginInvoke(() =>
			{
				ShowConnectionImage(true);
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// Exactly one of the two status images is visible after each call.
		/// </summary>
		protected void ShowConnectionImage(bool isConnected)
		{
			ConnectedImage.Visibility = (isConnected ? Visibility.Visible : Visibility.Hidden);
			ConnectionLostImage.Visibility = (isConnected ? Visibility.Hidden : Visibility.Visible);
		}

		#endregion

		#region Trading helpers

		/// <summary>
		/// Returns false when the bridge refuses the close or throws. Exceptions go to the journal
		/// instead of propagating, and the activity message is written only on success.
		/// </summary>
		private bool CloseTrade(int ticket, string activityMessage)
		{
			bool closed = true;
			try
			{
				closed = CTrade.CloseTrade(ticket, 0);  // 0 lots closes the whole trade
				if (closed && activityMessage != null)
				{
					WriteToActivity(activityMessage);
				}
			}
			catch (Exception ex)
			{
				JournalWrite("Closing trade #{0} failed: {1}", ticket, ex.Message);
				closed = false;
			}
			return closed;
		}

		/// <summary>
		/// Same contract as CloseTrade, but it closes the position on a whole symbol.
		/// </summary>
		private bool ClosePosition(string symbol, string activityMessage)
		{
			bool closed = true;
			try
			{
				closed = CTrade.ClosePosition(symbol, 100);
			}
			catch (Exception ex)
			{
				closed = false;
				JournalWrite("Closing {0} position failed: {1}", symbol, ex.Message);
			}

			if (closed)
			{
				if (activityMessage != null)
				{
					WriteToActivity(activityMessage);
				}
			}
			return closed;
		}

		/// <summary>
		/// Runs on a background thread when started from the Close All action and on the UI thread
		/// when the DMM close time triggers it. That is why the journal and DMM updates go through
		/// Dispatcher.Invoke.
		/// </summary>
		private void CloseAllTrade()
		{
			dmmControl.SuspendUpdate = true;  // stop updates until we finish closing trades	
			bool closed = false;
			try
			{
				closed = CTrade.CloseAll();
			}
			catch
			{
				closed = false;
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => JournalWrite("Closing all trades failed")));
			}
			if (closed)
			{
				// After a successful close, the DMM control receives an empty collection so its
				// rows clear without waiting for the next timer refresh.
				var emptyCollection = new ClassLib.Trading.CTradeCollection();
				Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => dmmControl.Update(ref emptyCollection)));
			}
			// Reached on failure too, so an exception from CloseAll never leaves updates
			// suspended.
			dmmControl.SuspendUpdate = false;  // resume updates (if not exiting at User's request)
		}

		/// <summary>
		/// Shows a trade list supplied by the DMM control in the tab header, the trades grid and
		/// the DMM control. It does not assign m_tradeCollection, which the next timer update
		/// refreshes.
		/// </summary>
		private void UpdateDMMTradeList(ref ClassLib.Trading.CTradeCollection tradeCollection)
		{
			tabTrades.Header = $"Trades ({tradeCollection.Count})";
			tradesControl.Update(ref tradeCollection);
			dmmControl.Update(ref tradeCollection);
		}

		#endregion

		//Balance Graph

		protected void InitBalanceChart()
		{
			// The chart window has no owner, is offset from the main window and is seeded with the
			// current balance. It is not shown until BalanceGraph_Click calls Show.
			m_balanceGraph = new BalanceChartWindow();
			m_balanceGraph.Owner = null;
			m_balanceGraph.Left = this.Left + 70;
			m_balanceGraph.Top = this.Top + 100;
			// Needs m_account already refreshed, which is why it is called from OnConnected after
			// the connection exists.
			m_balanceGraph.ChartControl.IsBalanceGraph = (Application.Current as App).AppSettings.IsBalanceGraph;
			m_balanceGraph.ChartControl.Initialize(m_account.Balance);
		}


		#region MainWindow constructor & overrides

		/// <summary>
		/// Builds the account object and prepares the grids only. The connection is made later, in
		/// OnContentRendered.
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			m_isStopped = false;
			m_account = new ClassLib.Trading.CAccount();
			AddHotKeys();

			// Init trades and recordings data grids first time
			tradesControl.Clear();
			tradesControl.OnContextMenu += this.OnContextMenu;
			RecordingsCntrl.Clear();
			RecordingsCntrl.StrategyStatsCollection = new ClassLib.Trading.CStrategyStatsCollection();
			// Saved strategy statistics are loaded at startup, so the Recordings tab is filled
			// before any connection.
			RecordingsCntrl.StrategyStatsCollection.Load();
			RecordingsCntrl.Update();
		}

		/// <summary>
		/// Startup sequence once the window appears. A failed subscription check or connection
		/// shuts the application down, and a launched update ends startup early.
		/// </summary>
		protected override void OnContentRendered(EventArgs e)
		{
			base.OnContentRendered(e);
			if (CheckForUpdate())
			{
				return;
			}
			if (!CheckSubscription())
			{
				Application.Current.Shutdown();
				return;
			}

			if (!Connect())
			{
				Application.Current.Shutdown();
				return;
			}
			// OnConnected is posted rather than called, so it runs after this override has
			// returned.
			Dispatcher.BeginInvoke(() =>
			{
				OnConnected();
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// Returns true only when an update was found and the updater was launched. A first
		/// command-line argument containing "u", such as "-u", skips the check.
		/// </summary>
		private bool CheckForUpdate()
		{
			var updater = new CUpdater();
			var arguments = System.Environment.GetCommandLineArgs();
			if (arguments == null || arguments.Length < 2 || !arguments[1].Contains("u"))
			{
				if (updater.CheckForUpdate())
				{
					// new version available for installation
					System.Diagnostics.Process.Start("Update.exe");
					// The running process is then asked to close its main window while the updater
					// takes over.
					var proc = System.Diagnostics.Process.GetCurrentProcess();
					proc.CloseMainWindow();
					proc.Close();
					proc.Dispose();

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Maps ValidateClient's result to a decision. A positive day count continues, with a
		/// warning at 3 days or fewer. 0 means expired and stops startup. -2 (server unreachable)
		/// continues. Any other value opens the sign-in dialog, whose answer decides.
		/// </summary>
		protected bool CheckSubscription()
		{
			int result = CProtection.ValidateClient();
			if (result > 0)
			{
				// show warning if subscription will expire in <= 3 days
				if (result <= SUBCRIPTION_WARNING_DAYS)
				{
					Window dlg = new SubscriptionDialog(result);
					dlg.Owner = Application.Current.MainWindow;
					dlg.ShowDialog();
				}
				// Plural suffix: 1 gives "1 day" and 2 gives "2 days".
				this.JournalWrite("Subscription expires in {0} day{1}", result, (result > 1) ? "s" : "");
				return true;
			}
			else if (0 == result)
			{
				// expired
				Window dlg = new SubscriptionDialog(0);
				dlg.Owner = Application.Current.MainWindow;
				dlg.ShowDialog();
				this.JournalWrite("Subscription has expired");
				return false;
			}
			else if (-2 == result)
			{
				// cannot connect to server
				return true;
			}

			// invalid or no local subscription file
			var login = new SignIn();
			login.Owner = this;
			login.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			bool? ok = login.ShowDialog();
			// The sign-in result is returned to the caller; false makes OnContentRendered shut the
			// application down.
			if (ok.Value)
			{
				JournalWrite("Subscription expires in {0} days", login.SubscriptionDays);
			}
			return (bool)ok;
		}

		/// <summary>
		/// Order matters here. The timer is stopped before the gate is disposed. Settings are saved
		/// before the chart is closed, because SaveSettings reads the chart's balance/equity mode
		/// and stores true once m_balanceGraph is null.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// When Journal TAB is active closing from taskbar or alt-F4 may not get us to displispose chart
			// so we dispose it by brute force to assure it is disposed as we really need balance/equity
			// history recorded for the account
			m_isStopped = true; // CM callback should not fire

			// Stop updating
			if (m_updateTimer != null)
			{
				m_updateTimer.Stop();
				m_updateTimer.Dispose();
				m_updateTimer = null;
			}
			m_resetEvent.Dispose();
			SaveSettings();
			if (m_balanceGraph != null)
			{
				m_balanceGraph.Hide();
				m_balanceGraph.Close();
				m_balanceGraph = null;
			}
			WriteToActivity("Application closed");
			base.OnClosing(e);
		}

		/// <summary>
		/// Disposes the static mutex shared through CTrade and clears the reference once the window
		/// has closed.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			// CM callback comes across thread so we must wait here and dispose resourcess
			// otherwise ClassLib.Trading.dll will leak its Mutex object
			CTrade.s_mutex.Dispose();
			CTrade.s_mutex = null;
			base.OnClosed(e);
		}

		#endregion

		#region Connection to MT4 Server & load initial balance/history data

		// called only once when opening pipe connection to MT4 server
		private bool Connect()
		{
			string server = null;

			// Keep trying to open the pipe until error type different then escape, time-out or pipe busy
			// time-out unlikely here but we must check anyway becuase we don't wait
			while (true)
			{
				try
				{
					// Server() both exercises the pipe and returns the server name. On failure the
					// user is asked whether to retry; No makes startup shut down, and Yes loops
					// back.
					server = m_account.Server();
				}
				catch (Exception ex)
				{
					JournalWrite("MT4Bridge connection error: {0}", ex.Message);
					string msg = ex.Message + "\n\nTry again?";
					var ret = MessageBoxEx.Show(this, msg, "Connection error", MessageBoxButton.YesNo, MessageBoxImage.Error);
					if (MessageBoxResult.No == ret)
					{
						// FATAL: connection error
						return false;
					}
					continue;
				}
				break;
			}
			// connected!
			// get account data
			m_account.Refresh();

			// Settings are applied only after connecting, because ApplySettings may call
			// DefaultPairs, which reads symbols through the bridge.
			ApplySettings();
			WriteToActivity("Connection established: Account# {0:d} at {1}", m_account.AccountNumber, server);
			JournalWrite("MT4Bridge connection established: {0:d}: {1}", m_account.AccountNumber, server);
			return true;
		}

		// assumes CSymbol.s_info has been initialized
		protected int DefaultPairs(ref string[] arrPairs)
		{
			// Returns the count of visible symbols found, not the array length after truncation.
			// With 10 visible symbols the array keeps the first 6 and 10 is returned. When an
			// exception is thrown, 0 is returned.
			int nFoundPairs = 0;
			try
			{
				nFoundPairs = CSymbol.AllSymbolNames(ref arrPairs, true);  // only "visible" (green in MT4 platform)
				int MAX_ARBITRARY_DEFAULT_PAIRS = 6;
				if (arrPairs != null && nFoundPairs > MAX_ARBITRARY_DEFAULT_PAIRS)
				{
					// if no settings file found default to first six (or less) avaliable symbols
					Array.Resize(ref arrPairs, MAX_ARBITRARY_DEFAULT_PAIRS);
				}
			}
			catch (Exception ex)
			{
				JournalWrite("MainWindow.DefalutPairs() failed: {0}", ex.Message);
				nFoundPairs = 0;
			}
			return nFoundPairs;
		}


		// Connection is successufl so we can fill all data controls with data
		protected void OnConnected()
		{
			// Subscriptions to the pipe's static connection events, which swap the status images.
			MTClientPipe.OnConnectionLost += this.ConnectionLost;
			MTClientPipe.OnConnectionRestored += this.ConnectionRestored;

			// here we should actually have account data
			m_account.Refresh();
			balanceControl.Update(m_account.Currency, m_account.Balance, m_account.Equity, m_account.Margine, m_account.FreeMargine, m_account.Profit);

			// Get current trade list and categorize trades
			m_tradeCollection = new ClassLib.Trading.CTradeCollection();
			// Trade events are wired before any trades are read into the collection.
			m_tradeCollection.OnNewTrade += new ClassLib.Trading.CTradeCollection.OnNewTradeEventHandler(TradeCollection_OnNewTrade);
			m_tradeCollection.OnTradeClosed += new ClassLib.Trading.CTradeCollection.OnTradeClosedEventHandler(TradeCollection_OnTradeClosed);

			// Get all trades (active & pending), split them in categories and pass to list controls
			m_tradeCollection.GetActiveTrades();  // also updates profit 
			tradesControl.Initiate(m_tradeCollection);
			tabTrades.Header = $"Trades ({m_tradeCollection.Count})";

			scheduledTasksControl.OnNewButton += this.ScheduledNew_Click;
			scheduledTasksControl.OnOpenButton += this.ScheduledOpen_Click;
			scheduledTasksControl.OnRunButton += this.ScheduledRun_Click;
			scheduledTasksControl.OnStopButton += this.ScheduledStop_Click;

			// DMM Control table

			var appSettings = (Application.Current as App).AppSettings;
			dmmControl.SetActivityLog(activityCtrl);
			// The DMM control receives a reference to the same collection the timer updates.
			dmmControl.Initialize(appSettings.DMMSettings, ref m_tradeCollection);
			// Initial margins are computed with 0 as the starting balance; later refreshes pass
			// the chart's initial balance.
			dmmControl.UpdateMarginsCntrl(ref m_account, 0);
			dmmControl.OnContextMenu += this.OnContextMenu;

			// Init balance/equity chart
			InitBalanceChart();

			// initialize and start the timer UI update timer
			m_updateTimer = new System.Timers.Timer(UPDATE_TIMER_STEP);
			m_updateTimer.Elapsed += UpdateTimer_Elapsed;
			m_updateTimer.AutoReset = false;
			m_updateTimer.Start();
			m_resetEvent.Set();
		}

		/// <summary>
		/// Restores window placement, tab-row height, DMM visible pairs, alert defaults and the
		/// title from the loaded settings. A RestoreBounds of Rect.Empty means no saved placement,
		/// so the default size stays.
		/// </summary>
		protected void ApplySettings()
		{
			CAppSettings settings = (Application.Current as App).AppSettings;
			this.WindowState = settings.WindowState;
			if (settings.RestoreBounds != System.Windows.Rect.Empty)
			{
				this.Left = settings.RestoreBounds.Left;
				this.Top = settings.RestoreBounds.Top;
				this.Width = settings.RestoreBounds.Width;
				this.Height = settings.RestoreBounds.Height;
				AdjustWindowSize();
			}

			if (settings.TabControlRowHeight > 0)
			{
				TabControlRow.Height = new GridLength(settings.TabControlRowHeight);
			}

			// When no pairs are saved, up to the first six visible symbols become the DMM layout.
			if (settings.DMMSettings.arrVisiblePairs == null)
			{
				// For the first use of the DMM Control or
				// when default trading layout settings file called settings.dmm cannot be loaded from user dir
				// settings.dmm will be created in DMM Control SaveSettings()
				DefaultPairs(ref settings.DMMSettings.arrVisiblePairs);
			}

			if (settings.DefaultAlertBoxParams != null)
			{
				CAlertBoxParams.DefaultParams = settings.DefaultAlertBoxParams;  // update Alert box default params from previous session
			}

			(Application.Current as App).UpdateWindowTitle(settings.DMMSettings.StartegyFileName);
			// On the call from Connect the chart does not exist yet; InitBalanceChart applies the
			// same flag itself.
			if (m_balanceGraph != null)
			{
				m_balanceGraph.ChartControl.IsBalanceGraph = settings.IsBalanceGraph;
			}
		}

		/// <summary>
		/// Copies window placement, tab-row height, alert defaults, chart mode and DMM settings
		/// into the shared settings object and saves it.
		/// </summary>
		protected void SaveSettings()
		{
			if (dmmControl.DMMSettings == null)
			{
				return;  // closed before the DMM control was initialised: keep the settings of the last session
			}
			CAppSettings settings = (Application.Current as App).AppSettings;
			settings.WindowState = this.WindowState;
			settings.RestoreBounds = this.RestoreBounds;
			settings.TabControlRowHeight = TabControlRow.Height.Value;
			settings.DefaultAlertBoxParams = new CAlertBoxParams(CAlertBoxParams.DefaultParams); // for next session
			settings.IsBalanceGraph = (m_balanceGraph != null) ? m_balanceGraph.ChartControl.IsBalanceGraph : true;
			settings.DMMSettings = dmmControl.DMMSettings;
			settings.Save();
		}

		// in rare cases window might be resized so as not to see the botton part - user can not bring window to visible area
		private bool AdjustWindowSize()
		{
			bool adjusted = false;
			double screenWidth = SystemParameters.PrimaryScreenWidth;
			double screenHeight = SystemParameters.PrimaryScreenHeight;
			if (screenWidth > 0 && this.Width > screenWidth)
			{
				this.Left = 0;
				this.Width = screenWidth;
				adjusted = true;
				JournalWrite("Window width is adjusted to monitor width {0:F0} pxls", screenWidth);
			}
			if (screenHeight > 0 && this.Height > screenHeight)
			{
				this.Top = 0;
				this.Height = screenHeight;
				adjusted = true;
				JournalWrite("Window height is adjusted to monitor height {0:F0} pxls", screenHeight);
			}
			return adjusted;
		}

		/// <summary>
		/// Binds Alt+B to show the balance chart and F1 to open help. Any failure here is ignored
		/// so the window still opens.
		/// </summary>
		private void AddHotKeys()
		{
			try
			{
				RoutedCommand cmd = new RoutedCommand();
				cmd.InputGestures.Add(new KeyGesture(Key.B, ModifierKeys.Alt));
				CommandBindings.Add(new CommandBinding(cmd, new ExecutedRoutedEventHandler(BalanceGraph_Click)));
				cmd = new RoutedCommand();
				cmd.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.None));
				CommandBindings.Add(new CommandBinding(cmd, new ExecutedRoutedEventHandler(HelpViewHelp_Click)));
			}
			catch
			{
			}
		}
		#endregion

		#region MenuItems Event handlers

		private void FileVisualPairs_Click(object sender, RoutedEventArgs e)
		{
			dmmControl.DMMSettingsDialog();
		}

		private void FileStrategy_Click(object sender, RoutedEventArgs e)
		{
			dmmControl.StrategySettingsDialog();
		}

		private void File_OpenDataFolder(object sender, RoutedEventArgs e)
		{
			// Opens the application data folder through the shell, which is why UseShellExecute is
			// set for a folder path.
			var psi = new ProcessStartInfo
			{
				FileName = CAppSettings.AppDataFolder,
				UseShellExecute = true,
				Verb = "open"
			};
			Process.Start(psi);
		}

		private void FileExit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void StrategyNew_Click(object sender, RoutedEventArgs e)
		{
			dmmControl.NewStrategySettingsDialog();
		}

		private void StrategyOpen_Click(object sender, RoutedEventArgs e)
		{
			dmmControl.OpenStrategy();
		}

		/// <summary>
		/// A strategy without a file name has never been saved, so Save behaves like Save As.
		/// </summary>
		private void StrategySave_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(dmmControl.Strategy.FileName))
			{
				StrategySaveAs_Click(sender, e);
			}
			else
			{
				dmmControl.Strategy.Save(dmmControl.Strategy.FileName);
			}
		}

		private void StrategySaveAs_Click(object sender, RoutedEventArgs e)
		{
			dmmControl.SaveStrategyAs();
		}

		private void ScheduledNew_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new ControlLib.ScheduledTasksDialog(null);
			dlg.Owner = Application.Current.MainWindow;
			dlg.ShowDialog();
		}

		private void ScheduledOpen_Click(object sender, RoutedEventArgs e)
		{
			// Same file dialog as ScheduledRun_Click, but the chosen file is opened in the editing
			// dialog rather than run.
			var openScheduledFileDialog = new OpenFileDialog();
			openScheduledFileDialog.InitialDirectory = CScheduledTasks.GetDefaultDirectory();
			openScheduledFileDialog.DefaultExt = CScheduledTasks.DEFAULT_EXT;
			openScheduledFileDialog.Filter = string.Format("Scheduled Strategies ({0})|*{0}", CScheduledTasks.DEFAULT_EXT);
			openScheduledFileDialog.FileName = null;
			// Show open file dialog box and load local settings file
			bool ok = (bool)openScheduledFileDialog.ShowDialog();
			// A cancelled dialog gives false, and nothing opens.
			if (ok && openScheduledFileDialog.FileName != null)
			{
				var dlg = new ControlLib.ScheduledTasksDialog(openScheduledFileDialog.FileName);
				dlg.Owner = Application.Current.MainWindow;
				dlg.ShowDialog();
			}

		}

		private void ScheduledRun_Click(object sender, RoutedEventArgs e)
		{
			var openScheduledFileDialog = new OpenFileDialog();
			openScheduledFileDialog.InitialDirectory = CScheduledTasks.GetDefaultDirectory();
			openScheduledFileDialog.DefaultExt = CScheduledTasks.DEFAULT_EXT;
			openScheduledFileDialog.Filter = string.Format("Scheduled Strategies ({0})|*{0}", CScheduledTasks.DEFAULT_EXT);
			openScheduledFileDialog.FileName = null;
			// Show open file dialog box and load local settings file
			bool ok = (bool)openScheduledFileDialog.ShowDialog();
			if (ok && openScheduledFileDialog.FileName != null)
			{
				// Running a schedule first clears the current strategy and applies none. From then
				// on, each timer tick polls the schedule through ExecuteScheduledTasks.
				dmmControl.Strategy = new DMMStrategy();
				dmmControl.ApplyStrategy(null);
				dmmControl.ScheduledTasks = new CScheduledTasks(openScheduledFileDialog.FileName);
				activityCtrl.Write("Scheduled startegies {0} started", dmmControl.ScheduledTasks.ScheduledStrategiesName);
				scheduledTasksControl.UpdateControlsOnStart(dmmControl.ScheduledTasks.ScheduledStrategiesName);
			}
		}

		private void ScheduledStop_Click(object sender, RoutedEventArgs e)
		{
			// Setting ScheduledTasks to null stops the polling in the timer handler.
			activityCtrl.Write("Scheduled startegies {0} stopped", dmmControl.ScheduledTasks.ScheduledStrategiesName);
			dmmControl.ScheduledTasks = null;
			scheduledTasksControl.UpdateControlsOnStop();
		}

		private void Trading_NewMarketOrder_Click(object sender, RoutedEventArgs e)
		{
			ShowNewTradeDialog();
		}

		private void Trading_CloseAllTRades_Click(object sender, RoutedEventArgs e)
		{
			// Goes through the context-menu path, so the menu item gets the same confirmation and
			// background close.
			OnContextMenu(ENUM_ACTION_CODE.CLOSE_ALL_TRADES, 0, null, null);
		}

		private void BalanceGraph_Click(object sender, RoutedEventArgs e)
		{
			// Shows the chart if it is hidden or restores it if minimized, and focuses it in every
			// case.
			if (!m_balanceGraph.IsVisible)
			{
				m_balanceGraph.Show();
			}
			else if (WindowState.Minimized == m_balanceGraph.WindowState)
			{
				m_balanceGraph.WindowState = WindowState.Normal;
			}
			m_balanceGraph.Focus();

		}

		#endregion

		#region Helpers

		private void ShowNewTradeDialog(string pair = null)
		{
			// The dialog starts from the saved default order parameters and the current balance
			// and currency.
			NewTradeDialog dlg = new NewTradeDialog((Application.Current as App).AppSettings.DefaultOrderParams, pair, m_account.Balance, m_account.Currency);
			dlg.Owner = this;
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			bool ok = (bool)dlg.ShowDialog();
			(Application.Current as App).AppSettings.DefaultOrderParams = dlg.DefalutOrderParams;  // in case user checked "Keep these settings" remember it for next time
			// Default order parameters are stored whether the dialog was accepted or cancelled;
			// only an accepted trade is logged.
			if (ok)
			{
				WriteToActivity("User created {0}", dlg.NewTrade.ToString());
			}
		}

		private void ShowNewTradeSimpleDialog(string pair)
		{
			NewTradeSimpleDialog dlg = new NewTradeSimpleDialog(pair);
			dlg.Owner = this;
			dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			bool ok = (bool)dlg.ShowDialog();
			if (ok)
			{
				// NewTrade may be null after OK; it is then logged as "n/a".
				WriteToActivity("User created {0}", dlg.NewTrade != null ? dlg.NewTrade.ToString() : "n/a");
			}
		}

		#endregion
		#region Help/About

		private void HelpViewHelp_Click(object sender, RoutedEventArgs e)
		{
			// Opens the help page in the default browser through the shell.
			Uri helpUri = new Uri(HELP_URL, UriKind.Absolute);
			Process.Start(new ProcessStartInfo(helpUri.AbsoluteUri) { UseShellExecute = true });
		}

		private void HelpAbout_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Get this application Assembly Information.
				Assembly thisAssembly = Assembly.GetExecutingAssembly();
				var assemblyName = thisAssembly.GetName();

				string msg = string.Format("{0}\r\nCopyright: {1}\r\nVersion: {2}\r\n{3}"
										, (thisAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0] as AssemblyTitleAttribute).Title
										, (thisAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true)[0] as AssemblyCopyrightAttribute).Copyright
										, assemblyName.Version.ToString()
										, (thisAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), true)[0] as AssemblyDescriptionAttribute).Description
										);

				MessageBoxEx.Show(this, msg, "About", MessageBoxButton.OK);

			}
			catch { }
		}
		#endregion



		#region DataGrids context callback & DMM journaling

		/// <summary>
		/// Single callback for the trades grid and the DMM control; each action code uses only the
		/// arguments it needs. Dialog and single-close actions are posted to the Dispatcher. Close
		/// All asks for confirmation first, then closes on a new thread.
		/// </summary>
		private void OnContextMenu(ENUM_ACTION_CODE actionCode, int ticket, string symbol, object param)
		{
			switch (actionCode)
			{
				case ENUM_ACTION_CODE.NEW_TRADE:
					Dispatcher.BeginInvoke(() =>
					{
						ShowNewTradeSimpleDialog(symbol);
					}, System.Windows.Threading.DispatcherPriority.Normal);
					break;
				case ENUM_ACTION_CODE.CLOSE_TRADE:
					Dispatcher.BeginInvoke(() =>
					{
						CloseTrade(ticket, string.Format("User closed #{0}", ticket));
					}, System.Windows.Threading.DispatcherPriority.Normal);
					break;
				case ENUM_ACTION_CODE.CLOSE_POSITION:
					Dispatcher.BeginInvoke(() =>
					{
						ClosePosition(symbol, string.Format("User closed {0} position", symbol));
					}, System.Windows.Threading.DispatcherPriority.Normal);
					break;
				case ENUM_ACTION_CODE.CLOSE_ALL_TRADES:
					var answer = MessageBox.Show(" All trades will be closed. Continue?", "Close All Trades", MessageBoxButton.YesNo);
					if (MessageBoxResult.Yes == answer)
					{
						WriteToActivity("User is closing all trades...");
						dmmControl.ResetLastOperation();  // allow again DMM to make these trades if it wants
						Thread tCloseAll = new Thread(new ThreadStart(CloseAllTrade));
						tCloseAll.Start();
					}
					break;
				case ENUM_ACTION_CODE.NEW_STRATEGY_STATS:
					// The account number is filled in here, because this window holds the account.
					// A failed Add is reported, but the view is refreshed anyway.
					if (param is CStrategyStats)
					{
						var cntxParam = param as CStrategyStats;
						// MainWindow is the only place where we have Account number object so we complete the data and add to recordings
						cntxParam.AccountID = m_account.AccountNumber.ToString();
						cntxParam.WorkspaceName = null;

						if (!RecordingsCntrl.StrategyStatsCollection.Add(cntxParam))
							WriteToActivity("Strategy statistics could not be saved");
						RecordingsCntrl.Update();
					}
					break;
				// For this action the symbol argument carries the new strategy name.
				case ENUM_ACTION_CODE.STRATEGY_NAME_CHANGED:
					(Application.Current as App).UpdateWindowTitle(symbol);
					break;
				case ENUM_ACTION_CODE.UPDATE_TRADES_VIEW:
					if (param is CTradeCollection)
					{
						// DMM Control sent us one-time updated trade list because user deleted or reload strategy settings
						// which affected trade list - so we must call UpdateDmmState
						var dmmUpdatedTrades = new ClassLib.Trading.CTradeCollection((param as CTradeCollection));
						// The grid update is posted with a new collection built from the list the
						// DMM control sent.
						Dispatcher.BeginInvoke(() =>
						{
							UpdateDMMTradeList(ref dmmUpdatedTrades);
						}, System.Windows.Threading.DispatcherPriority.Normal);
					}
					break;
			}
		}
		#endregion

		#region Bring Window To Foreground
		/// <summary>
		/// Restores a minimized or hidden window, then activates it. Toggling Topmost on and off
		/// lifts the window above others without leaving it pinned on top.
		/// </summary>
		public void BringToForeground()
		{
			if (WindowState == WindowState.Minimized || Visibility == Visibility.Hidden)
			{
				Show();
				WindowState = WindowState.Normal;
			}

			// According to some sources these steps gurantee that an app will be brought to foreground.
			this.Activate();
			this.Topmost = true;
			this.Topmost = false;
			this.Focus();
		}
		#endregion

		#region Writing to Activity & Journal
		/// <summary>
		/// Activity log for trading events; calls made while the control field is null are dropped.
		/// </summary>
		public void WriteToActivity(string format, params object[] args)
		{
			if (activityCtrl != null)
			{
				activityCtrl.Write(format, args);
			}
		}

		/// <summary>
		/// Journal for connection and diagnostic messages, with the same null guard.
		/// </summary>
		public void JournalWrite(string format, params object[] args)
		{
			if (journalControl != null)
			{
				journalControl.Write(format, args);
			}
		}
		#endregion
	}
}
