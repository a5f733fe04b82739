/*
 * Plots an account's balance and equity against time as a WPF control, and lets the user pan and
 * zoom both the time window and the value range. The constructors run InitByDefault, which builds
 * a Grid holding a Canvas, two invisible drag Thumbs and a horizontal ScrollBar, and wires up the
 * context menu and input handlers. Each input handler edits shared view state (m_minVisibleTime,
 * m_maxVisibleTime, m_horizontalZoom, m_verticalZoom), clears m_isViewParamsUpdated and calls
 * InvalidateVisual, so OnRender lays out the chart again through UpdateViewParams before drawing.
 * The first Loaded starts a one-shot timer that re-arms itself once a minute, and Unloaded
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;


namespace ControlLib
{
    /// <summary>
    /// This chart in the control to plot balance and equity in real time basis.
    /// </summary>
    public partial class BalanceChart : Control
    {
        /// <summary>
        /// Fixed caption that does not follow IsBalanceGraph; the parent window's title is switched
        /// separately by UpdateParentTitle.
        /// </summary>
        public string Title
        {
            get { return "Balance & Equity"; }
        }

        /// <summary>
        /// A positive value set through this setter or Initialize wins. Otherwise the first
        /// recorded balance is used, converted from cents, so a first entry of 10000000 gives
        /// 100000.0. With neither it returns 0, and the percentage formulas divide by this value.
        /// </summary>
        public double    InitBalance
        {
            get
            {
                if (m_initBalance > 0)
                    return m_initBalance;

                // Возвращаем самый первый баланс из списка
                if (m_slistTickBalance != null && m_slistTickBalance.Count > 0)
                    return 0.01 * m_slistTickBalance.Values[0];

                // Пока что ничего не определили
                return 0;
            }
            set { m_initBalance = value; }
        }

        /// <summary>
        /// Switching modes changes only the number format (F0 for money, F3 for percent) and the
        /// parent title; callers such as the menu handlers call RedrawChart themselves.
        /// </summary>
        public bool IsBalanceGraph
        {
            get { return m_isBalanceGraph; }
            set
            {
                m_isBalanceGraph = value;
                m_valueFormat    = (m_isBalanceGraph) ? c_balanceFormat : c_percentFormat;
                UpdateParentTitle();
            }
        }

        public Brush ChartBackground
        { 
            get { return (Brush) GetValue(ChartBackgroundProperty); }
            set { SetValue(ChartBackgroundProperty, value); }
        }
        public Pen   Stroke
        { 
            get { return (Pen) GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        public Pen   BalancePen
        { 
            get { return (Pen) GetValue(BalancePenProperty); }
            set { SetValue(BalancePenProperty, value); }
        }
        public Pen   EquityPen
        { 
            get { return (Pen) GetValue(EquityPenProperty); }
            set { SetValue(EquityPenProperty, value); }
        }
        public FontFamily ValueFontFamily
        {
            get { return (FontFamily) GetValue(ValueFontFamilyProperty); }
            set { SetValue(ValueFontFamilyProperty, value); }
        }
        public FontWeight ValueFontWeight
        {
            get { return (FontWeight) GetValue(ValueFontWeightProperty); }
            set { SetValue(ValueFontWeightProperty, value); }
        }
        public Brush ValueFontBrush
        {
            get { return (Brush) GetValue(ValueFontBrushProperty); }
            set { SetValue(ValueFontBrushProperty, value); }
        }

        /// <summary>
        /// AffectsRender makes a change of the property trigger a new OnRender; Stroke is
        /// registered with AffectsMeasure instead. Each default value is created once, at
        /// registration.
        /// </summary>
        public static readonly DependencyProperty ChartBackgroundProperty  = DependencyProperty.Register("ChartBackground",  typeof (Brush), typeof (BalanceChart), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty StrokeProperty           = DependencyProperty.Register("Stroke",           typeof (Pen),   typeof (BalanceChart), new FrameworkPropertyMetadata(new Pen(Brushes.White, 1), FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty BalancePenProperty       = DependencyProperty.Register("BalancePen",       typeof (Pen),   typeof (BalanceChart), new FrameworkPropertyMetadata(new Pen(new SolidColorBrush(Color.FromRgb(62, 181, 241)), 1), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty EquityPenProperty        = DependencyProperty.Register("EquityPen",        typeof (Pen),   typeof (BalanceChart), new FrameworkPropertyMetadata(new Pen(Brushes.Orange, 1), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ValueFontFamilyProperty  = DependencyProperty.Register("ValueFontFamily",  typeof (FontFamily),   typeof (BalanceChart), new FrameworkPropertyMetadata(new FontFamily("Verdana"), FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ValueFontWeightProperty  = DependencyProperty.Register("ValueFontWeight",  typeof (FontWeight),   typeof (BalanceChart), new FrameworkPropertyMetadata(FontWeights.ExtraBold, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ValueFontBrushProperty   = DependencyProperty.Register("ValueFontBrush",   typeof (Brush), typeof (BalanceChart), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Points DefaultStyleKey at this type so the theme style keyed by BalanceChart is applied
        /// to its instances.
        /// </summary>
        static BalanceChart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (BalanceChart), new FrameworkPropertyMetadata(typeof (BalanceChart)));
        }

        /// <summary>
        /// Starts with empty series. InitializeZoom gets a one-minute span, under half the
        /// 90-minute minimum, so the zoom works out to 90 / 2 = 45 and is capped at
        /// c_maxHorizontalZoom (6).
        /// </summary>
        public BalanceChart()
        {
            InitByDefault();

            m_slistTickBalance      = new SortedList<long, int>();
            m_slistTickEquity       = new SortedList<long, int>();

            InitializeZoom(DateTime.Now, DateTime.Now.AddMinutes(1));
         }

        /// <summary>
        /// A null argument gives an empty series; a non-null one is copied into a new SortedList,
        /// so later edits by the caller do not reach the chart. The initial zoom uses the span from
        /// the first to the last equity point when there are at least two.
        /// </summary>
        public BalanceChart(SortedList<long, int> slistTickBalance, SortedList<long, int> slistTickEquity)
        {
            InitByDefault();

            m_slistTickBalance = (slistTickBalance == null) ? new SortedList<long, int>() : new SortedList<long, int>(slistTickBalance);
            m_slistTickEquity = (slistTickEquity == null) ? new SortedList<long, int>() : new SortedList<long, int>(slistTickEquity);

            if (m_slistTickEquity.Count > 1)
                InitializeZoom(new DateTime(m_slistTickEquity.Keys[0]), new DateTime(m_slistTickEquity.Keys[m_slistTickEquity.Count - 1]));
            else
                InitializeZoom(DateTime.Now, DateTime.Now.AddMinutes(1));
        }

        /// <summary>
        /// Setup shared by both constructors. It runs before the series lists are assigned, so
        /// nothing here may read them; IsBalanceGraph is set through its property so that
        /// m_valueFormat gets filled in.
        /// </summary>
        protected void InitByDefault()
        {
            // The control stays out of keyboard navigation; the mouse-down handlers make it
            // focusable just long enough to take focus for KeyDown.
            Focusable       = false;
            IsTabStop       = false;
            IsBalanceGraph  = true;         // От этого зависти Title
            m_isAutoScroll  = true;         // По умолчанию включаем auto scroll

            m_grid = new Grid();
            m_grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_grid.VerticalAlignment   = VerticalAlignment.Stretch;

            // Arrange chart canvas
            m_canvas = new Canvas();
            m_canvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            m_canvas.VerticalAlignment   = VerticalAlignment.Stretch;
            m_canvas.Background          = Brushes.Transparent;     // This pragma поможет ловить Mouse Move events at all areas
            m_grid.Children.Add(m_canvas);
            Grid.SetRow(m_canvas, 0);
            Grid.SetColumn(m_canvas, 0);

            // Context Menu                      
            m_BalanceMenuItem = new MenuItem();
            // Balance and Percentage act as a radio pair: each Checked handler unchecks the other,
            // and ContextMenu_Opened resyncs both from m_isBalanceGraph.
            m_BalanceMenuItem.Header = "Balance & Equity";    
            m_BalanceMenuItem.IsCheckable = true;    
            m_BalanceMenuItem.IsChecked   = m_isBalanceGraph;
            m_BalanceMenuItem.Checked += new RoutedEventHandler(BalanceMenuItem_Checked);    

            m_PercentageMenuItem  = new MenuItem();
            m_PercentageMenuItem.Header = "Percentage";    
            m_PercentageMenuItem.IsCheckable = true;    
            m_PercentageMenuItem.IsChecked   = !m_isBalanceGraph;
            m_PercentageMenuItem.Checked += new RoutedEventHandler(PercentageMenuItem_Checked);    

            m_AutoScrollMenuItem = new MenuItem();
            m_AutoScrollMenuItem.Header = "Auto Scroll";    
            m_AutoScrollMenuItem.IsCheckable = true;    
            m_AutoScrollMenuItem.IsChecked   = m_isAutoScroll;
            m_AutoScrollMenuItem.Checked   += new RoutedEventHandler(AutoScrollMenuItem_Checked);    
            // Auto Scroll only toggles m_isAutoScroll, which UpdateVisibleTimes reads on the next
            // layout; nothing is redrawn at once.
            m_AutoScrollMenuItem.Unchecked += new RoutedEventHandler(AutoScrollMenuItem_Unchecked);    

            m_AlertMenuItem = new MenuItem();
            m_AlertMenuItem.Header = (m_isBalanceGraph) ? "Add Equity Alert" : "Add Equity % Alert";
            // Tag carries the chart value under the cursor; ContextMenu_Opened replaces this 0.0,
            // and OnContextMenuClick passes it to AddAlerLine.
            m_AlertMenuItem.Tag    = 0.0;

            m_contextMenu = new ContextMenu();
            m_contextMenu.Items.Add(m_BalanceMenuItem);
            m_contextMenu.Items.Add(m_PercentageMenuItem );
            m_contextMenu.Items.Add(new Separator());
            m_contextMenu.Items.Add(m_AutoScrollMenuItem);
            m_contextMenu.Items.Add(m_AlertMenuItem);                                
            m_contextMenu.Opened                    += new RoutedEventHandler(ContextMenu_Opened);
            // One handler on the menu receives the Click events that route up from its items;
            // OnContextMenuClick tells them apart by the event source.
            m_contextMenu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnContextMenuClick));
            ContextMenu = m_contextMenu;

            InitScrollThumb();

            // Together with the GetVisualChild and VisualChildrenCount overrides, this makes the
            // grid the control's single visual child, which is how the grid and its contents get
            // rendered and hit-tested.
            this.AddVisualChild(m_grid);

            // Events
            AllowDrop        = true;
            // The wheel and key handlers pan the time window; Loaded and Unloaded own the lifetime
            // of the update timer.
            MouseWheel       += OnMouseWheel;
            KeyDown          += OnKeyDownHandler;
            Loaded           += BalanceChart_Loaded;
            Unloaded         += BalanceChart_Unloaded;

            // Needs m_canvas, so it has to come after the canvas is created.
            InitDetailControl();
        }

        /// <summary>
        /// Transparent Thumbs over the right strip and the bottom strip turn mouse drags into zoom
        /// steps, and the ScrollBar pans the time window. The mouse-down handlers are added with
        /// handledEventsToo set to true, so they still run after the Thumb or ScrollBar has handled
        /// the press.
        /// </summary>
        private void  InitScrollThumb()
        {
            // Вертикальный прокрутчик
            Thumb tVert = new Thumb();
            tVert.DragStarted += new DragStartedEventHandler(this.Thumb_VerticalDragStarted);
            tVert.DragDelta += dragThumb_VerticalDragDelta;
            tVert.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(vertThumpMouseDown), true);
            tVert.Width = 50;
            tVert.Margin = new Thickness(0, 8, 0, 30);
            tVert.HorizontalAlignment = HorizontalAlignment.Right;
            // With Opacity 0 the Thumb is invisible but still receives mouse input.
            tVert.Opacity = 0;
            tVert.Cursor = Cursors.ScrollNS;
            m_grid.Children.Add(tVert);
            Grid.SetRow(tVert, 1);
            Grid.SetColumn(tVert, 1);


            // Thumb - для трекинга, что пользователь пытается проскроллить горизонт
            Thumb t = new Thumb();
            t.DragStarted += new DragStartedEventHandler(this.Thumb_HorizontalDragStarted);
            t.DragDelta += dragThumb_HorizontalDragDelta;
            t.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HorizontalThumpMouseDown), true);
            t.Height = 24;
            t.Margin = new Thickness(12, 0, 30, 18);
            t.VerticalAlignment = VerticalAlignment.Bottom;
            t.Opacity           = 0;
            t.Cursor            = Cursors.ScrollWE;
            m_grid.Children.Add(t);
            Grid.SetRow(t, 1);
            Grid.SetColumn(t, 1);

            // Scroll bar - для прокручивания
            m_scroll = new ScrollBar();
            m_scroll.Height = c_ScrollHeight;
            m_scroll.VerticalAlignment = VerticalAlignment.Bottom;
            m_scroll.Orientation = Orientation.Horizontal;
            m_scroll.Minimum = 0.0;
            // Range and viewport are in DateTime ticks. They stay empty until UpdateVisibleTimes
            // sets them from the data.
            m_scroll.Maximum = 0.0;
            m_scroll.ViewportSize = 1.0;
            m_scroll.Value = 0;
            // Value 0 (the Minimum) is drawn at the right end. Value is the distance in ticks from
            // m_maxTime back to the right edge of the visible window.
            m_scroll.FlowDirection = FlowDirection.RightToLeft;				// right scroll is positive
            // UpdateVisibleTimes later sets SmallChange to 1% of Maximum; the arrow keys and mouse
            // wheel use it as a step in ticks.
            m_scroll.SmallChange = 0.01;
            m_scroll.ValueChanged += ScrollBar_Change;
            m_scroll.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ScrollBar_MouseDown), true);
            m_grid.Children.Add(m_scroll);
            Grid.SetRow(m_scroll, 2);
            Grid.SetColumn(m_scroll, 1);
        }

        /// <summary>
        /// Only acts for spans under 45 minutes. A 30-minute span gives a zoom of 90 / 60 = 1.5; a
        /// zero span divides to infinity and is capped at 6. Both visible bounds collapse to
        /// dtFirst, and UpdateVisibleTimes rebuilds them on the next layout. Longer spans leave the
        /// zoom and the window untouched.
        /// </summary>
        protected void  InitializeZoom(DateTime dtFirst, DateTime dtLast)
        {
            double  dTime = dtLast.Subtract(dtFirst).TotalMinutes;

            if (2 * dTime < c_minTimeAxisLengthMins)
            {
                // Общая длина графика должна быть не меньше c_minTimeAxisLengthMins: 2 * dTime * m_horizontalZoom >= c_minTimeAxisLengthMins
                m_horizontalZoom = c_minTimeAxisLengthMins / (2 * dTime);

                if (m_horizontalZoom > c_maxHorizontalZoom)
                    m_horizontalZoom = c_maxHorizontalZoom;

                m_minVisibleTime = dtFirst;
                m_maxVisibleTime = dtFirst;
            }
        }

        /// <summary>
        /// The window's title follows the chart mode. UpdateBalance and UpdateEquity redraw only
        /// while this window is set and visible.
        /// </summary>
        public void SetParent(Window parent)
        {
            m_parent = parent;
            UpdateParentTitle();
        }

        /// <summary>
        /// Loads a fixed sample balance series starting seven hours ago, in cents (10000000 is
        /// 100000.00), with no equity points, and forces a full re-layout.
        /// </summary>
        protected void DefaultSet()
        {
            DateTime    dt = DateTime.Now.AddHours(-7);

            m_slistTickBalance = new SortedList<long, int>();
            m_slistTickBalance.Add(dt.Ticks, 10000000);
            m_slistTickBalance.Add(dt.AddMinutes(18).Ticks, 10003445);
            m_slistTickBalance.Add(dt.AddMinutes(32).Ticks, 10001211);
            m_slistTickBalance.Add(dt.AddMinutes(48).Ticks, 10000111);
            m_slistTickBalance.Add(dt.AddMinutes(71).Ticks, 10002811);
            m_slistTickBalance.Add(dt.AddMinutes(98).Ticks, 10004511);
            m_slistTickBalance.Add(dt.AddMinutes(114).Ticks, 10009111);
            m_slistTickBalance.Add(dt.AddMinutes(119).Ticks, 10004511);
            m_slistTickBalance.Add(dt.AddMinutes(132).Ticks, 10002111);
            m_slistTickBalance.Add(dt.AddMinutes(182).Ticks, 10000111);
            m_slistTickBalance.Add(dt.AddMinutes(214).Ticks, 9997511);
            m_slistTickBalance.Add(dt.AddMinutes(287).Ticks, 9996111);
            m_slistTickBalance.Add(dt.AddMinutes(299).Ticks, 9998811);
            m_slistTickBalance.Add(dt.AddMinutes(307).Ticks, 9999551);
            m_slistTickBalance.Add(dt.AddMinutes(345).Ticks, 9999011);
            m_slistTickBalance.Add(dt.AddMinutes(361).Ticks, 9996311);
            m_slistTickBalance.Add(dt.AddMinutes(378).Ticks, 9994111);

            m_slistTickEquity = new SortedList<long, int>();

            RedrawChart(true);
        }

        /// <summary>
        /// Loaded can fire again after the control re-enters the visual tree; m_atFirstTime stops a
        /// second timer from being created while one exists.
        /// </summary>
        private void BalanceChart_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!m_atFirstTime)
                return;

            m_atFirstTime     = false;

            m_timerUpdate = new System.Timers.Timer();
            m_timerUpdate.Interval = 60000;
            m_timerUpdate.Elapsed += new System.Timers.ElapsedEventHandler(UpdateByTimer);
            // With AutoReset false the timer fires once after 60 s. UpdateByTimer restarts it,
            // which gives one redraw per minute.
            m_timerUpdate.AutoReset = false;
            m_timerUpdate.Enabled = true;
        }

        private void BalanceChart_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Текущий контрол оотсоединен от визуального дерева
            if (m_timerUpdate != null)
            {
                // Отключаем Update timer
                m_timerUpdate.Stop();
                m_timerUpdate.Dispose();
                m_timerUpdate = null;
                m_atFirstTime = true;   // Loaded again (e.g. tab switch) starts a new timer
            }
        }

        #region ===================== ScrollBar =================================

        private void ScrollBar_MouseDown(object sender, System.EventArgs e)
        {
            // Чтобы ловить KeyDown events на ScrollBar
            Focusable = true;
            // Focus succeeds only while Focusable is true, so the flag is raised just for the call
            // and then dropped again.
            Focus();
            Focusable = false;
        }

        // Left всегда в 0, потому что визуально picker всегда развернут на весь доступный размер
        private void ScrollBar_Change(object sender, System.EventArgs e)
        {
            // Scroll value - это отступ m_maxVisibleTime от m_maxTime в тиках
            if (m_maxTime.Subtract(m_maxVisibleTime).Ticks != m_scroll.Value)
            {
                // Value counts ticks back from m_maxTime. With m_maxTime at 12:00 and a Value of
                // 36,000,000,000 (one hour), the right edge moves to 11:00. Only the right edge is
                // set here; UpdateVisibleTimes derives the left edge from the zoom on the next
                // render. The inequality check above turns the ValueChanged raised when code
                // writes Value into a no-op.
                m_maxVisibleTime = m_maxTime.AddTicks(-(long) m_scroll.Value);
                m_isViewParamsUpdated = false;

                this.InvalidateVisual();    // call OnRender
            }
        }

        /// <summary>
        /// Right and Left move the window by the scrollbar's SmallChange in ticks; PageUp and
        /// PageDown move it by one full window length. The window length is kept, and the moving
        /// edge is clamped to m_minTime or m_maxTime. Example: a window of 10:00–11:00 with
        /// m_maxTime at 11:30 and PageUp would become 11:00–12:00, and is clamped to 10:30–11:30.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            bool    isViewChanged = false;

            if (e.Key == Key.Right && m_maxVisibleTime < m_maxTime)
            {
                long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                m_maxVisibleTime = m_maxVisibleTime.AddTicks((long) m_scroll.SmallChange);
                if (m_maxVisibleTime > m_maxTime)
                    m_maxVisibleTime = m_maxTime;

                // Rebuilding the left edge from the saved period keeps the window length after the
                // clamp.
                m_minVisibleTime = m_maxVisibleTime.AddTicks(-period);

                isViewChanged = true;
            }
            else if (e.Key == Key.PageUp && m_maxVisibleTime < m_maxTime)
            {
                long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                m_maxVisibleTime = m_maxVisibleTime.AddTicks(period);
                if (m_maxVisibleTime > m_maxTime)
                    m_maxVisibleTime = m_maxTime;

                m_minVisibleTime = m_maxVisibleTime.AddTicks(-period);

                isViewChanged = true;
            }
            else if (e.Key == Key.Left  && m_minVisibleTime > m_minTime)
            {
                long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                m_minVisibleTime = m_minVisibleTime.AddTicks(-(long) m_scroll.SmallChange);
                if (m_minVisibleTime < m_minTime)
                    m_minVisibleTime = m_minTime;

                m_maxVisibleTime = m_minVisibleTime.AddTicks(period);

                isViewChanged = true;
            }
            else if (e.Key == Key.PageDown  && m_minVisibleTime > m_minTime)
            {
                long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                m_minVisibleTime = m_minVisibleTime.AddTicks(-period);
                if (m_minVisibleTime < m_minTime)
                    m_minVisibleTime = m_minTime;

                m_maxVisibleTime = m_minVisibleTime.AddTicks(period);

                isViewChanged = true;
            }

            if (isViewChanged)
            {
                // Uses the same offset formula as ScrollBar_Change, so the ValueChanged this
                // raises finds nothing to change.
                m_scroll.Value        = m_maxTime.Subtract(m_maxVisibleTime).Ticks;
                m_isViewParamsUpdated = false;
                this.InvalidateVisual();
            }
        }                

        /// <summary>
        /// A positive delta steps forward in time and a negative one backward, each by SmallChange
        /// ticks, clamped like the arrow keys. Deltas of magnitude 1 or less are ignored.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Math.Abs(e.Delta) > 1)
            {
                bool    isViewChanged = false;

                if (e.Delta > 0 && m_maxVisibleTime < m_maxTime)
                {
                    // Right scroll - forward

                    long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                    m_maxVisibleTime = m_maxVisibleTime.AddTicks((long) m_scroll.SmallChange);
                    if (m_maxVisibleTime > m_maxTime)
                        m_maxVisibleTime = m_maxTime;

                    m_minVisibleTime = m_maxVisibleTime.AddTicks(-period);

                    isViewChanged = true;
                }
                else if (e.Delta < 0 && m_minVisibleTime > m_minTime)
                {
                    // Backwards
                    
                    long    period = m_maxVisibleTime.Subtract(m_minVisibleTime).Ticks;

                    m_minVisibleTime = m_minVisibleTime.AddTicks(-(long) m_scroll.SmallChange);
                    if (m_minVisibleTime < m_minTime)
                        m_minVisibleTime = m_minTime;

                    m_maxVisibleTime = m_minVisibleTime.AddTicks(period);

                    isViewChanged = true;
                }

                if (isViewChanged)
                {
                    m_scroll.Value        = m_maxTime.Subtract(m_maxVisibleTime).Ticks;
                    m_isViewParamsUpdated = false;
                    this.InvalidateVisual();
                }
            }
        }

#endregion 

        private void vertThumpMouseDown(object sender, System.EventArgs e)
        {
            // Чтобы ловить KeyDown events на Thumb
            Focusable = true;
            Focus();
            Focusable = false;
        }

        private void HorizontalThumpMouseDown(object sender, System.EventArgs e)
        {
            // Чтобы ловить KeyDown events на Thumb
            Focusable = true;
            Focus();
            Focusable = false;
        }

        private void Thumb_VerticalDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Resets the reference point at the start of each drag; DragDelta measures against it.
            m_drugCoordinatVertPrev = 0.0;
        }

        // Вызывается событие сразу после того, как пользователь начал перемещать мышью Thumb
        private void dragThumb_VerticalDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // A zoom step fires once the drag has moved more than c_yCoordinateChangeToZoom (25)
            // px past the position stored at the last step. Dragging down gives y < 0 and widens
            // the value range by 1.2, up to c_maxVerticalZoom (8). Dragging up narrows it by
            // 0.83333, but only while the result stays above 0.8. Example: from 1.0, a 30 px drag
            // down gives 1.2, so the plotted range grows and the lines flatten.
            double  y = m_drugCoordinatVertPrev - e.VerticalChange;

            if (Math.Abs(y) > c_yCoordinateChangeToZoom)
            {
                if (y < 0)
                {
                    // Увеличиваем масштаб
                    if (m_verticalZoom * 1.2 < c_maxVerticalZoom)
                        m_verticalZoom *= 1.2;
                }
                else
                {
                    // Уменьшаем масштаб
                    if (m_verticalZoom * 0.83333 > 0.8)
                        m_verticalZoom *= 0.83333;
                }

                m_isViewParamsUpdated = false;
                this.InvalidateVisual();
                m_drugCoordinatVertPrev = e.VerticalChange;
            }
        }

        private void Thumb_HorizontalDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            m_drugCoordinatHorizPrev = 0.0;
        }

        // Вызывается событие сразу после того, как пользователь начал перемещать мышью Thumb
        private void dragThumb_HorizontalDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // Same stepping on the time axis, where m_horizontalZoom divides the visible span.
            // Dragging right (x < 0) shortens the window by 1.1 up to 6. Dragging left lengthens
            // it by 0.9, down to 1, where the whole range is visible. From 1.0, one step to the
            // right gives a window of span / 1.1.
            double  x = m_drugCoordinatHorizPrev - e.HorizontalChange;

            if (Math.Abs(x) > c_xCoordinateChangeToZoom)
            {
                if (x < 0)
                {
                    // Увеличиваем масштаб
                    m_horizontalZoom *= 1.1;
                    if (m_horizontalZoom > c_maxHorizontalZoom)
                        m_horizontalZoom = c_maxHorizontalZoom;
                }
                else
                {
                    // Уменьшаем масштаб
                    m_horizontalZoom *= 0.9;
                    if (m_horizontalZoom < 1.0)
                        m_horizontalZoom = 1;
                }

                m_isViewParamsUpdated = false;
                this.InvalidateVisual();
                m_drugCoordinatHorizPrev = e.HorizontalChange;
            }
        }
    }

}
