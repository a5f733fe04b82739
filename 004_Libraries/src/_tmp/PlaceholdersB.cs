// TEMPORARY placeholders (group B), replaced by the real controls; never on main.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
using ClassLib.Trading;
namespace ControlLib
{
    public class CAlertParams : CAlertBoxParams, IDisposable
    {
        public CAlertParams(CAlertBoxParams p) : base(p) { }
        public CAlertParams(CAlertParams p) : base(p) { Price = p.Price; }
        public double Price { get; set; }
        public void ShowAlertBox(string title, string message) { }
        public void Dispose() { }
    }
    public class AlertListDialog : Window
    {
        public AlertListDialog(List<CAlertParams> list) { ListAlertParams = list; }
        public List<CAlertParams> ListAlertParams { get; private set; }
    }
    public class LevelLine : UserControl
    {
        public class LineClosedRoutedEventArgs : RoutedEventArgs { }
        public delegate void LineClosedEventHandler(object sender, LineClosedRoutedEventArgs e);
        public event LineClosedEventHandler LineClosed;
        public LevelLine(string title, double price, CPriceScale scale, int digits) { }
        public CAlertParams Params { get; set; }
        public CPriceScale PriceScale { set { } }
        public bool CurrentPrice(double price) { return false; }
    }
    public class Strategy_RestartingControl : UserControl
    {
        public void Init(DMMStrategy s) { }
        public void Get(DMMStrategy s) { }
        public bool IsChanged { get; set; }
    }
    public class Strategy_AlertsControl : UserControl
    {
        public void Init(CStrategyAlerts a) { }
        public CStrategyAlerts StrategyAlerts { get; private set; }
        public bool IsChanged { get; private set; }
        public void InitializeLabels(int cellPips) { }
        public void UpdateRulesBackground(CRule[] rules) { }
    }
    public class Strategy_PairDirVolumeControl : UserControl
    {
        public delegate void OnRemoveSymbolEventHandler(string instrument);
        public event OnRemoveSymbolEventHandler OnRemoveSymbol;
        public Strategy_PairDirVolumeControl(STimedOrder order) { TimedOrder = order; }
        public STimedOrder TimedOrder { get; private set; }
    }
}
