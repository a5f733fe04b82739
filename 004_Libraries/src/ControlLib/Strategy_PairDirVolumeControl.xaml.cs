/*
 * Shows one STimedOrder for editing. The constructor copies its fields into the controls, and
 * TimedOrder builds a fresh order from the controls on each read. The remove button raises
 * OnRemoveSymbol with the stored pair so the owner can drop the row.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ClassLib.Core;

namespace ControlLib
{
	/// <summary>
	/// One timed order of the strategy: enabled, pair, buy/sell, volume in lots or in pip value, remove button.
	/// </summary>
	public partial class Strategy_PairDirVolumeControl : UserControl
	{
		public delegate void OnRemoveSymbolEventHandler( string instrument );

		public event OnRemoveSymbolEventHandler OnRemoveSymbol;

		protected const int UNITS_LOTS = 0;
		protected const int UNITS_PIP_VALUE = 1;

		protected string m_pair;

		// The edited order
		public STimedOrder TimedOrder
		{
			get
			{
				// Only index 1 means sell, so any other index, even -1 with nothing selected,
				// gives a buy.
				return new STimedOrder( m_pair, enabledCB.IsChecked.Value, directionCB.SelectedIndex != 1,
										(double) volumeNum.Value, unitsCB.SelectedIndex != UNITS_PIP_VALUE );
			}
		}

		public Strategy_PairDirVolumeControl( STimedOrder timedOrder )
		{
			InitializeComponent();

			m_pair = timedOrder.Pair;
			// The slash form is for display only; m_pair keeps the original text for TimedOrder
			// and OnRemoveSymbol.
			pairTB.Text = (m_pair == null) ? "" : m_pair.Replace( '_', '/' );
			enabledCB.IsChecked = timedOrder.IsEnabled;
			directionCB.SelectedIndex = timedOrder.IsBuy ? 0 : 1;
			volumeNum.MinValue = 0;
			// Setting the units raises unitsCB_SelectionChanged, which sets the box's step before
			// the volume is set.
			unitsCB.SelectedIndex = timedOrder.InLots ? UNITS_LOTS : UNITS_PIP_VALUE;
			volumeNum.Value = (decimal) Math.Max( 0.0, timedOrder.Volume );
		}

		// Lots step by 0.01, pip values by 0.1
		private void unitsCB_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			volumeNum.DecimalPlaces = 2;
			volumeNum.MinorDelta = (unitsCB.SelectedIndex == UNITS_PIP_VALUE) ? 0.1M : 0.01M;
		}

		private void RemoveButton_Click( object sender, RoutedEventArgs e )
		{
			if ( OnRemoveSymbol != null )
			{
				OnRemoveSymbol( m_pair );
			}
		}
	}
}
