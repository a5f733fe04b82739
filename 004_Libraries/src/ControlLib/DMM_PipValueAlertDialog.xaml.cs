/*
 * Modal WPF dialog that asks for a positive decimal value and remembers the last accepted one in a
 * static field shared by every instance of this class. The constructor seeds and configures the
 * value control from that field, OnOKClick writes it back only when the entry is above zero, and
 * callers read PipValue after ShowDialog returns true.
 */
using System.Windows;

namespace ControlLib
{
  /// <summary>
  /// Interaction logic for DMM_PipValueAlertDialog.xaml
  /// </summary>
  public partial class DMM_PipValueAlertDialog : Window
  {
    /// <summary>
    /// Starts at 1.0, so the first dialog opened shows 1.
    /// </summary>
    protected static double s_initPointValue = 1.0;
    //-------------------------------------------------------------
    public double PipValue
    {
      get { return (double)PipValueTB.Value; }
    }
    //-------------------------------------------------------------
    public DMM_PipValueAlertDialog()
    {
      InitializeComponent();
      PipValueTB.Value = (decimal)s_initPointValue;
      // A lower bound of zero still lets 0 through, which is why OnOKClick checks for a value
      // above zero.
      PipValueTB.MinValue = 0.0M;
      PipValueTB.DecimalPlaces = 2;
      PipValueTB.MinorDelta = 0.1M;
    }
    //-------------------------------------------------------------
    protected override void OnContentRendered(System.EventArgs e)
    {
      base.OnContentRendered(e);
      PipValueTB.SetFocus();
    }
    //-------------------------------------------------------------
    private void OnOKClick(object sender, System.Windows.RoutedEventArgs e)
    {
      // OK still closes with true on 0, but the remembered value stays as it was, e.g. 2.5 stays
      // 2.5.
      if (PipValueTB.Value > 0.0M)
      {
        s_initPointValue = (double)PipValueTB.Value;
      }
      DialogResult = true;
    }
    //-------------------------------------------------------------
    private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
    {
      DialogResult = false;
    }
  }
}
