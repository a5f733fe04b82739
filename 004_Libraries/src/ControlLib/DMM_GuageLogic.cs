using System.Windows;
using System.Windows.Controls;
using ClassLib.Trading;
using ClassLib.Core;

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for GaugeControl.xaml
    /// </summary>
    public partial class GaugeControl : UserControl
    {
    }
}
