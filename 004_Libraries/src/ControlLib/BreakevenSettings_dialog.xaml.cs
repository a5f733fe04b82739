using System.Windows;

namespace ControlLib
{
    //! <summary>
    /// Interaction logic for BreakevenSettings_dialog
    /// </summary>
    public partial class BreakevenSettings_dialog : Window
    {
        //! Get or set enabled state
        public bool IsChecked
        {
            // The cast from nullable throws if the checkbox is ever in the indeterminate state.
            get { return (bool)EnabledCheckbox.IsChecked; }
            set { EnabledCheckbox.IsChecked = value; }
        }
        //! Get or set extra pips
        public int ExtraPips
        {
            get { return (int)extraPipsNumeric.Value; }
            set { extraPipsNumeric.Value = value; }
        }

        #region Constructor
        //! Constructor
        public BreakevenSettings_dialog(bool isChecked, int extraPips)
        {
            // Must run before the property setters, which write straight into the named controls.
            InitializeComponent();
            IsChecked = isChecked;
            ExtraPips = extraPips;
        }

        //! Click handler for OK
        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            // Closes a dialog opened with ShowDialog and makes that call return true.
            DialogResult = true;
        }

        //! Click handler for Cancel
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion Constructor
    }
}
