/*
 * Image operations for a bitmap queue, each offered as a pair of static methods: an OPS method
 * that reports the output size for the current engine step, and an OPI method that writes pixels
 * into dstbmp from srcbmp. OPDSlider methods set up the sliders whose values come back as
 * args.slider1 to slider3. Multi-step presets switch on engine.step. Their OPI returns false on
 * every step except the last, where it returns true. For each step, the OPS size has to agree with
 * what the matching OPI writes; a crop, for example, reports n×n for the steps that produce a
 * square.
 */
using System;
using System.Windows;
using System.Windows.Media;

using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;
using DraraRio.Math;
using System.Windows.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        /// <summary>
        /// Always a single step that returns true. slider2 picks the gradient: values 1 to 10 call
        /// the horizontal band form and 11 to 15 the polar form, with fixed numbers per case. Any
        /// other value copies the source unchanged. slider1 sets the density and slider3 the color.
        /// </summary>
        private static bool OPIAddColorGradient(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {

            // Maps the 0 to 100 slider range onto 0.0 to 1.0, so a slider value of 50 gives a
            // coefficient of 0.5.
            double densitycoef = System.Convert.ToDouble(args.slider1) / 100.0;

            int uitype = (int)args.slider2;
            // Unboxing cast: slider3 must hold a boxed Color, or the cast throws before any pixel
            // is written.
            Color uicolor = (Color)args.slider3;

            switch (uitype)
            {
                // In cases 1 to 5 the first number rises from 0.1 to 0.5 in steps of 0.1 and the
                // second stays 0.0. In cases 6 to 10 both numbers take that same value, so case 8
                // passes 0.3 and 0.3.
                case 1:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.1, 0.0, densitycoef, uicolor);
                    break;
                case 2:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.2, 0.0, densitycoef, uicolor);
                    break;
                case 3:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.3, 0.0, densitycoef, uicolor);
                    break;
                case 4:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.4, 0.0, densitycoef, uicolor);
                    break;
                case 5:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.5, 0.0, densitycoef, uicolor);
                    break;
                case 6:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.1, 0.1, densitycoef, uicolor);
                    break;
                case 7:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.2, 0.2, densitycoef, uicolor);
                    break;
                case 8:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.3, 0.3, densitycoef, uicolor);
                    break;
                case 9:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.4, 0.4, densitycoef, uicolor);
                    break;
                case 10:
                    dstbmp.PSOIAddHBandColorGradient(srcbmp, engine.uithread, 0.5, 0.5, densitycoef, uicolor);
                    break;
                // In cases 11 to 15 the single number rises by 0.12 per case, from 0.4 at case 11
                // to 0.88 at case 15.
                case 11:
                    dstbmp.PSOIAddPolarColorGradient(srcbmp, engine.uithread, 0.4, densitycoef, uicolor);
                    break;
                case 12:
                    dstbmp.PSOIAddPolarColorGradient(srcbmp, engine.uithread, 0.52, densitycoef, uicolor);
                    break;
                case 13:
                    dstbmp.PSOIAddPolarColorGradient(srcbmp, engine.uithread, 0.64, densitycoef, uicolor);
                    break;
                case 14:
                    dstbmp.PSOIAddPolarColorGradient(srcbmp, engine.uithread, 0.76, densitycoef, uicolor);
                    break;
                case 15:
                    dstbmp.PSOIAddPolarColorGradient(srcbmp, engine.uithread, 0.88, densitycoef, uicolor);
                    break;

                // Covers 0, negative values and anything above 15, leaving the image as it was.
                default:
                    dstbmp.PSOIIdentity(srcbmp);
                    break;
            }

            return true;
        }



        /// <summary>
        /// OP for Template Operation
        /// OPSTest2
        /// OPITest2
        /// </summary>
        /// 
        private static IntSize OPSTest2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Same size as the source; this operation never changes dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Two-step template. Step 1 writes PSOINull and returns false, so the operation is not
        /// finished yet. Every later step copies the source through OPIIdentity and returns true.
        /// </summary>
        private static bool OPITest2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int step = engine.step;

            if (step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            else
            {
                // OPIIdentity gets null for engine and args, so it must not depend on either of
                // them.
                OPIIdentity(dstbmp, srcbmp, null, null);
                return true;
            }
        }



        /// <summary>
        /// OP for AddPlainColor
        /// OPSAddPlainColor
        /// OPIAddPlainColor
        /// </summary>
        /// 
        private static void OPDSlider1Def_AddPlainColor(ref HSlider slider1, BitmapQueue bq)
        {
            // Density is held as a percentage from 0 to 100, starting at 50. OPIAddPlainColor
            // divides it by 100.
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersPlainColorDensityTitle;
            slider1.Range = new HSliderRange(0.0, 100.0);
            slider1.InitValue = new HSliderItem(50.0);

        }


        /// <summary>
        /// Uid works as a marker of which operation last set up this slider. The slider is rebuilt
        /// only when the marker differs from 200 plus this operation's number. A repeated call for
        /// the same operation therefore keeps the user's current choice instead of resetting it to
        /// the first entry.
        /// </summary>
        private static void OPDSlider2Def_AddPlainColor(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            if (slider2.Uid != 200 + OperationDefinitionAddPlainColor.num)
            {
                slider2.Uid = 200 + OperationDefinitionAddPlainColor.num;
                slider2.Type = HSliderType.Discrete;
                slider2.Title = AppResources.SlidersColorTitle;
                slider2.Range = new HSliderRange(SlidersRangeAddPlainColorType);
                slider2.InitValue = new HSliderItem(SlidersRangeAddPlainColorType[0]);
            }
        }

        /// <summary>
        /// The third slider depends on the value of the second. For choices above 4 it becomes a
        /// color picker that starts at white, matching the default branch of OPIAddPlainColor,
        /// which reads slider3. For choices 0 to 4 it is disabled, because those choices carry
        /// their own fixed color.
        /// </summary>
        private static void OPDSlider3Def_AddPlainColor(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            // Unboxing cast: slider2value must be a boxed int for this line to succeed.
            int uitype = (int)slider2value;

            if (uitype > 4)
            {
                if (slider3.Uid != 300 + OperationDefinitionAddPlainColor.num)
                {
                    slider3.Uid = 300 + OperationDefinitionAddPlainColor.num;
                    slider3.Type = HSliderType.Color;
                    slider3.Title = AppResources.SlidersColorTitle;
                    slider3.TextChange = AppResources.SlidersColorTextChange;
                    slider3.InitValue = new HSliderItem(Colors.White);
                }
            }
            else
            {
                // Resetting Uid to 0 means that switching back to a choice above 4 fails the
                // marker check. The picker is then set up again and starts from white.
                slider3.Uid = 0;
                slider3.Type = HSliderType.Disabled;
            }
        }

        private static IntSize OPSAddPlainColor(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Single step. slider2 values 0 to 4 pick one of five fixed opaque colors. Any other value
        /// takes the color from slider3. The chosen color is blended in at a density of
        /// slider1/100.
        /// </summary>
        private static bool OPIAddPlainColor(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            double densitycoef = System.Convert.ToDouble(args.slider1) / 100.0;
            int uitype = (int)args.slider2;

            Color uicolor;

            switch (uitype)
            {
                case 0:
                    uicolor = Color.FromArgb(255, 0, 0, 0);
                    break;

                case 1:
                    uicolor = Color.FromArgb(255, 236, 138, 0);
                    break;

                case 2:
                    uicolor = Color.FromArgb(255, 235, 177, 17);
                    break;

                case 3:
                    uicolor = Color.FromArgb(255, 0, 93, 255);
                    break;

                case 4:
                    uicolor = Color.FromArgb(255, 0, 181, 255);
                    break;

                // This branch relies on slider3 holding a boxed Color. OPDSlider3Def_AddPlainColor
                // enables the picker for exactly these choices, those above 4.
                default:
                    uicolor = (Color)args.slider3;
                    break;
            }

            // Passes the color before the density here, while OPIAddColorGradient passes the
            // density first.
            dstbmp.PSOIAddPlainColor(srcbmp, uicolor, densitycoef);

            return true;
        }

        /// <summary>
        /// OP for RotationPlus90
        /// OPSRotationPlus90
        /// OPIRotationPlus90
        /// </summary>
        /// 
        // dimensions = OPSRotationPlus90(BitmapPSSrc);
        private static IntSize OPSRotationPlus90(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Width and height swap places, so an 800×600 source reports 600×800. This matches the
            // rotated pixels that OPIRotationPlus90 writes.
            return new IntSize(srcbmp.wbmp.PixelHeight, srcbmp.wbmp.PixelWidth);
        }
        // dstbmp = OPIRotationPlus90(BitmapPSSrc);
        private static bool OPIRotationPlus90(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIRotationPlus90(srcbmp);
            return true;
        }

        /// <summary>
        /// OP for Sharpen
        /// OPSSharpen
        /// OPISharpen
        /// </summary>
        /// 
        private static IntSize OPSSharpen(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Sharpening keeps the source dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPISharpen(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOISharpen(srcbmp);
            return true;
        }



        /// <summary>
        /// OP for Template Operation
        /// OPSTest1
        /// OPITest1
        /// </summary>
        /// 
        private static IntSize OPSTest1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Same size as the source for every step of this template.
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Follows the same two-step pattern as OPITest2: step 1 writes PSOINull and returns false,
        /// later steps copy the source and return true.
        /// </summary>
        private static bool OPITest1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int step = engine.step;

            if (step == 1)
            {
                dstbmp.PSOINull(srcbmp);
                return false;
            }
            else
            {
                OPIIdentity(dstbmp, srcbmp, null, null);
                return true;
            }
        }


        /// <summary>
        /// OP for CenteredBulge1
        /// OPSCenteredBulge1
        /// OPICenteredBulge1
        /// </summary>
        /// 
        private static IntSize OPSCenteredBulge1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Both branches give the source size, so the bulge never changes dimensions whatever
            // the step.
            int step = engine.step;

            if (step == 1)
            {
                return OPSIdentity(srcbmp, engine, args);
            }
            else
            {
                return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Step 1 drops the caller's args and replaces them with fixed values 15.0 and 30.0. It
        /// also points args.bmp at the source before calling OPIBulge, so slider settings play no
        /// part in this preset. Step 1 already returns true, marking the operation finished. Any
        /// other step number just copies the source.
        /// </summary>
        private static bool OPICenteredBulge1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int step = engine.step;

            if (step == 1)
            {
                args = new OperationArgs(15.0, 30.0);
                args.bmp = srcbmp;
                OPIBulge(dstbmp, srcbmp, engine, args);
                return true;
            }
            else
            {
                OPIIdentity(dstbmp, srcbmp, null, null);
                return true;
            }
        }

        /// <summary>
        /// OP for Threshold
        /// OPSThreshold
        /// OPIThreshold
        /// </summary>
        /// 
        private static void OPDSlider1Def_Threshold(ref HSlider slider1, BitmapQueue bq)
        {
            // Level from 0 to 255, starting at the midpoint 128.
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersThresholdLevelTitle;
            slider1.Range = new HSliderRange(0.0, 255.0);
            slider1.InitValue = new HSliderItem(128.0);

        }

        /// <summary>
        /// Thresholding keeps the source dimensions.
        /// </summary>
        private static IntSize OPSThreshold(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPIThreshold(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // The slider is read as a double whatever numeric type it is boxed as.
            double thresholdLevelAdvanced = System.Convert.ToDouble(args.slider1);
            // Inverts and normalizes the level. 0 gives 1.0, 255 gives 0.0, and the default 128
            // gives 1 - 128/255 ≈ 0.498. A higher slider value therefore passes a lower number to
            // PSOIThreshold.
            double thresholdLevelNormalized = 1.0 - thresholdLevelAdvanced / 255.0;

            dstbmp.PSOIThreshold(srcbmp, thresholdLevelNormalized);

            return true;
        }




        /// <summary>
        /// OP for Depardon
        /// OPSDepardon
        /// OPIDepardon
        /// </summary>
        /// 
        private static IntSize OPSDepardon(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Steps 1 to 3 keep the size. Step 4 grows it by a border at a ratio of 0.05, which
            // must be the same ratio OPIDepardon uses in TransformImage_RectangleBorder for that
            // step.
            switch (engine.step)
            {
                case 1:
                    return OPSIdentity(srcbmp, engine, args);
                case 2:
                    return OPSIdentity(srcbmp, engine, args);
                case 3:
                    return OPSIdentity(srcbmp, engine, args);
                case 4:
                    return TransformSize_RectangleBorder(srcbmp, 0.05);
                default:
                    return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Four-step preset: grayscale, brightness/contrast at -25 and 30, noise at 8, then an
        /// opaque black border at a ratio of 0.05. Steps 1 to 3 return false and step 4 returns
        /// true. Only step 1 passes the caller's args on; the other steps build fixed
        /// OperationArgs.
        /// </summary>
        private static bool OPIDepardon(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    OPIGrayscale(dstbmp, srcbmp, engine, args);
                    return false;
                case 2:
                    OPIBrightnessContrast(dstbmp, srcbmp, engine, new OperationArgs(-25.0, 30.0));
                    return false;
                case 3:
                    OPIAddNoise(dstbmp, srcbmp, engine, new OperationArgs(8.0, false));
                    return false;
                case 4:
                    // Packs the border color as an ARGB int with alpha 255 and zero color
                    // channels.
                    int border = ColorExtensions.ARGBtoINT(255, 0, 0, 0);
                    TransformImage_RectangleBorder(dstbmp, srcbmp, 0.05, border);

                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }




        /// <summary>
        /// OP for Sigmasharpen
        /// OPSSigmasharpen
        /// OPISigmasharpen
        /// </summary>
        /// 
         private static void OPDSlider1Def_Sigmasharpen(ref HSlider slider1, BitmapQueue bq)
        {
            // The title is a literal string here, not a resource. The range runs 0 to 3, starting
            // at 1.
            slider1.Type = HSliderType.Double;
            slider1.Title = "sharpness";
            slider1.Range = new HSliderRange(0.0, 3.0);
            slider1.InitValue = new HSliderItem(1.0);
 
        }

        private static IntSize OPSSigmasharpen(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// The slider value goes straight to PSOISigmaSharpen as sigma, with no scaling or zoom
        /// adjustment.
        /// </summary>
        private static bool OPISigmasharpen(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            double sigma = System.Convert.ToDouble(args.slider1);
            dstbmp.PSOISigmaSharpen(srcbmp, sigma);
            return true;
        }

        /// <summary>
        /// OP for NegateColors
        /// OPSNegateColors
        /// OPINegateColors
        /// </summary>
        /// 
        private static IntSize OPSNegateColors(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Color negation keeps the source dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPINegateColors(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOINegateColors(srcbmp);
            return true;
        }


        /// <summary>
        /// OP for PolaroidNB2
        /// OPSPolaroidNB2
        /// OPIPolaroidNB2
        /// </summary>
        /// 
        private static IntSize OPSPolaroidNB2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // n is the shorter side. For a 1200×800 source n = 800, and steps 1 to 3 report
            // 800×800.
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);

            // The default branch covers step 4, the box blur, which keeps whatever size its source
            // has.
            switch (engine.step)
            {
                case 1:
                    return new IntSize(n, n);
                case 2:
                    return new IntSize(n, n);
                case 3:
                    return new IntSize(n, n);
                default:
                    return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Four-step preset: a centered square crop, PolaroidHSL, a fixed PSOIAdvShiftRGB, then a
        /// box blur of radius 3, which ends the preset by returning true.
        /// </summary>
        private static bool OPIPolaroidNB2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);

            switch (engine.step)
            {
                case 1:
                    // Centers the square on the longer axis. For 1200×800 the rectangle starts at
                    // x = (1200-800)/2 = 200, y = 0, and is 800×800. Integer division drops the
                    // half pixel when the difference is odd.
                    OPICrop( dstbmp, srcbmp, new System.Windows.Rect((a - n) / 2, (b - n) / 2, n, n));
                    return false;
                case 2:
                    dstbmp.PSOIPolaroidHSL(srcbmp, 10.0, 0.0, 0.6);
                    return false;
                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 0.1568627450980392, 0.8823529411764706, 0.0, 0.9215686274509803);
                    return false;
                case 4:
                    // This passes the caller's engine, so when engine.portion is set the radius of
                    // 3 is scaled by engine.zoom inside OPIBoxblur.
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(3.0, null, null));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }

        }


        /// <summary>
        /// OP for Boxblur
        /// OPSBoxblur
        /// OPIBoxblur
        /// </summary>
        /// 
        private static void OPDSlider1Def_Boxblur(ref HSlider slider1, BitmapQueue bq)
        {
            // Radius in pixels of the full image, from 0 to 40, starting at 8.
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersBoxblurLevelTitle;
            slider1.Range = new HSliderRange(0.0, 40.0);
            slider1.InitValue = new HSliderItem(8.0);
        }

        private static IntSize OPSBoxblur(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// In portion mode the radius is scaled by engine.zoom, so the blur keeps the same relative
        /// strength on a scaled view. Otherwise the slider value is used as it is.
        /// </summary>
        private static bool OPIBoxblur(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int radius = 0;

            if (engine.portion)
            {
                // Math.Round uses banker's rounding here. Slider 8 at zoom 0.25 gives 2, slider 10
                // at zoom 0.25 gives 2.5 and rounds to 2, and slider 6 at zoom 0.25 gives 1.5 and
                // rounds to 2.
                radius = Convert.ToInt32(System.Math.Round(System.Convert.ToDouble(args.slider1) * engine.zoom));
            }
            else 
            {
                radius = Convert.ToInt32(System.Math.Round(System.Convert.ToDouble(args.slider1)));
            }

            dstbmp.PSOIBoxblur(srcbmp, radius);
            return true;
        }


        /// <summary>
        /// OP for SilentMovie
        /// OPSSilentMovie
        /// OPISilentMovie
        /// </summary>
        /// 
        private static IntSize OPSSilentMovie(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // All four steps and the default keep the source size, since none of the chained
            // filters changes dimensions.
            switch (engine.step)
            {
                case 1:
                    return OPSIdentity(srcbmp, engine, args);
                case 2:
                    return OPSIdentity(srcbmp, engine, args);
                case 3:
                    return OPSIdentity(srcbmp, engine, args);
                case 4:
                    return OPSIdentity(srcbmp, engine, args);
                default:
                    return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Four-step preset: noise at 25, grayscale, brightness 30 with contrast 0, then an oval
        /// vignette with 30, 80 and black, which returns true. The earlier steps return false.
        /// </summary>
        private static bool OPISilentMovie(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1:
                    OPIAddNoise(dstbmp, srcbmp, engine, new OperationArgs(25.0, false));
                    return false;
                case 2:
                    // OPIGrayscale gets null args, so it must not read from them.
                    OPIGrayscale(dstbmp, srcbmp, engine, null);
                    return false;
                case 3:
                    OPIBrightnessContrast(dstbmp, srcbmp, engine, new OperationArgs(30.0, 0.0));
                    return false;
                case 4:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(30.0, 80.0, Colors.Black));
                    return true;

                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        /// <summary>
        /// OP for TestCurves
        /// OPSTestCurves
        /// OPITestCurves
        /// </summary>
        /// 
        private static void OPDSlider1Def_TestCurves(ref HSlider slider1, BitmapQueue bq)
        {
            // The slider from 0 to 100 bends a test curve and starts at 50. The title is a literal
            // string.
            slider1.Type = HSliderType.Double;
            slider1.Title = "red Q";
            slider1.Range = new HSliderRange(0.0, 100.0);
            slider1.InitValue = new HSliderItem(50.0);

        }

        private static IntSize OPSTestCurves(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Draws a tone-curve diagram into dstbmp rather than filtering the image. It clears a
        /// 256×256 square, plots the spline in white, then draws grid lines. dstbmp must be at
        /// least 356 pixels wide and 301 tall. Pixels outside the square are not written.
        /// </summary>
        private static bool OPITestCurves(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // k scales the bend: slider 50 gives k = 0.5.
            double k = System.Convert.ToDouble(args.slider1) / 100.0;

            // At k = 0.5 the control points are (0,24), (64,80), (128,132) and (255,255). At k = 0
            // they lie on the diagonal, except that (255,255) is always fixed.
            SplineCurve s = new SplineCurve(new System.Windows.Point[] { new System.Windows.Point(0.0, Convert.ToInt32(48.0 * k)),
                                                                      new System.Windows.Point(64.0, 64+Convert.ToInt32(32.0 * k)),
                                                                      new System.Windows.Point(128.0, 128+Convert.ToInt32(8.0 * k)),
                                                                      new System.Windows.Point(255.0, 255.0) });
            int i = 0, j = 0;

            // Fills the square from x = 100 to 355 and y = 45 to 300 with the int 0.
            for (i = 0; i < 256; i++)
            {
                for (j = 0; j < 256; j++)
                {
                    dstbmp.SetPixelINT(i + 100, 300 - j, 0);
                }
            }

            // Input i runs along x from 100. The output j is subtracted from 300, so larger
            // outputs are drawn higher. A curve value outside 0 to 255 lands outside the cleared
            // square.
            for (i = 0; i < 256; i++)
            {
                // Convert.ToInt32 rounds to the nearest integer, with ties going to the even
                // value.
                j = Convert.ToInt32(s.f(Convert.ToDouble(i)));
                dstbmp.SetPixelINT(i + 100, 300 - j, ColorExtensions.ARGBtoINT(255, 255, 255, 255));
            }
            

            // Horizontal lines at outputs 0, 128 and 255. The int -1 has all bits set, which is
            // opaque white when read as ARGB.
            for (i = 0; i < 256; i++)
            {
                j = 0;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);
                j = 128;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);
                j = 255;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);

            }
            // Vertical lines at inputs 0, 128 and 255, drawn the same way as the horizontal lines.
            for (j = 0; j < 256; j++)
            {
                i = 0;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);
                i = 128;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);
                i = 255;
                dstbmp.SetPixelINT(i + 100, 300 - j, -1);
            }

            return true;
        }


        /// <summary>
        /// OP for PolaroidNB1
        /// OPSPolaroidNB1
        /// OPIPolaroidNB1
        /// </summary>
        /// 
        private static IntSize OPSPolaroidNB1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Same sizing as OPSPolaroidNB2: steps 1 to 3 report an n×n square, and later steps
            // keep the size they receive.
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);

            switch (engine.step)
            {
                case 1:
                    return new IntSize(n, n);
                case 2:
                    return new IntSize(n, n);
                case 3:
                    return new IntSize(n, n);
                default:
                    return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Three-step preset: centered square crop, PolaroidHSL with the same values as
        /// OPIPolaroidNB2, then a box blur of radius 4, which returns true. It has no color-shift
        /// step.
        /// </summary>
        private static bool OPIPolaroidNB1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);

            switch (engine.step)
            {
                case 1:
                    OPICrop( dstbmp, srcbmp, new System.Windows.Rect((a - n) / 2, (b - n) / 2, n, n));
                    return false;
                case 2:
                    dstbmp.PSOIPolaroidHSL(srcbmp, 10.0, 0.0, 0.6);
                    return false;
                case 3:
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(4.0, null, null));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }


        /// <summary>
        /// OP for MultiplicativeTinted
        /// OPSMultiplicativeTinted
        /// OPIMultiplicativeTinted
        /// </summary>
        /// 
        private static void OPDSlider1Def_MultiplicativeTinted(ref HSlider slider1, BitmapQueue bq)
        {
            // Hue slider in degrees from 0 to 360, starting at 36.
            slider1.Type = HSliderType.Hue;
            slider1.Title = AppResources.SlidersColorizeHueTitle;
            slider1.Range = new HSliderRange(0.0, 360.0);
            slider1.InitValue = new HSliderItem(36.0);

        }

        private static IntSize OPSMultiplicativeTinted(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPIMultiplicativeTinted(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            double hue = System.Convert.ToDouble(args.slider1);

            // A single subtraction is enough because the slider stops at 360, so 360 becomes 0.
            // Values below 0 are not adjusted.
            if (hue >= 360.0) hue -= 360.0;

            OCIMultiplicativeTinted(dstbmp, srcbmp, hue);

            return true;
        }

        /// <summary>
        /// For each pixel in row order: desaturate it, put the gray through a fixed
        /// contrast/brightness table, and take the lightness of the result. That lightness builds a
        /// tint with the given hue and saturation 0.57. The original channels are then multiplied
        /// by the tint channels and divided by 256.
        /// </summary>
        private static void OCIMultiplicativeTinted(PSBitmap dstbmp, PSBitmap srcbmp, double hue)
        {
            int w = srcbmp.wbmp.PixelWidth;
            int h = srcbmp.wbmp.PixelHeight;

            int[] srcpixels = srcbmp.wbmp.Pixels;
            int[] dstpixels = dstbmp.wbmp.Pixels;

            double brightness = -58.0;
            double contrast = 100.0;
            byte[] lut = new byte[256];
            // The table gets 100/220 ≈ 0.4545 for both contrast values and -58/200 = -0.29 for
            // brightness. Its 256 entries are indexed directly by byte channel values.
            lut = dstbmp.GetLinearContrastLevels(contrast / (2.0 * 110.0), contrast / (2.0 * 110.0), brightness / 200.0);

            Color notint;
            ColorHSL notinthsl;
            Color notinthslnonsaturated;

            byte aa, ra, ga, ba;
            double notintcolorgrayl;
            ColorHSL tint = new ColorHSL();
            Color tintrgb;
            byte ti_r, ti_g, ti_b, ti_a;

            int i, j, k;

            // k is the flat pixel index j·w + i. Writing through k assumes dstbmp has the same
            // width as the source, which OPSMultiplicativeTinted guarantees by reporting the
            // identity size.
            k = 0;
            for (j = 0; j < h; j++)
                for (i = 0; i < w; i++)
                {
                    notint = srcbmp.GetPixelRGB(i, j);
                    notinthsl = ColorExtensions.RGBtoHSL(notint);
                    // Setting saturation to 0 leaves only lightness, so the R, G and B of the
                    // converted color are all equal.
                    notinthsl.S = 0.0;
                    notinthslnonsaturated = ColorExtensions.HSLtoRGB(notinthsl);

                    aa = 255; ra = lut[notinthslnonsaturated.R]; ga = lut[notinthslnonsaturated.G]; ba = lut[notinthslnonsaturated.B];

                    notintcolorgrayl = ColorExtensions.INTtoL(ColorExtensions.ARGBtoINT(aa, ra, ga, ba));
                    tint.H = hue;
                    tint.S = 0.57;
                    tint.L = notintcolorgrayl;
                    tintrgb = ColorExtensions.HSLtoRGB(tint);

                    // Example: source red 200 with tint red 128 gives 200·128/256 = 100. The
                    // largest possible product, 255·255/256 ≈ 254.0, still fits a byte after
                    // Convert.ToByte rounds it. Alpha is forced to 255.
                    ti_a = 255; ti_r = Convert.ToByte(Convert.ToDouble(notint.R) * Convert.ToDouble(tintrgb.R) / 256); ti_g = Convert.ToByte(Convert.ToDouble(notint.G) * Convert.ToDouble(tintrgb.G) / 256); ti_b = Convert.ToByte(Convert.ToDouble(notint.B) * Convert.ToDouble(tintrgb.B) / 256);
                    dstbmp.SetPixelARGB(k, ti_a, ti_r, ti_g, ti_b);

                    k++;
                }
        }


        /// <summary>
        /// OP for Sepia
        /// OPSSepia
        /// OPISepia
        /// </summary>
        /// 
        private static IntSize OPSSepia(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Sepia keeps the source dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPISepia(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOISepia(srcbmp);
            return true;
        }


        /// <summary>
        /// OP for VerticalMirror
        /// OPSVerticalMirror
        /// OPIVerticalMirror
        /// </summary>
        /// 
        private static IntSize OPSVerticalMirror(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Mirroring keeps the source dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

        private static bool OPIVerticalMirror(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIVerticalMirror(srcbmp);
            return true;
        }


        /// <summary>
        /// OP for PolaroidWB
        /// OPSPolaroidWB
        /// OPIPolaroidWB
        /// </summary>
        /// 
        private static IntSize OPSPolaroidWB(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // The margins come from the shorter side using integer division. For n = 800, m1 = m2
            // = 60 and m3 = 216, so step 5 reports 800+120 = 920 wide by 800+60+216 = 1076 tall.
            // For n = 100, m1 = 1500/200 truncates to 7.
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);
            int m1 = n * 15 / 200;
            int m2 = m1;
            int m3 = n * 54 / 200;

            int w = n + 2 * m1;
            int h = n + m2 + m3;

            // Steps 1 to 4 stay square. Only step 5 grows to w×h, matching the frame that
            // OPIPolaroidBorder adds.
            switch (engine.step)
            {
                case 1:
                    return new IntSize(n, n);
                case 2:
                    return new IntSize(n, n);
                case 3:
                    return new IntSize(n, n);
                case 4:
                    return new IntSize(n, n);
                case 5:
                    return new IntSize(w, h);
                default:
                    return OPSIdentity(srcbmp, engine, args);
            }
        }

        /// <summary>
        /// Five-step preset: crop to a centered square, PolaroidHSL, a box blur of radius 4, then a
        /// one-pixel black outline. It ends with a white frame that has equal side and top margins
        /// and a wider bottom margin.
        /// </summary>
        private static bool OPIPolaroidWB(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int a = srcbmp.wbmp.PixelWidth;
            int b = srcbmp.wbmp.PixelHeight;
            int n = System.Math.Min(a, b);
            int m1 = n * 15 / 200;
            int m2 = m1;
            int m3 = n * 54 / 200;

            switch (engine.step)
            {
                case 1:
                    OPICrop(dstbmp, srcbmp, new System.Windows.Rect((a - n) / 2, (b - n) / 2, n, n));
                    return false;
                case 2:
                    dstbmp.PSOIPolaroidHSL(srcbmp, 10.0, 0.0, 0.6);
                    return false;
                case 3:
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(4.0, null, null));
                    return false;
                case 4:
                    // Copies the n×n source pixel by pixel, then overwrites the outermost rows and
                    // columns with opaque black. This step assumes both bitmaps are at least n×n.
                    int i, j;
                    int color = ColorExtensions.ARGBtoINT(255, 0, 0, 0);

                    for (j = 0; j < n; j++)
                    {
                        for (i = 0; i < n; i++)
                        {
                            dstbmp.SetPixelINT(i, j, srcbmp.GetPixelINT(i, j));
                        }
                    }

                    // With x fixed at 0 and n-1, this loop draws the left and right edges.
                    for (i = 0; i < n; i++)
                    {
                        dstbmp.SetPixelINT(0, i, color);
                        dstbmp.SetPixelINT(n - 1, i, color);
                    }
                    
                    // With y fixed at 0 and n-1, this loop draws the top and bottom edges.
                    for (i = 0; i < n; i++)
                    {
                        dstbmp.SetPixelINT(i, 0, color);
                        dstbmp.SetPixelINT(i, n - 1, color);
                    }
                    return false;
                    

                case 5:
                    // The margins are recomputed the same way as in OPSPolaroidWB, so the frame
                    // fits the reported size.
                    OPIPolaroidBorder(dstbmp, srcbmp, ColorExtensions.ARGBtoINT(255, 255, 255, 255), m1, m2, m3);
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }


        /// <summary>
        /// OP for AddRGB
        /// OPSAddRGB
        /// OPIAddRGB
        /// </summary>
        /// 
        private static void OPDSlider1Def_AddRGB(ref HSlider slider1, BitmapQueue bq)
        {
            // Red offset from -100 to 100, starting at 0.
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersRGBRedTitle;
            slider1.Range = new HSliderRange(-100.0, 100.0);
            slider1.InitValue = new HSliderItem(0.0);

        }

        private static void OPDSlider2Def_AddRGB(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            // Green offset, set up unconditionally on every call, so any earlier green value is
            // replaced by 0.
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersRGBGreenTitle;
            slider2.Range = new HSliderRange(-100.0, 100.0);
            slider2.InitValue = new HSliderItem(0.0);
        }

        private static void OPDSlider3Def_AddRGB(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            // Uses the fixed marker 303 rather than 300 plus an operation number. The blue slider
            // is set up only when the marker differs, so a repeated call keeps the current blue
            // value.
            if (slider3.Uid != 303)
            {
                slider3.Uid = 303;
                slider3.Type = HSliderType.Double;
                slider3.Title = AppResources.SlidersRGBBlueTitle;
                slider3.Range = new HSliderRange(-100.0, 100.0);
                slider3.InitValue = new HSliderItem(0.0);
            }
        }

        private static IntSize OPSAddRGB(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Adding RGB offsets keeps the source dimensions.
            return OPSIdentity(srcbmp, engine, args);
        }

    }
}
