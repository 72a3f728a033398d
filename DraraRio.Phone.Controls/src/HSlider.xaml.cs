/*
 * Implements a single multi-mode setting control whose look and value handling depend on Type: the
 * Type setter shows one of seven grids, Range sets the per-mode bounds or item list, and InitValue
 * sets the starting value without raising a change. The order of calls matters: Type must come
 * first because Range, InitValue and Value dispatch on it, and Range must come before InitValue
 * because the mapping uses dbmin, dbmax or dinum. User input in each mode goes through the Value
 * setter, which redraws the mode's visuals and queues a change notification. Notifications are not
 * raised directly; a single static slot records the last changed slider, and one shared
 * DispatcherTimer fires it once a throttle tick count is reached.
 */
using System;
using System.Windows.Media;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using DraraRio.Media.Imaging;

namespace DraraRio.Phone.Controls {
    /// <summary>
    /// A specialized slider, similar to the one used in Windows Phone 7's camera settings.
    /// 
    /// Supported types:
    /// * Color: Color value
    /// * Discrete: a discrete set of strings and values (for example, true/false or a list of flash modes)
    /// * Double: a range of numeric values (for example, ISO or exposure compensation)
    /// * Hue: a hue value between 0 and 360
    /// * Histo2: a range of 2 numeric values superimposed on a histogram data
    /// * Text: textboxes (e.g., filename for concatenated photos)
    /// * Info: a read-only text value
    /// </summary>
    public partial class HSlider : UserControl {
        /// <summary>
        /// The timer ticks every 50 ms, and notifyMinInterval is counted in ticks, not
        /// milliseconds, so 40 ticks times 50 ms keeps throttled notifications about 2 seconds
        /// apart.
        /// </summary>
        const int notifyTimerPeriodMs = 50;
        const uint notifyMinInterval = 40;
        /// <summary>
        /// Static and shared by every HSlider, so all instances feed the same notification queue
        /// and the same tick counter.
        /// </summary>
        private static DispatcherTimer notifyTimer = null;

        #region Statics
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(String), typeof(System.Windows.Controls.UserControl), null);
        #endregion

        private Color color;
        public delegate void ClickedHandler(object sender, RoutedEventArgs args);
        private ClickedHandler clicked;
        public delegate void EnterPressedHandler(object sender, RoutedEventArgs args);
        private EnterPressedHandler enterPressed;
        public int Uid { get; set; }
        private HSliderType type;
        /// <summary>
        /// Used only by the Discrete mode's minus and plus buttons to decide whether stepping past
        /// either end wraps around or stops at the end.
        /// </summary>
        private bool rotating;
        private HSliderRange range;
        private HSliderItem initValue;
        /// <summary>
        /// Backing value for Text and Info modes; the Value getter returns this string for both.
        /// </summary>
        private string stringvalue;
        private object value;
        /// <summary>
        /// valueold is the last value that was notified or initialised, and the Value setter
        /// compares against it to decide whether to queue a notification.
        /// </summary>
        private object valueold;
        /// <summary>
        /// dbmin and dbmax are shared by the Double, Hue and Histo2 modes to map a value to a pixel
        /// offset; dbvalue holds the current number for Double and Hue.
        /// </summary>
        private double dbmin, dbmax, dbvalue, dbvalueold;
        /// <summary>
        /// True while the pointer is pressed or has entered a track, so mouse moves only change the
        /// value during that time.
        /// </summary>
        private bool mousein = false;
        private double x;
        private int diindex;
        /// <summary>
        /// dinum is the number of discrete items, copied from the range, and diindex is the
        /// selected item's position within them.
        /// </summary>
        private int dinum;
        public delegate void ValueChangedHandler(object sender, HSliderValueChangedEventArgs args);
        /// <summary>
        /// Static, so a handler added through SharedValueChanged hears changes from every HSlider
        /// instance.
        /// </summary>
        static ValueChangedHandler sharedValueChanged;
        private ValueChangedHandler valueChanged;

        // C'est un Bidouble qui enregistre value1 : Min et value2 : Max pour Histo2 
        Bidouble histo2value = new Bidouble(0, 0);

