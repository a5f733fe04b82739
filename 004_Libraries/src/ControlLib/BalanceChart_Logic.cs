/*
 * Holds the chart's data and view state, turns balance and equity samples into pixel positions,
 * and draws them. UpdateBalance and UpdateEquity store values in cents keyed by DateTime ticks and
 * call RedrawChart, which clears m_isViewParamsUpdated and invalidates. OnRender then runs
 * UpdateViewParams to place the axes, pick the value range (GetMinMaxValues, AdjustPriceMarks) and
 * the visible time window (UpdateVisibleTimes, which also sizes the scrollbar), and draws through
 * GetX and GetY. Percentage mode derives three percent series with ConvertToPercentage. Alert
 * lines, the hover popup and the context menu read the same layout fields through
 * CreatePriceScale, GetTime and GetValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace ControlLib
{
    public partial class BalanceChart : Control
    {
        /// <summary>
        /// Hit tolerance in pixels, applied on both axes by GetNearistValues.
        /// </summary>
        private const double LINE_DETAIL_RADIUS = 3;                // Чувствительность попадания мыши на графики, что нажали кнопку
        /// <summary>
        /// 50,000,000 ticks is 5 seconds, since a tick is 100 ns. Equity samples closer together
        /// than this overwrite the previous point. Gaps of more than twice this (10 s) get a hold
        /// point, and step lines turn this long before each change.
        /// </summary>
        private const long MIN_SERIOS_SPAN_TICKS = 5000000 * 10;    // Порог, ниже которого данные считаются приходящими друг за другом

        #region =============== Constants =====================

        private const double c_minWidth = 300;
        private const double c_minHeight = 200;
        /// <summary>
        /// Dash length as a fraction of the width of the letter Q; the resulting m_dxTick is the
        /// unit for most horizontal spacing.
        /// </summary>
        private const double c_priceMarkWidthRatio = 0.3;
        /// <summary>
        /// Dash height as a fraction of the text height; the result is m_dyTick.
        /// </summary>
        private const double c_timeMarkHeightRatio = 0.3;
        /// <summary>
        /// Zero, so no header band is reserved above the value axis.
        /// </summary>
        private const double c_headerHeightRatio = 0.0;
        private const int c_timeMarkFriquency = 10;
        /// <summary>
        /// Pixels of Thumb drag needed for each zoom step.
        /// </summary>
        private const int c_xCoordinateChangeToZoom = 25;
        private const int c_yCoordinateChangeToZoom = 25;
        /// <summary>
        /// Upper bound for the factor that scales the value range.
        /// </summary>
        private const double c_maxVerticalZoom = 8;
        /// <summary>
        /// Upper bound for the divisor of the time span; at 6 the window shows one sixth of the
        /// full range.
        /// </summary>
        private const double c_maxHorizontalZoom = 6;

        /// <summary>
        /// Value label formats: whole units for money, three decimals for percent.
        /// </summary>
        private const string c_balanceFormat    = "F0";
        private const string c_percentFormat    = "F3";

        private const int c_ScrollHeight = 10;

        private const int c_minTimeAxisLengthMins           = 90;           // Минимальная длина временной оси
        private const int c_timeAxisStepMins                = 15;           // Шаг временной оси

        private const int   c_shiftFromValueAxis            = 6;            // Смещение правого края графиков от оси цен (в единицах m_dxTick)

#endregion

        #region ================== Protected data fields ====================

        protected bool              m_isBalanceGraph    = true;
        protected bool              m_isAutoScroll      = true;
        /// <summary>
        /// Reference balance for percentages; at 0 or below, InitBalance falls back to the first
        /// stored balance.
        /// </summary>
        protected double            m_initBalance;
        /// <summary>
        /// Full time range, from the first balance to now and at least 90 minutes, stored by
        /// UpdateVisibleTimes; it is MinValue until the first layout.
        /// </summary>
        protected DateTime          m_minTime           = DateTime.MinValue;
        protected DateTime          m_maxTime           = DateTime.MinValue;
        /// <summary>
        /// Visible window. MinValue marks it as unset, which GetX and UpdateVisibleTimes check.
        /// </summary>
        protected DateTime          m_minVisibleTime    = DateTime.MinValue;
        protected DateTime          m_maxVisibleTime    = DateTime.MinValue;
        /// <summary>
        /// First time mark drawn: a multiple of 15 minutes, shifted right until its label fits.
        /// </summary>
        protected DateTime          m_firstTimeMark     = DateTime.MinValue;
        /// <summary>
        /// Distance between time marks, a multiple of 15 minutes.
        /// </summary>
        protected TimeSpan          m_timeStepSpan      = TimeSpan.MinValue;
        /// <summary>
        /// Multiplies the value half-range: above 1 the lines flatten, below 1 they stretch.
        /// </summary>
        protected double            m_verticalZoom      = 1.0;
        /// <summary>
        /// Divides the full time span to get the window length; 1 shows everything.
        /// </summary>
        protected double            m_horizontalZoom    = 1.0;
        /// <summary>
        /// Keyed by DateTime.Ticks and valued in cents. Keys are unique and kept ascending, so
        /// index 0 is the oldest point. An int caps stored amounts at 21,474,836.47.
        /// </summary>
        protected SortedList<long, int> m_slistTickBalance;
        protected SortedList<long, int> m_slistTickEquity;

        SortedList<long, double>    m_slistTickBalancePercent = null;     // Пересчитанное отставание Balance от initBalanceUSD в процентах. Заполняется по внешнему событию ConvertToPercentage
        SortedList<long, double>    m_slistTickFloatingPL = null;         // Пересчитанные значения float P/L до закрытия позиции. Заполняется по внешнему событию ConvertToPercentage
        SortedList<long, double>    m_slistCloseAllBalancePercent = null; // Вранимые значения процентов, если бы все открытые позиции закрылись на этот момент времени

        protected List<LevelLine>   m_listEquityAlerts = null;          // Уровни алертов для баланса
        protected List<LevelLine>   m_listPercentageAlerts = null;      // Уровни алертов для percentage

        protected Grid			    m_grid;                             // Основной грид для размещения и подстройки размеров
        protected Canvas            m_canvas;
        protected ScrollBar		    m_scroll;                           // Горизонтальный скролл

        protected ContextMenu       m_contextMenu;
        protected MenuItem          m_BalanceMenuItem;                  // Включить Balance&Equity chart
        protected MenuItem          m_PercentageMenuItem;               // Включить Percentage chart
        protected MenuItem          m_AutoScrollMenuItem;
        protected MenuItem          m_AlertMenuItem;                    // Добавить новый Equity Alert (Balance or Percent)

        protected BalanceChartDetailControl m_detailControl;            // Всплывашка с деталями по текущей точке и времени

        protected Window            m_parent;                           // То место, где создали график

        protected StackPanel	    m_panel;			                // Большая панель с кнопками
        protected StackPanel	    m_leftPanel;			            // Большая панель с кнопками на левом торце для показа alignment radio buttons
        protected bool              m_IsPanelDisappear;		            // стала ли невидимой главная панель
        protected bool              m_IsLeftPanelDisappear;             // стала ли невидимой левая панель

        protected bool              m_isViewParamsUpdated;              // Актуальны ли параметры отображения; false - пересчитать их в OnRender
        protected string            m_valueFormat;                      // Формат текущих valueMarks

        protected double            m_dxTick;                           // Длина tick dash for value mark & time mark
        /// <summary>
        /// Dash height of the time marks, also the unit for vertical gaps under the time axis.
        /// </summary>
        protected double            m_dyTick;

        protected double            m_xValueAxis;                       // Вертикальная ось для ценовых меток. Лежит за графиком, правее графика
        protected double            m_yTopValueAxis;                    // Самая верхняя точка ValueAxis
        protected double            m_yValueMarkHeight;                 // Высота метки на ValueAxis
        protected double            m_yTimeAxis;                        // Горизонтальная ось времени. Лежит под графиком, ниже графика
        protected double            m_xLeftTimeAxis;                    // ЗАкругление TimeAxis слева. SHOULD BE EQUAL TO border + padding + m_dxTick

        protected double            m_minValue;                         // Value to be drawn on the bottom of price (time) axis
        protected double            m_maxValue;                         // Value to be drawn on top of price (time) axis
        protected double            m_incrValue;                        // Increment of each value
        protected double            m_highestValue;                     // Наибольшая настоящая котировка. Top
        protected double            m_lowestValue;                      // Наименьшая настоящая котировка  Bottom

        protected int               m_valueMarkCount;                   // Количество меток на оси цен

        /// <summary>
        /// Drag offset at the last zoom step; reset to 0 when a drag starts.
        /// </summary>
        protected double            m_drugCoordinatHorizPrev;
        protected double            m_drugCoordinatVertPrev;
        protected int               m_startBarIndex;

        /// <summary>
        /// One-shot System.Timers.Timer whose Elapsed runs on a thread-pool thread.
        /// </summary>
        protected System.Timers.Timer
                                    m_timerUpdate;
        /// <summary>
        /// True until Loaded creates the timer, and true again after Unloaded disposes it.
        /// </summary>
        protected bool              m_atFirstTime = true;               
#endregion

        #region ================== Data update ====================

        /// <summary>
        /// Starts over: the given balance becomes the reference for percentages and the first
        /// balance and equity point, and mandatory forces the equity point to be appended. A
        /// balance that rounds to zero cents or less stores no points, and OnRender then draws
        /// nothing.
        /// </summary>
        public void Initialize(double balance)
        {
            ClearStats();

            m_initBalance = balance;
            UpdateBalance(balance, DateTime.Now);
            UpdateEquity(balance, true);

            // Resets the zoom as for a one-minute span; see InitializeZoom.
            InitializeZoom(DateTime.Now, DateTime.Now.AddMinutes(1));
        }

        /// <summary>
        /// Empties the raw series only; the percent caches and alert lines are left as they are.
        /// </summary>
        public void ClearStats()
        {
            m_slistTickBalance.Clear();
            m_slistTickEquity.Clear();
        }

        /// <summary>
        /// Money becomes whole cents by rounding, so 1234.567 is stored as 123457. Values of zero
        /// or less are dropped. A value equal to the last stored one adds nothing, so the series
        /// holds only changes, keyed by the ticks of the given time. While no visible parent window
        /// is set, the point is stored without a redraw and appears on the next render.
        /// </summary>
        public void UpdateBalance(double balance, DateTime time)
        {
            int     cents = (int) Math.Round(100 * balance);
            if (cents <= 0)
                return;

            int     count = m_slistTickBalance.Count;
            if (count == 0 || cents != m_slistTickBalance.Values[count - 1])
            {
                m_slistTickBalance.Add(time.Ticks, cents);

                if (m_parent != null && m_parent.IsVisible)
                {
                    RedrawChart(true);
                    UpdateParentTitle();
                }
            }
        }

        /// <summary>
        /// Equity is stamped with the current time, not a passed one. Unless the series is empty or
        /// mandatory is set, a sample that comes less than MIN_SERIOS_SPAN_TICKS after the last
        /// point overwrites that point's value and keeps its key. With a point at 10:00:00, a
        /// sample at 10:00:03 replaces it and one at 10:00:06 is appended. After storing, the alert
        /// lines of both modes get the new value.
        /// </summary>
        public void UpdateEquity(double equity, bool mandatory = false)
        {
            int     cents = (int) Math.Round(100 * equity);
            if (cents <= 0)
                return;

            int     count = m_slistTickEquity.Count;
            long    ticks = DateTime.Now.Ticks;

            if (!(count <= 0 || mandatory) && ticks - m_slistTickEquity.Keys[count - 1] < MIN_SERIOS_SPAN_TICKS)
            {
                // Данные идут слишком часто - заменяем последнее значение
                ticks = m_slistTickEquity.Keys[count - 1];
                m_slistTickEquity[ticks] = cents;
            }
            else
            {
                try
                {
                    // SortedList.Add throws when the key is already present, which can happen when
                    // a mandatory sample shares the last key's tick; the empty catch drops that
                    // sample.
                    m_slistTickEquity.Add(ticks, cents);
                }
                catch
                {
                }
            }

            if (m_parent != null && m_parent.IsVisible)
                RedrawChart(true);

            // Equity alerts compare raw equity in money units. Percentage alerts compare the
            // latest close-all percent from LastCloseAllBalancePercent.
            UpdateEquityAlertValue(equity);

            if (m_listPercentageAlerts != null && m_listPercentageAlerts.Count > 0)
            {
                double  closeAllPercent = 0;
                if (LastCloseAllBalancePercent(out closeAllPercent))
                    UpdatePercentageAlertValue(closeAllPercent);
            }
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, and InvalidateVisual needs the control's
        /// dispatcher thread, so a separate thread marshals the redraw with Dispatcher.Invoke.
        /// Start re-arms the one-shot timer for the next minute.
        /// </summary>
        private void UpdateByTimer(object sender, EventArgs e)
        {
            Thread  thread = new Thread(() =>
            {
                Dispatcher.Invoke(new ThreadStart(() => RedrawChart(true)));
            });
            thread.Start();

            m_timerUpdate.Start();
        }

        /// <summary>
        /// Nothing happens until SetParent supplies a window.
        /// </summary>
        private void UpdateParentTitle()
        {
            if (m_parent != null)
                m_parent.Title = (m_isBalanceGraph) ? "Balance & Equity" : "Percentage";
        }

#endregion

        #region ================== Layout ====================

        /// <summary>
        /// The base size of the templated children is raised to at least 300 × 200, and then border
        /// and padding are added on top. A child size of 250 × 150 with 1 px borders and 2 px
        /// padding becomes 306 × 206.
        /// </summary>
        protected override Size MeasureOverride(Size sizeAvailable)
        {
            Size    size = base.MeasureOverride(sizeAvailable);

            if (size.Width < c_minWidth)
                size.Width = c_minWidth;

            if (size.Height < c_minHeight)
                size.Height = c_minHeight;

            size.Width  += BorderThickness.Left + Padding.Left + Padding.Right + BorderThickness.Right;
            size.Height += BorderThickness.Top + Padding.Top + Padding.Bottom + BorderThickness.Bottom;

            return size;
        }

        /// <summary>
        /// Axis positions depend on ActualWidth and ActualHeight, so a size change forces
        /// UpdateViewParams on the next render.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            m_isViewParamsUpdated = false;
            this.InvalidateVisual();
        }

        /// <summary>
        /// Returns m_grid, the single visual child added in InitByDefault.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (m_grid == null || index < 0 || index > 1)
                throw new ArgumentOutOfRangeException("index");

            return m_grid;
        }

        /// <summary>
        /// Has to agree with GetVisualChild: one child once m_grid exists.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return (m_grid != null) ? 1 : 0; }
        }

        /// <summary>
        /// Marks drops as handled so they do not bubble further up the tree.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            e.Handled = true;
        }

#endregion

        #region ================== Percentage ====================

        /// <summary>
        /// Walks the equity points in time order, tracking which balance entry was in force, and
        /// builds three percent series. Balance percent compares balance to the initial balance,
        /// floating P/L compares equity to the current balance, and close-all compares equity to
        /// the initial balance. Example: initial 10000, balance 10200 and equity 10100 give 2.0,
        /// -0.980 and 1.0. Returns false with three empty lists when there is no balance. With no
        /// equity points, only the balance series is filled.
        /// </summary>
        private bool ConvertToPercentage(out SortedList<long, double> slistTickBalancePercent, out SortedList<long, double> slistTickFloatingPL, out SortedList<long, double> slistCloseAllBalancePercent)
        {
            slistTickBalancePercent     = new SortedList<long, double>();
            slistTickFloatingPL         = new SortedList<long, double>();
            slistCloseAllBalancePercent = new SortedList<long, double>();

            if (m_slistTickBalance.Count == 0)
                return false;

            long    balanceTicks     = m_slistTickBalance.Keys[0];
            double  initBalance      = InitBalance;
            double  equity           = initBalance;
            // 0 marks that no later balance entry exists.
            long    nextBalanceTicks = (m_slistTickBalance.Count > 1) ? m_slistTickBalance.Keys[1] : 0;

            // The first balance entry is the reference point, so it is stored as 0 percent
            // whatever InitBalance returns.
            slistTickBalancePercent.Add(balanceTicks, 0);

            int     balanceIndex = 0;
            double  balance      = 0.01 * m_slistTickBalance.Values[balanceIndex];
            // Starting prevTicks at the first equity key means the first point cannot count as a
            // gap.
            long    prevTicks    = (m_slistTickEquity.Count > 0) ? m_slistTickEquity.Keys[0] : 0;
            double  prevEquity   = 0;

            for (int i = 0; i < m_slistTickEquity.Count; i++)
            {
                long    equityTicks = m_slistTickEquity.Keys[i];
                equity = 0.01 * m_slistTickEquity.Values[i];

                // Переходим к следующему значению баланса
                if (nextBalanceTicks > 0 && equityTicks >= nextBalanceTicks)
                {
                    // Moves to the next balance entry once this equity point reaches its time; its
                    // percent is taken against InitBalance.
                    balanceIndex++;
                    balanceTicks     = nextBalanceTicks;
                    balance          = 0.01 * m_slistTickBalance.Values[balanceIndex];
                    nextBalanceTicks = (balanceIndex < m_slistTickBalance.Count - 1) ? m_slistTickBalance.Keys[balanceIndex + 1] : 0;

                    slistTickBalancePercent.Add(balanceTicks, 100 * (balance / initBalance - 1));
                }

                // Разрыв в данных - держим предыдущее значение до самого разрыва
                if (equityTicks - prevTicks > 2 * MIN_SERIOS_SPAN_TICKS)
                {
                    // Example: equity points at 10:00:00 and 10:00:30 get an extra point at
                    // 10:00:25 holding the 10:00:00 equity, so the line runs flat through the gap
                    // and then steps. The balance in force at the new point is used here too.
                    slistTickFloatingPL.Add(equityTicks - MIN_SERIOS_SPAN_TICKS, 100 * (prevEquity / balance - 1));
                    slistCloseAllBalancePercent.Add(equityTicks - MIN_SERIOS_SPAN_TICKS, 100 * (prevEquity / initBalance - 1));
                }

                // Floating P/L and close-all are added in pairs, so the two lists have equal
                // length and matching keys; GetNearistValues reads them by one index.
                slistTickFloatingPL.Add(equityTicks, 100 * (equity / balance - 1));
                slistCloseAllBalancePercent.Add(equityTicks, 100 * (equity / initBalance - 1));

                prevTicks  = equityTicks;
                prevEquity = equity;
            }

            // Оставшиеся значения баланса
            for (balanceIndex++; balanceIndex < m_slistTickBalance.Count; balanceIndex++)
            {
                // Balance entries later than the last equity point are appended here. balanceIndex
                // was left on the last entry used, hence the increment before the loop.
                balanceTicks = m_slistTickBalance.Keys[balanceIndex];
                balance      = 0.01 * m_slistTickBalance.Values[balanceIndex];
                slistTickBalancePercent.Add(balanceTicks, 100 * (balance / initBalance - 1));
            }

            return true;
        }

        /// <summary>
        /// Computes only the newest close-all percent from the last equity sample, using the same
        /// formula as ConvertToPercentage but without rebuilding the lists. Equity 10100 against an
        /// initial 10000 gives 1.0. Returns false when either series is empty.
        /// </summary>
        private bool LastCloseAllBalancePercent(out double closeAllBalancePercent)
        {
            closeAllBalancePercent = 0;

            if (m_slistTickBalance.Count == 0)
                return false;

            int     count = (m_slistTickEquity == null) ? 0 : m_slistTickEquity.Count;
            if (count == 0)
                return false;

            double  equity = 0.01 * m_slistTickEquity.Values[count - 1];
            closeAllBalancePercent = 100 * (equity / InitBalance - 1);

            return true;
        }

#endregion

        #region ================== Render ====================

        /// <summary>
        /// Draws in layers: frame, background, axes, value marks, tags with the latest values and
        /// time marks, then, clipped to the plot area, the baseline and the series. Balance is
        /// painted last so it lies on top. Nothing is drawn while no balance exists.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (m_slistTickBalance == null || m_slistTickBalance.Count == 0)
                return;

            // Layout fields are recomputed while m_isViewParamsUpdated is false; a false result
            // from UpdateViewParams means there is no balance data.
            if (!m_isViewParamsUpdated && !UpdateViewParams())
                return;

            Typeface        typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            FormattedText   text = null;
            double          x = 0;
            double          y = 0;

            // Рамка
            drawingContext.DrawLine(new Pen(BorderBrush, BorderThickness.Top), new Point(0, 0), new Point(ActualWidth, 0));
            drawingContext.DrawLine(new Pen(BorderBrush, BorderThickness.Right), new Point(ActualWidth, 0), new Point(ActualWidth, ActualHeight));
            drawingContext.DrawLine(new Pen(BorderBrush, BorderThickness.Bottom), new Point(ActualWidth, ActualHeight), new Point(0, ActualHeight));
            drawingContext.DrawLine(new Pen(BorderBrush, BorderThickness.Left), new Point(0, 0), new Point(0, ActualHeight));

            // Фон
            x = BorderThickness.Left;
            y = BorderThickness.Top;
            drawingContext.DrawRectangle(ChartBackground, null, new Rect(new Point(x, y), new Point(ActualWidth - BorderThickness.Right, ActualHeight - BorderThickness.Bottom)));

            // Оси
            drawingContext.DrawLine(Stroke, new Point(m_xLeftTimeAxis, m_yTimeAxis), new Point(m_xValueAxis, m_yTimeAxis));
            drawingContext.DrawLine(Stroke, new Point(m_xValueAxis, m_yTopValueAxis), new Point(m_xValueAxis, m_yTimeAxis));

            // Метки на оси значений
            for (int i = 0; i <= m_valueMarkCount; i++)
            {
                // Marks run up from m_minValue in m_incrValue steps, m_valueMarkCount + 1 of them,
                // so both rounded bounds get a label.
                double  value = m_minValue + m_incrValue * i;

                x = m_xValueAxis;
                y = GetY(value);
                drawingContext.DrawLine(Stroke, new Point(x, y), new Point(x + m_dxTick, y));

                text = new FormattedText(value.ToString(m_valueFormat), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);
                drawingContext.DrawText(text, new Point(x + 5 * m_dxTick, y - 0.5 * text.Height));
            }

            // The percent caches are rebuilt on each render in percentage mode, and the tags and
            // series below read them, so this has to come first.
            if (!m_isBalanceGraph)
                ConvertToPercentage(out m_slistTickBalancePercent, out m_slistTickFloatingPL, out m_slistCloseAllBalancePercent);

            // Текущее значение equity
            x = m_xValueAxis + 5 * m_dxTick;

            double  lastEquity = 0;
            // In percentage mode the floating P/L list has one entry per equity point, so a
            // non-empty equity series means its last value exists.
            if (m_slistTickEquity.Count > 0)
                lastEquity = (m_isBalanceGraph) ? 0.01 * m_slistTickEquity.Values[m_slistTickEquity.Count - 1] : m_slistTickFloatingPL.Values[m_slistTickFloatingPL.Count - 1];

            y = GetY(lastEquity);
            text = new FormattedText(lastEquity.ToString(m_valueFormat), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ChartBackground);
            // Latest-value tags are boxes filled in the series colour, with text in the background
            // colour, starting five dashes right of the value axis.
            drawingContext.DrawRectangle(EquityPen.Brush, null, new Rect(x - m_dxTick, y - 0.5 * text.Height, text.Width + 2 * m_dxTick, text.Height));
            drawingContext.DrawText(text, new Point(x, y - 0.5 * text.Height));

            // Текущее значение баланса
            double  lastBalance = (m_isBalanceGraph) ? 0.01 * m_slistTickBalance.Values[m_slistTickBalance.Count - 1] : m_slistTickBalancePercent.Values[m_slistTickBalancePercent.Count - 1];

            // In percentage mode the balance percent list holds at least the first entry, because
            // OnRender has already returned when no balance exists.
            y = GetY(lastBalance);
            text = new FormattedText(lastBalance.ToString(m_valueFormat), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ChartBackground);
            drawingContext.DrawRectangle(BalancePen.Brush, null, new Rect(x - m_dxTick, y - 0.5 * text.Height, text.Width + 2 * m_dxTick, text.Height));
            drawingContext.DrawText(text, new Point(x, y - 0.5 * text.Height));

            // Текущее значение при закрытии всех позиций
            if (!m_isBalanceGraph && m_slistCloseAllBalancePercent != null && m_slistCloseAllBalancePercent.Count > 0)
            {
                // The close-all tag appears only in percentage mode, in the grey of its line.
                double  lastCloseAll = m_slistCloseAllBalancePercent.Values[m_slistCloseAllBalancePercent.Count - 1];

                y = GetY(lastCloseAll);
                text = new FormattedText(lastCloseAll.ToString(m_valueFormat), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ChartBackground);
                drawingContext.DrawRectangle(Brushes.DarkGray, null, new Rect(x - m_dxTick, y - 0.5 * text.Height, text.Width + 2 * m_dxTick, text.Height));
                drawingContext.DrawText(text, new Point(x, y - 0.5 * text.Height));
            }

            // Метки на оси времени. Дата выводится на каждой третьей метке
            int     dateMarkIndex = 2;
            // markIndex cycles through 0, 1 and 2, so marks at positions 2, 5, 8 and so on get the
            // date-and-time label and the others the time only.
            int     markIndex     = 0;

            for (DateTime time = m_firstTimeMark; time < m_maxVisibleTime; time = time.Add(m_timeStepSpan))
            {
                x = GetX(time);
                drawingContext.DrawLine(Stroke, new Point(x, m_yTimeAxis), new Point(x, m_yTimeAxis + m_dyTick));

                text = new FormattedText(time.ToString("MM/dd HH:mm"), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);
                // A full label that would cross the left padding is shortened to the time. A label
                // that still does not fit is skipped, though its dash is still drawn.
                if (x - 0.5 * text.Width < Padding.Left || markIndex != dateMarkIndex)
                    text = new FormattedText(time.ToString("HH:mm"), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);

                if (x - 0.5 * text.Width >= Padding.Left)
                    drawingContext.DrawText(text, new Point(x - 0.5 * text.Width, m_yTimeAxis + 2 * m_dyTick));

                if (++markIndex > dateMarkIndex)
                    markIndex = 0;
            }

            // Графики рисуются только внутри области между осями
            Rect    clipRect = new Rect(new Point(m_xLeftTimeAxis, m_yTopValueAxis), new Point(m_xValueAxis - m_dxTick * c_shiftFromValueAxis, m_yTimeAxis));
            // The clip's right edge sits c_shiftFromValueAxis dashes left of the value axis, the
            // same edge GetX maps m_maxVisibleTime to, which leaves room between the lines and the
            // tags.
            drawingContext.PushClip(new RectangleGeometry(clipRect));

            // Базовый уровень
            double  baseValue = (m_isBalanceGraph) ? InitBalance : 0;
            // Dashed reference line at the initial balance, or at 0 in percentage mode, drawn 4 px
            // on and 8 px off.
            Pen     basePen   = new Pen(Brushes.DimGray, 1);
            basePen.DashStyle = new DashStyle(new double[] { 4, 8 }, 0);

            y = GetY(baseValue);
            drawingContext.DrawLine(basePen, new Point(m_xLeftTimeAxis, y), new Point(m_xValueAxis, y));

            PolyLineSegment polyLine = null;
            PathGeometry    geometry = null;
            PathFigure      figure   = null;
            List<Point>     points   = null;

            // Equity или floating P/L
            points = (m_isBalanceGraph) ? GetEquityPoints(m_slistTickEquity) : GetFloatingPLPoints(m_slistTickFloatingPL);
            // The first point starts the figure and the rest form one stroked polyline segment; an
            // empty list draws nothing.
            if (points.Count > 0)
            {
                figure = new PathFigure();
                figure.StartPoint = points[0];
                points.RemoveAt(0);
                polyLine = new PolyLineSegment(points, true);
                figure.Segments.Add(polyLine);
                geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                drawingContext.DrawGeometry(null, EquityPen, geometry);
            }

            // Закрытие всех позиций
            if (!m_isBalanceGraph)
            {
                // Close-all line in dark grey, drawn in percentage mode only.
                points = GetFloatingPLPoints(m_slistCloseAllBalancePercent);
                if (points.Count > 0)
                {
                    figure = new PathFigure();
                    figure.StartPoint = points[0];
                    points.RemoveAt(0);
                    polyLine = new PolyLineSegment(points, true);
                    figure.Segments.Add(polyLine);
                    geometry = new PathGeometry();
                    geometry.Figures.Add(figure);
                    Pen closeAllPen = new Pen(Brushes.DarkGray, 1);
                    drawingContext.DrawGeometry(null, closeAllPen, geometry);
                }
            }

            // Баланс
            points = (m_isBalanceGraph) ? GetBalancePoints(m_slistTickBalance) : GetBalancePercentPoints(m_slistTickBalancePercent);
            if (points.Count > 0)
            {
                figure = new PathFigure();
                figure.StartPoint = points[0];
                points.RemoveAt(0);
                polyLine = new PolyLineSegment(points, true);
                figure.Segments.Add(polyLine);
                geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                drawingContext.DrawGeometry(null, BalancePen, geometry);
            }
        }

        /// <summary>
        /// Builds a step line. Before each change, a point at the old height 5 s earlier makes the
        /// line run flat and then rise almost vertically, and the last value is carried on to now.
        /// Example: 100 at 10:00 and 105 at 10:30 give (10:00, 100), (10:29:55, 100), (10:30, 105)
        /// and (now, 105).
        /// </summary>
        protected List<Point> GetBalancePoints(SortedList<long, int> slistTickCents)
        {
            List<Point>     points = new List<Point>();
            double          prevY = 0;
            double          x = 0;
            double          y = 0;

            for (int i = 0; i < slistTickCents.Count; i++)
            {
                DateTime    time  = new DateTime(slistTickCents.Keys[i]);
                double      value = 0.01 * slistTickCents.Values[i];

                x = GetX(time);
                y = GetY(value);

                // Ступенька: предыдущее значение держится до самого изменения
                if (i > 0)
                    points.Add(new Point(GetX(time.AddTicks(-MIN_SERIOS_SPAN_TICKS)), prevY));

                points.Add(new Point(x, y));
                prevY = y;
            }

            // Продлеваем до текущего момента
            x = GetX(DateTime.Now);
            points.Add(new Point(x, y));

            return points;
        }

        /// <summary>
        /// Joins equity samples with straight segments, except across gaps of more than 10 s, where
        /// a point 5 s before the new sample holds the previous value. Unlike the balance line, it
        /// ends at the last sample.
        /// </summary>
        protected List<Point> GetEquityPoints(SortedList<long, int> slistTickCents)
        {
            List<Point>     points = new List<Point>();
            double          x = 0;
            double          y = 0;
            double          prevY = 0;
            DateTime        prevTime = DateTime.MinValue;

            for (int i = 0; i < slistTickCents.Count; i++)
            {
                DateTime    time  = new DateTime(slistTickCents.Keys[i]);
                double      value = 0.01 * slistTickCents.Values[i];

                x = GetX(time);
                y = GetY(value);

                // Разрыв в данных - держим предыдущее значение
                if (i > 0 && time.Subtract(prevTime).Ticks > 2 * MIN_SERIOS_SPAN_TICKS)
                    points.Add(new Point(GetX(time.AddTicks(-MIN_SERIOS_SPAN_TICKS)), prevY));

                points.Add(new Point(x, y));
                prevTime = time;
                prevY    = y;
            }

            return points;
        }

        /// <summary>
        /// Same step construction as GetBalancePoints, on values already in percent; null yields no
        /// points.
        /// </summary>
        protected List<Point> GetBalancePercentPoints(SortedList<long, double> slistTickBalancePercent)
        {
            List<Point>     points = new List<Point>();
            if (slistTickBalancePercent == null)
                return points;

            double          prevY = 0;
            double          x = 0;
            double          y = 0;

            for (int i = 0; i < slistTickBalancePercent.Count; i++)
            {
                DateTime    time  = new DateTime(slistTickBalancePercent.Keys[i]);
                double      value = slistTickBalancePercent.Values[i];

                x = GetX(time);
                y = GetY(value);

                if (i > 0)
                    points.Add(new Point(GetX(time.AddTicks(-MIN_SERIOS_SPAN_TICKS)), prevY));

                points.Add(new Point(x, y));
                prevY = y;
            }

            x = GetX(DateTime.Now);
            points.Add(new Point(x, y));

            return points;
        }

        /// <summary>
        /// Plain polyline with no inserted points, because ConvertToPercentage already added the
        /// gap holds.
        /// </summary>
        protected List<Point> GetFloatingPLPoints(SortedList<long, double> slistTickFloatingPL)
        {
            List<Point>     points = new List<Point>();
            if (slistTickFloatingPL == null)
                return points;

            for (int i = 0; i < slistTickFloatingPL.Count; i++)
            {
                DateTime    time  = new DateTime(slistTickFloatingPL.Keys[i]);
                double      value = slistTickFloatingPL.Values[i];

                points.Add(new Point(GetX(time), GetY(value)));
            }

            return points;
        }

#endregion

        #region ================== View params ====================

        /// <summary>
        /// Recomputes the layout fields that OnRender and the coordinate mappers use. Dash sizes
        /// come from the letter Q, axis positions from the control size and label widths, then the
        /// value range and marks, the visible time window and the time marks. isScaleChanged
        /// records whether a field behind the alert lines' scale or width moved, so
        /// OnChartScaleChanged runs only then. Returns false only when there is no balance data.
        /// </summary>
        protected bool UpdateViewParams()
        {
            if (m_slistTickBalance == null || m_slistTickBalance.Count == 0)
                return false;

            Typeface        typeface  = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            FormattedText   charText  = new FormattedText("Q", CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);
            // Label width is measured on the first balance in money format; the value axis leaves
            // room for that width.
            FormattedText   valueText = new FormattedText((0.01 * m_slistTickBalance.Values[0]).ToString(c_balanceFormat), CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);
            bool            isScaleChanged = false;

            Size    charSize  = new Size(charText.Width, charText.Height);
            Size    valueSize = new Size(valueText.Width, valueText.Height);

            m_dxTick           = c_priceMarkWidthRatio * charSize.Width;
            m_dyTick           = c_timeMarkHeightRatio * charSize.Height;
            m_yValueMarkHeight = valueSize.Height;

            // c_headerHeightRatio is 0, so the top sits one dash height below the border and
            // margin.
            double  yTopValueAxis = BorderThickness.Top + c_headerHeightRatio * valueSize.Height + Margin.Top + m_dyTick;
            if (m_yTopValueAxis != yTopValueAxis)
            {
                m_yTopValueAxis = yTopValueAxis;
                isScaleChanged  = true;
            }

            // Keeps room right of the axis for one label plus ten dashes; labels start five dashes
            // right of the axis.
            double  xValueAxis = ActualWidth - BorderThickness.Right - Padding.Right - valueSize.Width - 10 * m_dxTick;
            if (m_xValueAxis != xValueAxis)
            {
                m_xValueAxis   = xValueAxis;
                isScaleChanged = true;
            }

            // Keeps room below the axis for one line of text, three dash heights and a fixed 14
            // px.
            double  yTimeAxis = ActualHeight - BorderThickness.Bottom - Padding.Bottom - charSize.Height - 3 * m_dyTick - 14;
            if (m_yTimeAxis != yTimeAxis)
            {
                m_yTimeAxis    = yTimeAxis;
                isScaleChanged = true;
            }

            m_xLeftTimeAxis = BorderThickness.Left + Padding.Left + m_dxTick;

            // Диапазон значений
            double  maxValue = 0;
            double  minValue = 0;
            GetMinMaxValues(out minValue, out maxValue);
            AdjustPriceMarks(minValue, maxValue, out m_minValue, out m_maxValue, out m_incrValue, out m_valueMarkCount);

            // Converts one text height to value units and splits it above and below, so the end
            // labels stay inside the axis. Example: range 100–200, axis height 400 px and text
            // height 16 px give 100 × 16 / 384 ≈ 4.17, so the mapped range is 97.92–202.08.
            double  valueMargin  = (m_maxValue - m_minValue) * charSize.Height / (m_yTimeAxis - m_yTopValueAxis - charSize.Height);
            double  highestValue = m_maxValue + 0.5 * valueMargin;
            double  lowestValue  = m_minValue - 0.5 * valueMargin;

            if (m_highestValue != highestValue)
            {
                m_highestValue = highestValue;
                isScaleChanged = true;
            }

            if (m_lowestValue != lowestValue)
            {
                m_lowestValue  = lowestValue;
                isScaleChanged = true;
            }

            // Диапазон времени
            DateTime    firstTime = new DateTime(m_slistTickBalance.Keys[0]);
            // The time range runs from the first balance to now, stretched to 90 minutes when
            // shorter.
            DateTime    lastTime  = DateTime.Now;
            if (lastTime.Subtract(firstTime).TotalMinutes < c_minTimeAxisLengthMins)
                lastTime = firstTime.AddMinutes(c_minTimeAxisLengthMins);

            if (UpdateVisibleTimes(firstTime, lastTime))
                isScaleChanged = true;

            // Метки на оси времени
            FormattedText   dateTimeText = new FormattedText("01/01 12:00", CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);
            FormattedText   timeText     = new FormattedText("12:00", CultureInfo.CurrentCulture, FlowDirection, typeface, FontSize, ValueFontBrush);

            long    stepTicks = new TimeSpan(0, c_timeAxisStepMins, 0).Ticks;
            // Rounds the window start up to a whole multiple of 15 minutes in absolute ticks, so
            // 10:07 becomes 10:15.
            m_firstTimeMark   = new DateTime(stepTicks * (long) Math.Ceiling((double) m_minVisibleTime.Ticks / (double) stepTicks));

            // How many full date labels fit across the plot at 1.5 label widths each.
            int     markCount     = (int) Math.Floor((m_xValueAxis - 2 * m_dxTick - m_xLeftTimeAxis) / (1.5 * dateTimeText.Width));
            long    visibleTicks  = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;
            // Mark spacing in whole 15-minute steps: visibleTicks / stepTicks is integer division,
            // which is then divided by the label count and rounded. Example: a 6-hour window is 24
            // steps; with 8 labels that is 3 steps, or 45 minutes.
            long    markStepTicks = stepTicks * (long) Math.Round((double) (visibleTicks / stepTicks) / (double) markCount);

            if (markStepTicks < stepTicks)
                markStepTicks = stepTicks;

            m_timeStepSpan = new TimeSpan(markStepTicks);

            // Moves the first mark right until it lies at least one short label width inside the
            // left edge.
            while (GetX(m_firstTimeMark) < m_xLeftTimeAxis + timeText.Width)
                m_firstTimeMark = m_firstTimeMark.Add(m_timeStepSpan);

            // Alert lines get a new scale and width only when an input of the mapping changed.
            if (isScaleChanged)
                OnChartScaleChanged();

            return true;
        }

        private void GetMinMaxValues(out double minValue, out double maxValue)
        {
            if (m_isBalanceGraph)
                GetBalanceMinMaxValues(out minValue, out maxValue);
            else
                GetPercentageMinMaxValues(out minValue, out maxValue);
        }

        /// <summary>
        /// Scans both cent series for the extremes, converts them to money, and scales the
        /// half-range by m_verticalZoom around the middle. A flat series gets a range of 20% of its
        /// level: 1000 throughout gives 900–1100 at zoom 1 and 880–1120 at zoom 1.2.
        /// </summary>
        private void GetBalanceMinMaxValues(out double minValue, out double maxValue)
        {
            maxValue = m_slistTickBalance.Values[0];
            minValue = maxValue;

            for (int i = 1; i < m_slistTickBalance.Count; i++)
            {
                double  value = m_slistTickBalance.Values[i];
                if (maxValue < value)
                    maxValue = value;
                else if (minValue > value)
                    minValue = value;
            }

            for (int i = 0; i < m_slistTickEquity.Count; i++)
            {
                double  value = m_slistTickEquity.Values[i];
                if (maxValue < value)
                    maxValue = value;
                else if (minValue > value)
                    minValue = value;
            }

            // Центы в доллары
            minValue *= 0.01;
            maxValue *= 0.01;

            double  range  = maxValue - minValue;
            double  middle = (maxValue + minValue) * 0.5;

            if (0 == range)
                range = 0.2 * middle;

            maxValue = middle + range * 0.5 * m_verticalZoom;
            minValue = middle - range * 0.5 * m_verticalZoom;
        }

        /// <summary>
        /// Rebuilds the percent series locally and takes the largest absolute value over all three.
        /// It then makes the range symmetric so 0 sits in the middle: values from -0.4 to 1.3 give
        /// ±1.3 times m_verticalZoom, and all zeros give ±0.1. Leaves 0 and 0 when there is no
        /// balance.
        /// </summary>
        private void GetPercentageMinMaxValues(out double minValue, out double maxValue)
        {
            minValue = 0;
            maxValue = 0;

            SortedList<long, double>    slistBalancePercent  = null;
            SortedList<long, double>    slistFloatingPL      = null;
            SortedList<long, double>    slistCloseAllPercent = null;

            if (!ConvertToPercentage(out slistBalancePercent, out slistFloatingPL, out slistCloseAllPercent))
                return;

            maxValue = slistBalancePercent.Values[0];
            minValue = maxValue;

            for (int i = 1; i < slistBalancePercent.Count; i++)
            {
                double  value = slistBalancePercent.Values[i];
                if (maxValue < value)
                    maxValue = value;
                else if (minValue > value)
                    minValue = value;
            }

            // The floating and close-all lists are filled in pairs, so this lockstep loop covers
            // both completely.
            for (int i = 0; i < slistFloatingPL.Count && i < slistCloseAllPercent.Count; i++)
            {
                double  value = slistFloatingPL.Values[i];
                if (maxValue < value)
                    maxValue = value;
                else if (minValue > value)
                    minValue = value;

                value = slistCloseAllPercent.Values[i];
                if (maxValue < value)
                    maxValue = value;
                else if (minValue > value)
                    minValue = value;
            }

            // Симметрично относительно нуля
            double  maxAbs = Math.Max(Math.Abs(maxValue), Math.Abs(minValue));
            if (0 == maxAbs)
                maxAbs = 0.1;

            maxValue = maxAbs * m_verticalZoom;
            minValue = -maxValue;
        }

        /// <summary>
        /// Places a visible window of length span / m_horizontalZoom inside [minTime, maxTime]. The
        /// right edge follows maxTime when the window is unset or already at the live end;
        /// otherwise the scrolled position is kept. Returns true when either range changed, after
        /// refreshing the scrollbar.
        /// </summary>
        private bool UpdateVisibleTimes(DateTime minTime, DateTime maxTime)
        {
            bool        isChanged = false;
            long        spanTicks = maxTime.Subtract(minTime).Ticks;

            DateTime    maxVisibleTime = (DateTime.MinValue == m_minVisibleTime || m_maxVisibleTime == m_maxTime) ? maxTime : m_maxVisibleTime;
            DateTime    minVisibleTime = maxVisibleTime.AddTicks(-(long) (spanTicks / m_horizontalZoom));

            // Auto scroll: текущий момент должен быть виден
            if (m_isAutoScroll && !(minVisibleTime < DateTime.Now && DateTime.Now <= maxVisibleTime))
            {
                // With auto scroll on and now outside the window, now is placed 2% of the window
                // length before the right edge. Example: a 6 h span at zoom 2 gives a 3 h window
                // and a 3.6 minute lead.
                long    shiftTicks = (long) (0.02 * spanTicks / m_horizontalZoom);
                maxVisibleTime = DateTime.Now.AddTicks(shiftTicks);
                minVisibleTime = maxVisibleTime.AddTicks(-(long) (spanTicks / m_horizontalZoom));
            }

            if (minVisibleTime < minTime)
            {
                minVisibleTime = minTime;
                // Clamped at the start: the window keeps its zoomed length, or covers the whole
                // range at zoom 1 or less.
                maxVisibleTime = (m_horizontalZoom > 1) ? minVisibleTime.AddTicks((long) (spanTicks / m_horizontalZoom)) : maxTime;
            }

            if (minTime != m_minTime || maxTime != m_maxTime)
            {
                m_minTime = minTime;
                m_maxTime = maxTime;
                isChanged = true;
            }

            if (minVisibleTime != m_minVisibleTime || maxVisibleTime != m_maxVisibleTime)
            {
                m_minVisibleTime = minVisibleTime;
                m_maxVisibleTime = maxVisibleTime;
                isChanged = true;
            }

            if (isChanged)
            {
                spanTicks = m_maxTime.Subtract(m_minTime).Ticks;
                long    visibleTicks = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                // Scrollbar units are ticks. The viewport is the window, Maximum is the slack left
                // to scroll, and Value is the distance of the right edge from maxTime. LargeChange
                // is one window, and SmallChange is 1% of the slack, which the arrow keys and
                // wheel also use.
                m_scroll.ViewportSize = visibleTicks;
                m_scroll.Maximum      = spanTicks - visibleTicks;
                m_scroll.Value        = m_maxTime.Subtract(m_maxVisibleTime).Ticks;
                m_scroll.LargeChange  = m_scroll.ViewportSize;
                m_scroll.SmallChange  = 0.01 * m_scroll.Maximum;
            }

            return isChanged;
        }

        /// <summary>
        /// true forces UpdateViewParams on the next render; false repaints with the current layout.
        /// It has to be called on the UI thread, which is why UpdateByTimer goes through the
        /// dispatcher.
        /// </summary>
        protected void RedrawChart(bool updateViewParams)
        {
            if (updateViewParams)
                m_isViewParamsUpdated = false;

            this.InvalidateVisual();
        }

#endregion

        #region ================== Context menu ====================

        /// <summary>
        /// Resyncs the mode check marks and stores the chart value at the mouse's height in the
        /// alert item's Tag, so the alert line lands where the menu was opened.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            Point   pos = Mouse.GetPosition(this);

            m_BalanceMenuItem.IsChecked    = m_isBalanceGraph;
            m_PercentageMenuItem.IsChecked = !m_isBalanceGraph;
            m_AlertMenuItem.Header         = (m_isBalanceGraph) ? "Add Equity Alert" : "Add Equity % Alert";
            m_AlertMenuItem.Tag            = GetValue(pos.Y);
        }

        /// <summary>
        /// Unchecking the other item raises Unchecked, not Checked, so the two handlers do not call
        /// each other back. On a real mode change, percentage alert lines are hidden, the chart is
        /// laid out again and equity alert lines are shown.
        /// </summary>
        private void BalanceMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            m_PercentageMenuItem.IsChecked = false;

            if (!m_isBalanceGraph)
            {
                IsBalanceGraph = true;
                UpdatePercentageAlertVisibility(Visibility.Hidden);
                RedrawChart(true);
                UpdateEquityAlertVisibility(Visibility.Visible);
            }
        }

        /// <summary>
        /// Mirror of BalanceMenuItem_Checked for percentage mode.
        /// </summary>
        private void PercentageMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            m_BalanceMenuItem.IsChecked = false;

            if (m_isBalanceGraph)
            {
                IsBalanceGraph = false;
                UpdateEquityAlertVisibility(Visibility.Hidden);
                RedrawChart(true);
                UpdatePercentageAlertVisibility(Visibility.Visible);
            }
        }

        /// <summary>
        /// Read by UpdateVisibleTimes on the next layout; nothing is redrawn here.
        /// </summary>
        private void AutoScrollMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            m_isAutoScroll = true;
        }

        private void AutoScrollMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            m_isAutoScroll = false;
        }

        /// <summary>
        /// Click events bubble here from the menu items; only the alert item acts, using the value
        /// stored by ContextMenu_Opened, or 0 if there is none.
        /// </summary>
        protected void OnContextMenuClick(object sender, RoutedEventArgs args)
        {
            MenuItem    item = args.Source as MenuItem;
            if (item == null)
                return;

            if (item == m_AlertMenuItem)
                AddAlerLine((m_AlertMenuItem.Tag == null) ? 0 : (double) m_AlertMenuItem.Tag);
        }

#endregion

        #region ================== Coordinates ====================

        /// <summary>
        /// Maps a value to a y pixel between m_yTimeAxis (at m_lowestValue) and m_yTopValueAxis (at
        /// m_highestValue), clamping values outside the range to the axis ends. Example: range
        /// 0–100, top 10, bottom 410: a value of 25 maps to 410 − 400 × 0.25 = 310.
        /// </summary>
        protected double GetY(double value)
        {
            if (value > m_highestValue)
                return m_yTopValueAxis;

            if (value < m_lowestValue)
                return m_yTimeAxis;

            return m_yTimeAxis - (m_yTimeAxis - m_yTopValueAxis) * (value - m_lowestValue) / (m_highestValue - m_lowestValue);
        }

        /// <summary>
        /// Maps a time linearly onto the plot width, from m_xLeftTimeAxis to c_shiftFromValueAxis
        /// dashes left of the value axis. Times outside the window are not clamped and fall off the
        /// edges, where the clip hides them. Example: a window of 10:00–12:00 over pixels 10–610
        /// puts 11:00 at 310. An unset window gives a point just left of the axis.
        /// </summary>
        protected double GetX(DateTime dt)
        {
            if (DateTime.MinValue == m_minVisibleTime || DateTime.MaxValue == m_maxVisibleTime)
                return m_xLeftTimeAxis - m_dxTick;

            double  ratio = (double) (dt.Ticks - m_minVisibleTime.Ticks) / (double) m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

            return m_xLeftTimeAxis + ratio * (m_xValueAxis - m_dxTick * c_shiftFromValueAxis - m_xLeftTimeAxis);
        }

        /// <summary>
        /// Inverse of GetX. Before layout has set the axes, it returns one second in the future,
        /// which GetNearistValues treats as no hit. The result is clamped at tick 0 so the DateTime
        /// constructor does not throw for x left of the origin.
        /// </summary>
        protected DateTime GetTime(double x)
        {
            if (m_xValueAxis <= 0 || m_dxTick <= 0 || m_xLeftTimeAxis <= 0)
                return DateTime.Now.AddSeconds(1);

            double  width        = m_xValueAxis - m_dxTick * c_shiftFromValueAxis - m_xLeftTimeAxis;
            long    visibleTicks = (m_maxVisibleTime > m_minVisibleTime) ? m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks : 0;

            return new DateTime(Math.Max(m_minVisibleTime.Ticks + (long) (visibleTicks * (x - m_xLeftTimeAxis) / width), 0));
        }

        /// <summary>
        /// Inverse of GetY without clamping, so points above or below the axes give values outside
        /// the range.
        /// </summary>
        protected double GetValue(double y)
        {
            return m_lowestValue + (m_yTimeAxis - y) * (m_highestValue - m_lowestValue) / (m_yTimeAxis - m_yTopValueAxis);
        }

        /// <summary>
        /// Picks round mark spacing. The range is reduced to two significant digits (a mantissa of
        /// about 10 to 100), and a step of 2 and then 5 units of the second digit is tried, falling
        /// back to 10 when neither gives 5 to 10 marks. The bounds are rounded outward to multiples
        /// of the step. Example: 100–237 gives range 137, order 2, mantissa 14, step 2 with 7
        /// marks, increment 20 and bounds 100–240.
        /// </summary>
        protected void AdjustPriceMarks(double actualMinPrice, double actualMaxPrice, out double minPrice, out double maxPrice, out double incrPrice, out int priceMarkCount)
        {
            double  range    = actualMaxPrice - actualMinPrice;
            // Log10 needs a positive range; the min/max helpers widen a zero range before this is
            // reached.
            int     order    = (int) Math.Floor(Math.Log10(range));
            int     mantissa = (int) Math.Round(range * Math.Pow(10, 1 - order));   // две значащие цифры диапазона
            int     step     = 2;
            int     count    = (int) Math.Ceiling((double) mantissa / step);

            // Подбираем шаг так, чтобы меток было от 5 до 10
            if (count < 5 || count > 10)
            {
                step  = 5;
                count = (int) Math.Ceiling((double) mantissa / step);

                if (count < 5 || count > 10)
                    step = 10;
            }

            incrPrice      = Math.Pow(0.1, 1 - order) * step;
            minPrice       = incrPrice * Math.Floor(actualMinPrice / incrPrice);
            maxPrice       = incrPrice * Math.Ceiling(actualMaxPrice / incrPrice);
            priceMarkCount = (int) Math.Round((maxPrice - minPrice) / incrPrice);
        }

#endregion

        #region ================== Panels ====================

        /// <summary>
        /// Cancels any running fade by removing the animation and shows the panel fully. Clearing
        /// the flag makes a pending Completed handler leave the opacity alone.
        /// </summary>
        private void LeftPanelMouseEnter(object sender, EventArgs e)
        {
            m_leftPanel.BeginAnimation(UIElement.OpacityProperty, null);
            m_leftPanel.Opacity = 1;
            m_IsLeftPanelDisappear = false;
        }

        private void LeftPanelMouseLeave(object sender, EventArgs e)
        {
            HideLeftPanel(1, 1);
        }

        /// <summary>
        /// Fades the panel from startC to 0 over one second, after a delay of delay seconds.
        /// FillBehavior.Stop drops the animated value when the fade ends, so Completed sets Opacity
        /// to 0 itself. The flag blocks a second fade while one is pending.
        /// </summary>
        private void HideLeftPanel(double startC, int delay)
        {
            if (m_IsLeftPanelDisappear)
                return;

            m_IsLeftPanelDisappear = true;

            DoubleAnimation animation = new DoubleAnimation();
            animation.From         = startC;
            animation.To           = 0;
            animation.BeginTime    = new TimeSpan(0, 0, delay);
            animation.Duration     = new Duration(TimeSpan.FromSeconds(1));
            animation.AutoReverse  = false;
            animation.FillBehavior = FillBehavior.Stop;
            animation.Completed   += (s, a) =>
            {
                if (m_IsLeftPanelDisappear)
                {
                    m_leftPanel.Opacity = 0;
                    m_IsLeftPanelDisappear = false;
                }
            };

            m_leftPanel.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Same as LeftPanelMouseEnter, for the main panel.
        /// </summary>
        private void PanelMouseEnter(object sender, EventArgs e)
        {
            m_panel.BeginAnimation(UIElement.OpacityProperty, null);
            m_panel.Opacity = 1;
            m_IsPanelDisappear = false;
        }

        private void PanelMouseLeave(object sender, EventArgs e)
        {
            HidePanel(1, 1);
        }

        /// <summary>
        /// Same fade as HideLeftPanel, for the main panel.
        /// </summary>
        private void HidePanel(double startC, int delay)
        {
            if (m_IsPanelDisappear)
                return;

            m_IsPanelDisappear = true;

            DoubleAnimation animation = new DoubleAnimation();
            animation.From         = startC;
            animation.To           = 0;
            animation.BeginTime    = new TimeSpan(0, 0, delay);
            animation.Duration     = new Duration(TimeSpan.FromSeconds(1));
            animation.AutoReverse  = false;
            animation.FillBehavior = FillBehavior.Stop;
            animation.Completed   += (s, a) =>
            {
                if (m_IsPanelDisappear)
                {
                    m_panel.Opacity = 0;
                    m_IsPanelDisappear = false;
                }
            };

            m_panel.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Moving over a button with the left button held starts a drag-and-drop that carries the
        /// button's Name as text; DoDragDrop returns only when the drop ends.
        /// </summary>
        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Button  button = e.OriginalSource as Button;

            if (button != null && e.LeftButton == MouseButtonState.Pressed)
            {
                DataObject data = new DataObject();
                data.SetData(DataFormats.StringFormat, button.Name);
                DragDrop.DoDragDrop(button, data, DragDropEffects.All);
            }
        }

        /// <summary>
        /// Makes the toggle buttons in m_panel act as a group. Checking one unchecks the others,
        /// matched by Name, and clicking the pressed one checks it again, so one stays pressed.
        /// </summary>
        private void GranularityButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton    toggle = sender as ToggleButton;
            if (toggle == null)
                return;

            if (toggle.IsChecked.Value)
            {
                // Остальные кнопки отжимаем
                foreach (object child in m_panel.Children)
                {
                    ToggleButton other = child as ToggleButton;
                    if (other != null && string.Compare(toggle.Name, other.Name) != 0)
                        other.IsChecked = false;
                }
            }
            else
            {
                toggle.IsChecked = true;
            }
        }

#endregion

        #region ================== Alerts ====================

        /// <summary>
        /// A value outside the current mark range is replaced by the mid-range in money mode or by
        /// 0 in percentage mode. The line gets the current scale, spans the plot up to the value
        /// axis, is placed on the canvas and joins the list for the active mode, so mode switches
        /// show and hide it with its group.
        /// </summary>
        public void AddAlerLine(double value = 0)
        {
            if (!(m_minValue <= value && value <= m_maxValue))
                value = (m_isBalanceGraph) ? 0.5 * (m_minValue + m_maxValue) : 0;

            LevelLine   line = (m_isBalanceGraph) ? new LevelLine("Equity", value, CreatePriceScale(), 2) : new LevelLine("Equity %", value, CreatePriceScale(), 3);
            line.Width = m_xValueAxis;
            line.LineClosed += new LevelLine.LineClosedEventHandler(AlertLine_Closed);
            m_canvas.Children.Add(line);

            if (m_isBalanceGraph)
            {
                if (m_listEquityAlerts == null)
                    m_listEquityAlerts = new List<LevelLine>();

                m_listEquityAlerts.Add(line);
            }
            else
            {
                if (m_listPercentageAlerts == null)
                    m_listPercentageAlerts = new List<LevelLine>();

                m_listPercentageAlerts.Add(line);
            }
        }

        /// <summary>
        /// Packs the four fields GetY maps with, so alert lines place values the same way the
        /// series do.
        /// </summary>
        private CPriceScale CreatePriceScale()
        {
            return new CPriceScale(m_highestValue, m_lowestValue, m_yTopValueAxis, m_yTimeAxis);
        }

        private void AlertLine_Closed(object sender, LevelLine.LineClosedRoutedEventArgs e)
        {
            LevelLine   line = sender as LevelLine;
            if (line == null)
                return;

            m_canvas.Children.Remove(line);

            // from whichever list holds it: equity lines also fire while percentage is shown
            m_listEquityAlerts?.Remove(line);
            m_listPercentageAlerts?.Remove(line);
        }

        /// <summary>
        /// Passes equity to the lines in order. The loop ends at the first line whose CurrentPrice
        /// returns true, so later lines are not called for this value.
        /// </summary>
        protected void UpdateEquityAlertValue(double equity)
        {
            if (m_listEquityAlerts == null || m_listEquityAlerts.Count == 0)
                return;

            foreach (LevelLine line in m_listEquityAlerts)
            {
                if (line.CurrentPrice(equity))
                    return;
            }
        }

        /// <summary>
        /// Same as UpdateEquityAlertValue, for the percentage lines.
        /// </summary>
        protected void UpdatePercentageAlertValue(double val)
        {
            if (m_listPercentageAlerts == null)
                return;

            foreach (LevelLine line in m_listPercentageAlerts)
            {
                if (line.CurrentPrice(val))
                    return;
            }
        }

        /// <summary>
        /// Called on mode switches, so only the active mode's lines are visible.
        /// </summary>
        protected void UpdateEquityAlertVisibility(Visibility visibility)
        {
            if (m_listEquityAlerts == null)
                return;

            foreach (LevelLine line in m_listEquityAlerts)
                line.Visibility = visibility;
        }

        protected void UpdatePercentageAlertVisibility(Visibility visibility)
        {
            if (m_listPercentageAlerts == null)
                return;

            foreach (LevelLine line in m_listPercentageAlerts)
                line.Visibility = visibility;
        }

        /// <summary>
        /// Gives the lines of both modes one new scale object and the current plot width, including
        /// the lines of the hidden mode, so they sit right when shown again.
        /// </summary>
        protected void OnChartScaleChanged()
        {
            if (m_listEquityAlerts == null && m_listPercentageAlerts == null)
                return;

            CPriceScale priceScale = CreatePriceScale();

            if (m_listEquityAlerts != null)
            {
                foreach (LevelLine line in m_listEquityAlerts)
                {
                    line.PriceScale = priceScale;
                    line.Width      = m_xValueAxis;
                }
            }

            if (m_listPercentageAlerts != null)
            {
                foreach (LevelLine line in m_listPercentageAlerts)
                {
                    line.PriceScale = priceScale;
                    line.Width      = m_xValueAxis;
                }
            }
        }

        /// <summary>
        /// RestoreAlerts reads SendEmail back to choose the mode. Each entry is built through the
        /// CAlertParams constructor from the line's Params. Returns null, not an empty array, when
        /// no lines exist.
        /// </summary>
        public CAlertParams[] GetAlertsParams()
        {
            List<CAlertParams>  listParams = new List<CAlertParams>();

            // SendEmail отличает equity alerts от percentage alerts
            if (m_listEquityAlerts != null && m_listEquityAlerts.Count > 0)
            {
                for (int i = 0; i < m_listEquityAlerts.Count; i++)
                {
                    CAlertParams alertParams = new CAlertParams(m_listEquityAlerts[i].Params);
                    alertParams.SendEmail = true;
                    listParams.Add(alertParams);
                }
            }

            if (m_listPercentageAlerts != null && m_listPercentageAlerts.Count > 0)
            {
                for (int i = 0; i < m_listPercentageAlerts.Count; i++)
                {
                    CAlertParams alertParams = new CAlertParams(m_listPercentageAlerts[i].Params);
                    alertParams.SendEmail = false;
                    listParams.Add(alertParams);
                }
            }

            return (listParams.Count != 0) ? listParams.ToArray() : null;
        }

        /// <summary>
        /// Rebuilds the lines from saved parameters: equity lines are visible only in money mode
        /// and percentage lines only in percentage mode. The scale comes from the current layout
        /// fields, and OnChartScaleChanged replaces it whenever they change.
        /// </summary>
        public void RestoreAlerts(CAlertParams[] arrAlertParams)
        {
            if (m_listEquityAlerts != null)
                m_listEquityAlerts.Clear();

            if (m_listPercentageAlerts != null)
                m_listPercentageAlerts.Clear();

            if (arrAlertParams == null || arrAlertParams.Length < 1)
                return;

            CPriceScale priceScale = CreatePriceScale();

            foreach (CAlertParams alertParams in arrAlertParams)
            {
                if (alertParams.SendEmail)
                {
                    LevelLine line = new LevelLine("Equity", alertParams.Price, priceScale, 2);
                    line.Params     = alertParams;
                    line.Width      = m_xValueAxis;
                    line.LineClosed += new LevelLine.LineClosedEventHandler(AlertLine_Closed);
                    line.Visibility = (m_isBalanceGraph) ? Visibility.Visible : Visibility.Hidden;
                    m_canvas.Children.Add(line);

                    if (m_listEquityAlerts == null)
                        m_listEquityAlerts = new List<LevelLine>();

                    m_listEquityAlerts.Add(line);
                }
                else
                {
                    LevelLine line = new LevelLine("Equity %", alertParams.Price, priceScale, 3);
                    line.Params     = alertParams;
                    line.Width      = m_xValueAxis;
                    line.LineClosed += new LevelLine.LineClosedEventHandler(AlertLine_Closed);
                    line.Visibility = (m_isBalanceGraph) ? Visibility.Hidden : Visibility.Visible;
                    m_canvas.Children.Add(line);

                    if (m_listPercentageAlerts == null)
                        m_listPercentageAlerts = new List<LevelLine>();

                    m_listPercentageAlerts.Add(line);
                }
            }
        }

#endregion

        #region ================== Detail popup ====================

        /// <summary>
        /// The popup lives on the canvas, hidden and at Z index 0 until the mouse hovers over a
        /// line. The canvas's transparent background lets it receive mouse moves over empty areas.
        /// </summary>
        protected void InitDetailControl()
        {
            m_detailControl = new BalanceChartDetailControl();
            m_canvas.Children.Add(m_detailControl);
            Canvas.SetLeft(m_detailControl, 10);
            Canvas.SetTop(m_detailControl, 10);
            Panel.SetZIndex(m_detailControl, 0);
            m_detailControl.Visibility = Visibility.Hidden;

            m_canvas.MouseMove  += new MouseEventHandler(Canvas_MouseMove);
            m_canvas.MouseLeave += new MouseEventHandler(Canvas_MouseLeave);
        }

        /// <summary>
        /// On a hit, the popup shows the time under the cursor and the values found, with the
        /// percentage flag set when not in money mode. It goes right of the cursor unless it would
        /// pass the right edge, and above the cursor unless it would pass the top. Z index 99 lifts
        /// it over the other canvas children.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point   pos      = e.GetPosition(this);
            double  balance  = 0;
            double  equity   = 0;
            double  closeAll = 0;

            if (GetNearistValues(pos, out balance, out equity, out closeAll))
            {
                m_detailControl.Update(GetTime(pos.X), balance, equity, closeAll, !IsBalanceGraph);

                // Не даем всплывашке выйти за пределы контрола
                double  left = (pos.X + m_detailControl.ActualWidth <= ActualWidth) ? pos.X : pos.X - m_detailControl.ActualWidth;
                double  top  = (pos.Y - m_detailControl.ActualHeight < 0) ? pos.Y : pos.Y - m_detailControl.ActualHeight;

                Canvas.SetLeft(m_detailControl, left);
                Canvas.SetTop(m_detailControl, top);
                m_detailControl.Visibility = Visibility.Visible;
                Panel.SetZIndex(m_detailControl, 99);
            }
            else
            {
                m_detailControl.Visibility = Visibility.Hidden;
                Panel.SetZIndex(m_detailControl, 0);
            }
        }

        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            m_detailControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hit test for the popup. The time is taken 3 px right of the cursor, and the cursor's
        /// height ±3 px becomes a value band, where the higher pixel gives the larger value. The
        /// balance line in force at that time is tried first, then the equity or floating line. On
        /// a hit, the other value starts as the hit value and is replaced by the entry in force in
        /// its own series when one exists. Percentage mode also accepts a hit on the close-all
        /// line.
        /// </summary>
        protected bool GetNearistValues(Point pos, out double balance, out double equity, out double closeAll)
        {
            balance  = 0;
            equity   = 0;
            closeAll = 0;

            // Times after now have no data to show.
            DateTime    time = GetTime(pos.X + LINE_DETAIL_RADIUS);
            if (time > DateTime.Now)
                return false;

            long    ticks     = time.Ticks;
            double  valueHigh = GetValue(pos.Y - LINE_DETAIL_RADIUS);
            double  valueLow  = GetValue(pos.Y + LINE_DETAIL_RADIUS);

            if (IsBalanceGraph)
            {
                int countBalance = (m_slistTickBalance == null) ? 0 : m_slistTickBalance.Count;
                int countEquity  = (m_slistTickEquity == null) ? 0 : m_slistTickEquity.Count;

                // Попали ли на линию баланса
                for (int i = 0; i < countBalance; i++)
                {
                    // Finds the entry in force at ticks: the last key not after it, or the final
                    // entry once ticks is past the end.
                    if (m_slistTickBalance.Keys[i] <= ticks && (i == countBalance - 1 || ticks < m_slistTickBalance.Keys[i + 1]))
                    {
                        balance = equity = 0.01 * m_slistTickBalance.Values[i];
                        // break leaves the search when the step in force lies outside the band,
                        // and the equity line is tried next.
                        if (!(valueLow <= balance && balance <= valueHigh))
                            break;

                        for (int j = 0; j < countEquity; j++)
                        {
                            if (m_slistTickEquity.Keys[j] <= ticks && (j == countEquity - 1 || ticks < m_slistTickEquity.Keys[j + 1]))
                            {
                                equity = 0.01 * m_slistTickEquity.Values[j];
                                break;
                            }
                        }
                        return true;
                    }
                }

                // Попали ли на линию equity
                for (int i = 0; i < countEquity; i++)
                {
                    if (m_slistTickEquity.Keys[i] <= ticks && (i == countEquity - 1 || ticks < m_slistTickEquity.Keys[i + 1]))
                    {
                        equity = balance = 0.01 * m_slistTickEquity.Values[i];
                        if (!(valueLow <= equity && equity <= valueHigh))
                            break;

                        for (int j = 0; j < countBalance; j++)
                        {
                            if (m_slistTickBalance.Keys[j] <= ticks && (j == countBalance - 1 || ticks < m_slistTickBalance.Keys[j + 1]))
                            {
                                balance = 0.01 * m_slistTickBalance.Values[j];
                                break;
                            }
                        }
                        return true;
                    }
                }
            }
            else
            {
                int countBalance = (m_slistTickBalancePercent == null) ? 0 : m_slistTickBalancePercent.Count;
                int countFloat   = (m_slistTickFloatingPL == null) ? 0 : m_slistTickFloatingPL.Count;

                // Попали ли на линию баланса в процентах
                for (int i = 0; i < countBalance; i++)
                {
                    if (m_slistTickBalancePercent.Keys[i] <= ticks && (i == countBalance - 1 || ticks < m_slistTickBalancePercent.Keys[i + 1]))
                    {
                        balance = equity = m_slistTickBalancePercent.Values[i];
                        if (!(valueLow <= balance && balance <= valueHigh))
                            break;

                        for (int j = 0; j < countFloat; j++)
                        {
                            if (m_slistTickFloatingPL.Keys[j] <= ticks && (j == countFloat - 1 || ticks < m_slistTickFloatingPL.Keys[j + 1]))
                            {
                                equity   = m_slistTickFloatingPL.Values[j];
                                // Close-all is read at the floating index because both lists share
                                // keys and length.
                                closeAll = m_slistCloseAllBalancePercent.Values[j];
                                break;
                            }
                        }
                        return true;
                    }
                }

                // Попали ли на линию floating P/L или закрытия всех позиций
                for (int i = 0; i < countFloat; i++)
                {
                    if (m_slistTickFloatingPL.Keys[i] <= ticks && (i == countFloat - 1 || ticks < m_slistTickFloatingPL.Keys[i + 1]))
                    {
                        equity = balance = m_slistTickFloatingPL.Values[i];
                        closeAll = m_slistCloseAllBalancePercent.Values[i];
                        // A floating or close-all value inside the band counts as a hit.
                        if (!(valueLow <= equity && equity <= valueHigh) && !(valueLow <= closeAll && closeAll <= valueHigh))
                            break;

                        for (int j = 0; j < countBalance; j++)
                        {
                            if (m_slistTickBalancePercent.Keys[j] <= ticks && (j == countBalance - 1 || ticks < m_slistTickBalancePercent.Keys[j + 1]))
                            {
                                balance = m_slistTickBalancePercent.Values[j];
                                break;
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }

#endregion
    }
}
