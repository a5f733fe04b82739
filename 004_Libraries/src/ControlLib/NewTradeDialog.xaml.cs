/*
 * Drives a WPF window for placing a market buy or sell order on a chosen symbol, with volume
 * entered as lots or as value per pip and optional take-profit and stop-loss levels in pips, price
 * or percent of balance. The lots and pip-value handlers keep the two volume fields in step,
 * sharing a re-entrancy flag. The unit radio handlers convert the TP/SL boxes, with
 * m_marketParamType recording the unit they currently hold. Edits made after initialization
 * refresh the read-only value texts and mark the form dirty. On Buy or Sell the levels are reduced
 * to pips, optionally confirmed, and passed to CTrade.OpenTrade.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClassLib.Core;
using ClassLib.Trading;


namespace ControlLib
{
	public partial class NewTradeDialog : Window
	{
		/// <summary>
		/// Selected symbol. It is null when the symbol list was empty; margin texts are then
		/// skipped and 0.0001 per lot is used as the pip value.
		/// </summary>
		protected CSymbol m_symbol = null;
		/// <summary>
		/// Defaults read at startup and written back by Set as default and by the opt-out
		/// checkboxes of the confirmation and result dialogs.
		/// </summary>
		protected SDefalutOrderParams m_defaultParams;
		protected double m_balance;
		protected string m_accountCurrency = string.Empty;
		/// <summary>
		/// Unit the TP and SL boxes currently hold. The unit handlers read it as the source unit
		/// and overwrite it only at their end.
		/// </summary>
		protected EOrderParamType m_marketParamType;
		protected CTrade m_newTrade;
		/// <summary>
		/// True when the pip value, not the lots, is the field the user drives. It decides which
		/// field is saved as default and which is recomputed on a symbol change.
		/// </summary>
		protected bool m_inPipValueSize = true;
		/// <summary>
		/// Re-entrancy guard: each volume handler writes the other control, which could raise the
		/// other handler and loop back without this flag.
		/// </summary>
		protected bool LotsChangedInProgcess;

		/// <summary>
		/// Dependency property backing IsMarketFormDirty so XAML can bind to it; it defaults to
		/// false.
		/// </summary>
		public static readonly DependencyProperty IsMarketFormDirtyProperty = DependencyProperty.Register("IsMarketFormDirty",
																	typeof(bool), typeof(NewTradeDialog),
																	 new PropertyMetadata(false));
		/// <summary>
		/// Gets the default order parameters
		/// </summary>
		public SDefalutOrderParams DefalutOrderParams { get { return m_defaultParams; } }

		/// <summary>
		/// Gets the new trade
		/// </summary>
		public CTrade NewTrade { get { return m_newTrade; } }
		
		/// <summary>
		/// Returns true if the Market section is modified after Initialization or any setting as default.
		/// used by the parent window to determine if need to use current trading parameters
		/// </summary>
		public bool IsMarketFormDirty
		{
			get { return (bool)GetValue(IsMarketFormDirtyProperty); }
			set { SetValue(IsMarketFormDirtyProperty, value); }
		}

		/// <summary>
		/// Orders always use the lots box, even in pip-value mode, because the pip-value handler
		/// writes normalized lots there.
		/// </summary>
		protected double TradeLots
		{
			get { return lotsCB.Value; }
		}

		/// <summary>
		/// Constructor to initialize control variabls
		/// </summary>
		/// <param name="defaultOrderParams"></param>
		/// <param name="pair"></param>
		public NewTradeDialog(SDefalutOrderParams defaultOrderParams, string pair=null, double balance=0.0, string accountCurrency="")
		{
			// Must run first, since InitPairListbox fills symbolComboBox.
			InitializeComponent();

			// Returns the matched pair, else the first listed symbol, else null. The symbol is
			// built before InitControls because lot normalization and price formatting need it.
			var symName = InitPairListbox(pair);

			m_defaultParams = defaultOrderParams;
			m_symbol = symName == null ? null : new CSymbol(symName);
			m_balance = balance;
			m_accountCurrency = accountCurrency;
			// Lets XAML bindings such as IsMarketFormDirty resolve against this window.
			this.DataContext = this;

			InitControls();
			// Refreshes the value texts once the TP and SL boxes hold their defaults.
			UpdateMarginValues();
		}

		/// <summary>
		/// Check the parameters of the current user and initialize the controls appropriately
		/// </summary>
		protected void InitControls()
		{
			//Init lot sizes and vlaues
			m_inPipValueSize = m_defaultParams.VolumeInPipValue > 0;
			// A positive stored pip value selects pip-value mode. The handlers are called directly
			// because subscriptions are only attached at the end of this method.
			if (m_inPipValueSize)
			{
				pipValueNumUpDown.Value = (decimal)m_defaultParams.VolumeInPipValue;
				PipValueNumUpDown_ValueChanged(null, null);
			}
			else
			{
				// Lots are normalized by the symbol when one exists; otherwise the stored lots are
				// used as-is.
				lotsCB.Value = m_symbol != null ? m_symbol.NormalizeOrderLots(m_defaultParams.Lots) : m_defaultParams.Lots;
				LotsCB_ValueChanged(null, null);
			}

			// The pip-value box is a money amount: two decimals, steps of 0.05.
			SetNumUpDownForProfit(pipValueNumUpDown);

			//Init market TP and SL
			m_marketParamType = m_defaultParams.SLTPType;

			// Any stored type other than Pips or Price checks the Risk button.
			switch (m_marketParamType)
			{
				case EOrderParamType.Pips: marketPipsRB.IsChecked = true; break;
				case EOrderParamType.Price: marketPriceRB.IsChecked = true; break;
				default: marketRiskRB.IsChecked = true; break;
			}

			InitNumUpDown(marketTPNumUpDown, m_defaultParams.SLTPType, m_defaultParams.MarketTP);
			InitNumUpDown(marketSLNumUpDown, m_defaultParams.SLTPType, m_defaultParams.MarketSL);

			//Initialize the watcher, if this changes, need to update the trading parameters from another window
			IsMarketFormDirty = false;
			//Event handlers to watchout for a change
			lotsCB.ValueChanged += LotsCB_ValueChanged;
			pipValueNumUpDown.ValueChanged += PipValueNumUpDown_ValueChanged;
			// Any user edit of volume, TP, SL or unit refreshes the texts and flags the owner that
			// its stored trading parameters no longer match.
			lotsCB.ValueChanged += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
			pipValueNumUpDown.ValueChanged += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };

			marketTPNumUpDown.ValueChanged += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
			marketSLNumUpDown.ValueChanged += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
			marketPipsRB.Checked += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
			marketPriceRB.Checked += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
			marketRiskRB.Checked += (sender, e) => { UpdateMarginValues(); IsMarketFormDirty = true; };
		}

		/// <summary>
		/// Formats a TP/SL box for a unit and loads the stored value. A non-positive value leaves
		/// it unassigned (0, IsAssigned false), which every pip conversion treats as no level.
		/// Price boxes always start unassigned, whatever the stored value; Profit values load even
		/// when zero.
		/// </summary>
		protected void InitNumUpDown(NumericUpDownAuto control, EOrderParamType paramType, double value)
		{
			switch (paramType)
			{
				case EOrderParamType.Pips:
					SetNumUpDownForPips(control);
					if (value > 0)
					{
						control.Value = (decimal)value;
						control.IsAssigned = true;
					}
					else
					{
						control.Value = 0;
						control.IsAssigned = false;
					}
					break;
				case EOrderParamType.Price:
					SetNumUpDownForPrice(control, ref m_symbol);
					control.Value = 0;
					control.IsAssigned = false;
					break;
				case EOrderParamType.Risk:
					SetNumUpDownForRisk(control);
					if (value > 0)
					{
						control.Value = (decimal)value;
						control.IsAssigned = true;
					}
					else
					{
						control.Value = 0;
						control.IsAssigned = false;
					}
					break;
				case EOrderParamType.Profit:
					SetNumUpDownForProfit(control);
					control.Value = (decimal)value;
					control.IsAssigned = true;
					break;
			}
		}

		/// <summary>
		/// Lets the window be dragged by its title bar.
		/// </summary>
		private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		/// <summary>
		/// Ignores null selections and reselecting the current symbol, compared case-insensitively.
		/// TP and SL are first converted to pips against the old symbol's Ask, so the levels carry
		/// over as distances. The passive volume field is then recomputed: in pip-value mode, 10
		/// per pip at a pip value of 10 per lot gives 1 lot.
		/// </summary>
		private void SymbolComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var sym = symbolComboBox.SelectedItem as string;
			if (sym == null) { return; }
			if (m_symbol != null)
			{
				if (string.Compare(sym, m_symbol.Name, true) == 0) { return; }
			}
			//set to pips so that we don't have to worry about the market rate
			if (m_marketParamType != EOrderParamType.Pips)
			{
				marketPipsRB.IsChecked = true;
				OnMarketPipsChecked(null, null);
			}
			if (m_symbol != null) { m_symbol = null; }
			m_symbol = new CSymbol(sym);
			// For an invalid symbol, volume and texts are left as they were.
			if (m_symbol.IsValid())
			{
				if (m_inPipValueSize)
				{
					PipValueNumUpDown_ValueChanged(null, null);
				}
				else
				{
					LotsCB_ValueChanged(null, null);
				}
				UpdateMarginValues();
			}
		}

		private void LotsCB_ValueChanged(object sender, UnitsComboBox.ValueChangedRoutedEventArgs e)
		{
			if (LotsChangedInProgcess == false)
			{
				LotsChangedInProgcess = true;

				// Pip value = lots × pip value per lot, e.g. 2 × 10 = 20.
				pipValueNumUpDown.Value = (decimal)(m_symbol != null ? lotsCB.Value * m_symbol.PipValue : lotsCB.Value * 0.0001);
				m_inPipValueSize = false;
				UpdateMarginValues();
				LotsChangedInProgcess = false;
			}
		}

		//Need to calculate the lots value from the pip value
		private void PipValueNumUpDown_ValueChanged(object sender, NumericUpDownAuto.ValueChangedRoutedEventArgs e)
		{
			if (LotsChangedInProgcess == false)
			{
				LotsChangedInProgcess = true;

				// Lots = pip value ÷ pip value per lot, then normalized, e.g. 25 ÷ 10 = 2.5.
				// Without a positive pip value nothing changes and the mode flag is kept.
				double pval = (m_symbol != null ? m_symbol.PipValue : 0);
				if (pval > 0)
				{
					lotsCB.Value = m_symbol.NormalizeOrderLots((double)pipValueNumUpDown.Value / pval);
					m_inPipValueSize = true;
					UpdateMarginValues();
				}
				LotsChangedInProgcess = false;
			}
		}

		/// <summary>
		/// Convert the TP and SL between units
		/// </summary>
		private void OnMarketPipsChecked(object sender, RoutedEventArgs e)
		{
			// Converts from the unit in m_marketParamType. An unassigned box or a non-positive
			// result keeps the box's number and changes only its format. Price is measured as an
			// absolute distance from the current Ask for both TP and SL.
			double val = 0.0;
			if (marketTPNumUpDown.IsAssigned)
			{
				if (EOrderParamType.Price == m_marketParamType)
				{
					//price to pips
					if (m_symbol != null) { val = Math.Abs(m_symbol.PriceToPips((double)marketTPNumUpDown.Value - m_symbol.Ask())); }
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					val = RiskToPips((double)marketTPNumUpDown.Value, lotsCB.Value, m_balance);
				}
			}
			SetNumUpDownForPips(marketTPNumUpDown);
			if (val > 0) { marketTPNumUpDown.Value = (decimal)val; }
	
			val = 0.0;
			if (marketSLNumUpDown.IsAssigned)
			{
				if (EOrderParamType.Price == m_marketParamType)
				{
					//price to pips
					if (m_symbol != null) { val = Math.Abs(m_symbol.PriceToPips(m_symbol.Ask() - (double)marketSLNumUpDown.Value)); }
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					val = RiskToPips((double)marketSLNumUpDown.Value, lotsCB.Value, m_balance);
				}
			}
			SetNumUpDownForPips(marketSLNumUpDown);
			if (val > 0) { marketSLNumUpDown.Value = (decimal)val; }

			m_marketParamType = EOrderParamType.Pips;
		}

		private void OnMarketPriceChecked(object sender, RoutedEventArgs e)
		{
			//From pips to price
			if (m_symbol == null) { return; }

			// Converts to absolute prices around the current Ask, TP above and SL below. For
			// example, with Ask 1.1000 and PipsToPrice(20) = 0.0020, TP becomes 1.1020 and SL
			// 1.0980. Without a symbol the method returned before changing anything.
			double val = 0.0;
			if (marketTPNumUpDown.IsAssigned)
			{
				if (m_marketParamType == EOrderParamType.Pips)
				{
					val = m_symbol.Ask() + m_symbol.PipsToPrice((double)marketTPNumUpDown.Value);
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					val = m_symbol.Ask() + m_symbol.PipsToPrice(RiskToPips((double)marketTPNumUpDown.Value, lotsCB.Value, m_balance));
				}
			}
			SetNumUpDownForPrice(marketTPNumUpDown, ref m_symbol);
			if (val > 0) { marketTPNumUpDown.Value = (decimal)val; }

			val = 0.0;
			if (marketSLNumUpDown.IsAssigned)
			{
				if (m_marketParamType == EOrderParamType.Pips)
				{
					val = m_symbol.Ask() - m_symbol.PipsToPrice((double)marketSLNumUpDown.Value);
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					val = m_symbol.Ask() - m_symbol.PipsToPrice(RiskToPips((double)marketSLNumUpDown.Value, lotsCB.Value, m_balance));
				}
			}
			SetNumUpDownForPrice(marketSLNumUpDown, ref m_symbol);
			if (val > 0) { marketSLNumUpDown.Value = (decimal)val; }

			m_marketParamType = EOrderParamType.Price;
		}
		private void OnMarketRiskChecked(object sender, RoutedEventArgs e)
		{
			// Expresses each level as percent of balance at the current lots. Price sources first
			// become an absolute pip distance from Ask.
			double val = 0;
			if (marketTPNumUpDown.IsAssigned)
			{
				if (m_marketParamType == EOrderParamType.Pips)
				{
					val = PipsToRisk((double)marketTPNumUpDown.Value, lotsCB.Value, m_balance);
				}
				else if (EOrderParamType.Price == m_marketParamType)
				{
					//price to pips
					if (m_symbol != null)
					{
						double pips = (double)marketTPNumUpDown.Value - m_symbol.Ask();
						val = PipsToRisk(Math.Abs(m_symbol.PriceToPips(pips)), lotsCB.Value, m_balance);
					}
				}
			}
			SetNumUpDownForRisk(marketTPNumUpDown);
			if (val > 0) { marketTPNumUpDown.Value = (decimal)val; }

			val = 0;
			if (marketSLNumUpDown.IsAssigned)
			{
				if (m_marketParamType == EOrderParamType.Pips)
				{
					val = PipsToRisk((double)marketSLNumUpDown.Value, lotsCB.Value, m_balance);
				}
				else if (EOrderParamType.Price == m_marketParamType)
				{
					//price to pips
					if (m_symbol != null)
					{
						double pips = m_symbol.Ask() - (double)marketSLNumUpDown.Value;
						val = PipsToRisk(Math.Abs(m_symbol.PriceToPips(pips)), lotsCB.Value, m_balance);
					}
				}
			}
			SetNumUpDownForRisk(marketSLNumUpDown);
			if (val > 0) { marketSLNumUpDown.Value = (decimal)val; }

			m_marketParamType = EOrderParamType.Risk;
		}
		private void OnSetAsDefault(object sender, RoutedEventArgs e)
		{
			// Only the driving volume field is stored and the other is zeroed, so InitControls can
			// tell the mode from VolumeInPipValue > 0. Unassigned levels are saved as 0 and reload
			// as unassigned; the dirty flag clears because the defaults now match the form.
			m_defaultParams.Lots = m_inPipValueSize ? 0.0 : lotsCB.Value;
			m_defaultParams.VolumeInPipValue = m_inPipValueSize ? (double)pipValueNumUpDown.Value : 0.0;
			if (marketPipsRB.IsChecked.Value) { m_defaultParams.SLTPType = EOrderParamType.Pips; }
			else if (marketPriceRB.IsChecked.Value) { m_defaultParams.SLTPType = EOrderParamType.Price; }
			else { m_defaultParams.SLTPType = EOrderParamType.Risk; }
			m_defaultParams.MarketTP = marketTPNumUpDown.IsAssigned ? (double)marketTPNumUpDown.Value : 0.0;
			m_defaultParams.MarketSL = marketSLNumUpDown.IsAssigned ? (double)marketSLNumUpDown.Value : 0.0;
			IsMarketFormDirty = false;
		}
		private void OnBuyMarket(object sender, RoutedEventArgs e)
		{
			// The dialog closes with DialogResult true only when the order was placed. A declined
			// confirmation or a failed order keeps it open; the Sell handler behaves the same way.
			if (OpenTrade(CTrade.OP_BUY))
			{
				ShowResult(m_newTrade.ToString());
				DialogResult = true;
				this.Close();
			}
		}
		private void OnSellMarket(object sender, RoutedEventArgs e)
		{
			if (OpenTrade(CTrade.OP_SELL))
			{
				ShowResult(m_newTrade.ToString());
				DialogResult = true;
				this.Close();
			}
		}
		private void OnCancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}
		private bool OpenTrade(int type)
		{
			// Needs a symbol. Levels are always sent in pips, 0 meaning none. An exception from
			// CTrade.OpenTrade is shown in a message box and reported as false, leaving m_newTrade
			// unchanged.
			if (m_symbol == null) { return false; }
			double lots = TradeLots;
			double slPips = SLInPips();
			double tpPips = TPInPips();
			if (!ShowConfirmation(m_symbol.Name, type, lots, slPips, tpPips)) { return false; }

			try { m_newTrade = CTrade.OpenTrade(m_symbol.Name, type, lots, slPips, tpPips); }
			catch (Exception ex) 
			{
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
				return false; 
			}
			return true;
		}

		protected bool ShowConfirmation(string pair, int type, double lots, double slPips, double tpPips)
		{
			if (m_defaultParams.DisableConfirmation) { return true; }

			// For example, lots 0.5 with sl 20 and no tp gives "Place Buy 0.50 <pair>; sl 20.0
			// pips"; zero levels are omitted.
			string msg = string.Format("Place {0} {1:F2} {2}", type == CTrade.OP_BUY ? "Buy" : "Sell", lots, pair);
			if (slPips > 0.0) { msg = string.Format("{0}; sl {1:F1} pips", msg, slPips); }
			if (tpPips > 0.0) { msg = string.Format("{0}; tp {1:F1} pips", msg, tpPips); }

			var dlg = new NewTradeConfirmDlg(msg);
			dlg.Owner = this;
			var result = dlg.ShowDialog();
			// The dialog's opt-out checkbox is copied into the defaults, so later orders can skip
			// confirmation.
			m_defaultParams.DisableConfirmation = dlg.DisableConfrmation;
			return result.Value;
		}

		protected void ShowResult(string trade)
		{
			if (m_defaultParams.DisableSuccessMessage) { return; }
			
			var dlg = new NewTradeResultDlg(trade);
			dlg.Owner = this;
			// The result dialog returns true when its do-not-show box is ticked, which turns
			// success messages off in the defaults.
			if (dlg.ShowDialog().Value)
			{
				m_defaultParams.DisableSuccessMessage = true;
			}
		}

		/// <summary>
		/// Formatting presets, none allowing negatives: pips use one decimal and steps of 1. Price
		/// uses the symbol's digits and pip size, falling back to 4 and 0.0001. Risk percent uses
		/// two decimals and steps of 0.1.
		/// </summary>
		public static void SetNumUpDownForPips(NumericUpDownAuto control)
		{
			control.MinValue = 0;
			control.DecimalPlaces = 1;
			control.MinorDelta = 1;
		}
		public static void SetNumUpDownForPrice(NumericUpDownAuto control, ref CSymbol symbol)
		{
			control.MinValue = 0;
			control.DecimalPlaces = (symbol != null) ? symbol.Digits : 4;
			control.MinorDelta = (decimal)(symbol != null ? symbol.Pip : 0.0001);
		}
		public static void SetNumUpDownForRisk(NumericUpDownAuto control)
		{
			control.MinValue = 0;
			control.DecimalPlaces = 2;
			control.MinorDelta = 0.1m;
		}
		public static void SetNumUpDownForProfit(NumericUpDownAuto control)
		{
			control.MinValue = 0;
			control.DecimalPlaces = 2;
			control.MinorDelta = 0.05m;
		}
		protected string InitPairListbox(string pair)
		{
			string retPair = null;
			string[] symbols = null;
			// Fills the combo with every symbol name and selects the case-insensitive match for
			// pair, else the first entry. The selected name is returned, or null for an empty
			// list.
			int symsCount = CSymbol.AllSymbolNames(ref symbols);
			symbolComboBox.Items.Clear();
			symbolComboBox.SelectedIndex = -1;
			for (int i = 0; i < symsCount; ++i)
			{
				symbolComboBox.Items.Add(symbols[i]);
				if (pair != null && string.Compare(symbols[i], pair, true) == 0)
				{
					symbolComboBox.SelectedIndex = i;
					retPair = pair;
				}
			}
			if (-1 == symbolComboBox.SelectedIndex && symbols.Length > 0)
			{
				symbolComboBox.SelectedIndex = 0;
				retPair = symbols[0];
			}
			
			Array.Resize(ref symbols, 0);
			return retPair;
		}

		private void UpdateMarginValues()
		{
			if (m_symbol == null) { return; }
			// Trade value is pip value per lot × lots, e.g. 10 × 2 = 20.
			double pipValue = m_symbol.PipValue * lotsCB.Value;
			PipValueTXB.Text = m_symbol.PipValue.ToString("### ##0.00") + " " + m_accountCurrency;
			TradeValueTXB.Text = pipValue.ToString("### ##0.00") + " " + m_accountCurrency;
			MarginUsedTXB.Text = (m_symbol.MarginRequired() * lotsCB.Value).ToString("### ##0.00") + " " + m_accountCurrency;

			//Update TP and SL dollar amounts
			double fpips = TPInPips();
			// The TP text shows trade value × pip distance, e.g. 30 pips → 600; the SL text shows
			// the same product with a minus sign. Both texts are empty when there is no level.
			tpTXB.Text = fpips > 0 ? string.Format("{0} {1} / {2:F1} pips", (fpips * pipValue).ToString("0.00"), m_accountCurrency, fpips) : string.Empty;

			fpips = SLInPips();
			slTXB.Text = fpips > 0 ? string.Format("-{0} {1} / {2:F1} pips", (fpips * pipValue).ToString("0.00"), m_accountCurrency, fpips) : string.Empty;
		}

		public double RiskToPips(double risk, double lots, double balance)
		{
			double pips = 0.0;
			double pvalue = m_symbol != null ? m_symbol.PipValue : 0.0;
			// Pips whose loss equals risk percent of balance. For example, balance 10000 at 2%
			// with pip value 10 and 1 lot: 10000 × 0.01 × 2 = 200, and 200 ÷ 10 gives 20 pips. The
			// result is 0 without a positive pip value and lots.
			if (pvalue > 0.0 && lots > 0.0) { pips = (balance * 0.01 * risk) / (pvalue * lots); }
			return pips;
		}
		public double PipsToRisk(double pips, double lots, double balance)
		{
			double risk = 0.0;
			double pvalue = m_symbol != null ? m_symbol.PipValue : 0.0;
			// Inverse of RiskToPips: 100 × 20 × 10 × 1 ÷ 10000 = 2%. The result is 0 when balance
			// is not positive.
			if (balance > 0.0) { risk = (100.0 * pips * pvalue * lots) / balance; }
			return risk;
		}
		private double TPInPips()
		{
			// Current TP as a pip distance from whichever unit is active; an unassigned box gives
			// 0. A Price TP is its absolute distance from Ask, and SLInPips mirrors this.
			double fpips = 0.0;
			if (marketTPNumUpDown.IsAssigned)
			{
				if (EOrderParamType.Price == m_marketParamType)
				{
					//price to pips
					fpips = Math.Abs(m_symbol.PriceToPips((double)marketTPNumUpDown.Value - m_symbol.Ask()));
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					fpips = RiskToPips((double)marketTPNumUpDown.Value, lotsCB.Value, m_balance);
				}
				else
				{
					fpips = (double)marketTPNumUpDown.Value;
				}
			}
			return fpips;
		}

		private double SLInPips()
		{
			double fpips = 0.0;
			if (marketSLNumUpDown.IsAssigned)
			{
				if (EOrderParamType.Price == m_marketParamType)
				{
					fpips = Math.Abs(m_symbol.PriceToPips(m_symbol.Ask() - (double)marketSLNumUpDown.Value));
				}
				else if (EOrderParamType.Risk == m_marketParamType)
				{
					fpips = RiskToPips((double)marketSLNumUpDown.Value, lotsCB.Value, m_balance);
				}
				else
				{
					fpips = (double)marketSLNumUpDown.Value;
				}
			}
			return fpips;
		}
	}
}
