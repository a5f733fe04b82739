using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using ClassLib.Core;

namespace ControlLib
{
    /// <summary>
    /// Horizontal alert line of the balance chart. It sits on the chart's Canvas at the height of its price,
    /// fires its alert when the value crosses the price, and closes itself then or by its close button.
    /// </summary>
    public partial class LevelLine : UserControl
    {
        #region ================== Events ====================

        /// <summary>
        /// Carries no data; the sender is the closed line.
        /// </summary>
        public class LineClosedRoutedEventArgs : RoutedEventArgs
        {
        }

        public delegate void LineClosedEventHandler(object sender, LineClosedRoutedEventArgs e);

        public event LineClosedEventHandler LineClosed;

#endregion

        #region ================== Protected data fields ====================

        protected string        m_title;
        protected int           m_digits;
        protected CPriceScale   m_priceScale;
        protected CAlertParams  m_params;
        protected double        m_prevValue = double.NaN;      // value given to CurrentPrice last time; NaN before the first one
        /// <summary>
        /// Also stops a second alert or LineClosed from CurrentPrice after the line fired.
        /// </summary>
        protected bool          m_isClosed  = false;           // fired or closed by its button: it alerts no more

#endregion

        #region ================== Constructor ====================

        public LevelLine(string title, double price, CPriceScale scale, int digits)
        {
            InitializeComponent();

            m_title      = title;
            m_digits     = digits;
            m_priceScale = scale;

            CAlertParams alertParams = new CAlertParams(CAlertBoxParams.DefaultParams);
            alertParams.Price = price;
            Params = alertParams;
        }

#endregion

        #region ================== Properties ====================

        // The alert of the line; its Price is the line's price
        public CAlertParams Params
        {
            get { return m_params; }
            set
            {
                // A null alert becomes the defaults, keeping the previous price, or 0 when there
                // was none.
                if (value == null)
                {
                    value = new CAlertParams(CAlertBoxParams.DefaultParams);
                    value.Price = (m_params == null) ? 0 : m_params.Price;
                }

                m_params = value;
                UpdateLine();
            }
        }

        public CPriceScale PriceScale
        {
            set
            {
                m_priceScale = value;
                UpdateLine();
            }
        }

#endregion

        #region ================== Methods ====================

        // Takes the current value; returns true (and fires the alert and closes the line) when the value
        // has reached or crossed the line's price since the previous value.
        public bool CurrentPrice(double value)
        {
            if (m_isClosed)
                return false;

            double  price     = m_params.Price;
            // Touching the price counts, but starting on it does not: prev 1.2000, price 1.2050,
            // value 1.2050 fires, while prev 1.2050 with any value does not.
            bool    isCrossed = !double.IsNaN(m_prevValue) &&
                                ((m_prevValue < price && price <= value) || (m_prevValue > price && price >= value));

            // Stored before the early return, so each crossing is judged from the last value
            // given.
            m_prevValue = value;

            if (!isCrossed)
                return false;

            FireAlert();
            OnLineClosed();
            return true;
        }

        protected string FormatPrice(double price)
        {
            // With 5 digits, 1.2 gives "1.20000", using the current culture's decimal separator.
            return price.ToString("F" + m_digits, CultureInfo.CurrentCulture);
        }

        // Shows the price and puts the line at the height of its price (at the edge when the price is off the scale)
        protected void UpdateLine()
        {
            titleTB.Text = string.Format("{0}: {1}", m_title, FormatPrice(m_params.Price));

            if (m_priceScale == null)
                return;

            // With BotPrice 1.10 and TopPrice 1.30, a price of 1.35 is drawn at 1.30.
            double  price = Math.Max(m_priceScale.BotPrice, Math.Min(m_priceScale.TopPrice, m_params.Price));
            double  y     = m_priceScale.X(price);

            Canvas.SetLeft(this, 0);
            // Puts the middle of the control on the price.
            Canvas.SetTop(this, y - 0.5 * Height);
        }

        // The alert is shown once the caller's update is over: ShowAlertBox waits until the alert window is closed
        protected void FireAlert()
        {
            // The queued alert gets its own CAlertParams and disposes it, leaving m_params alone.
            CAlertParams    alertParams = new CAlertParams(m_params);
            string          title       = string.Format("{0} Alert", m_title);
            string          message     = string.Format("{0} reached {1}", m_title, FormatPrice(m_params.Price));

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Without an alert window, PlaySoundOnce is set.
                if (!alertParams.ShowAlertWin)
                    alertParams.PlaySoundOnce = true;

                alertParams.ShowAlertBox(title, message);
                alertParams.Dispose();
            }));
        }

        protected void OnLineClosed()
        {
            // Set before raising LineClosed, so a handler that calls CurrentPrice gets false.
            m_isClosed = true;

            if (LineClosed != null)
                LineClosed(this, new LineClosedRoutedEventArgs());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            OnLineClosed();
        }

#endregion
    }
}
