/*
 * Keeps a ring of PSBitmap slots for undo and redo, and supplies the slider setup and pixel
 * routines for part of the image operations listed in Operations. CurrentBitmap reads and writes
 * the slot at iwbmpc. StackBitmapInQueue moves the indices forward after an edit, while
 * UnstackBitmapInQueue and RestackBitmapInQueue step back and forward between iwbmpb and iwbmpu,
 * and each of these three raises QueueChanged. Operations come as a set: OPDSliderNDef_ methods
 * configure up to three HSlider controls, OPS methods return the output size (every one here
 * delegates to OPSIdentity), and OPI methods write dstbmp from srcbmp. Multi-step OPI methods
 * branch on engine.step, returning false on their earlier steps and true on their last listed step
 * or on any step they do not list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Threading;

using DraraRio.Math;
using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        /// <summary>
        /// The position of an entry is its index in this array, so inserting or reordering entries
        /// shifts the index of every later definition.
        /// </summary>
        public OperationDefinition[] Operations = { 
            OperationDefinitionIdentity,
            OperationDefinitionCrop,
            OperationDefinitionSymetries,
            OperationDefinitionHorizontalMirror,
            OperationDefinitionVerticalMirror,
            OperationDefinitionRotation180,
            OperationDefinitionRotationMinus90,
            OperationDefinitionRotationPlus90,
            OperationDefinitionAutoLevel,
            OperationDefinitionGrayscale,
            OperationDefinitionSepia,
            OperationDefinitionSharpen,
            OperationDefinitionBlur,
            OperationDefinitionNegateColors,
            OperationDefinitionRevertToOriginal,
            OperationDefinitionOverexpose,
            OperationDefinitionUnderexpose,
            OperationDefinitionSepia1,
            OperationDefinitionSepia2,
            OperationDefinitionSepia3,
            OperationDefinitionSilentMovie,
            OperationDefinitionDepardon,
            OperationDefinitionCenteredBulge1,
            OperationDefinitionCenteredBulge2,
            OperationDefinitionCenteredPinch,
            OperationDefinitionAnalogGreen1,
            OperationDefinitionAnalogGreen2,
            OperationDefinitionAnalogGreen3,
            OperationDefinitionAnalogRed1,
            OperationDefinitionAnalogRed2,
            OperationDefinitionAnalogRed3,
            OperationDefinitionAnalogBlue1,
            OperationDefinitionAnalogBlue2,
            OperationDefinitionAnalogBlue3,
            OperationDefinitionNightVision1,
            OperationDefinitionNightVision2,
            OperationDefinitionNightVision3,
            OperationDefinitionPolaroidNB1,
            OperationDefinitionPolaroidNB2,
            OperationDefinitionPolaroidWB,
            OperationDefinitionHyperSat1,
            OperationDefinitionHyperSat2,
            OperationDefinitionVintageTinted,
            OperationDefinitionTest1,
            OperationDefinitionTest2,
            OperationDefinitionTest3,
            OperationDefinitionTest4,
            OperationDefinitionTest5,
            OperationDefinitionTest6,
            OperationDefinitionAddFrame,
            OperationDefinitionAddTextBubble,
            OperationDefinitionSimpleColorEffects,
            OperationDefinitionThreshold,
            OperationDefinitionBrightnessContrast,
            OperationDefinitionAddRGB,
            OperationDefinitionShiftRGB,
            OperationDefinitionAdvShiftRGB,
            OperationDefinitionAddHSL,
            OperationDefinitionColorize,
            OperationDefinitionPosterize,
            OperationDefinitionMultiplicativeTinted,
            OperationDefinitionSigmasharpen,
            OperationDefinitionBoxblur,
            OperationDefinitionAddPlainColor,
            OperationDefinitionAddNoise,
            OperationDefinitionAddOvaleVignetting,
            OperationDefinitionAddColorGradient,
            OperationDefinitionBulge,
            OperationDefinitionPinch,
            OperationDefinitionFixRedEyes,
            OperationDefinitionColorPop,
            OperationDefinitionAddPenDrawing,
            OperationDefinitionTestCurves,
            OperationDefinitionTestSCurves
         };

        /// <summary>
        /// Created once for each queue instance, at construction.
        /// </summary>
        private BackgroundWorker bgOpWorker = new BackgroundWorker();
        private EngineArgs workerEngine = new EngineArgs();
        private OperationArgs workerArguments = new OperationArgs();

        /// <summary>
        /// Ring of npsbmps bitmap slots for the history. iwbmpc marks the current slot and iwbmpp
        /// the one before it. iwbmpb is the lowest slot undo can reach, and iwbmpu is the furthest
        /// slot redo can reach.
        /// </summary>
        private PSBitmap[] wbmps = new PSBitmap[npsbmps];
 
        public BitmapQueue()
        {
        }
        
        ~BitmapQueue()
        {
        }

        /// <summary>
        /// Steps an index back one slot, and a result below zero wraps to 3, so 0 becomes 3.
        /// </summary>
        private void iwbmp_decrement(ref int i)
        {
            if ((i = i - 1) < 0)
                i = 3;
        }
 
        /// <summary>
        /// Steps an index forward one slot, wrapping to 0 once it reaches npsbmps. The -1 that
        /// ResetBitmapInQueue leaves in iwbmpp becomes 0.
        /// </summary>
        private void iwbmp_increment(ref int i)
        {
            if ((i = i + 1) >= npsbmps)
                i = 0;
        }

        /// <summary>
        /// Reads or replaces the slot at iwbmpc. Setting raises CurrentBitmapChanged but not
        /// QueueChanged, since no index moves.
        /// </summary>
        public PSBitmap CurrentBitmap
        {
            get
            {
                return this.wbmps[this.iwbmpc];
            }

            set
            {
                this.wbmps[this.iwbmpc] = value;
                if (CurrentBitmapChanged != null)
                    CurrentBitmapChanged(this, new RoutedEventArgs());
            }
        }

        public PSBitmap PreviousBitmap
        {
            get
            {
                // When iwbmpc has reached iwbmpb there is no older step, so null is returned
                // instead of indexing with iwbmpp. After a reset iwbmpp is -1 and would be out of
                // range.
                if (this.iwbmpc == this.iwbmpb)
                    return null;
                return this.wbmps[this.iwbmpp];
            }
        }

        public void ResetBitmapInQueue()
        {
            // Current moves to slot 0, and iwbmpp to -1 so that the first StackBitmapInQueue turns
            // it into 0. iwbmpb and iwbmpu equal iwbmpc, so neither undo nor redo is possible.
            // Slot contents are left in place.
            this.iwbmpc = 0;
            this.iwbmpp = -1;
            this.iwbmpb = 0;
            this.iwbmpu = 0;
            this.BitmapLoaded = false;
        }

        /// <summary>
        /// Moves iwbmpc forward for a new step. Traced from a reset, iwbmpc 0, iwbmpp -1 and iwbmpb
        /// 0 become iwbmpc 1, iwbmpp 0 and iwbmpu 1, so iwbmpp ends one slot behind. Only indices
        /// move: the new current slot keeps its old bitmap until CurrentBitmap is assigned.
        /// </summary>
        public void StackBitmapInQueue()
        {
            // When iwbmpp already equals iwbmpc, only the current index advances, which leaves
            // iwbmpp one slot behind it.
            if (this.iwbmpc == this.iwbmpp)
            {
                this.iwbmp_increment(ref this.iwbmpc);
                // Setting iwbmpu to the new current slot discards any redo steps that lay beyond
                // it.
                this.iwbmpu = this.iwbmpc;
            }
            else
            {
                this.iwbmp_increment(ref this.iwbmpc);
                this.iwbmpu = this.iwbmpc;
                this.iwbmp_increment(ref this.iwbmpp);
            }
            // When iwbmpc wraps round onto iwbmpb, iwbmpb moves up one and the oldest step is
            // dropped. This keeps the undo depth below npsbmps.
            if (this.iwbmpb == this.iwbmpc)
                this.iwbmp_increment(ref this.iwbmpb);
            if (this.QueueChanged != null)
                this.QueueChanged(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Undo is possible until iwbmpc reaches iwbmpb.
        /// </summary>
        public Boolean CanUnstackBitmapInQueue()
        {
            if (this.iwbmpc == this.iwbmpb)
                return false;
            return true;
        }

        /// <summary>
        /// Undo steps current and previous back together. QueueChanged fires even when
        /// there is nothing to undo.
        /// </summary>
        public void UnstackBitmapInQueue()
        {
            // Both indices move back together while iwbmpu stays put, so RestackBitmapInQueue can
            // walk forward again as far as iwbmpu.
            if (this.CanUnstackBitmapInQueue())
            {
                this.iwbmp_decrement(ref this.iwbmpc);
                this.iwbmp_decrement(ref this.iwbmpp);
            }
            if (this.QueueChanged != null)
                this.QueueChanged(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Redo is possible until iwbmpc reaches iwbmpu, the slot set by the last
        /// StackBitmapInQueue.
        /// </summary>
        public Boolean CanRestackBitmapInQueue()
        {
            if (this.iwbmpc == this.iwbmpu)
                return false;
            return true;
        }

        /// <summary>
        /// Moves iwbmpc and iwbmpp forward together, the inverse of UnstackBitmapInQueue. As there,
        /// QueueChanged fires even when nothing moved.
        /// </summary>
        public void RestackBitmapInQueue()
        {
            if (this.CanRestackBitmapInQueue())
            {
                this.iwbmp_increment(ref this.iwbmpc);
                this.iwbmp_increment(ref this.iwbmpp);
            }
            if (this.QueueChanged != null)
                this.QueueChanged(this, new RoutedEventArgs());
        }

        /// <summary>
        /// The border is the smaller of width*size and height*size, rounded by Convert.ToInt32
        /// (ties go to the even integer), and is added on all four sides. Example: 800x600 with
        /// size 0.05 gives b = min(40, 30) = 30, so the result is 860x660.
        /// </summary>
        private static IntSize TransformSize_RectangleBorder(PSBitmap srcbmp, Double size)
        {
            int w1 = srcbmp.wbmp.PixelWidth;
            int h1 = srcbmp.wbmp.PixelHeight;
            int b = Convert.ToInt32(System.Math.Min((Convert.ToDouble(w1) * size), (Convert.ToDouble(h1) * size)));
            int bwidth = b;
            int btop = b;
            int w2 = w1 + 2 * b;
            int h2 = h1 + btop + bwidth;
            return new IntSize(w2, h2);
        }
       
        /// <summary>
        /// Fills dstbmp in row-major order through the running index j2, so dstbmp must already
        /// have the size TransformSize_RectangleBorder returns for the same srcbmp and size.
        /// </summary>
        private static void TransformImage_RectangleBorder(PSBitmap dstbmp, PSBitmap srcbmp, Double size, int color)
        {
            int w1 = srcbmp.wbmp.PixelWidth;
            int h1 = srcbmp.wbmp.PixelHeight;
            int b = Convert.ToInt32(System.Math.Min((Convert.ToDouble(w1) * size), (Convert.ToDouble(h1) * size)));
            int bwidth = b;
            int btop = b;
            int w2 = w1 + 2 * b;
            int h2 = h1 + btop + bwidth;
            int x;
            int y;
            int j;
            int j2;

            j2 = 0;
            for (y = 0; y < h2; y++)
            {
            	for (x = 0; x < w2; x++)
            	{
            		// Pixels within b of any edge take the border color. The rest are copied from
            		// the source shifted back by b on both axes, so destination (b, b) reads
            		// source (0, 0).
            		if ((y < btop) || (y >= h2 - bwidth) || (x < b) || (x >= w2 - b))
            		{
                        dstbmp.SetPixelINT(j2, color);
            		}
            		else
            		{
                        j = srcbmp.GetPixelINT(x - b, y - btop);
                        dstbmp.SetPixelINT(j2, j);
            		}
                    j2++;
            	}
            }
        }
  
        /// <summary>
        /// Draws the same border by rendering UI elements into dstbmp.wbmp, which also lets a title
        /// sit in the bottom border. Because it creates Rectangle, TextBlock and Image elements, it
        /// has to run on the UI thread.
        /// </summary>
        private static void TransformImage_RectangleBorderEx(PSBitmap dstbmp, PSBitmap srcbmp, Double size, int color, String title)
        {
            int w1 = srcbmp.wbmp.PixelWidth;
            int h1 = srcbmp.wbmp.PixelHeight;
            int b = Convert.ToInt32(System.Math.Min((Convert.ToDouble(w1) * size), (Convert.ToDouble(h1) * size)));
            int bwidth = b;
            int btop = b;
            // Only the low 24 bits of color are used; alpha is forced to opaque.
            Color combo = Color.FromArgb(0xFF, Convert.ToByte((color >> 16) & 0xFF), Convert.ToByte((color >> 8) & 0xFF), Convert.ToByte(color & 0xFF));
            // Text is white on a border whose RGBtoI value is below 0.5 and black otherwise, so it
            // contrasts with the border.
            Color textcolor = (ColorExtensions.RGBtoI(combo) < 0.5) ? Colors.White : Colors.Black;
            Rectangle background = new Rectangle();
            background.Width = dstbmp.PixelWidth;
            background.Height = dstbmp.PixelHeight;
            background.Fill = new SolidColorBrush(combo);
            background.StrokeThickness = 0;

            TextBlock textblock = new TextBlock();
            textblock.FontWeight = FontWeights.SemiBold;
            // Font size is half the border thickness by integer division, e.g. 15 for a 30 pixel
            // border.
            textblock.FontSize = btop / 2;
            textblock.Foreground = new SolidColorBrush(textcolor);
            textblock.Text = title;

            Image image = new Image();
            image.Source = srcbmp.wbmp;

            // Render order sets the stacking. The background fills the whole bitmap, then the
            // source image goes on top at (b, b), then the title, centred horizontally and on the
            // middle of the bottom border. Invalidate then makes the rendered elements show up in
            // the bitmap.
            dstbmp.wbmp.Render(background, null);
            dstbmp.wbmp.Render(image, new System.Windows.Media.TranslateTransform() { X = bwidth, Y = btop });
            dstbmp.wbmp.Render(textblock, new System.Windows.Media.TranslateTransform() { X = (dstbmp.PixelWidth - textblock.ActualWidth) / 2, Y = dstbmp.PixelHeight - (bwidth / 2) - textblock.ActualHeight / 2 });
            dstbmp.wbmp.Invalidate();
        }

        /// <summary>
        /// Both vignetting sliders run from 0 to 100 and are read as percentages by
        /// OPIAddOvaleVignetting. Size starts at 50 and the second value at 100.
        /// </summary>
        private static void OPDSlider1Def_AddOvaleVignetting(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersVignetteSizeTitle; ;
            slider1.Range = new HSliderRange(0, 100);
            slider1.InitValue = new HSliderItem(50);
        }

        private static void OPDSlider2Def_AddOvaleVignetting(ref HSlider slider2, Object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersVignetteQTitle;
            slider2.Range = new HSliderRange(0, 100);
            slider2.InitValue = new HSliderItem(100);
        }

        private static void OPDSlider3Def_AddOvaleVignetting(ref HSlider slider3, Object slider1value, Object slider2value, BitmapQueue bq)
        {
            // The Uid stamp makes this setup run only when something else last configured the
            // slider, so later calls keep the chosen color instead of resetting it to black.
            if (slider3.Uid != 304)
            {
                slider3.Uid = 304;
                slider3.Type = HSliderType.Color;
                slider3.Title = AppResources.SlidersColorTitle;
                slider3.TextChange = AppResources.SlidersColorTextChange;
                slider3.InitValue = new HSliderItem(Colors.Black);
            }
        }

        /// <summary>
        /// Vignetting keeps the source size.
        /// </summary>
        private static IntSize OPSAddOvaleVignetting(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static Boolean OPIAddOvaleVignetting(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Slider values arrive boxed. The two doubles are turned from percentages into
            // fractions (60 becomes 0.6), and the third is unboxed as a Color; any other boxed
            // type throws InvalidCastException.
            Double size = (double)args.slider1 / 100.0;
            Double q = (double)args.slider2 / 100.0;
            Color color = (Color)args.slider3;

            dstbmp.PSOIOvaleVignetteEx(srcbmp, engine.uithread, size, q, color);
            return true;
        }
 
        private static IntSize OPSAutoLevel(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static Boolean OPIAutoLevel(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // A single pass that reads no slider values.
            dstbmp.PSOIAutoLevel(srcbmp);
            return true;
        }

        private static IntSize OPSAnalogBlue1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        
        /// <summary>
        /// Steps 1 to 7 each apply one effect from srcbmp to dstbmp and return false. Step 8
        /// applies a vignette and returns true.
        /// </summary>
        private static Boolean OPIAnalogBlue1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
        	int step = engine.step;
			if (step == 1)
            {
                dstbmp.PSOIAutoLevel(srcbmp);
            	return false;
            }
			else if (step == 2)
			{
                // Values are written over 255 so they read on the 0 to 255 channel scale while
                // being passed as fractions.
                dstbmp.PSOIAdvShiftRGB(srcbmp, 1, 35.0/255.0, 210.0/255.0, 0.0/255.0, 195.0/255.0);
                return false;
			}
			else if (step == 3)
			{
                dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 30.0/255.0, 220.0/255.0, 0.0/255.0, 200.0/255.0);
                return false;
			}
			else if (step == 4)
			{
                dstbmp.PSOIAdvShiftRGB(srcbmp, 3, 0.0/255.0, 225.0/255.0, 40.0/255.0, 255.0/255.0);
                return false;
			}
			else if (step == 5)
			{
                // Reuses the box blur operation by building its OperationArgs directly, with 2.5
                // as the single value.
                OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.5));
                return false;
			}
			else if (step == 6)
			{
                dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                return false;
			}
			else if (step == 7)
			{
                dstbmp.PSOIAddPlainColor(srcbmp, System.Windows.Media.Color.FromArgb(0xFF, 0x00, 0x00, 0xFF), 0.25);
                
                return false;
			}
			else if (step == 8)
			{
                // Passes the values the vignetting sliders would give: 60 and 90 percent and
                // black.
                OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(60.0, 90.0, Colors.Black));
                return true;
			}
			else
			{
				// Unlisted steps, including 0, copy the source unchanged, calling OPIIdentity with
				// null engine and args.
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
        }

        private static IntSize OPSNoisyEdgeBorder(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Uses a ratio of 0.05, so an 800x600 image gets a 30 pixel edge band.
        /// </summary>
        private static Boolean OPIStdNoisyEdgeBorder(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            OPINoisyEdgeBorder(dstbmp, srcbmp, 0.05);
            return true;
        }

        /// <summary>
        /// Keeps the image size and darkens a band b = round(min(w, h) * ratio) wide along every
        /// edge, adding noise that grows towards the edge. dstbmp is written through a linear index
        /// over w1*h1 pixels, so it must be the same size as srcbmp.
        /// </summary>
        private static void OPINoisyEdgeBorder(PSBitmap dstbmp, PSBitmap srcbmp, double ratio)
        {
            int w1 = srcbmp.wbmp.PixelWidth;
            int h1 = srcbmp.wbmp.PixelHeight;
            int b = Convert.ToInt32(System.Math.Min((Convert.ToDouble(w1) * ratio), (Convert.ToDouble(h1) * ratio)));
            int bwidth = b;
            int btop = b;
            int w2 = w1;
            int h2 = h1;
            int noise;
            int x;
            int y;
            int j;
            int a, r, g, b2;
            Double d;       /* distance from closest border */
            ColorHSL hsl;   /* color from source */
            Color rgb;      /* color from destination */
            int j2;

        	// Noise is initialised once before the loop, not per pixel.
        	MathExtensions.InitNoise();
            j2 = 0;
            for (y = 0; y < h2; y++)
            {
            	for (x = 0; x < w2; x++)
            	{
            		// When b rounds to 0, as for a 9x9 image at ratio 0.05, no pixel meets this
            		// test, so the division by bwidth below never runs.
            		if ((y < btop) || (y >= h2 - bwidth) || (x < b) || (x >= w2 - b))
            		{
                        // d is the distance to the nearest edge, taken as y, h2 - y, x or w2 - x.
                        // It is then divided by bwidth, so it runs from 0 at the outer edge
                        // towards 1 at the inner side of the band.
                        d = System.Math.Sqrt(System.Math.Min(System.Math.Pow(y, 2), System.Math.Min(System.Math.Pow(h2 - y, 2), System.Math.Min(System.Math.Pow(x, 2), System.Math.Pow(w2 - x, 2)))));
                        d /= Convert.ToDouble(bwidth);
                        hsl = srcbmp.GetPixelHSL(x, y);
                        // Lightness is scaled by d cubed, so it falls steeply: halfway across the
                        // band d = 0.5 and lightness drops to 0.125 of its value.
                        hsl.L *= d * d * d;
                        rgb = ColorExtensions.HSLtoRGB(hsl);
                        a = rgb.A;
                        r = rgb.R;
                        g = rgb.G;
                        b2 = rgb.B;
                        // The value passed to GetNoiseINT shrinks from 51 at the outer edge
                        // towards 0 inside, e.g. round(25.6) = 26 at d = 0.5. The same noise goes
                        // into red, green and blue, so it changes brightness without adding tint.
                        noise = MathExtensions.GetNoiseINT(MathExtensions.NoiseType.Uniform, Convert.ToInt32(51.2 * (1.0 - d)));
                        r += noise;
                        g += noise;
                        b2 += noise;
                        dstbmp.SetPixelARGB(j2, a, r, g, b2);
            		}
            		else
            		{
                        j = srcbmp.GetPixelINT(x, y);
                        dstbmp.SetPixelINT(j2, j);
            		}
                    j2++;
            	}
            }
        }

        /// <summary>
        /// Both sliders run from -100 to 100 and start at 0.
        /// </summary>
        private static void OPDSlider1Def_BrightnessContrast(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersBrightnessTitle;
            slider1.Range = new HSliderRange(-100, 100);
            slider1.InitValue = new HSliderItem(0);
        }

        private static void OPDSlider2Def_BrightnessContrast(ref HSlider slider2, Object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersContrastTitle;
            slider2.Range = new HSliderRange(-100, 100);
            slider2.InitValue = new HSliderItem(0);
        }

        private static IntSize OPSBrightnessContrast(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static Boolean OPIBrightnessContrast(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            Double b = (Double)args.slider1;
            Double c = (Double)args.slider2;

            // Contrast is passed first, divided by 220, and brightness second, divided by 200.
            // Full-scale sliders give about ±0.455 and ±0.5, and both are 0 at the sliders' start
            // values.
            dstbmp.PSOILinearBrightnessContrast(srcbmp, (c/220.0), (b/200.0));
            return true;
        }

        /// <summary>
        /// The level slider runs 0 to 128 and reaches PSOIPosterizeUniform unscaled.
        /// </summary>
        private static void OPDSlider1Def_Posterize(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersPosterizeLevelTitle; ;
            slider1.Range = new HSliderRange(0, 128);
            slider1.InitValue = new HSliderItem(50);
        }

        private static IntSize OPSPosterize(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
 
        private static Boolean OPIPosterize(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            Double level = (Double)args.slider1;

            dstbmp.PSOIPosterizeUniform(srcbmp, level);
            return true;
        }

        /// <summary>
        /// Hue runs 0 to 360 starting at 180, and saturation runs 0 to 100 starting at 70.
        /// </summary>
        private static void OPDSlider1Def_Colorize(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Hue;
            slider1.Title = AppResources.SlidersColorizeHueTitle;
            slider1.Range = new HSliderRange(0, 360);
            slider1.InitValue = new HSliderItem(180);
        }

        private static void OPDSlider2Def_Colorize(ref HSlider slider2, Object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersColorizeSaturationTitle;
            slider2.Range = new HSliderRange(0, 100);
            slider2.InitValue = new HSliderItem(70);
        }

        private static IntSize OPSColorize(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static Boolean OPIColorize(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            Double h = (Double)args.slider1;
            Double s = (Double)args.slider2;

            // A hue of 360 equals 0, so the slider's top end is folded back to 0. Saturation is
            // turned from a percentage into a fraction, e.g. 70 becomes 0.7.
            if (h >= 360.0)
                h -= 360.0;

            s /= 100.0;      
            dstbmp.PSOIColorize(srcbmp, h, s);
            return true;
        }

        private static IntSize OPSOverexpose(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Step 1 applies one PSOIAdvShiftRGB pass and any other step copies the source; both
        /// branches return true.
        /// </summary>
        private static Boolean OPIOverexpose(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
        	int step = engine.step;
			if (step == 1)
			{
                dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 0.0/255.0, 150.0/255.0, 0.0/255.0, 255.0/255.0);
                return true;
			}
			else
			{
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
        }

 
        private static IntSize OPSAnalogGreen3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        
        /// <summary>
        /// Steps 1 to 5 return false, and step 6, a black vignette at 85 and 90 percent, returns
        /// true. Unlisted steps copy the source and return true.
        /// </summary>
        private static Boolean OPIAnalogGreen3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int step = engine.step;
			if (step == 1)
			{
                dstbmp.PSOIAddRGB(srcbmp, -0.06, 0.0, 0.0);
                return false;
			}
			else if (step == 2)
			{
                dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 0.0/255.0, 200.0/255.0, 0.0/255.0, 255.0/255.0);
                return false;
			}
			else if (step == 3)
			{
                dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 40.0/255.0, 220.0/255.0, 0.0/255.0, 245.0/255.0);
                return false;
			}
			else if (step == 4)
			{
                OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.0));
                return false;
			}
			else if (step == 5)
			{
                dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                return false;
			}
			else if (step == 6)
			{
                OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(85.0, 90.0, Colors.Black));
                return true;
			}
			else
			{
				OPIIdentity(dstbmp, srcbmp, null, null);
				return true;
			}
        }
 
        private static void OPDSlider1Def_AddPenDrawing(ref HSlider slider1, BitmapQueue bq)
        {
            // The action slider is stamped Uid 110 and starts on the first entry of
            // SlidersRangeAddPenDrawingAction. Its value decides whether the other two sliders are
            // used.
            slider1.Uid = 110;
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersDirectDrawingActionTitle;
            slider1.Range = new HSliderRange(SlidersRangeAddPenDrawingAction);
            slider1.InitValue = new HSliderItem(SlidersRangeAddPenDrawingAction[0]);
        }

        private static void OPDSlider2Def_AddPenDrawing(ref HSlider slider2, Object slider1value, BitmapQueue bq)
        {
            // slider1value must be a boxed Int32, and only action 1 enables this slider.
            int level = (Int32)slider1value;

            if (level == 1)
            {
                slider2.Type = HSliderType.Double;
                // Type is set on every call, but title, range and start value only while the Uid
                // is not yet 212. Switching the action away and back therefore re-enables the
                // slider without resetting the density.
                if (slider2.Uid != 212)
                {
                    slider2.Uid = 212;
                    slider2.Title = AppResources.SlidersPlainColorDensityTitle;
                    slider2.Range = new HSliderRange(0, 100);
                    slider2.InitValue = new HSliderItem(50);
                }
            }
            else
            {
                slider2.Type = HSliderType.Disabled;

            }
        }

        private static void OPDSlider3Def_AddPenDrawing(ref HSlider slider3, Object slider1value, Object slider2value, BitmapQueue bq)
        {
            int level = (Int32)slider1value;

            if (level == 1)
            {
                slider3.Type = HSliderType.Color;
                // Same Uid pattern with stamp 310: the white start color is set once and kept
                // across action changes.
                if (slider3.Uid != 310)
                {
                    slider3.Uid = 310;
                    slider3.Title = AppResources.SlidersColorTitle;
                    slider3.TextChange = AppResources.SlidersColorTextChange;
                    slider3.InitValue = new HSliderItem(Colors.White);
                }
            }
            else
            {
                slider3.Type = HSliderType.Disabled;
            }
        }

        /// <summary>
        /// Pen drawing keeps the source size.
        /// </summary>
        private static IntSize OPSAddPenDrawing(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
    }
}
