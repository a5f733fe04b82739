/*
 * Dialog for choosing and ordering a subset of pairs and editing an alert template. avaliableLSV
 * holds the pairs not chosen and dmLSV the chosen ones in display order; the add and remove
 * buttons and double clicks move items between the two lists, and up and down reorder dmLSV.
 * OnModify copies dmLSV into SelectedPairs and closes with a true result, while cancel leaves
 * SelectedPairs as the caller passed it. Checking the open positions box disables the chosen list.
 * AlertParams starts as a new instance built from the passed one and is replaced only when the
 * alert dialog is confirmed.
 */
#region IMPORTS
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
#endregion IMPORTS

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for DMM_SettingsDialog.xaml
    /// </summary>
    public partial class DMM_SettingsDialog : Window
    {
        #region MEMBERS
        /// <summary>
        /// Reads the checkbox through IsChecked.Value, which assumes the box is never in the
        /// indeterminate state.
        /// </summary>
        public  bool            ShowOpenPositions
        { get{  return openedCBX.IsChecked.Value; } }

        public  string[]        SelectedPairs;

        public  CAlertParams    AlertParams
        { get; set; }

        #endregion MEMBERS

        #region INIT

        public DMM_SettingsDialog(string[] arrAvailablePairs, string[] arrSelectedPairs, bool showOpenPositions, CAlertParams alertParams)
        {
            InitializeComponent();

            addBtn.Content      = " >>> ";
            removeBtn.Content   = " <<< ";
            SelectedPairs       = arrSelectedPairs;

            // Pairs already chosen are left out, so no pair appears in both lists.
            if (arrAvailablePairs != null)
                foreach (var elem in arrAvailablePairs)
                    if (arrSelectedPairs == null || !arrSelectedPairs.Contains(elem))
                        avaliableLSV.Items.Add(elem);

            if (arrSelectedPairs != null)
                foreach (var elem in arrSelectedPairs)
                    dmLSV.Items.Add(elem);

            openedCBX.IsChecked = showOpenPositions;
            // Showing open positions makes the chosen list read-only, and OnOpened keeps this in
            // step afterwards.
            dmLSV.IsEnabled     = !showOpenPositions;
            AlertParams         = new CAlertParams(alertParams);
        }
        #endregion INIT

        #region EVENT HANDLERS
        private void OnOpened(object sender, RoutedEventArgs e)
        {
            dmLSV.IsEnabled = !openedCBX.IsChecked.Value;
        }

        private void OnUp(object sender, RoutedEventArgs e)
        {
            var selectedIndex = dmLSV.SelectedIndex;
            // Does nothing with no selection (-1) or for the first item.
            if (selectedIndex < 1) return;

            var item = dmLSV.SelectedItem;

            dmLSV.Items.Remove(item);
            // Example: an item at index 2 is removed and reinserted at 1, and the selection
            // follows it.
            dmLSV.Items.Insert(selectedIndex - 1, item);
            dmLSV.SelectedIndex = selectedIndex - 1;
        }

        private void OnDown(object sender, RoutedEventArgs e)
        {
            var selectedIndex = dmLSV.SelectedIndex;
            // Does nothing with no selection or for the last item.
            if (selectedIndex < 0 || selectedIndex == dmLSV.Items.Count - 1) return;

            var item = dmLSV.SelectedItem;

            dmLSV.Items.Remove(item);
            dmLSV.Items.Insert(selectedIndex + 1, item);
            dmLSV.SelectedIndex = selectedIndex + 1;
        }
        
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            // Uses two passes: removing items from the source list inside this loop would change
            // the selection being enumerated, so everything now in dmLSV is removed afterwards.
            foreach (var item in avaliableLSV.SelectedItems)
                dmLSV.Items.Add(item);

            foreach (var item in dmLSV.Items)
                avaliableLSV.Items.Remove(item);
        }

        private void OnRemove(object sender, RoutedEventArgs e)
        {
            // Mirrors OnAdd: selected items are copied back first, then everything now in the
            // available list is removed from dmLSV.
            foreach(var item in dmLSV.SelectedItems)
                avaliableLSV.Items.Add(item);

            foreach(var item in avaliableLSV.Items)
                dmLSV.Items.Remove(item);
        }

        private void OnModify(object sender, RoutedEventArgs e)
        {
            var selected = new List<string>();
            for (var i = 0; i < dmLSV.Items.Count; i++)
                selected.Add(dmLSV.Items[i] as string);

            // Items that are not strings would become null here, since the list is read with "as
            // string".
            SelectedPairs = selected.ToArray();

            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void avaliableLSV_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only double clicks that land on an item's text count; the item is then found by its
            // DataContext string.
            if (!(e.OriginalSource is TextBlock)) return;

            var name = (e.OriginalSource as TextBlock).DataContext.ToString();
            var index = avaliableLSV.Items.IndexOf(name);
            if(index >= 0)
            {
                dmLSV.Items.Add(avaliableLSV.Items[index]);
                avaliableLSV.Items.RemoveAt(index);
            }
        }

        private void dmLSV_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is TextBlock)) return;

            var name = (e.OriginalSource as TextBlock).DataContext.ToString();
            var index = dmLSV.Items.IndexOf(name);
            if (index >= 0)
            {
                avaliableLSV.Items.Add(dmLSV.Items[index]);
                dmLSV.Items.RemoveAt(index);
            }
        }

        private void OnAlertsClick(object sender, RoutedEventArgs e)
        {
            // AlertParams is replaced only when the alert dialog returns true, so a cancel keeps
            // the earlier parameters.
            var dlg = new AlertPropertiesDialog(AlertParams, 0);
            dlg.Owner = Application.Current.MainWindow;
            if(dlg.ShowDialog().Value)
                AlertParams = dlg.AlertParams;
        }
        #endregion EVENT HANDLERS
    }
}
