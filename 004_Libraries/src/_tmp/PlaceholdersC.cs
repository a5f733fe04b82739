// TEMPORARY placeholders (group C), replaced by the real controls; never on main.
using System;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;
using ClassLib.Trading;
namespace ControlLib
{
    public class ActivityControl : JournalControl { }
    public class TradesDataGrid : UserControl
    {
        public event DMM_MainControl.OnContextMenuEventHandler OnContextMenu;
        public void Clear() { }
        public void Initiate(CTradeCollection c) { }
        public void Update(ref CTradeCollection c) { }
    }
    public class RecordingsControl : UserControl
    {
        public void Clear() { }
        public CStrategyStatsCollection StrategyStatsCollection { get; set; }
        public void Update() { }
    }
    public class ScheduledTasks_TAB : UserControl
    {
        public event RoutedEventHandler OnNewButton, OnOpenButton, OnRunButton, OnStopButton;
        public void UpdateState(ENUM_RUNNIG_STATE state, ScheduledStrategy s) { }
        public void UpdateControlsOnStart(string name) { }
        public void UpdateControlsOnStop() { }
    }
    public class ScheduledTasksDialog : Window
    {
        public ScheduledTasksDialog(string fileName) { }
    }
}
