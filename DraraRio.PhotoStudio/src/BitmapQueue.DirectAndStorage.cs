/*
 * Image operations, slider setup and storage helpers for the bitmap queue. Most operations come in
 * pairs: an OPS function reports the destination size from the source, and an OPI function fills a
 * destination bitmap of that size. Preset OPI functions run as numbered steps selected by
 * engine.step; every step returns false except the last, which returns true. OPDSlider functions
 * configure the HSlider controls whose values reach the OPI functions as args.slider1 to slider3.
 * Direct mode keeps its own state in operationMode, directOperation, slidersOperation and the two
 * preview bitmaps, and the current image is saved to and loaded from "current.jpg" in isolated
 * storage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        /// <summary>
        /// Darkens a frame around the image whose thickness is ratio times the shorter side,
        /// rounded by Convert.ToInt32 (half to even). Inside the frame, lightness is scaled by (d /
        /// border)^3, where d is the distance to the nearest edge. Example: with a 1000x800 image
        /// and ratio 0.05, border = 40, so a pixel 20 px from the left edge keeps (20/40)^3 = 0.125
        /// of its lightness. Pixels outside the frame are copied unchanged. dstbmp is written by
        /// linear index, so it needs room for width*height pixels.
        /// </summary>
        private static void OPISoftEdgeBorder(PSBitmap dstbmp, PSBitmap srcbmp, double ratio)
        {
            int width = srcbmp.wbmp.PixelWidth;
            int height = srcbmp.wbmp.PixelHeight;
            int borderX = Convert.ToInt32(System.Math.Min(Convert.ToDouble(width) * ratio, Convert.ToDouble(height) * ratio));
            int borderY = borderX;
            int pixel;
            ColorHSL hsl;
            double factor;
            int index = 0;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++, index++)
                {
                    // When border rounds to 0, none of these tests can be true, so every pixel
                    // takes the copy branch and the division below never sees zero.
                    if (y < borderY || y >= height - borderY || x < borderX || x >= width - borderX)
                    {
                        // d is the smallest of y, height - y, x and width - x, taken as the square
                        // root of the smallest square. On the top and left rows d is 0, giving
                        // full black lightness.
                        factor = System.Math.Sqrt(System.Math.Min(System.Math.Pow(y, 2d), System.Math.Min(System.Math.Pow(height - y, 2d), System.Math.Min(System.Math.Pow(x, 2d), System.Math.Pow(width - x, 2d)))));
                        factor /= Convert.ToDouble(borderY);
                        factor = factor * factor * factor;
                        hsl = srcbmp.GetPixelHSL(x, y);
                        hsl.L *= factor;
                        dstbmp.SetPixelHSL(index, hsl);
                    }
                    else
                    {
                        pixel = srcbmp.GetPixelINT(x, y);
                        dstbmp.SetPixelINT(index, pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan of Operations that returns the first definition whose type matches, or null
        /// when none does; callers must handle null.
        /// </summary>
        public OperationDefinition GetOperationDefinition(OperationType operationtype)
        {
            OperationDefinition result = null;
            foreach (OperationDefinition operation in Operations)
            {
                if (operation.type == operationtype)
                {
                    result = operation;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same size as the source, because the paired OPI only clears or copies.
        /// </summary>
        private static IntSize OPSTest6(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Step 1 runs PSOINull and reports that more steps follow (false). Any other step copies
        /// the source and ends the chain.
        /// </summary>
        private static bool OPITest6(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSHyperSat2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// One-step preset: step 1 applies PSOIMatrixAddHSL with (0, 0.8, 0.4) and finishes at once
        /// by returning true. Any other step copies the source.
        /// </summary>
        private static bool OPIHyperSat2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOIMatrixAddHSL(srcbmp, 0d, 0.8, 0.4);
                return true;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSAnalogRed2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Eight-step preset. Each case applies one filter to the output of the previous step, and
        /// only step 8 returns true. Level arguments are fractions of 255: for example, 30/255 ≈
        /// 0.118 and 225/255 ≈ 0.882. Channels 2 and 3 are the indices that the AdvShiftRGB slider
        /// setup below pairs with the green and blue histograms.
        /// </summary>
        private static bool OPIAnalogRed2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    dstbmp.PSOIAutoLevel(srcbmp);
                    return false;
                case 2:
                    dstbmp.PSOIMatrixAddHSL(srcbmp, 0d, -0.1, 0d);
                    return false;
                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 30d / 255d, 225d / 255d, 0d, 205d / 255d);
                    return false;
                case 4:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 3, 30d / 255d, 230d / 255d, 0d, 220d / 255d);
                    return false;
                case 5:
                    // The box blur and the vignette reuse the slider-driven OPI functions, each
                    // given a fresh OperationArgs filled with fixed values.
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.5, null, null));
                    return false;
                case 6:
                    dstbmp.PSOIAddNoise(srcbmp, 0.15, false);
                    return false;
                case 7:
                    dstbmp.PSOIAddPlainColor(srcbmp, Color.FromArgb(255, 255, 0, 0), 0.15);
                    return false;
                case 8:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(90d, 96d, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        /// <summary>
        /// Returns the queue to its idle state. The preview bitmaps are dropped, and
        /// StartDirectOperation can be called again.
        /// </summary>
        public void ResetDirectOperation()
        {
            operationMode = OperationMode.None;
            directOperation = null;
            slidersOperation = null;
            previewBitmap0 = null;
            previewBitmap1 = null;
        }

        /// <summary>
        /// Accepted only when an operation is given and no other mode is active; otherwise it
        /// returns false and changes nothing. The same definition is stored as both the direct and
        /// the slider operation.
        /// </summary>
        public bool StartDirectOperation(OperationDefinition operation)
        {
            if (operation == null || operationMode != OperationMode.None)
            {
                return false;
            }
            directOperation = operation;
            slidersOperation = operation;
            operationMode = OperationMode.Direct;
            return true;
        }

        /// <summary>
        /// Renders the operation from CurrentBitmap into previewBitmap1 on each slider change. It
        /// needs StartDirectOperation to have set directOperation, and previewBitmap1 to be
        /// allocated. After ResetDirectOperation, directOperation is null and the call throws.
        /// </summary>
        public void DirectOperation_ValueChanged(object sender, EngineArgs engine, OperationArgs values)
        {
            directOperation.transformImage(previewBitmap1, CurrentBitmap, engine, values);
        }

        /// <summary>
        /// Resets the queue before loading. A failed load therefore leaves an empty queue with
        /// BitmapLoaded set to false, while a successful one leaves CurrentBitmap set and
        /// BitmapLoaded set to true.
        /// </summary>
        private bool LoadCurrentFromIsolatedStorage()
        {
            ResetBitmapInQueue();
            bool loaded = LoadBitmapFromIsolatedStorageSync("current.jpg");
            if (loaded)
            {
                BitmapLoaded = true;
            }
            else
            {
                BitmapLoaded = false;
            }
            return loaded;
        }

        /// <summary>
        /// Decodes a JPEG from the application's isolated store into CurrentBitmap. FileMode.Open
        /// throws when the file is missing, and that exception, like a decode error, is swallowed
        /// and returned as false. CurrentBitmap is replaced only after SetSource has succeeded. The
        /// using declarations dispose the stream and the store on every return path.
        /// </summary>
        private bool LoadBitmapFromIsolatedStorageSync(string name)
        {
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store == null)
            {
                return false;
            }
            try
            {
                using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.Open, store);
                if (stream == null)
                {
                    return false;
                }
                BitmapImage image = new BitmapImage();
                image.SetSource(stream);
                CurrentBitmap = new PSBitmap(image);
                stream.Close();
                stream.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so a null CurrentBitmap returns false without touching
        /// storage. Quality 98 is passed to SaveJpeg.
        /// </summary>
        private bool SaveCurrentToIsolatedStorage()
        {
            return CurrentBitmap != null && SaveBitmapToIsolatedStorageSync(CurrentBitmap, "current.jpg", 98);
        }

        /// <summary>
        /// FileMode.Create creates the file or truncates an existing one before the JPEG is
        /// written. The third SaveJpeg argument is the orientation, left at 0. Any exception is
        /// reported as false.
        /// </summary>
        private bool SaveBitmapToIsolatedStorageSync(PSBitmap psbmp, string name, int quality)
        {
            using IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (store == null)
            {
                return false;
            }
            try
            {
                using IsolatedStorageFileStream stream = new IsolatedStorageFileStream(name, FileMode.Create, store);
                if (stream == null)
                {
                    return false;
                }
                psbmp.wbmp.SaveJpeg(stream, psbmp.PixelWidth, psbmp.PixelHeight, 0, quality);
                stream.Close();
                stream.Dispose();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Discrete list of symmetry choices that starts on its first entry. OPSSymetries and
        /// OPISymetries read the chosen value as an int.
        /// </summary>
        private static void OPDSlider1Def_Symetries(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.MenuSymetries;
            slider1.Range = new HSliderRange(SlidersRangeSymetriesType);
            slider1.InitValue = new HSliderItem(SlidersRangeSymetriesType[0]);
        }

        /// <summary>
        /// Maps slider values 2 to 6 to horizontal mirror, vertical mirror, 180°, +90° and −90°.
        /// Any other value, including 1, keeps the identity size. The ±90° cases swap width and
        /// height, so this mapping must stay identical to the one in OPISymetries, or the
        /// destination will be sized wrongly. args.slider1 must hold a boxed int for the cast to
        /// succeed.
        /// </summary>
        private static IntSize OPSSymetries(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int symetry = (int)args.slider1;
            if (symetry == 2)
            {
                return OPSHorizontalMirror(srcbmp, engine, args);
            }
            if (symetry == 3)
            {
                return OPSVerticalMirror(srcbmp, engine, args);
            }
            if (symetry == 4)
            {
                return OPSRotation180(srcbmp, engine, args);
            }
            if (symetry == 5)
            {
                return OPSRotationPlus90(srcbmp, engine, args);
            }
            if (symetry == 6)
            {
                return OPSRotationMinus90(srcbmp, engine, args);
            }
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Same value-to-transform mapping as OPSSymetries, so the pixels match the size it
        /// reported.
        /// </summary>
        private static bool OPISymetries(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int symetry = (int)args.slider1;
            if (symetry == 2)
            {
                return OPIHorizontalMirror(dstbmp, srcbmp, engine, args);
            }
            if (symetry == 3)
            {
                return OPIVerticalMirror(dstbmp, srcbmp, engine, args);
            }
            if (symetry == 4)
            {
                return OPIRotation180(dstbmp, srcbmp, engine, args);
            }
            if (symetry == 5)
            {
                return OPIRotationPlus90(dstbmp, srcbmp, engine, args);
            }
            if (symetry == 6)
            {
                return OPIRotationMinus90(dstbmp, srcbmp, engine, args);
            }
            return OPIIdentity(dstbmp, srcbmp, engine, args);
        }

        /// <summary>
        /// Discrete channel choice. Its value minus one becomes the channel index used by the level
        /// sliders and OPIAdvShiftRGB.
        /// </summary>
        private static void OPDSlider1Def_AdvShiftRGB(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersColorTitle;
            slider1.Range = new HSliderRange(SlidersRangeColorType);
            slider1.InitValue = new HSliderItem(SlidersRangeColorType[0]);
        }

        /// <summary>
        /// Input-level range slider bound to the chosen channel. Its Uid is 290 plus the channel,
        /// so the slider is rebuilt only when the channel changes, and a range the user has moved
        /// survives other refreshes. Example: slider1 value 2 gives channel 1, Uid 291 and the red
        /// histogram. Channel 0, or any index other than 1 to 3, shows the combined RGB histogram.
        /// </summary>
        private static void OPDSlider2Def_AdvShiftRGB(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            int channel = (int)slider1value - 1;
            if (slider2.Uid != 290 + channel)
            {
                slider2.Uid = 290 + channel;
                slider2.Type = HSliderType.Histo2;
                slider2.Title = AppResources.SlidersHistoInputLevelTitle;
                slider2.Range = new HSliderRange(0d, 255d);
                slider2.InitValue = new HSliderItem(new Bidouble(0d, 255d));
                if (channel == 1)
                {
                    slider2.SetHisto2Histo(bq.CurrentBitmap.HistoSHR);
                    return;
                }
                if (channel == 2)
                {
                    slider2.SetHisto2Histo(bq.CurrentBitmap.HistoSHG);
                    return;
                }
                if (channel == 3)
                {
                    slider2.SetHisto2Histo(bq.CurrentBitmap.HistoSHB);
                    return;
                }
                slider2.SetHisto2Histo(bq.CurrentBitmap.HistoSHRGB);
            }
        }

        /// <summary>
        /// Output-level counterpart of the input slider above, keyed by 390 plus the channel, with
        /// the same histogram choice per channel.
        /// </summary>
        private static void OPDSlider3Def_AdvShiftRGB(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            int channel = (int)slider1value - 1;
            if (slider3.Uid != 390 + channel)
            {
                slider3.Uid = 390 + channel;
                slider3.Type = HSliderType.Histo2;
                slider3.Title = AppResources.SlidersHistoOutputLevelTitle;
                slider3.Range = new HSliderRange(0d, 255d);
                slider3.InitValue = new HSliderItem(new Bidouble(0d, 255d));
                if (channel == 1)
                {
                    slider3.SetHisto2Histo(bq.CurrentBitmap.HistoSHR);
                    return;
                }
                if (channel == 2)
                {
                    slider3.SetHisto2Histo(bq.CurrentBitmap.HistoSHG);
                    return;
                }
                if (channel == 3)
                {
                    slider3.SetHisto2Histo(bq.CurrentBitmap.HistoSHB);
                    return;
                }
                slider3.SetHisto2Histo(bq.CurrentBitmap.HistoSHRGB);
            }
        }

        private static IntSize OPSAdvShiftRGB(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Converts the 0–255 input and output ranges from the two Histo2 sliders into 0–1
        /// fractions for PSOIAdvShiftRGB. Example: an input of (30, 225) becomes (0.118, 0.882).
        /// slider2 and slider3 must hold Bidouble values, or the casts throw.
        /// </summary>
        private static bool OPIAdvShiftRGB(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int channel = (int)args.slider1 - 1;
            Bidouble inputLevel = (Bidouble)args.slider2;
            Bidouble outputLevel = (Bidouble)args.slider3;
            dstbmp.PSOIAdvShiftRGB(srcbmp, channel, inputLevel.value1 / 255d, inputLevel.value2 / 255d, outputLevel.value1 / 255d, outputLevel.value2 / 255d);
            return true;
        }

        private static IntSize OPSTest5(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Same step-1 null pass then copy as the other Test presets.
        /// </summary>
        private static bool OPITest5(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSNightVision3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Three-step preset: noise at 15, colorize with arguments 209 and 50, then a black oval
        /// vignette with arguments 40 and 100. Only step 3 returns true.
        /// </summary>
        private static bool OPINightVision3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    OPIAddNoise(dstbmp, srcbmp, engine, new OperationArgs(15d, false));
                    return false;
                case 2:
                    OPIColorize(dstbmp, srcbmp, engine, new OperationArgs(209d, 50d));
                    return false;
                case 3:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(40d, 100d, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        private static IntSize OPSHyperSat1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// One-step preset that applies PSOIMatrixAddHSL with (0, 1, 0) and finishes immediately.
        /// </summary>
        private static bool OPIHyperSat1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOIMatrixAddHSL(srcbmp, 0d, 1d, 0d);
                return true;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSAnalogRed1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Nine-step variant of OPIAnalogRed2. It adds a step 6 that shifts channel 0 from input
        /// 35–230 to the full output range. Its noise is 0.05 with the flag set (AnalogRed2 uses
        /// 0.15 without it), and its vignette arguments are 60 and 90 (AnalogRed2 uses 90 and 96).
        /// </summary>
        private static bool OPIAnalogRed1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    dstbmp.PSOIAutoLevel(srcbmp);
                    return false;
                case 2:
                    dstbmp.PSOIMatrixAddHSL(srcbmp, 0d, -0.1, 0d);
                    return false;
                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 30d / 255d, 225d / 255d, 0d, 205d / 255d);
                    return false;
                case 4:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 3, 30d / 255d, 230d / 255d, 0d, 220d / 255d);
                    return false;
                case 5:
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.5, null, null));
                    return false;
                case 6:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 35d / 255d, 230d / 255d, 0d, 1d);
                    return false;
                case 7:
                    dstbmp.PSOIAddNoise(srcbmp, 0.05, true);
                    return false;
                case 8:
                    dstbmp.PSOIAddPlainColor(srcbmp, Color.FromArgb(255, 255, 0, 0), 0.15);
                    return false;
                case 9:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(60d, 90d, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        /// <summary>
        /// Fixed Uid 110 and a discrete list of actions, starting on the first.
        /// OPDSlider2Def_ColorPop reads the action as an int.
        /// </summary>
        private static void OPDSlider1Def_ColorPop(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Uid = 110;
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersDirectDrawingActionTitle;
            slider1.Range = new HSliderRange(SlidersRangeColorPopAction);
            slider1.InitValue = new HSliderItem(SlidersRangeColorPopAction[0]);
        }

        /// <summary>
        /// The color choice is offered only for action 1; every other action disables slider2. The
        /// type is set on each call, but the title, range and initial value are set only when the
        /// Uid first becomes 210, so the user's color pick survives switching actions.
        /// </summary>
        private static void OPDSlider2Def_ColorPop(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            int action = (int)slider1value;
            if (action == 1)
            {
                slider2.Type = HSliderType.Discrete;
                if (slider2.Uid != 210)
                {
                    slider2.Uid = 210;
                    slider2.Title = AppResources.SlidersColorPopColorTitle;
                    slider2.Range = new HSliderRange(SlidersRangeColorPopColor);
                    slider2.InitValue = new HSliderItem(SlidersRangeColorPopColor[0]);
                }
            }
            else
            {
                slider2.Type = HSliderType.Disabled;
            }
        }

        private static IntSize OPSColorPop(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Applies the effect in a circle around the touch point. The radius is 48 divided by the
        /// zoom, so it stays the same size on screen: at zoom 2 it is 24 image pixels. engine.zoom
        /// must be positive, because Convert.ToInt32 throws on the infinity that a zero zoom
        /// produces. args.slider2 must hold a boxed bool.
        /// </summary>
        private static bool OPIColorPop(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            bool color = (bool)args.slider2;
            int x = Convert.ToInt32(args.x);
            int y = Convert.ToInt32(args.y);
            int radius = Convert.ToInt32(48d / engine.zoom);
            // A negative coordinate means no point has been given, so the source is copied
            // unchanged.
            if (x < 0 || y < 0)
            {
                dstbmp.PSOIIdentity(srcbmp);
            }
            else
            {
                dstbmp.PSOIColorPop(srcbmp, color, x, y, radius);
            }
            return true;
        }

        /// <summary>
        /// Copies the selection rectangle, given in source coordinates, into dstbmp row by row.
        /// dstbmp's pixel count must equal the rounded width times the rounded height. Left and
        /// Width are rounded separately, so right = round(Left) + round(Width). Parts of the
        /// rectangle outside the source are filled with opaque black. Example: with Left = −10 and
        /// Width = 100, the first 10 columns of each row come out black.
        /// </summary>
        public static void OPICrop(PSBitmap dstbmp, PSBitmap srcbmp, Rect sel)
        {
            int width = srcbmp.wbmp.PixelWidth;
            int height = srcbmp.wbmp.PixelHeight;
            int[] srcPixels = srcbmp.wbmp.Pixels;
            int[] dstPixels = dstbmp.wbmp.Pixels;
            int black = ColorExtensions.ARGBtoINT(255, 0, 0, 0);
            int left = Convert.ToInt32(sel.Left);
            int right = Convert.ToInt32(sel.Left) + Convert.ToInt32(sel.Width);
            int top = Convert.ToInt32(sel.Top);
            int bottom = Convert.ToInt32(sel.Top) + Convert.ToInt32(sel.Height);
            int index = 0;
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++, index++)
                {
                    if (x < 0 || x >= width || y < 0 || y >= height)
                    {
                        dstPixels[index] = black;
                    }
                    else
                    {
                        dstPixels[index] = srcPixels[y * width + x];
                    }
                }
            }
        }

        private static IntSize OPSTest4(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Same step-1 null pass then copy as the other Test presets.
        /// </summary>
        private static bool OPITest4(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSUnderexpose(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// One-step preset that calls PSOIAdvShiftRGB on channel 0 with the input low level raised
        /// to 50/255, while the output range stays 0–1.
        /// </summary>
        private static bool OPIUnderexpose(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 50d / 255d, 1d, 0d, 1d);
                return true;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        private static IntSize OPSNightVision2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Three-step preset with the same structure as NightVision3, differing only in the
        /// colorize arguments (297 and 45).
        /// </summary>
        private static bool OPINightVision2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    OPIAddNoise(dstbmp, srcbmp, engine, new OperationArgs(15d, false));
                    return false;
                case 2:
                    OPIColorize(dstbmp, srcbmp, engine, new OperationArgs(297d, 45d));
                    return false;
                case 3:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(40d, 100d, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        /// <summary>
        /// A quarter turn swaps the sides: a 640x480 source needs a 480x640 destination.
        /// </summary>
        private static IntSize OPSRotationMinus90(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return new IntSize(srcbmp.wbmp.PixelHeight, srcbmp.wbmp.PixelWidth);
        }

        private static bool OPIRotationMinus90(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIRotationMinus90(srcbmp);
            return true;
        }

        private static IntSize OPSRevertToOriginal(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return new IntSize(srcbmp.wbmp.PixelWidth, srcbmp.wbmp.PixelHeight);
        }

        /// <summary>
        /// Copies every pixel of whatever bitmap is passed as srcbmp, writing dstbmp by linear
        /// index in row-major order. The size comes from OPSRevertToOriginal and is the same as the
        /// source.
        /// </summary>
        private static bool OPIRevertToOriginal(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int index = 0;
            for (int y = 0; y < srcbmp.wbmp.PixelHeight; y++)
            {
                for (int x = 0; x < srcbmp.wbmp.PixelWidth; x++, index++)
                {
                    dstbmp.SetPixelINT(index, srcbmp.GetPixelINT(x, y));
                }
            }
            return true;
        }

        private static IntSize OPSNightVision1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Three-step preset with the same structure as NightVision3, differing only in the
        /// colorize arguments (110 and 60).
        /// </summary>
        private static bool OPINightVision1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    OPIAddNoise(dstbmp, srcbmp, engine, new OperationArgs(15d, false));
                    return false;
                case 2:
                    OPIColorize(dstbmp, srcbmp, engine, new OperationArgs(110d, 60d));
                    return false;
                case 3:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(40d, 100d, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        private static IntSize OPSTest3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Same step-1 null pass then copy as the other Test presets.
        /// </summary>
        private static bool OPITest3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        /// <summary>
        /// Both branches return the identity size, so the bulge never changes the dimensions.
        /// </summary>
        private static IntSize OPSCenteredBulge2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                return OPSIdentity(srcbmp, engine, args);
            }
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// The caller's args are replaced by fixed values (30, 40), so slider values are ignored.
        /// The source bitmap is attached as args.bmp before the call to OPIBulge.
        /// </summary>
        private static bool OPICenteredBulge2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            if (engine.step == 1)
            {
                args = new OperationArgs(30d, 40d);
                args.bmp = srcbmp;
                OPIBulge(dstbmp, srcbmp, engine, args);
                return true;
            }
            OPIIdentity(dstbmp, srcbmp, null, null);
            return true;
        }

        /// <summary>
        /// Density slider from 0 to 100, starting at 50.
        /// </summary>
        private static void OPDSlider1Def_AddColorGradient(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersPlainColorDensityTitle;
            slider1.Range = new HSliderRange(0d, 100d);
            slider1.InitValue = new HSliderItem(50d);
        }

        /// <summary>
        /// Discrete gradient-type list, starting on its first entry.
        /// </summary>
        private static void OPDSlider2Def_AddColorGradient(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Discrete;
            slider2.Title = AppResources.SlidersTypeTitle;
            slider2.Range = new HSliderRange(SlidersRangeAddColorGradientType);
            slider2.InitValue = new HSliderItem(SlidersRangeAddColorGradientType[0]);
        }

        /// <summary>
        /// Color picker guarded by Uid 304. It is set up, with opaque black as the default, only on
        /// the first call, so the chosen color is kept when slider1 or slider2 changes.
        /// </summary>
        private static void OPDSlider3Def_AddColorGradient(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            if (slider3.Uid != 304)
            {
                slider3.Uid = 304;
                slider3.Type = HSliderType.Color;
                slider3.Title = AppResources.SlidersColorTitle;
                slider3.TextChange = AppResources.SlidersColorTextChange;
                slider3.InitValue = new HSliderItem(Color.FromArgb(255, 0, 0, 0));
            }
        }

        /// <summary>
        /// The gradient keeps the source dimensions.
        /// </summary>
        private static IntSize OPSAddColorGradient(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
    }
}
