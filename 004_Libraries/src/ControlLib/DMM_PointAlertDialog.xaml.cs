/*
 * Same remembered-value dialog as the pip-value one, with its own static field, so the two dialogs
 * keep independent values. Unlike that dialog, the constructor only seeds the control and sets no
 * bound, precision or step on it.
 */
using System.Windows;

namespace ControlLib
{
  /// <summary>
  /// Interaction logic for DMM_PointAlertDialog.xaml
  /// </summary>
  public partial class DMM_PointAlertDialog : Window
  {
    protected static double s_initPointValue = 1.0;
    //-------------------------------------------------------------
    public double PointValue
    {
      get { return (double)PointValueTB.Value; }
    }
    //-------------------------------------------------------------
    public DMM_PointAlertDialog()
    {
      InitializeComponent();
      PointValueTB.Value = (decimal)s_initPointValue;
    }
    //-------------------------------------------------------------
    protected override void OnContentRendered(System.EventArgs e)
    {
      base.OnContentRendered(e);
      PointValueTB.SetFocus();
    }
    //-------------------------------------------------------------
    private void OnOKClick(object sender, System.Windows.RoutedEventArgs e)
    {
      // Only positive entries are remembered; the dialog still returns true otherwise, and
      // PointValue reports whatever was entered.
      if (PointValueTB.Value > 0.0M)
      {
        s_initPointValue = (double)PointValueTB.Value;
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
