/*
 * Draws the gauge value as a circular arc and manages price alerts shown on it. Construction reads
 * the geometry of the XAML segments to get a centre, a radius and a half gap angle. UpdateValue
 * then maps a value in [min, max] to an angle, rebuilds the value arc in figures, fires at most
 * one alert crossed since the previous value, and redraws the alert ticks in alerts. The alert
 * list is edited in a dialog opened from the context menu or by double click. Each fired alert is
 * removed from the list and shown on the UI thread.
 */
#region IMPORTS
using System;
using System.Collections.Generic;
using ClassLib.Trading;
using ClassLib.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
#endregion IMPORTS

namespace ControlLib
{
    /// <summary>
    /// Interaction logic for GaugeControl.xaml
    /// </summary>
    public partial class GaugeControl : UserControl
    {
        #region MEMBERS

        private double  _minValue;
        /// <summary>
        /// The value passed to the last UpdateValue; alert crossing tests and redraws after alert
        /// edits rely on it.
        /// </summary>
        private double  _prevValue;
        private double  _pl;

        /// <summary>
        /// Circle geometry derived once in InitStartParams and shared by the value arc and the
        /// alert ticks.
        /// </summary>
        private double  _radius;
        private double  _centerX;
        private double  _centerY;
        private double  _alpha;

        #endregion MEMBERS

        #region INIT

        public GaugeControl()
        {
            InitializeComponent();
            InitStartParams();
            UpdateValue(_value);
        }

        public GaugeControl(double min, double max)
        {
            InitializeComponent();
            InitStartParams();
            _minValue = min;
            _maxValue = max;
            // Bounds are normalised before the midpoint; for example min 10, max 0 becomes 0..10
            // with a start value of 5.
            CheckBounds();
            _value = 0.5 * (_maxValue + _minValue);
            UpdateValue(_value);
        }

        private void InitStartParams()
		{
            _minValue = 0;
            _maxValue = 100;
            _value = 1;
            _prevValue = 0;

            // l is half the horizontal chord from the start point to the base end point; alpha =
            // asin(l/r) is half the gap at the bottom, and the centre lies sqrt(r²-l²) above the
            // chord. Example: r 50, l 30 gives alpha ≈ 0.6435 rad and a centre 40 above the chord.
            // If l exceeds r, Asin returns NaN.
            _radius     = SegmentBase.Size.Height;
            var l       = 0.5 * (SegmentBase.Point.X - SegmentStart.StartPoint.X);
            _alpha      = Math.Asin(l / _radius);
            _centerX    = SegmentStart.StartPoint.X + l;
            _centerY    = SegmentStart.StartPoint.Y - Math.Sqrt(_radius * _radius - l * l);

            // Init context menu
            if (this.ContextMenu != null) return;
            m_listAlerts = new List<CAlertParams>();
            var menuItemAlertsSettings = new MenuItem()
            {
                Header = "_Alerts...",
                Name = "settings",
                Icon = DMM_MainControl.GetMenuImage("add-alert-context-icon.png")
            };
            ContextMenu cm = new System.Windows.Controls.ContextMenu();
            cm.Items.Add(menuItemAlertsSettings);

            // One handler on the menu catches clicks from every item through the routed event, and
            // OnContextMenuClick picks the item by Name.
            cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));

