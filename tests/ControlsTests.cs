/*
 * Checks the phone controls by building each one, raising the mouse and click events the device
 * would raise, and asserting on values, labels, bitmaps and events. Each test first installs the
 * UI thread. Tests needing deferred notification pump that thread for a set time before asserting.
 * Elements are reached by their XAML names through FindName, so renaming a part in a control's
 * XAML breaks these tests.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using DraraRio.Phone.Controls;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>
    /// The phone controls, each built from its own XAML, driven as the device drives them. The
    /// UI thread and the sliders' shared notify timer are global, hence the collection.
    /// </summary>
    [Collection("UIThread")]
    public class ControlsTests
    {
        /// <summary>
        /// Builds mouse event arguments carrying a point together with the element that point is
        /// given against.
        /// </summary>
        private static MouseButtonEventArgs At(UIElement e, double x, double y)
        {
            return new MouseButtonEventArgs { RootPoint = new Point(x, y), Root = e };
        }

        /// <summary>
        /// Raises the Click of the button with this XAML name, as a tap would, so the tests go
        /// through the control's own handlers.
        /// </summary>
        private static void Click(FrameworkElement control, string name)
        {
            ((ButtonBase)control.FindName(name)).RaiseClick();
        }

        [Fact]
        public void DoubleSliderTouchGivesValueByPositionAndNotifies()
        {
            UIThread.Install();
            HSlider slider = new HSlider { Width = 448 };
            slider.Type = HSliderType.Double;
            slider.Range = new HSliderRange(0d, 100d);
            slider.InitValue = new HSliderItem(50d);
            object notified = null, shared = null;
            slider.ValueChanged += (s, e) => notified = e.Value;
            HSlider.ValueChangedHandler anySlider = (s, e) => shared = e.Value;
            HSlider.SharedValueChanged += anySlider;
            Rectangle track = (Rectangle)slider.FindName("rectDoubleValueFootPrint");
            Assert.Equal(Visibility.Visible, ((UIElement)slider.FindName("gridDouble")).Visibility);
            // With the slider 448 wide, the track measures 424, and positions below are set
            // against that width.
            Assert.Equal(424, track.ActualWidth);

            // A touch at 106 of 424 is a quarter of the track, so on the range 0 to 100 the value
            // becomes 25, shown as "25".
            track.RaiseMouseLeftButtonDown(At(track, 106, 10));
            track.RaiseMouseLeftButtonUp(At(track, 106, 10));
            Assert.Equal(25d, (double)slider.Value, 6);
            Assert.Equal("25", ((TextBlock)slider.FindName("tbDoubleValue")).Text);
            // The instance and shared events are asserted only after 2100 ms of pumping, since
            // notification goes through the sliders' shared notify timer.
            UIThread.PumpFor(2100);
            // The shared event is static, so the handler is removed before the asserts to keep it
            // from catching later tests' sliders.
            HSlider.SharedValueChanged -= anySlider;
            Assert.Equal(25d, (double)notified, 6);
            Assert.Equal(25d, (double)shared, 6);

            // A touch at 500 lies past the 424-wide track, and the value is clamped to the range
            // maximum of 100.
            track.RaiseMouseLeftButtonDown(At(track, 500, 10));
            Assert.Equal(100d, (double)slider.Value, 6);
        }

        [Fact]
        public void HistogramSliderDrawsItsBarsAndAnEmptyHistogram()
        {
            UIThread.Install();
            HSlider slider = new HSlider { Width = 448 };
            slider.Type = HSliderType.Histo2;
            double[] histo = new double[256];
            histo[10] = 99;
            slider.SetHisto2Histo(histo);
            // The bitmap is read as 256 wide: index 50 * 256 + 10 is row 50, column 10, and -1 is
            // an opaque white pixel.
            int[] bars = new WriteableBitmap((BitmapSource)((Image)slider.FindName("rectHisto2ValueFootPrint")).Source).Pixels;
            // Bin 10 holds the only non-zero count, so its column is drawn at row 50 while the
            // empty bin 11 beside it is not.
            Assert.Equal(-1, bars[50 * 256 + 10]);
            Assert.NotEqual(-1, bars[50 * 256 + 11]);

            // An all-zero histogram must draw without error and leave no white pixel anywhere.
            slider.SetHisto2Histo(new double[256]);
            bars = new WriteableBitmap((BitmapSource)((Image)slider.FindName("rectHisto2ValueFootPrint")).Source).Pixels;
            Assert.DoesNotContain(-1, bars);
        }

        [Fact]
        public void DiscreteSliderStepsClampedOrRotating()
        {
            UIThread.Install();
            List<HSliderDiscreteItem> items = new List<HSliderDiscreteItem> { new HSliderDiscreteItem(1, "one"), new HSliderDiscreteItem(2, "two"), new HSliderDiscreteItem(3, "three") };
            HSlider slider = new HSlider { Width = 448 };
            slider.Type = HSliderType.Discrete;
            slider.Range = new HSliderRange(items);
            slider.InitValue = new HSliderItem(items[2]);
            TextBlock label = (TextBlock)slider.FindName("tbDiscreteValue");
            Assert.Equal("three", label.Text);

            // Plus on the last item leaves the value at 3 while Rotating is off.
            Click(slider, "btDiscreteValuePlus");
            Assert.Equal(3, slider.Value);
            Click(slider, "btDiscreteValueMinus");
            Assert.Equal(2, slider.Value);
            Assert.Equal("two", label.Text);

            // With Rotating on, two Plus clicks from 2 go to 3 and then wrap to 1, and Minus from
            // 1 wraps back to 3.
            slider.Rotating = true;
            Click(slider, "btDiscreteValuePlus");
            Click(slider, "btDiscreteValuePlus");
            Assert.Equal(1, slider.Value);
            Click(slider, "btDiscreteValueMinus");
            Assert.Equal(3, slider.Value);
        }

        [Fact]
        public void ColorPickerReturnsPickedColourAndPilesPresets()
        {
            UIThread.Install();
            ColorPicker picker = new ColorPicker { Width = 480, Height = 600 };
            // The defaults are cloned so that piling, which writes into the array the picker
            // holds, leaves the shared defaults untouched for other tests.
            Color[] presets = (Color[])ColorPicker.ColorDefaultPresets.Clone();
            picker.InitPresets(presets);
            Rectangle red = (Rectangle)picker.FindName("rcPreset4");
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ((SolidColorBrush)red.Fill).Color);

            red.RaiseMouseLeftButtonUp(At(red, 5, 5));
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), picker.GetSelectedColorRGB);

            // The middle of the hue bar is 180 degrees: cyan at full saturation and brightness.
            Rectangle hue = (Rectangle)picker.FindName("rectHMonitor");
            hue.RaiseMouseLeftButtonDown(At(hue, 5, hue.ActualHeight / 2));
            Color cyan = Color.FromArgb(255, 0, 255, 255);
            Assert.Equal(cyan, picker.GetSelectedColorRGB);
            Assert.Equal("180", ((TextBox)picker.FindName("tbHue")).Text);

            bool ok = false;
            picker.ButtonOkClicked += (s, e) => ok = true;
            UIElement okCircle = (UIElement)picker.FindName("gridColor");
            okCircle.RaiseMouseLeftButtonUp(At(okCircle, 50, 50));
            Assert.True(ok);

            Color oldest = presets[4], newer = presets[5];
            // Piling the same colour twice shifts the older presets down one slot only once and
            // leaves a single cyan in the newest slot, index 5.
            picker.PileColorToPreset();
            picker.PileColorToPreset();
            Assert.Equal(new[] { oldest, newer, cyan }, new[] { presets[3], presets[4], presets[5] });
            Assert.Equal(cyan, ((SolidColorBrush)((Rectangle)picker.FindName("rcPreset6")).Fill).Color);
        }

        [Fact]
        public void SettingControlStepsAndRaisesValueChanged()
        {
            UIThread.Install();
            SettingControl setting = new SettingControl { Width = 480 };
            setting.ItemsSource = new List<SettingControlItem> { new SettingControlItem { Value = true, Label = "yes" }, new SettingControlItem { Value = false, Label = "no" } };
            setting.InitValue = false;
            TextBlock label = (TextBlock)setting.FindName("tbValueLabel");
            Assert.Equal("no", label.Text);
            List<string> changes = new List<string>();
            setting.ValueChanged += (s, e) => changes.Add(e.Value + " " + e.Label);

            // From "no", Plus steps to "yes", the list's first item, and Minus steps back. Once
            // Rotating is on, Minus on "no" wraps to "yes".
            Click(setting, "btValuePlus");
            Click(setting, "btValueMinus");
            setting.Rotating = true;
            Click(setting, "btValueMinus");
            // Setting the value it already holds raises no event, so only three changes are
            // recorded.
            setting.Value = true;
            Assert.Equal(new[] { "True yes", "False no", "True yes" }, changes);
            Assert.Equal("yes", label.Text);

            // An empty item list clears the label and makes Value null.
            setting.ItemsSource = new List<SettingControlItem>();
            Assert.Equal("", label.Text);
            Assert.Null(setting.Value);
        }
    }
}
