using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DraraRio.Media.Imaging;

namespace DraraRio.Phone.Controls
{
	public partial class ColorPicker : UserControl
	{  
		/// <summary>
		/// HSV state: hue in degrees 0..360, saturation and brightness from 0 to 1.
		/// </summary>
		double selectedHue;
		double selectedSat;
		double selectedBrite;
		Color selectedColor;

		bool manipHueMonitor;
		bool manipSatBriteMonitor;

		// Point placé par l'utilisateur sur le rectSBMonitor
		double xSatBrite;
		double ySatBrite;

		/// <summary>
		/// Preset rectangles and their colours share indexes 0..5; both stay null until InitPresets
		/// runs.
		/// </summary>
		object[] PresetClickers;
		Color[] ColorPickerPresets;

		public static Color[] ColorDefaultPresets = { Colors.Black, Colors.Gray, Colors.White, Color.FromArgb(255, 255, 0, 0), Color.FromArgb(255, 0, 255, 0), Color.FromArgb(255, 0, 0, 255) };

		public ColorPicker()
		{
			// This constructor sets the rectHMonitor and pointerH to the top of the rectH element because
			// at this point gridHue.ActualHeight is 0 since the Hue gridHue slider 
			// for some reason hasn't been drawn to the screen yet.
			InitializeComponent();
			manipHueMonitor = false;
			manipSatBriteMonitor = false;
			selectedHue = 0;
			initHue(selectedHue);
			// Width is still 0 here, so this starts at saturation 0 and brightness 1;
			// updateSatBrite keeps the earlier values while the height is 0.
			selectedBrite = 1;
			xSatBrite = (int)rectSBMonitor.ActualWidth;
			ySatBrite = 0;
			updateSatBrite(xSatBrite, ySatBrite);
		}

		/// <summary>
		/// Rebuilds the pixel position from the stored HSV so the pointer keeps the same colour
		/// when the area is resized. Example: brightness 0.25 on a 200 pixel height gives y 150.
		/// </summary>
		private void rectSBMonitor_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			ySatBrite = Convert.ToInt32((1.0d - selectedBrite) * rectSBColor.ActualHeight);
			xSatBrite = Convert.ToInt32(selectedSat * rectSBColor.ActualWidth);
			updateSatBrite(xSatBrite, ySatBrite);
		}

