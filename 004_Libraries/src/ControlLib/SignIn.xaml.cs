/*
 * Registration dialog: after the form passes validation, the entered name, email and password go
 * to CProtection.Register, and the integer code that comes back decides the outcome. A code of -1
 * shows the "email already registered" label and keeps the window open. Any other code is stored
 * for SubscriptionDays, and the dialog closes with DialogResult true. Request errors (code -2 or a
 * WebException) are appended to an exception log under the application data folder before that
 * decision is made.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Windows;

using ClassLib.Core;
using ClassLib.Trading;

namespace ControlLib
{
	public partial class SignIn: Window
    {
		protected const string REQUIRED_MSG		= "Fill out the marked fields.";
		protected const string INVALID_EMAIL_MSG= "The email address has been registered by another user.";
        protected const string INVALID_EMAIL_PWD_MSG = "Invalid email or password.";
        protected int          m_subDays;

        public int SubscriptionDays
        {
            get {  return m_subDays; }
        }

        public SignIn()
		{
			InitializeComponent();
		}

		private void OnRegister(object sender, RoutedEventArgs e)
		{
			// Validation first hides every marker and error label, so messages from an earlier
			// attempt are cleared before new ones appear.
			if(!CheckRequiredRegistryFields())
				return;

			string firstName = FirstNameTB.Text.Trim();
			string lastName	 = LastNameTB.Text.Trim();
			string email	 = EmailTB.Text.Trim();
			string pwd	 = PasswordTB.Password;
            int code = 0;

            try
            {
                code = CProtection.Register(firstName, lastName, email, pwd);

                if (-2 == code)
                    this.WriteException(new Exception("CProtection.Register() return error code -2 (request issue)"));
            }
            catch (WebException ex)
            {
                this.WriteException(ex);
                // A network failure is given the same -2 code as a request issue, so it continues
                // through the checks below like any non -1 result.
                code = -2;
            }
			
            // Only -1 stops the dialog from closing, and it swaps the generic error label for the
            // email-specific one.
            if (-1 == code)
			{
				// Email has been registered by another user
				ErrorLbl.Visibility			= Visibility.Hidden;
				WrongEmailLbl.Visibility	= Visibility.Visible;
				
				return;
			}

            // Any code other than -1 (including 0 or -2) becomes the day count that callers read
            // through SubscriptionDays.
            m_subDays = code;
            DialogResult = true;
			Close();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

        protected bool CheckRequiredRegistryFields()
        {
            bool ok = true;

            FirstNameRequired.Visibility =
            LastNameRequired.Visibility = 
            EmailRequired.Visibility =
            PasswordRequired.Visibility = Visibility.Hidden;

            ErrorLbl.Visibility =
            WrongEmailLbl.Visibility = Visibility.Hidden;

            if (string.IsNullOrWhiteSpace(FirstNameTB.Text))
            {
                FirstNameRequired.Visibility = Visibility.Visible;
                ok = false;
            }

            if (string.IsNullOrWhiteSpace(LastNameTB.Text))
            {
                LastNameRequired.Visibility = Visibility.Visible;
                ok = false;
            }

            try
            {
                // The MailAddress constructor throws on a malformed address, and the catch turns
                // that into the email field's required marker.
                new MailAddress(EmailTB.Text);
            }
            catch
            {
                EmailRequired.Visibility = Visibility.Visible;
                ok = false;
            }

            // Length is measured after trimming, so "  ab " counts as 2 characters and fails the
            // minimum of 4.
            if (PasswordTB.Password.Trim().Length < 4)
            {
                PasswordRequired.Visibility = Visibility.Visible;
                ok = false;
            }

            // All failing fields are marked in one pass, and a single summary message is shown
            // only if at least one of them failed.
            if (!ok)
            {
                ErrorLbl.Content = SignIn.REQUIRED_MSG;
                ErrorLbl.Visibility = Visibility.Visible;
            }

            return ok;
        }

		private void WriteException(Exception ex)
		{
			// "Logs\Exception.log" is joined to AppDataFolder by plain string concatenation, with
			// no separator added.
			FileInfo fil = new FileInfo(CAppSettings.AppDataFolder + @"Logs\Exception.log");
			// Creates the Logs directory if it is missing, so that AppendText can open the file.
			fil.Directory.Create();
			
			StreamWriter writer = File.AppendText(fil.FullName);

			// Each entry begins with a UTC timestamp line written month first.
			writer.WriteLine("----- {0}", DateTime.UtcNow.ToString("MM.dd.yyyy HH:mm:ss"));
			writer.WriteLine("Message: {0}",		ex.Message);
			writer.WriteLine("Source: {0}",			ex.Source);
			writer.WriteLine("StackTrace: {0}",		ex.StackTrace);

			if(ex.InnerException != null)
			{
				writer.WriteLine("InnerException Message: {0}",	ex.InnerException.Message);
				writer.WriteLine("InnerException Source: {0}",	ex.InnerException.Source);
				writer.WriteLine("InnerException StackTrace: {0}",	ex.InnerException.StackTrace);
			}

			writer.Close();
		}
	}
}
