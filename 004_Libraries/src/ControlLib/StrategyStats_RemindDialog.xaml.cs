/*
 * Modal yes/no prompt: the Start Recording button closes it with DialogResult true and Cancel
 * closes it with false. IsReminderEnable reports whether the user left the disable checkbox
 * unchecked.
 */
using System.Windows;
using System.Windows.Controls;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for StrategyStats_RemindDialog.xaml
    /// </summary>
    public partial class StrategyStats_RemindDialog : Window
    {
        public bool IsReminderEnable
        {
            // Reads the nullable IsChecked through .Value, which requires the box to be checked or
            // unchecked, not indeterminate.
            get { return !disableCB.IsChecked.Value; }
        }

        public StrategyStats_RemindDialog()
        {
            InitializeComponent();
        }

        private void StartRecording_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
