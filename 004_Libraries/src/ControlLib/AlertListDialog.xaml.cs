using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ClassLib.Core;

namespace ControlLib
{
	/// <summary>
	/// Edits a list of price alerts: add, remove, properties.
	/// The dialog works on copies; ListAlertParams holds the edited list.
	/// </summary>
	public partial class AlertListDialog : Window
	{
		#region Members

		protected const int PRICE_DIGITS = 2;		// the alerts are on gauge values, shown with 2 decimals

		protected List<CAlertParams> m_listAlertParams;

		#endregion

		#region Properties

		public List<CAlertParams> ListAlertParams
		{
			get { return m_listAlertParams; }
		}

		#endregion

		#region Constructor

		public AlertListDialog(List<CAlertParams> listAlertParams)
		{
			InitializeComponent();

			m_listAlertParams = new List<CAlertParams>();
			if (listAlertParams != null)
			{
				foreach (CAlertParams alertParams in listAlertParams)
					m_listAlertParams.Add(new CAlertParams(alertParams));
			}

			UpdateList(null);
		}

		#endregion

		#region Methods

		// Shows the list sorted by price (highest first) and selects the given alert.
		protected void UpdateList(CAlertParams selected)
		{
			m_listAlertParams.Sort((a, b) => b.Price.CompareTo(a.Price));

			alertsLV.ItemsSource = null;
			alertsLV.ItemsSource = m_listAlertParams;
			alertsLV.SelectedItem = selected;

			UpdateButtons();
		}

		protected void UpdateButtons()
		{
			removeBtn.IsEnabled = (alertsLV.SelectedItem != null);
			propertiesBtn.IsEnabled = (alertsLV.SelectedItem != null);
		}

		// Opens AlertPropertiesDialog; returns the edited alert or null when cancelled.
		protected CAlertParams EditAlert(CAlertParams alertParams)
		{
			AlertPropertiesDialog dlg = new AlertPropertiesDialog(alertParams, PRICE_DIGITS);
			dlg.Owner = this;

			if (dlg.ShowDialog() == true)
				return dlg.AlertParams;

			return null;
		}

		// Puts the alert in the list; an alert at the same price is replaced.
		protected void StoreAlert(CAlertParams alertParams, CAlertParams replaced)
		{
			if (replaced != null)
				m_listAlertParams.Remove(replaced);

			m_listAlertParams.RemoveAll(x => x.Price == alertParams.Price);
			m_listAlertParams.Add(alertParams);

			UpdateList(alertParams);
		}

		#endregion

		#region Event handlers

		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			CAlertParams alertParams = EditAlert(new CAlertParams(CAlertBoxParams.DefaultParams));
			if (alertParams != null)
				StoreAlert(alertParams, null);
		}

		private void RemoveButton_Click(object sender, RoutedEventArgs e)
		{
			CAlertParams selected = alertsLV.SelectedItem as CAlertParams;
			if (selected == null)
				return;

			m_listAlertParams.Remove(selected);
			UpdateList(null);
		}

		private void PropertiesButton_Click(object sender, RoutedEventArgs e)
		{
			CAlertParams selected = alertsLV.SelectedItem as CAlertParams;
			if (selected == null)
				return;

			CAlertParams alertParams = EditAlert(selected);
			if (alertParams != null)
				StoreAlert(alertParams, selected);
		}

		private void alertsLV_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			UpdateButtons();
		}

		private void alertsLV_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			PropertiesButton_Click(sender, e);
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion
	}
}