            this.ContextMenu = cm;
        }

        private void CheckBounds()
		{
			if (_minValue > _maxValue) {
                var d = _maxValue;
                _maxValue = _minValue;
                _minValue = d;
            }
			// Equal bounds are widened by one below, so UpdateValue never divides by a zero range;
			// min = max = 5 becomes 4..5.
			if (_minValue == _maxValue) _minValue = _maxValue - 1;
		}

        #endregion INIT

        #region INTERNAL_IMPLEMENTATION

        protected void OnContextMenuClick(object sender, RoutedEventArgs args)
        {
            var mi = args.Source as MenuItem;
            if (mi == null) return;
            if (mi.Name == "settings")
                SettingsAlertsDialog();
        }

        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            SettingsAlertsDialog();
        }

        protected void UpdateValue(double val)
        {
            // Alerts are checked before _prevValue changes, so the crossing test compares the new
            // value with the previous one.
            CheckAlerts(val);
            _value = val;
            var valChecked = val;
            if (!(_minValue <= valChecked) || !(valChecked <= _maxValue))
            {
                // With a nonnegative minimum, a value below it is mirrored first: min 0, value -30
                // draws as 30. Anything still outside the range is then clamped.
                if (_minValue >= 0 && valChecked < _minValue) valChecked = Math.Abs(valChecked);
                if (valChecked < _minValue) valChecked = _minValue;
                else if (valChecked > _maxValue) valChecked = _maxValue;
            }
            // The angle runs clockwise from 3π/2 - alpha at min to -π/2 + alpha at max, a sweep of
            // 2π - 2·alpha; with min 0 and max 100, a value of 50 gives π/2, the top of the
            // circle.
            var phi = 3 * Math.PI / 2 - (2 * Math.PI - 2 * _alpha) * (valChecked - _minValue) / (_maxValue - _minValue) - _alpha;
            var x   = _centerX + _radius * Math.Cos(phi);
            // Y is subtracted because screen coordinates grow downward.
            var y   = _centerY - _radius * Math.Sin(phi);
            // The swept angle equals 3π/2 - alpha - phi, so this test means the arc covers at
            // least π and needs the large-arc flag.
            var isLargeArc = (phi <= Math.PI / 2 - _alpha);
            // Значение
            var seg = new ArcSegment(new Point(x, y), SegmentBase.Size, 0, isLargeArc, SweepDirection.Clockwise, true);
            var sfA = new PathFigure(SegmentStart.StartPoint, new ArcSegment[] { seg }, false);
            // Перерисовываем
            figures.Clear();
            figures.Add(sfA);
            // DisplayAlerts runs while _prevValue still holds the previous value, and its sign
            // test uses that value.
            DisplayAlerts();
            _prevValue = val;
        }

        protected void SettingsAlertsDialog()
        {
            // Display Alert Dialog
            var dlg = new AlertListDialog(m_listAlerts);
            dlg.Title = GaugeName + " " + dlg.Title;
            dlg.Owner = Application.Current.MainWindow;
            if (dlg.ShowDialog().Value)
            {
                m_listAlerts.Clear();
                foreach (var item in dlg.ListAlertParams)
                    AddAlert(item);
                // Redrawing with the same value cannot fire an alert, because a crossing needs the
                // new and previous values to differ.
                UpdateValue(_prevValue);    // Attaches alert segments to the gauge
            }
        }
        #endregion INTERNAL_IMPLEMENTATION

        #region PUBLIC SECTION

        public int AddAlert(CAlertParams alertParams)
        {
            // Matches by exact price; a duplicate is not added and the unchanged count is
            // returned.
            int sz = m_listAlerts.Count;
            for (int i = 0; i < sz; i++)
                if (m_listAlerts[i].Price == alertParams.Price) return sz;

            m_listAlerts.Add(alertParams);
            return sz + 1;
        }

        public bool RemoveAlert(double price)
        {
            int n = -1;
            if (m_listAlerts.Count > 0)
            {
                // Removes only the first alert whose price equals the argument exactly.
                n = m_listAlerts.FindIndex(x => x.Price == price);
                if (n >= 0)
                    m_listAlerts.RemoveAt(n);
            }
            return (n >= 0);
        }


        #endregion PUBLIC SECTION

        #region ALERTS

        protected void CheckAlerts(double val)
        {
            if (m_listAlerts == null || m_listAlerts.Count < 1) return;
            foreach (var elem in m_listAlerts)
            {
                // Upward, the price must lie in (previous, new]; downward, in [new, previous).
                // Example: previous 1.0, new 2.5, alert at 2.0 fires, but an alert equal to the
                // previous value does not fire again.
                if (elem.Price <= val && elem.Price > _prevValue  ||
                    elem.Price >= val && elem.Price < _prevValue)
                {
                    m_listAlerts.Remove(elem);
                    DoAlert(elem);
                    // The list was changed inside the foreach, so the loop must stop here; at most
                    // one alert fires per update.
                    break;
                }
            }
        }

        private void DisplayAlerts()
        {
            alerts.Clear();
            if (m_listAlerts == null || m_listAlerts.Count < 1) return;

            foreach (var elem in m_listAlerts)
            {
                // Skips alerts whose price has the opposite sign to the previous value; a zero on
                // either side is still drawn.
                if (_prevValue * elem.Price < 0.0) continue;
                // Display segment on gauge
                var alertValue = (elem.Price < _minValue) ? Math.Abs(elem.Price) : elem.Price;
                if      (alertValue < _minValue) alertValue = _minValue;
                else if (alertValue > _maxValue) alertValue = _maxValue;
                var phi     = 3 * Math.PI / 2 - (2 * Math.PI - 2 * _alpha) * (alertValue - _minValue) / (_maxValue - _minValue) - _alpha;

                // Outer point
                var x       = _centerX + _radius * Math.Cos(phi);
                var y       = _centerY - _radius * Math.Sin(phi);
                var seg     = new ArcSegment(new Point(x, y), SegmentBase.Size, 0, false, SweepDirection.Clockwise, true);

                // Inner point
                phi         = phi + 0.15;
                var start_x = _centerX + _radius * Math.Cos(phi);
                y           = _centerY - _radius * Math.Sin(phi);
                var sf      = new PathFigure(new Point(start_x, y), new ArcSegment[] { seg }, false);

                alerts.Add(sf);
            }
        }

        protected void DoAlert(CAlertParams alert)
        {
            var title   = string.Format("{0} Alert", GaugeName);
            var message = string.Format("{0} reached {1}", GaugeName, alert.Price.ToString("F2"));
            // The worker thread only hands the work back to the dispatcher, so the alert box opens
            // on the UI thread after the current update has finished.
            var t       = new Thread(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // An alert with no window set plays its sound once instead.
                    if (!alert.ShowAlertWin)
                        alert.PlaySoundOnce = true;
                    alert.ShowAlertBox(title, message);
                    alert.Dispose();
                    alert = null;
                });
            });
            t.Start();
        }
        #endregion ALERTS
    }
}
