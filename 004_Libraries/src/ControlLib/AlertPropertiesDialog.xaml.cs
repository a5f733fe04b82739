/*
 * A WPF dialog that edits alert parameters held in a new CAlertParams built from the one passed
 * in. The constructor loads that object's price and notification flags into the controls, OK
 * writes the controls back into it and ends the dialog with a true result, and both cancel
 * handlers end it with false. The shared CAlertBoxParams.DefaultParams holds the default flags.
 * The set-default button stays enabled only while the checkboxes differ from those defaults, and
 * clicking it stores the current checkbox states there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ClassLib.Core;

namespace ControlLib
{
	public partial class AlertPropertiesDialog : Window
	{
		public CAlertParams AlertParams { get; set; }
		protected int m_digits = 4;
		public AlertPropertiesDialog(CAlertParams alertParams, int digits)
		{
			AlertParams = new CAlertParams(alertParams);
			m_digits = digits;
			InitializeComponent();

            priceNumUpDown.MinValue = -100;
            priceNumUpDown.DecimalPlaces = digits;
            // The step is one unit of the last shown decimal place, e.g. digits = 4 gives 10^-4 =
            // 0.0001.
            priceNumUpDown.MinorDelta = (decimal)Math.Pow(10, -digits);
            priceNumUpDown.Value = (decimal) AlertParams.Price;
			soundCB.IsChecked = AlertParams.PlaySound;
			soundOnceCB.IsChecked = AlertParams.PlaySoundOnce;
			alertCB.IsChecked = AlertParams.ShowAlertWin;
			alertWinAutoCloseCB.IsChecked = AlertParams.AutoCloseAlertWin;
			emailCB.IsChecked = AlertParams.SendEmail;
			// The button starts disabled when the loaded flags already match the defaults.
			SetDefaultBtn.IsEnabled = !IsDefaultParams();
            priceNumUpDown.SetFocus();


        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            priceNumUpDown.SetFocus();
        }

        private void CheckBox_Clicked(object sender, RoutedEventArgs e)
		{
			SetDefaultBtn.IsEnabled = !IsDefaultParams();
		}

		private void DefaultButton_Click(object sender, RoutedEventArgs e)
		{
			// Each cast of the nullable IsChecked throws if a checkbox holds null.
			ClassLib.Core.CAlertBoxParams.DefaultParams.PlaySound = (bool)soundCB.IsChecked;
			ClassLib.Core.CAlertBoxParams.DefaultParams.PlaySoundOnce = (bool)soundOnceCB.IsChecked;
			ClassLib.Core.CAlertBoxParams.DefaultParams.ShowAlertWin = (bool)alertCB.IsChecked;
			ClassLib.Core.CAlertBoxParams.DefaultParams.AutoCloseAlertWin = (bool)alertWinAutoCloseCB.IsChecked;
			ClassLib.Core.CAlertBoxParams.DefaultParams.SendEmail = (bool)emailCB.IsChecked;
			// The checkboxes now equal the defaults, so the button stays disabled until a checkbox
			// click changes one.
			SetDefaultBtn.IsEnabled = false;
		}

		private void OK_Click(object sender, RoutedEventArgs e)
		{
			AlertParams.Price = Convert.ToDouble(priceNumUpDown.Value);
			AlertParams.PlaySound = (bool)soundCB.IsChecked;
			AlertParams.PlaySoundOnce = (bool)soundOnceCB.IsChecked;
			AlertParams.ShowAlertWin = (bool)alertCB.IsChecked;
			AlertParams.AutoCloseAlertWin = (bool)alertWinAutoCloseCB.IsChecked;
			AlertParams.SendEmail = (bool)emailCB.IsChecked;
			// Setting DialogResult on a window shown with ShowDialog also closes it.
			DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Returns true only when all five checkbox states equal their default flags; the price is
		/// not compared.
		/// </summary>
		protected bool IsDefaultParams()
		{
			if (CAlertBoxParams.DefaultParams.PlaySound != soundCB.IsChecked.Value ||
				CAlertBoxParams.DefaultParams.PlaySoundOnce != soundOnceCB.IsChecked.Value ||
				CAlertBoxParams.DefaultParams.ShowAlertWin != alertCB.IsChecked.Value ||
				CAlertBoxParams.DefaultParams.AutoCloseAlertWin != alertWinAutoCloseCB.IsChecked.Value ||
				CAlertBoxParams.DefaultParams.SendEmail != emailCB.IsChecked.Value)
			{
				return false;
			}
			return true;

		}

	}
}
