/*
 * Modal WPF dialog that presets a numeric input to the given distance and, on OK, copies that
 * value into TrailingDistance and closes with a true dialog result.
 */
using System.Windows;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for Strategy_TrailingDistanceDialog.xaml
    /// </summary>
    public partial class Strategy_TrailingDistanceDialog : Window
    {
        /// <summary>
        /// Stays 0 unless OK is clicked, so read it only after ShowDialog returns true.
        /// </summary>
        public int TrailingDistance { get; set; }

        public Strategy_TrailingDistanceDialog(int distance = 1)
        {
            InitializeComponent();

            this.DistanceNum.Value = distance;
        }

        //----
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            TrailingDistance = (int)this.DistanceNum.Value;
            this.DialogResult = true;
            this.Close();
        }
    }
}