		// It's not until the gridHue.ActualHeight value has been calculated that it's possible
		// to set the rectHMonitor and pointerH to the correct height so this function will fix
		// that by moving the rectHMonitor and pointerH to the correct height based on the selectedHue value.
		private void rectHMonitor_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			double y = selectedHue / 360 * rectHMonitor.ActualHeight;
			// Saturation and brightness 1 give the pure hue that the white and black gradients
			// then cover.
			rectSBColor.Fill = new SolidColorBrush(selectedHue.HSVtoRGB(1, 1));
			// Less 8, half the 16 pixel height of pointerH, so the marker is centred on the hue.
			pointerH.Margin = new Thickness(0, y - 8, 0, 0);
		}

		// Allows the programmer to set the initial color to determine the initial
		// position of the rectHMonitor and pointerH to indicate the currently selected color.
		public void SetColor(Color rgb)
		{
			SetColor(rgb.RGBtoHSV());
		}

		/// <summary>
		/// The hue goes first so that updateSatBrite computes the final colour with the new hue.
		/// Positions are whole pixels, computed from rectSBColor, which shares the monitor's cell.
		/// </summary>
		public void SetColor(ColorHSV hsv)
		{
			selectedHue = hsv.H;
			initHue(selectedHue);
			selectedBrite = hsv.V;
			selectedSat = hsv.S;
			ySatBrite = Convert.ToInt32((1.0d - selectedBrite) * rectSBColor.ActualHeight);
			xSatBrite = Convert.ToInt32(selectedSat * rectSBColor.ActualWidth);
			updateSatBrite(xSatBrite, ySatBrite);
		}

		private void rectHMonitor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Lets the application know that the user is trying to select a color
			// by placing pressing and holding the left mouse button or finger on the monitor.
			manipHueMonitor = true;
			// Applies the color under the y position of the cursor/finger
			// that the user is pressing and holding onto.
			applyYtoH(e.GetPosition(rectHMonitor).Y);
			// Handled stops the press from also reaching gridRoot.
			e.Handled = true;
		}

		// This function is raised when the user stops pressing and holding the mouse/finger
		// on the rectHMonitor.
		private void rectHMonitor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Lets the application know the user is no longer placing the mouse/finger
			// over the rectHMonitor.
			manipHueMonitor = false;
			e.Handled = true;
		}

		private void rectHMonitor_MouseMove(object sender, MouseEventArgs e)
		{
			// Makes sure that the user is not simply moving the finger over the
			// rectHMonitor element without actually placing the finger on the screen
			// from doing anything that will change the selected color.
			if (manipHueMonitor == true)
			{
				// Reads the y position of the of the finger/cursor on the rectHMonitor
				// monitor and applies that value as a color to the rectSBColor Rectangle.
				applyYtoH(e.GetPosition(rectHMonitor).Y);
			}
		}

		private void rectHMonitor_MouseLeave(object sender, MouseEventArgs e)
		{

		}

		private void rectHMonitor_MouseEnter(object sender, MouseEventArgs e)
		{

		}

		private void rectSBMonitor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Lets the application know that the user is trying to select a color
			// by placing pressing and holding the left mouse button or finger on the monitor.
			manipSatBriteMonitor = true;
			// Applies the saturation and brightness under the x,y position of the cursor/finger
			// that the user is pressing and holding onto.
			applyXYtoSB(e.GetPosition(rectSBMonitor));
			e.Handled = true;
		}

		// This function is raised when the user stops pressing and holding the mouse/finger
		// on the rectSBMonitor.
		private void rectSBMonitor_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Lets the application know the user is no longer placing the mouse/finger
			// over the rectSBMonitor.
			manipSatBriteMonitor = false;
			e.Handled = true;
		}

		private void rectSBMonitor_MouseMove(object sender, MouseEventArgs e)
		{
			// Makes sure that the user is not simply moving the finger over the
			// rectSBMonitor element without actually placing the finger on the screen
			// from doing anything that will change the selected color.
			if (manipSatBriteMonitor == true)
			{
				// Reads the x,y position of the finger/cursor on the rectSBMonitor
				// and applies it as the saturation and brightness of the selected color.
				applyXYtoSB(e.GetPosition(rectSBMonitor));
			}
		}

		private void rectSBMonitor_MouseLeave(object sender, MouseEventArgs e)
		{

		}

		private void rectSBMonitor_MouseEnter(object sender, MouseEventArgs e)
		{

		}

		/// <summary>
		/// Release or leave anywhere on the control ends both drags, including a drag that left its
		/// monitor.
		/// </summary>
		private void gridRoot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			manipHueMonitor = false;
			manipSatBriteMonitor = false;
		}

		/// <summary>
		/// Keeps the drag going when the finger moves outside the monitor it began on. Positions
		/// are still taken relative to that monitor, and the clamping keeps them in range.
		/// </summary>
		private void gridRoot_MouseMove(object sender, MouseEventArgs e)
		{
			if (manipHueMonitor)
			{
				rectHMonitor_MouseMove(this, e);
			}
			else
			{
				if (manipSatBriteMonitor)
				{
					rectSBMonitor_MouseMove(this, e);
				}
			}
		}

		private void gridRoot_MouseLeave(object sender, MouseEventArgs e)
		{
			manipHueMonitor = false;
			manipSatBriteMonitor = false;
		}

		// This function receives the y coordinate from an MouseMove or MouseClick
		// event from the rectHMonitor element and uses that value to generate a
		// color from the rectH Rectangle that is applied to the rectSBColor Rectangle.
		private void applyYtoH(double Y)
		{
			updateHue(Y);
		}

		private void applyXYtoSB(Point p)
		{
			xSatBrite = p.X;
			ySatBrite = p.Y;
			updateSatBrite(xSatBrite, ySatBrite);
		}

		private void initHue(double hue)
		{
			// Get currently selected color from selectedHue value
			selectedHue = hue;
			// Changes the rectHMonitor's Y position using the value in selectedHue
			double y = selectedHue / 360 * rectHMonitor.ActualHeight;

			// Apply newly changed Hue color and monitor's Y position to the gridSatBrite
			// and its children elements and the gridHue and its children elements
			rectSBColor.Fill = new SolidColorBrush(selectedHue.HSVtoRGB(1, 1));
			pointerH.Margin = new Thickness(0, y - 8, 0, 0);
		}

		/// <summary>
		/// Maps y to degrees and clamps to 0..360. Example: y 50 on a 200 pixel bar gives 90. The
		/// pointer is then placed from the clamped hue so it cannot leave the bar.
		/// </summary>
		private void updateHue(double yhue)
		{
			// Gets the value of the hue from the immediate color of the selected
			// point on the rectHMonitor element pass that value along to the
			// gridSatBrite and its child elements.
			selectedHue = yhue / rectHMonitor.ActualHeight * 360;
			if (selectedHue < 0)
				selectedHue = 0;
			else if (selectedHue > 360)
				selectedHue = 360;
			yhue = selectedHue / 360 * rectHMonitor.ActualHeight;

			// Apply newly changed Hue color and monitor's Y position to the gridSatBrite
			// and its children elements and the gridHue and its children elements
			rectSBColor.Fill = new SolidColorBrush(selectedHue.HSVtoRGB(1, 1));
			pointerH.Margin = new Thickness(0, yhue - 8, 0, 0);
			// Recomputes the final colour and raises SelectedColorChanged with the new hue.
			updateSatBrite(xSatBrite, ySatBrite);
		}

		private void updateSatBrite(double xPos, double yPos)
		{
			// Converts the brightness value at a particular x,y coordinate 
			// on the rectangle that's filled with the currently selected
			// color (as determined by the rectHMonitor)
			if (!double.IsNaN(rectSBMonitor.ActualHeight) && rectSBMonitor.ActualHeight != 0)
			{
				selectedBrite = 1.0d - (yPos / rectSBMonitor.ActualHeight);
				selectedSat = xPos / rectSBMonitor.ActualWidth;
			}
			if (selectedSat < 0)
			{
				selectedSat = 0;
			}
			else
			{
				if (selectedSat > 1)
				{
					selectedSat = 1;
				}
			}
			if (selectedBrite < 0)
			{
				selectedBrite = 0;
			}
			else
			{
				if (selectedBrite > 1)
				{
					selectedBrite = 1;
				}
			}

			// The pointer is placed from the clamped values, so a drag past the edge leaves it on
			// the border.
			xPos = selectedSat * rectSBMonitor.ActualWidth;
			yPos = (1.0d - selectedBrite) * rectSBMonitor.ActualHeight;
	
			pointerSB.Margin = new Thickness(xPos - pointerSB.ActualHeight / 2, yPos - pointerSB.ActualHeight / 2, 0, 0);
			selectedColor = selectedHue.HSVtoRGB(selectedSat, selectedBrite);
			ellColor.Fill = new SolidColorBrush(selectedColor);
			// Chooses white text on dark colours and black on light ones, so "OK" stays readable.
			tbColor.Foreground = new SolidColorBrush((selectedColor.RGBtoI() < 0.5) ? Colors.White : Colors.Black);
			tbRed.Text = selectedColor.R.ToString();
			tbGreen.Text = selectedColor.G.ToString();
			tbBlue.Text = selectedColor.B.ToString();
			// Shown as degrees and as percentages. Example: saturation 0.5 shows 50.
			tbHue.Text = Convert.ToInt32(selectedHue).ToString();
			tbSat.Text = Convert.ToInt32(selectedSat*100).ToString();
			tbBright.Text = Convert.ToInt32(selectedBrite*100).ToString();

			// Raised on every update, including during drags and from the constructor.
			if (SelectedColorChanged != null)
			{
				SelectedColorChanged(this, new RoutedEventArgs()); 
			}
		}

		/// <summary>
		/// The array is used as passed, not copied, and needs at least 6 colours. Preset slot i
		/// maps to rcPreset(i+1).
		/// </summary>
		public void InitPresets(Color [] presets)
		{
			ColorPickerPresets = presets;
			PresetClickers = new object[6];
			PresetClickers[0] = rcPreset1;
			PresetClickers[1] = rcPreset2;
			PresetClickers[2] = rcPreset3;
			PresetClickers[3] = rcPreset4;
			PresetClickers[4] = rcPreset5;
			PresetClickers[5] = rcPreset6;

			for (int i = 0; i < PresetClickers.Count(); i++)
			{
				((Rectangle)PresetClickers[i]).Fill = new SolidColorBrush(ColorPickerPresets[i]);
			}
		}

		/// <summary>
		/// Only slots 3..5 shift, and the oldest colour falls out; 0..2 stay fixed. The same colour
		/// is not added twice in a row. Needs InitPresets to have run.
		/// </summary>
		public void PileColorToPreset()
		{
			if (ColorPickerPresets[5] != selectedColor)
			{
				(ColorPickerPresets[3]) = ColorPickerPresets[4];
				(ColorPickerPresets[4]) = ColorPickerPresets[5];
				(ColorPickerPresets[5]) = selectedColor;
				for (int i = 0; i < PresetClickers.Count(); i++)
				{
					((Rectangle)PresetClickers[i]).Fill = new SolidColorBrush(ColorPickerPresets[i]);
				}
			}
		}

		/// <summary>
		/// Looks up which preset rectangle was tapped by reference and loads its colour.
		/// </summary>
		private void rcPreset_Click(object sender, MouseButtonEventArgs e)
		{
			int index = -1;

			for (int i = 0; i < PresetClickers.Count(); i++)
			{
				if (sender == PresetClickers[i])
				{
					index = i;
				}
			}
			if (index >= 0)
			{
				SetColor(ColorPickerPresets[index]);
			}
			e.Handled = true;
		}

		public delegate void ButtonOkClickedHandler(object sender, RoutedEventArgs args);
		public event ButtonOkClickedHandler ButtonOkClicked;

		/// <summary>
		/// Tapping the colour circle counts as OK; no colour is passed along, so callers read
		/// GetSelectedColorRGB.
		/// </summary>
		private void btOk_Click(object sender, MouseButtonEventArgs e)
		{
			if (ButtonOkClicked != null)
			{
				ButtonOkClicked(this, new RoutedEventArgs()); 
			}
			e.Handled = true;
		}

		public delegate void SelectedColorChangedHandler(object sender, RoutedEventArgs args);
		public event SelectedColorChangedHandler SelectedColorChanged;

		public ColorHSV GetSelectedColorHSV
		{
			get
			{
				return new ColorHSV(selectedHue, selectedSat, selectedBrite);
			}
		}

		public Color GetSelectedColorRGB
		{
			get
			{
				return selectedColor;
			}
		}
	}
}