        /// <summary>
        /// The first instance built resets the static tick counters and starts the shared timer;
        /// later instances reuse the running timer.
        /// </summary>
        public HSlider() {
            InitializeComponent();

            if (notifyTimer == null) {
                notifyTickNow = 0;
                notifyTickNext = 0;
                notifyDoNext = null;

                notifyTimer = new DispatcherTimer();
                notifyTimer.Interval = new TimeSpan(0, 0, 0, 0, notifyTimerPeriodMs);
                notifyTimer.Tick += new EventHandler(notifyDispatcherTimerTick);
                notifyTimer.Start();
            }
        }
        /// <summary>
        /// Each SetTypeX method collapses every mode grid except its own, so exactly one grid is
        /// visible after the Type setter runs.
        /// </summary>
        private void SetTypeColor() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Visible;
            gridInfo.Visibility = Visibility.Collapsed;
        }
        public String TextChange { set { tbColor.Text = value; } }
        private void SetRangeColor(HSliderRange range) {
        }
        /// <summary>
        /// Sets valueold to the same value, so the initial colour never counts as a change.
        /// </summary>
        private void SetInitValueColor(HSliderItem value) {
            color = value.Color;
            this.value = value.Color;
            valueold = this.value;
            rectColor.Fill = new SolidColorBrush(color);
            // The label text turns black when RGBtoI of the colour is at least 0.5 and white
            // otherwise, so it contrasts with the fill behind it.
            tbColor.Foreground = new SolidColorBrush((color.RGBtoI() >= 0.5) ? Colors.Black : Colors.White);
        }
        private object GetValueColor() {
            return color;
        }
        /// <summary>
        /// Redraws the swatch and label colour; the change notification itself is handled by the
        /// Value setter that calls this.
        /// </summary>
        private void SetValueColor(Object value) {
            color = (Color)value;
            rectColor.Fill = new SolidColorBrush(color);
            tbColor.Foreground = new SolidColorBrush((color.RGBtoI() >= 0.5) ? Colors.Black : Colors.White);
        }
        /// <summary>
        /// A tap on the colour swatch raises Clicked rather than changing the value; choosing a new
        /// colour is left to the Clicked handler, which then sets Value.
        /// </summary>
        private void rectColorMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            NotifyClicked();
        }
        private void SetTypeText() {
            gridText.Visibility = Visibility.Visible;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Collapsed;
        }
        private void SetRangeText(HSliderRange range) {
        }
        /// <summary>
        /// Sets the starting text and records it as valueold so no notification follows.
        /// </summary>
        private void SetInitValueText(HSliderItem value) {
            stringvalue = value.StringValue;
            this.value = stringvalue;
            valueold = this.value;
            tbTextInput.Text = stringvalue;
        }
        private object GetValueText() {
            return stringvalue;
        }
        private void SetValueText(Object value) {
            stringvalue = (String)value;
            tbTextInput.Text = stringvalue;
        }
        /// <summary>
        /// Each edit passes through the Value setter; because Text mode sets the next tick to the
        /// current one, the change is notified on the next timer tick instead of waiting out the
        /// throttle.
        /// </summary>
        private void tbTextInputTextChanged(object sender, TextChangedEventArgs e) {
            Value = tbTextInput.Text;
        }
        /// <summary>
        /// Enter raises EnterPressed on key release; it does not change or commit the value by
        /// itself.
        /// </summary>
        private void tbTextInputKeyUp(object sender, KeyEventArgs e) {
            if(e.Key == Key.Enter) {
                NotifyEnterPressed();
            }
        }
        public event EnterPressedHandler EnterPressed { add { enterPressed += value; } remove { enterPressed -= value; } }
        protected void NotifyEnterPressed() {
            if(enterPressed != null) { enterPressed(this, new RoutedEventArgs()); }
        }
        private void SetTypeHue() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Visible;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Collapsed;
            // Hue ignores the Range property, so the fixed 0 to 360 range is applied here when the
            // type is chosen.
            SetRangeHue(null);
        }
        private void SetRangeHue(HSliderRange range) {
            dbmin = 0;
            dbmax = 360;
            dbvalue = 0;
        }
        private void SetInitValueHue(HSliderItem value) {
            double d;
            d = value.DoubleValue;
            dbvalue = d;
            this.value = d;
            valueold = this.value;
            // The marker's left margin is the value's fraction of the range times the track width;
            // for example, hue 90 on a 240 px track gives 90 / 360 × 240 = 60 px.
            rectHueValue.Margin = new Thickness((dbvalue - dbmin) / (dbmax - dbmin) * rectHueValueFootPrint.ActualWidth, 0, 0, 0);
        }
        private object GetValueHue() {
            return dbvalue;
        }
        private void SetValueHue(Object value) {
            dbvalue = (double)value;
            rectHueValue.Margin = new Thickness((dbvalue - dbmin) / (dbmax - dbmin) * rectHueValueFootPrint.ActualWidth, 0, 0, 0);
        }
        /// <summary>
        /// The press position is clamped to the track, 0 to ActualWidth, then scaled linearly; on a
        /// 240 px track, x = 120 gives hue 180.
        /// </summary>
        private void rectHueMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            mousein = true;
            x = System.Math.Min(rectHueValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHueValueFootPrint).X));
            Value = x / rectHueValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
        }
        private void rectHueMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            mousein = false;
        }
        private void rectHueMouseMove(object sender, MouseEventArgs e) {
            if(mousein) {
                x = System.Math.Min(rectHueValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHueValueFootPrint).X));
                Value = x / rectHueValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
            }
        }
        /// <summary>
        /// Entering the track sets mousein and applies the position at once, as a press would,
        /// without checking whether a button is held.
        /// </summary>
        private void rectHueMouseEnter(object sender, MouseEventArgs e) {
            mousein = true;
            if(mousein) {
                x = System.Math.Min(rectHueValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHueValueFootPrint).X));
                Value = x / rectHueValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
            }
        }
        private void rectHueMouseLeave(object sender, MouseEventArgs e) {
            mousein = false;
        }
        /// <summary>
        /// Recomputes the marker once layout gives the track its real width, since ActualWidth may
        /// still be 0 when InitValue is first applied.
        /// </summary>
        private void rectHueValueFootPrintSizeChanged(object sender, SizeChangedEventArgs e) {
            rectHueValue.Margin = new Thickness((dbvalue - dbmin) / (dbmax - dbmin) * rectHueValueFootPrint.ActualWidth, 0, 0, 0);
        }
        public HSliderType Type {
            get {
                return type;
            }
            // Stores the type, then shows that mode's grid; a type that matches no branch leaves
            // the visible grids as they were.
            set {
                type = value;
                if(type == HSliderType.Text) {
                    SetTypeText();
                }
                else if(type == HSliderType.Discrete) {
                    SetTypeDiscrete();
                }
                else if(type == HSliderType.Double) {
                    SetTypeDouble();
                }
                else if(type == HSliderType.Hue) {
                    SetTypeHue();
                }
                else if(type == HSliderType.Histo2) {
                    SetTypeHisto2();
                }
                else if(type == HSliderType.Color) {
                    SetTypeColor();
                }
                else if(type == HSliderType.Info) {
                    SetTypeInfo();
                }
            }
        }
        /// <summary>
        /// Discrete mode's SetTypeDiscrete resets this to false, so Rotating must be set after Type
        /// to take effect.
        /// </summary>
        public bool Rotating {
            get {
                return rotating;
            }
            set {
                rotating = value;
            }
        }
        public HSliderRange Range {
            get {
                return range;
            }
            // Only Text, Discrete, Double and Histo2 react; for Hue, Color and Info the range is
            // stored but not used.
            set {
                range = value;
                if(type == HSliderType.Text) {
                    SetRangeText(range);
                }
                else if(type == HSliderType.Discrete) {
                    SetRangeDiscrete(range);
                }
                else if(type == HSliderType.Double) {
                    SetRangeDouble(range);
                }
                else if(type == HSliderType.Histo2) {
                    SetRangeHisto2(range);
                }
            }
        }

        public HSliderItem InitValue {
            get {
                return initValue;
            }
            // Each SetInitValueX also sets valueold, which makes the starting value the baseline
            // and raises no ValueChanged for it.
            set {
                initValue = value;
                if(type == HSliderType.Text) {
                    SetInitValueText(value);
                }
                else if(type == HSliderType.Discrete) {
                    SetInitValueDiscrete(value);
                }
                else if(type == HSliderType.Double) {
                    SetInitValueDouble(value);
                }
                else if(type == HSliderType.Hue) {
                    SetInitValueHue(value);
                }
                else if(type == HSliderType.Histo2) {
                    SetInitValueHisto2(value);
                }
                else if(type == HSliderType.Color) {
                    SetInitValueColor(value);
                }
                else if(type == HSliderType.Info) {
                    SetInitValueInfo(value);
                }
            }
        }
        /// <summary>
        /// The getter also refreshes the cached value field from the mode's own state; if the type
        /// matches no branch it returns null.
        /// </summary>
        public object Value {
            get {
                if(type == HSliderType.Text) {
                    value = GetValueText();
                    return value;
                }
                else if(type == HSliderType.Discrete) {
                    value = GetValueDiscrete();
                    return value;
                }
                else if(type == HSliderType.Double) {
                    value = GetValueDouble();
                    return value;
                }
                else if(type == HSliderType.Hue) {
                    value = GetValueHue();
                    return value;
                }
                else if(type == HSliderType.Histo2) {
                    value = GetValueHisto2();
                    return value;
                }
                else if(type == HSliderType.Color) {
                    value = GetValueColor();
                    return value;
                }
                else if(type == HSliderType.Info) {
                    value = GetValueInfo();
                    return value;
                }
                return null;
            }
            set {
                // The field is assigned before dispatch because SetValueDiscrete reads this.value
                // rather than its parameter.
                this.value = value;
                if(type == HSliderType.Text) {
                    SetValueText(this.value);
                }
                else if(type == HSliderType.Discrete) {
                    SetValueDiscrete(this.value);
                }
                else if(type == HSliderType.Double) {
                    SetValueDouble(this.value);
                }
                else if(type == HSliderType.Hue) {
                    SetValueHue(this.value);
                }
                else if(type == HSliderType.Histo2) {
                    SetValueHisto2(this.value);
                }
                else if(type == HSliderType.Color) {
                    SetValueColor(this.value);
                }
                else if(type == HSliderType.Info) {
                    SetValueInfo(this.value);
                }
                // This is reference inequality on object, so a newly boxed number or new Bidouble
                // always differs from valueold, even if it holds the same numbers.
                if(this.value != valueold) {
                    NotifyValueChanged();
                    valueold = this.value;
                }
            }
        }
        /// <summary>
        /// The setter writes the dependency property and copies the result into tbTitle; setting
        /// the property by any other route does not update tbTitle.
        /// </summary>
        public string Title {
            get {
                return (String)GetValue(TitleProperty);
            }
            set {
                this.SetValue(TitleProperty, value);
                tbTitle.Text = this.Title;
            }
        }

        private void SetTypeDouble() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Visible;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Resets dbvalue to 0; InitValue is expected to follow and set the real starting number.
        /// </summary>
        private void SetRangeDouble(HSliderRange range) {
            dbmin = range.DoubleMin;
            dbmax = range.DoubleMax;
            dbvalue = 0;
        }
        private void SetInitValueDouble(HSliderItem value) {
            double d;
            d = value.DoubleValue;
            dbvalue = d;
            this.value = d;
            valueold = this.value;
            // The filled bar grows from the left in proportion to the value; with range 0 to 100
            // on a 200 px track, value 25 gives a 50 px bar.
            rectDoubleValue.Width = (dbvalue - dbmin) / (dbmax - dbmin) * rectDoubleValueFootPrint.ActualWidth;
            // The "#0" format shows the number rounded to a whole value, so 24.6 is displayed as
            // 25.
            tbDoubleValue.Text = dbvalue.ToString("#0");
        }
        private object GetValueDouble() {
            return dbvalue;
        }
        private void SetValueDouble(Object value) {
            dbvalue = (double)value;
            rectDoubleValue.Width = (dbvalue - dbmin) / (dbmax - dbmin) * rectDoubleValueFootPrint.ActualWidth;
            tbDoubleValue.Text = dbvalue.ToString("#0");
        }

        /// <summary>
        /// Same clamp and linear scale as Hue; with range 0 to 100 on a 200 px track, a press at x
        /// = 50 sets Value to 25.
        /// </summary>
        private void rectDoubleMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            mousein = true;
            x = System.Math.Min(rectDoubleValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectDoubleValueFootPrint).X));
            Value = x / rectDoubleValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
        }
        private void rectDoubleMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            mousein = false;
        }
        private void rectDoubleMouseMove(object sender, MouseEventArgs e) {
            // While any slider has a pending notification, moves are ignored, so a drag updates
            // the value at most once per notification cycle.
            if(mousein && (notifyDoNext == null)) {
                x = System.Math.Min(rectDoubleValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectDoubleValueFootPrint).X));
                Value = x / rectDoubleValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
            }
        }
        private void rectDoubleMouseEnter(object sender, MouseEventArgs e) {
            mousein = true;
            if(mousein) {
                x = System.Math.Min(rectDoubleValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectDoubleValueFootPrint).X));
                Value = x / rectDoubleValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
            }
        }
        private void rectDoubleMouseLeave(object sender, MouseEventArgs e) {
            mousein = false;
        }
        /// <summary>
        /// Re-sizes the fill bar once the track has a real width.
        /// </summary>
        private void rectDoubleValueFootPrintSizeChanged(object sender, SizeChangedEventArgs e) {
            // Le boîtier ne fait pas encore sa taille au moment de la création des "Sliders"
            rectDoubleValue.Width = (dbvalue - dbmin) / (dbmax - dbmin) * rectDoubleValueFootPrint.ActualWidth;
        }


        private void SetTypeHisto2() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Visible;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Resets both handles to 0; InitValue then places them within dbmin to dbmax.
        /// </summary>
        private void SetRangeHisto2(HSliderRange range) {
            dbmin = range.DoubleMin;
            dbmax = range.DoubleMax;
            histo2value.value1 = 0;
            histo2value.value2 = 0;
        }

        /// <summary>
        /// Draws a histogram image of 256 by 100 pixels that sits behind the two Histo2 handles,
        /// with bar heights on a log scale.
        /// </summary>
        public void SetHisto2Histo(double[] histo) {
            var bmp = new WriteableBitmap(256, 100);
            Color themeColor = Color.FromArgb(255, 27, 161, 226);
            try {
                // Uses the app's PhoneAccentColor resource for the background if it can be read;
                // any exception leaves the fixed blue fallback in place.
                themeColor = (Color)Application.Current.Resources["PhoneAccentColor"];
            }
            catch {

            }
            int c, r;
            // The whole bitmap is first filled with the accent colour, and bars are then drawn
            // over it in white.
            int accent = ColorExtensions.ARGBtoINT(themeColor.A, themeColor.R, themeColor.G, themeColor.B);
            for(r = 0; r < 100; r++) {
                for(c = 0; c < 256; c++) {
                    bmp.SetPixelINT(c, r, accent);
                }
            }
            int i;
            double vh = 0;
            for(i = 0; i < histo.Count(); i++) {
                if(histo[i] > vh) vh = histo[i];
            }
            // Heights use log(count + 1), so a bin with count 0 maps to 0 and large bins are
            // compressed.
            vh = System.Math.Log(vh + 1);
            // An empty histogram draws no bars rather than dividing by zero.
            if(vh == 0) vh = 1;

            int h = 100;
            int hh = h - 5;
            // As a packed ARGB int, -1 has every bit set, which is opaque white.
            int white = (-1);
            for(i = 0; i < histo.Count(); i++) {
                c = i;
                // Each bin i draws column i from px down to row 95; the tallest bin gives px = 95
                // − 90 = 5, and an empty bin gives px = 95, so no pixels are drawn for it.
                int px = h - 5 - Convert.ToInt32((System.Math.Log(histo[i] + 1) / vh) * Convert.ToDouble(h - 10));
                for(r = px; r < hh; r++) {
                    bmp.SetPixelINT(c, r, white);
                }
            }
            // Replaces the track's image, so this can be called again whenever new histogram data
            // is ready.
            rectHisto2ValueFootPrint.Source = bmp;
        }
        private void SetInitValueHisto2(HSliderItem value) {
            histo2value = value.Histo2Value;
            this.value = value.Histo2Value;
            valueold = this.value;
            // Each handle's left margin is its value's fraction of dbmin to dbmax times the track
            // width.
            rectHisto2Value1.Margin = new Thickness((histo2value.value1 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
            rectHisto2Value2.Margin = new Thickness((histo2value.value2 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
        }
        private object GetValueHisto2() {
            return histo2value;
        }
        private void SetValueHisto2(Object value) {
            histo2value = (Bidouble)value;
            rectHisto2Value1.Margin = new Thickness((histo2value.value1 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
            rectHisto2Value2.Margin = new Thickness((histo2value.value2 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
        }

        /// <summary>
        /// The pointer position picks which handle moves: below or at the lower handle moves the
        /// lower one, above or at the upper handle moves the upper one, and otherwise the nearer
        /// handle moves.
        /// </summary>
        private void rectHisto2MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            mousein = true;
            x = System.Math.Min(rectHisto2ValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHisto2ValueFootPrint).X));
            double pp = x / rectHisto2ValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
            if(pp <= histo2value.value1) {
                Value = new Bidouble(pp, histo2value.value2);
            }
            else if(pp >= histo2value.value2) {
                Value = new Bidouble(histo2value.value1, pp);
            }
            else {
                // Example on range 0 to 255 with handles at 50 and 150: pp = 90 is 40 from the
                // lower and 60 from the upper, so the lower handle moves to 90; at pp = 100 both
                // distances are 50, not less, so the upper one moves.
                if((pp - histo2value.value1) < (histo2value.value2 - pp)) {
                    Value = new Bidouble(pp, histo2value.value2);
                }
                else {
                    Value = new Bidouble(histo2value.value1, pp);
                }
            }
        }
        private void rectHisto2MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            mousein = false;
        }
        /// <summary>
        /// While pressed, dragging reapplies the same choice on each move, so a handle carried past
        /// the other is then handled as that other handle.
        /// </summary>
        private void rectHisto2MouseMove(object sender, MouseEventArgs e) {
            if(mousein) {
                x = System.Math.Min(rectHisto2ValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHisto2ValueFootPrint).X));
                double pp = x / rectHisto2ValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
                if(pp <= histo2value.value1) {
                    Value = new Bidouble(pp, histo2value.value2);
                }
                else if(pp >= histo2value.value2) {
                    Value = new Bidouble(histo2value.value1, pp);
                }
                else {
                    if((pp - histo2value.value1) < (histo2value.value2 - pp)) {
                        Value = new Bidouble(pp, histo2value.value2);
                    }
                    else {
                        Value = new Bidouble(histo2value.value1, pp);
                    }
                }
            }
        }
        /// <summary>
        /// Entering the track applies the handle choice immediately, as a press would.
        /// </summary>
        private void rectHisto2MouseEnter(object sender, MouseEventArgs e) {
            mousein = true;
            if(mousein) {
                x = System.Math.Min(rectHisto2ValueFootPrint.ActualWidth, System.Math.Max(0, e.GetPosition(rectHisto2ValueFootPrint).X));
                double pp = x / rectHisto2ValueFootPrint.ActualWidth * (dbmax - dbmin) + dbmin;
                if(pp <= histo2value.value1) {
                    Value = new Bidouble(pp, histo2value.value2);
                }
                else if(pp >= histo2value.value2) {
                    Value = new Bidouble(histo2value.value1, pp);
                }
                else {
                    if((pp - histo2value.value1) < (histo2value.value2 - pp)) {
                        Value = new Bidouble(pp, histo2value.value2);
                    }
                    else {
                        Value = new Bidouble(histo2value.value1, pp);
                    }
                }
            }
        }
        private void rectHisto2MouseLeave(object sender, MouseEventArgs e) {
            mousein = false;
        }
        /// <summary>
        /// Repositions both handles once the track has a width, skipping while dbmin equals dbmax
        /// so the scale has no zero divisor.
        /// </summary>
        private void rectHisto2ValueFootPrintSizeChanged(object sender, SizeChangedEventArgs e) {
            // Le boîtier ne fait pas encore sa taille au moment de la création des "Sliders"
            if(dbmax != dbmin) {
                rectHisto2Value1.Margin = new Thickness((histo2value.value1 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
                rectHisto2Value2.Margin = new Thickness((histo2value.value2 - dbmin) / (dbmax - dbmin) * rectHisto2ValueFootPrint.ActualWidth, 0, 0, 0);
            }
        }


        private void SetTypeInfo() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Collapsed;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Visible;
        }
        private void SetRangeInfo(HSliderRange range) {
        }
        /// <summary>
        /// Info only displays text; the Value setter replaces the shown string.
        /// </summary>
        private void SetInitValueInfo(HSliderItem value) {
            stringvalue = value.StringValue;
            this.value = value;
            tbInfoValue.Text = stringvalue;
        }
        private object GetValueInfo() {
            return stringvalue;
        }
        private void SetValueInfo(Object value) {
            stringvalue = (String)value;
            tbInfoValue.Text = stringvalue;
        }

        private void SetTypeDiscrete() {
            gridText.Visibility = Visibility.Collapsed;
            gridDiscrete.Visibility = Visibility.Visible;
            gridDouble.Visibility = Visibility.Collapsed;
            gridHue.Visibility = Visibility.Collapsed;
            gridHisto2.Visibility = Visibility.Collapsed;
            gridColor.Visibility = Visibility.Collapsed;
            gridInfo.Visibility = Visibility.Collapsed;

            rotating = false;
        }
        private void SetRangeDiscrete(HSliderRange range) {
            // Counts the items and selects the first; InitValue or ValueIndex then picks the real
            // selection.
            dinum = range.DiscreteItems.Count();
            diindex = 0;
        }

        /// <summary>
        /// Returns the index of the first item whose value matches v, or 0 when none matches, so an
        /// unknown value shows the first item.
        /// </summary>
        private int finddiscretevalue(object v) {
            int i;
            int idx = 0;
            for(i = 0; i < dinum; i++) {
                object o = range.DiscreteItems[i].DiscreteValue;
                // Booleans are compared as booleans; for every other type, values match when their
                // ToString results are equal, so 1 and "1" are treated as the same.
                if(o.GetType() == typeof(Boolean) && value.GetType() == typeof(Boolean)) {
                    if((Boolean)o != (Boolean)v) continue;
                    idx = i;
                    break;
                }
                else if(o.ToString() == v.ToString()) {
                    idx = i;
                    break;
                }
            }
            return idx;
        }

        private void SetInitValueDiscrete(HSliderItem value) {
            object v;
            v = value.DiscreteValue;
            this.value = v;
            valueold = this.value;

            diindex = finddiscretevalue(v);

            // The bar shows position, not fraction of a range; with 4 items, index 1 fills (1 + 1)
            // / 4, half the track, and the last item fills all of it.
            rectDiscreteValue.Width = ((double)(diindex + 1) / (double)dinum) * rectDiscreteValueFootPrint.ActualWidth;
            tbDiscreteValue.Text = range.DiscreteItems[diindex].DiscreteLabel;
        }
        private object GetValueDiscrete() {
            return range.DiscreteItems[diindex].DiscreteValue;
        }
        private void SetValueDiscrete(Object value) {
            // Looks up this.value, which the Value setter assigned just before calling this, then
            // redraws the bar and label.
            diindex = finddiscretevalue(this.value);
            rectDiscreteValue.Width = ((double)(diindex + 1) / (double)dinum) * rectDiscreteValueFootPrint.ActualWidth;
            tbDiscreteValue.Text = range.DiscreteItems[diindex].DiscreteLabel;
        }


        /// <summary>
        /// Write-only; it selects by position, redraws, and queues a notification when the new item
        /// value differs by reference from valueold; it has no effect outside Discrete mode.
        /// </summary>
        public int ValueIndex {
            set {
                if(type == HSliderType.Discrete) {
                    diindex = value;
                    rectDiscreteValue.Width = ((double)(diindex + 1) / (double)dinum) * rectDiscreteValueFootPrint.ActualWidth;
                    tbDiscreteValue.Text = range.DiscreteItems[diindex].DiscreteLabel;
                    this.value = range.DiscreteItems[diindex].DiscreteValue;
                    if(this.value != valueold) {
                        NotifyValueChanged();
                        valueold = this.value;
                    }
                }
            }
        }
        /// <summary>
        /// Steps one item back; at index 0 it wraps to the last item when Rotating is true and
        /// otherwise stays at 0.
        /// </summary>
        private void btDiscreteValueMinusClick(object sender, RoutedEventArgs e) {
            if(type == HSliderType.Discrete) {
                int i = diindex - 1;
                if(i < 0) {
                    if(rotating) {
                        i = dinum - 1;
                    }
                    else { i = 0; }
                }
                this.ValueIndex = i;
            }
        }

        /// <summary>
        /// Steps one item forward; past the last item it wraps to 0 when Rotating is true and
        /// otherwise stays on the last item.
        /// </summary>
        private void btDiscreteValuePlusClick(object sender, RoutedEventArgs e) {
            if(type == HSliderType.Discrete) {
                int i = diindex + 1;
                if(i >= dinum) {
                    if(rotating) {
                        i = 0;
                    }
                    else { i = dinum - 1; }
                }
                this.ValueIndex = i;
            }
        }

        private void rectDiscreteValueFootPrintSizeChanged(object sender, SizeChangedEventArgs e) {
            rectDiscreteValue.Width = ((double)(diindex + 1) / (double)dinum) * rectDiscreteValueFootPrint.ActualWidth;
        }
        public event ClickedHandler Clicked { add { clicked += value; } remove { clicked -= value; } }
        /// <summary>
        /// Public, so code can raise Clicked itself; nothing is raised while the control is not
        /// visible.
        /// </summary>
        public void NotifyClicked() {
            if(this.Visibility != Visibility.Visible) { return; }

            if(clicked != null) { clicked(this, new RoutedEventArgs()); }
        }

        /// <summary>
        /// Provides global event notifications about any HSlider, regardless of which one produced
        /// the event.
        /// </summary>
        public static event ValueChangedHandler SharedValueChanged { add { sharedValueChanged += value; } remove { sharedValueChanged -= value; } }

        /// <summary>
        /// Provides event notifications about just this HSlider.
        /// </summary>
        public event ValueChangedHandler ValueChanged { add { valueChanged += value; } remove { valueChanged -= value; } }

        /// <summary>
        /// Runs from the timer for the single pending slider; it raises the instance handlers
        /// first, then the shared ones, each with the slider's current Value.
        /// </summary>
        private static void EventValueChanged() {
            HSlider s = notifyDoNext;
            // Starts the throttle window and clears the slot before checking visibility, so a
            // change made while hidden is dropped, not kept for later.
            notifyTickNext = notifyTickNow + notifyMinInterval;
            notifyDoNext = null;

            if(s.Visibility != Visibility.Visible) { return; }

            if(s.valueChanged != null) { s.valueChanged(s, new HSliderValueChangedEventArgs(s.Value)); }
            if(sharedValueChanged != null) { sharedValueChanged(s, new HSliderValueChangedEventArgs(s.Value)); }
        }

        /// <summary>
        /// Raises only this instance's handlers, synchronously and not shared ones, and clears
        /// whatever slider was pending, even if it is a different one.
        /// </summary>
        public void NotifyValueChangedNow() {
            notifyTickNext = notifyTickNow + notifyMinInterval;
            notifyDoNext = null;

            if(this.Visibility != Visibility.Visible) { return; }

            if(valueChanged != null) { valueChanged(this, new HSliderValueChangedEventArgs(this.Value)); }
        }
        /// <summary>
        /// Makes the pending notification, if any, fire on the next tick instead of waiting for the
        /// 40-tick throttle.
        /// </summary>
        public static void NotifyValueChangedSoon() {
            notifyTickNext = notifyTickNow;
        }
        /// <summary>
        /// Only one slot exists, so if two sliders change before the timer fires, only the last one
        /// is notified; Discrete, Info and Text skip the throttle.
        /// </summary>
        protected void NotifyValueChanged() {
            notifyDoNext = this;//, pour enregistrer la commande à faire
            if(Type == HSliderType.Discrete || Type == HSliderType.Info || Type == HSliderType.Text) {
                notifyTickNext = notifyTickNow;
            }
        }

        #region notifie timer

        /// <summary>
        /// notifyTickNow counts timer ticks since the first instance was built; notifyTickNext is
        /// the earliest tick at which the pending slider may be notified.
        /// </summary>
        private static uint notifyTickNow, notifyTickNext;
        private static HSlider notifyDoNext;

        /// <summary>
        /// Each 50 ms tick advances the counter and fires the pending notification once the
        /// throttle tick is reached; if no slider is pending, the tick does nothing.
        /// </summary>
        private static void notifyDispatcherTimerTick(object sender, EventArgs e) {
            notifyTickNow++;
            if((notifyDoNext != null) && (notifyTickNow >= notifyTickNext)) {
                EventValueChanged();
            }
        }
        #endregion
    }
}
