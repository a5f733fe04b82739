/*
 * Shows one strategy run's statistics in a WPF window and can export what is shown to a
 * semicolon-delimited CSV file. A constructor passes a CStrategyStats record to InitControls,
 * which fills the header labels and builds three list sources: parameters, rules and
 * per-instrument P/L. Export then reads the displayed label and list contents back, not the
 * record, so the file matches the screen. m_strategyStats is kept only to build the default file
 * name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using Microsoft.Win32;

using ClassLib.Core;
using ClassLib.Trading;

namespace ControlLib
{
	/// <summary>
	/// Interaction logic for StrategyStats_Viewer.xaml
	/// </summary>
	public partial class StrategyStats_Viewer : Window
	{
		/// <summary>
		/// Name of the export folder that GetDefaultDirectory creates next to the application data
		/// path.
		/// </summary>
		private const string EXPORT_DEFAULT_DIR = "Stats";
		private const string EXPORT_DEFAULT_EXT = "csv";
		/// <summary>
		/// Field separator for every exported row, including the section headers.
		/// </summary>
		private const Char DELIMITER = ';';

		/// <summary>
		/// Stays null when the window is built with a null record, which makes GetDefaultFilename
		/// return an empty name.
		/// </summary>
		private CStrategyStats m_strategyStats = null;

		#region Constructor(s)

		public StrategyStats_Viewer(CStrategyStats strategyStats)
		{
			InitializeComponent();

			// With null input the controls keep their XAML defaults, and every list source stays
			// unset, so Export writes only the seven header rows.
			if (null == strategyStats) return;

			InitControls(strategyStats);

			m_strategyStats = strategyStats;
		}

		public StrategyStats_Viewer()
		{
			InitializeComponent();

			// Builds a fixed record in code so the window can be opened without data; only fields
			// that InitControls reads change what is shown.
			CStrategyStats strategyStats = new CStrategyStats()
			{
				ID = 12,

				WorkspaceName = "Workspace1",
				AccountID = "000-000-0000000-000    ",

				StartTimeUTC = new DateTime(2017, 05, 24, 06, 24, 31),
				StopTimeUTC = new DateTime(2017, 05, 24, 14, 56, 12),

				ArrStrategyRules = new string[]{"-15\tR2x R2x R2x R2x R2x R2x X", "15\tX"},
				IsStrategyEnabled = true,

				MaxUsedMargin = 25,
				MaxFloatingPL = 5,
				MaxPipValue = 2.225,

				CloseByPLMoreThan = 2.5,
				CloseByPLessThan = 0,

				ReturnOnInvestment = -0.21,

				UsedMargin_start = 2.5,
				UsedMargin_high = 10.75,
				UsedMargin_highTimestamp = new DateTime(2017, 05, 24, 06, 24, 31),
				UsedMargin_low = 0.25,
				UsedMargin_lowTimestamp = new DateTime(2017, 05, 24, 06, 24, 31),
				UsedMargin_average = 2.25,
				UsedMargin_end = 1.15,
				FloatingPL_start = -1.4,
				FloatingPL_high = 1.25,
				FloatingPL_highTimestamp = new DateTime(2017, 05, 24, 08, 45, 31),
				FloatingPL_low = -2.21,
				FloatingPL_lowTimestamp = new DateTime(2017, 05, 24, 08, 45, 31),
				FloatingPL_average = 0.56,
				FloatingPL_end = 0.11,

				Risk_start = 12.34,
				Risk_high = 75.22,
				Risk_highTimestamp = new DateTime(2017, 05, 24, 12, 45, 31),
				Risk_low = 2.4,
				Risk_lowTimestamp = new DateTime(2017, 05, 24, 13, 15, 11),
				Risk_average = 56.11,
				Risk_end = 33.82,

				Reward_start = 0.04,
				Reward_high = 0.98,
				Reward_highTimestamp = new DateTime(2017, 05, 24, 11, 41, 38),
				Reward_low = 0.01,
				Reward_lowTimestamp = new DateTime(2017, 05, 24, 10, 46, 12),
				Reward_average = 0.61,
				Reward_end = 0.31
			};

			InitControls(strategyStats);

			m_strategyStats = strategyStats;
		}

		#endregion Constructor(s)

		private void InitControls(CStrategyStats strategyStats)
		{
			workspaceTB.Content		= (null == strategyStats.WorkspaceName) ? "" : strategyStats.WorkspaceName;
			accountTB.Content		= strategyStats.AccountID;
			startTimeTB.Content		= strategyStats.StartTimeUTC.ToString("yyyy.MM.dd HH:mm:ss");
			endTimeTB.Content		= strategyStats.StopTimeUTC.ToString("yyyy.MM.dd HH:mm:ss");
			// Zero or negative balances show as blank rather than "0.00", and the export then
			// writes an empty cell.
			startBalanceTB.Content	= (strategyStats.InitBalance > 0) ? strategyStats.InitBalance.ToString("F2") : "";
			endBalanceTB.Content	= (strategyStats.Balance_end > 0) ? strategyStats.Balance_end.ToString("F2") : "";
			roiTB.Content			= strategyStats.ReturnOnInvestment.ToString("F4");
			nsfTB.Content			= strategyStats.NSFCount.ToString();
														  
			maxUsedMarginTB.Content		= (strategyStats.MaxUsedMargin > 0) ? strategyStats.MaxUsedMargin.ToString("F2") : "";
			// Tested with != rather than >, so negative limits still show; only an exact zero is
			// blanked.
			maxFloatingPLTB.Content		= (0 != strategyStats.MaxFloatingPL) ? strategyStats.MaxFloatingPL.ToString("F2") : "";
			maxPipValueTB.Content		= (strategyStats.MaxPipValue > 0) ? strategyStats.MaxPipValue.ToString("F2") : "";
			closeByPLMoreThanTB.Content	= (0 != strategyStats.CloseByPLMoreThan) ? strategyStats.CloseByPLMoreThan.ToString("F2") : "";
			closeByPLessThanTB.Content	= (0 != strategyStats.CloseByPLessThan) ? strategyStats.CloseByPLessThan.ToString("F2") : "";
			// A missing or empty rule list shows "Undefined" whatever IsStrategyEnabled holds.
			strategyENabledTB.Content	=
				(null == strategyStats.ArrStrategyRules || 0 == strategyStats.ArrStrategyRules.Length)
				? "Undefined"
				: strategyStats.IsStrategyEnabled ? "Enable" : "Disable";

			ParamsListView.ItemsSource = InitParamArray(strategyStats);
			RulesListView.ItemsSource = InitRulesArray(strategyStats.ArrStrategyRules);
			// Cents are turned into currency units inside InitPairPLArray; InitBalance is passed
			// so each row can work out its own ROI.
			PairPLListView.ItemsSource = InitPairPLArray(strategyStats.DicPairPLcents, strategyStats.InitBalance);
		}

		private ParamProperties[] InitParamArray(CStrategyStats strategyStats)
		{
			// Only two rows are built, Used Margin and Floating PL, in that order, which is also
			// the order of the exported parameter section.
			return new ParamProperties[]
			{
				new ParamProperties()
				{
					Name = "Used Margin",
					Start = strategyStats.UsedMargin_start,
					High = strategyStats.UsedMargin_high,
					HighTimestamp = strategyStats.UsedMargin_highTimestamp,
					Low = strategyStats.UsedMargin_low,
					LowTimestamp = strategyStats.UsedMargin_lowTimestamp,
					Average = strategyStats.UsedMargin_average,
					End = strategyStats.UsedMargin_end
				},
				new ParamProperties()
				{
					Name = "Floating PL",
					Start = strategyStats.FloatingPL_start,
					High = strategyStats.FloatingPL_high,
					HighTimestamp = strategyStats.FloatingPL_highTimestamp,
					Low = strategyStats.FloatingPL_low,
					LowTimestamp = strategyStats.FloatingPL_lowTimestamp,
					Average = strategyStats.FloatingPL_average,
					End = strategyStats.FloatingPL_end
				}
			};
		}

		private StrategyRule[] InitRulesArray(String[] rules)
		{
			// Returning null rather than an empty array makes Export leave out the whole rules
			// section.
			if (null == rules || 0 == rules.Length) return null;

			Int32 count = rules.Length;
			StrategyRule[] retArray = new StrategyRule[count];
			char[] delimiterChars = { '\t' };
			Double target = 0;

			for (Int32 idx = 0; idx < count; idx++)
			{
				retArray[idx] = new StrategyRule();

				// Each rule is expected as "target<TAB>functions"; for example "-15\tR2x X" gives
				// Target "-15" and Rules "R2x X".
				String[] words = rules[idx].Split(delimiterChars);

				// A line without exactly one tab, or with a non-numeric target, still gets a row,
				// but its Target and Rules stay null. TryParse uses the current culture.
				if (2 == words.Length && Double.TryParse(words[0], out target))
				{
					// Targets of -1 and 1 are shown as "-0" and "+0"; any other value is rounded
					// to a whole number, so 15 becomes "15".
					retArray[idx].Target = (-1 == target) ? "-0" : (1 == target) ? "+0" : target.ToString("F0");
					retArray[idx].Rules = words[1];
				}
			}

			return retArray;
		}

		private PairProfitLoss[] InitPairPLArray(Dictionary<String, Int32> dicPairPLcents, Double initBalance)
		{
			if (null == dicPairPLcents || 0 == dicPairPLcents.Count) return null;

			PairProfitLoss[] retArray = new PairProfitLoss[dicPairPLcents.Count];
			List<String> keys = new List<String>(dicPairPLcents.Keys);

			// Default string sort, so instruments are listed alphabetically both on screen and in
			// the export.
			keys.Sort();
			Int32 idx = 0;

			// Stored values are in cents; for example 1250 cents with an initial balance of 500
			// gives a P/L of 12.5 and an ROI of 2.5.
			foreach(String key in keys) retArray[idx++] = new PairProfitLoss(key, 0.01 * dicPairPLcents[key], initBalance);

			return retArray;
		}

		private void Export_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();

			saveFileDialog.InitialDirectory = GetDefaultDirectory();
			saveFileDialog.DefaultExt = EXPORT_DEFAULT_EXT;
			saveFileDialog.Filter = String.Format("CSV File |*.{0}", EXPORT_DEFAULT_EXT);
			saveFileDialog.FileName = GetDefaultFilename();

			Nullable<bool> result = saveFileDialog.ShowDialog();

			// ShowDialog returns null or false on cancel; only an explicit true writes the file.
			if (true == result) Export(saveFileDialog.FileName);
		}

		private void Export(String path)
		{			
			// CreateText overwrites an existing file at the path.
			using (StreamWriter sw = File.CreateText(path))
			{
				// Each header row holds two label/value pairs with an empty column between them,
				// e.g. "Workspace:;Workspace1;;Account:;…". The Content of each label control
				// supplies the first and fourth cells.
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, workspaceLbl.Content, workspaceTB.Content, accountLbl.Content, accountTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, maxUsedMarginLbl.Content, maxUsedMarginTB.Content, startTimeLbl.Content, startTimeTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, maxFloatingPLLbl.Content, maxFloatingPLTB.Content, endTimeLbl.Content, endTimeTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, maxPipValueLbl.Content, maxPipValueTB.Content, startBalanceLbl.Content, startBalanceTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, closeByPLMoreThanLbl.Content, closeByPLMoreThanTB.Content, endBalanceLbl.Content, endBalanceTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, closeByPLessThanLbl.Content, closeByPLessThanTB.Content, roiLbl.Content, roiTB.Content);
				sw.WriteLine("{1}{0}{2}{0}{0}{3}{0}{4}", DELIMITER, strategyENabledLbl.Content, strategyENabledTB.Content, nsfLbl.Content, nsfTB.Content);
				sw.WriteLine();

				// Each section is written only when its list has a source, and each is followed by
				// a blank line except the last.
				if (null != RulesListView.ItemsSource)
				{
					sw.WriteLine("Target{0}Functions", DELIMITER);

					foreach (Object o in RulesListView.ItemsSource)
					{
						StrategyRule rule = o as StrategyRule;

						if (null != rule) sw.WriteLine("{0}{1}{2}", rule.Target, DELIMITER, rule.Rules);
					}

					sw.WriteLine();
				}

				if (null != PairPLListView.ItemsSource)
				{
					sw.WriteLine("Instrument{0}Total P/L{0}ROI %", DELIMITER);

					foreach (Object o in PairPLListView.ItemsSource)
					{
						PairProfitLoss pl = o as PairProfitLoss;

						if (null != pl) sw.WriteLine("{0}{1}{2:F2}{1}{3:f4}", pl.Instrument, DELIMITER, pl.ProfitLoss, pl.ROI);
					}

					sw.WriteLine();
				}

				if (null != ParamsListView.ItemsSource)
				{
					sw.WriteLine("Parameter{0}Start{0}High{0}Time{0}Low{0}Time{0}Average{0}End", DELIMITER);

					foreach (Object o in ParamsListView.ItemsSource)
					{
						ParamProperties param = o as ParamProperties;

						// Timestamps are written as time of day only, so a high or low on another
						// date than the start cannot be told apart in the file.
						if (null != param) sw.WriteLine("{1}{0}{2:F2}{0}{3:F2}{0}{4:HH:mm:ss}{0}{5:F2}{0}{6:HH:mm:ss}{0}{7:F2}{0}{8:F2}", DELIMITER, param.Name, param.Start, param.High, param.HighTimestamp, param.Low, param.LowTimestamp, param.Average, param.End);
					}
				}
			}
		}

		private String GetDefaultDirectory()
		{
			// DirectoryName drops the last segment of AppDataFolder, so the Stats folder is
			// created beside that segment rather than inside it, unless the path ends with a
			// separator.
			FileInfo appDataFolder = new FileInfo(CAppSettings.AppDataFolder);
			String directory = Path.Combine(appDataFolder.DirectoryName, EXPORT_DEFAULT_DIR);

			// CreateDirectory runs before the dialog opens, so the folder exists even when the
			// export is cancelled.
			if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

			return directory;
		}

		private String GetDefaultFilename()
		{
			if (null == m_strategyStats) return String.Empty;

			// ID and UTC start date, e.g. ID 12 started 2017-05-24 gives "12.20170524.csv"; a
			// second export of the same run proposes the same name.
			return String.Format("{0}.{1:0000}{2:00}{3:00}.{4}", m_strategyStats.ID, m_strategyStats.StartTimeUTC.Year, m_strategyStats.StartTimeUTC.Month, m_strategyStats.StartTimeUTC.Day, EXPORT_DEFAULT_EXT);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and makes that call
			// return false.
			this.DialogResult = false;
		}
	}

	/// <summary>
	/// One row of RulesListView; both strings stay null for a rule line that could not be split and
	/// parsed.
	/// </summary>
	public class StrategyRule
	{
		public String Target { get; set; }
		public String Rules { get; set; }
	}

	/// <summary>
	/// One row of ParamsListView, holding the start, extremes with their times, average and end of
	/// a single tracked value.
	/// </summary>
	public class ParamProperties
	{
		public String Name { get; set; }

		public Double Start { get; set; }
		public Double High { get; set; }
		public DateTime HighTimestamp { get; set; }
		public Double Low { get; set; }
		public DateTime LowTimestamp { get; set; }
		public Double Average { get; set; }
		public Double End { get; set; }
	}

	public class PairProfitLoss
	{
		public String Instrument { get; set; }
		public Double ProfitLoss { get; set; }
		public Double ROI { get; set; }

		public PairProfitLoss()
		{
			this.Instrument = null;
			this.ProfitLoss = 0;
			this.ROI = 0;
		}

		public PairProfitLoss(String instrument, Double pl, Double initBalance)
		{
			this.Instrument = instrument;
			this.ProfitLoss = pl;
			// ROI is a percentage of the initial balance; a balance of zero or less gives 0
			// instead of dividing.
			this.ROI = (initBalance > 0) ? 100 * pl / initBalance : 0;
		}
	}
}
