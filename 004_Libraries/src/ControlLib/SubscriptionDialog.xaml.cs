/*
 * Modal subscription notice: the constructor rewrites the message only for a positive day count,
 * and both buttons close with a false result, Renew first opening the renewal page through the
 * shell. Dragging the title bar moves the window.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for SubscriptionDialog.xaml
    /// </summary>
    public partial class SubscriptionDialog : Window
    {
        const string SUBSCRIPTION_LINK = "https://www.subscriptions.example/subs/";

        public SubscriptionDialog(int expireInDays = 0)
        {
            InitializeComponent();
            // Zero or negative counts keep the message defined in the markup.
            if ( expireInDays > 0 )
            {
                Message.Text = (1 == expireInDays ? "Your Subscription Expires in one day" : string.Format("Your Subscription Expires in {0} days", expireInDays));
            }
        }

        //----
        private void Renew_Click(object sender, RoutedEventArgs e)
        {
            var renewLink = new Uri(SUBSCRIPTION_LINK, UriKind.Absolute);
            // UseShellExecute lets the operating system open the URL with its default handler
            // rather than run it as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(renewLink.AbsoluteUri) { UseShellExecute = true });
            DialogResult = false;
            this.Close();
        }

        //----
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        //----
        private void titleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
