/*
 * Holds one part of a photo editing queue: shared operation definitions and slider option lists,
 * per-queue bitmaps and handlers, and the functions that make up individual image operations. Each
 * operation is built from up to three slider setup functions (OPDSlider1Def_…, OPDSlider2Def_…,
 * OPDSlider3Def_…), a size function (OPS…) and an implementation function (OPI…). Each slider
 * setup gets the values of the sliders before it, so a later slider can change with an earlier
 * choice. The size functions here all keep the source size. Multi-step implementations switch on
 * engine.step and return true only on their last step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using DraraRio.Math;
using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        #region definition of operation def

        /// <summary>
        /// Static definitions are shared by every BitmapQueue instance, unlike the public instance
        /// fields mixed in among them.
        /// </summary>
        private static OperationDefinition OperationDefinitionSepia3;
        private static OperationDefinition OperationDefinitionAnalogGreen1;
        private static OperationDefinition OperationDefinitionRotation180;
        private static OperationDefinition OperationDefinitionIdentity;
        /// <summary>
        /// OPDSlider2Def_AddNoise reads item 0 as the initial value, so this list must hold at
        /// least one item before that setup runs. OPIAddNoise casts the chosen value to bool, so
        /// each item's value must be a boxed bool.
        /// </summary>
        private static List<HSliderDiscreteItem> SlidersRangeAddNoiseColor;
        private static OperationDefinition OperationDefinitionAddNoise;
        /// <summary>
        /// Indexed by the bubble-type slider value minus one in OPIStdAddTextBubble. Each entry
        /// supplies the resource name of its balloon picture and the ClientRect in which the text
        /// is placed.
        /// </summary>
        private static TextBubbleDefinition[] textBubbleDefinition;
        /// <summary>
        /// Item 0 is the initial bubble type. The item values are treated as 1-based indexes into
        /// textBubbleDefinition.
        /// </summary>
        private static List<HSliderDiscreteItem> SlidersRangeAddTextBubbleType;
        private static OperationDefinition OperationDefinitionAddTextBubble;
        /// <summary>
        /// Static, so it is replaced on every bubble drawing and shared by all queues. Only the
        /// latest balloon picture stays referenced here.
        /// </summary>
        private static BitmapImage bitmapimageballon;
        private static OperationDefinition OperationDefinitionSepia2;
        private static OperationDefinition OperationDefinitionGrayscale;
        private static OperationDefinition OperationDefinitionAddHSL;
        private static OperationDefinition OperationDefinitionSepia1;
        private static OperationDefinition OperationDefinitionAnalogRed3;
        /// <summary>
        /// The item values are expected to match the cases 1 to 4 in OPISimpleColorEffects and
        /// OPDSlider2Def_SimpleColorEffects. Item 0 gives the initial choice.
        /// </summary>
        private static List<HSliderDiscreteItem> SlidersRangeSimpleColorEffectsType;
        private static OperationDefinition OperationDefinitionSimpleColorEffects;
        public OperationMode operationMode;
        private static OperationDefinition OperationDefinitionTest6;
        private static OperationDefinition OperationDefinitionHyperSat2;
        private static OperationDefinition OperationDefinitionAnalogRed2;
        public OperationDefinition directOperation;
        private static List<HSliderDiscreteItem> SlidersRangeSymetriesType;
        private static OperationDefinition OperationDefinitionSymetries;
        private static List<HSliderDiscreteItem> SlidersRangeColorType;
        private static OperationDefinition OperationDefinitionAdvShiftRGB;
        private static OperationDefinition OperationDefinitionTest5;
        private static OperationDefinition OperationDefinitionNightVision3;
        private static OperationDefinition OperationDefinitionHyperSat1;
        private static OperationDefinition OperationDefinitionAnalogRed1;
        private static List<HSliderDiscreteItem> SlidersRangeColorPopAction;
        private static List<HSliderDiscreteItem> SlidersRangeColorPopColor;
        private static OperationDefinition OperationDefinitionColorPop;
        private static OperationDefinition OperationDefinitionCrop;
        private static OperationDefinition OperationDefinitionTest4;
        private static OperationDefinition OperationDefinitionUnderexpose;
        private static OperationDefinition OperationDefinitionNightVision2;
        private static OperationDefinition OperationDefinitionRotationMinus90;
        private static OperationDefinition OperationDefinitionRevertToOriginal;
        private static OperationDefinition OperationDefinitionNightVision1;
        private static OperationDefinition OperationDefinitionTest3;
        private static OperationDefinition OperationDefinitionCenteredBulge2;
        private static List<HSliderDiscreteItem> SlidersRangeAddColorGradientType;
        private static OperationDefinition OperationDefinitionAddColorGradient;
        private static OperationDefinition OperationDefinitionTest2;
        private static List<HSliderDiscreteItem> SlidersRangeAddPlainColorType;
        private static OperationDefinition OperationDefinitionAddPlainColor;
        private static OperationDefinition OperationDefinitionRotationPlus90;
        private static OperationDefinition OperationDefinitionSharpen;
        private static OperationDefinition OperationDefinitionTest1;
        private static OperationDefinition OperationDefinitionCenteredBulge1;
        private static OperationDefinition OperationDefinitionThreshold;
        private static OperationDefinition OperationDefinitionDepardon;
        private static OperationDefinition OperationDefinitionSigmasharpen;
        private static OperationDefinition OperationDefinitionNegateColors;
        private static OperationDefinition OperationDefinitionPolaroidNB2;
        private static OperationDefinition OperationDefinitionBoxblur;
        private static OperationDefinition OperationDefinitionSilentMovie;
        private static OperationDefinition OperationDefinitionTestCurves;
        private static OperationDefinition OperationDefinitionPolaroidNB1;
        private static OperationDefinition OperationDefinitionMultiplicativeTinted;
        private static OperationDefinition OperationDefinitionSepia;
        private static OperationDefinition OperationDefinitionVerticalMirror;
        private static OperationDefinition OperationDefinitionPolaroidWB;
        private static OperationDefinition OperationDefinitionAddRGB;
        private static List<HSliderDiscreteItem> SlidersRangeFixRedEyesAction;
        private static OperationDefinition OperationDefinitionFixRedEyes;
        private static List<HSliderDiscreteItem> SlidersRangeAddFrameType;
        private static OperationDefinition OperationDefinitionAddFrame;
        public OperationDefinition previewOperation;
        public OperationDefinition slidersOperation;
        private static OperationDefinition OperationDefinitionBlur;
        private static OperationDefinition OperationDefinitionAnalogBlue3;
        private static OperationDefinition OperationDefinitionHorizontalMirror;
        private OperationDefinition workerOperation;
        public bool workerFromPreview;
        private static OperationDefinition OperationDefinitionShiftRGB;
        private static OperationDefinition OperationDefinitionBulge;
        private static OperationDefinition OperationDefinitionPinch;
        private static OperationDefinition OperationDefinitionTestSCurves;
        private static OperationDefinition OperationDefinitionAnalogBlue2;
        private static OperationDefinition OperationDefinitionAddOvaleVignetting;
        /// <summary>
        /// Public and static, unlike the other definitions, so code outside the class can reach it
        /// without a queue instance.
        /// </summary>
        public static OperationDefinition OperationDefinitionAutoLevel;
        private static OperationDefinition OperationDefinitionAnalogBlue1;
        private static OperationDefinition OperationDefinitionBrightnessContrast;
        private static OperationDefinition OperationDefinitionPosterize;
        private static OperationDefinition OperationDefinitionColorize;
        private static OperationDefinition OperationDefinitionOverexpose;
        private static OperationDefinition OperationDefinitionAnalogGreen3;
        private static List<HSliderDiscreteItem> SlidersRangeAddPenDrawingAction;
        private static List<HSliderDiscreteItem> SlidersRangeAddPenDrawingColor;
        private static OperationDefinition OperationDefinitionAddPenDrawing;
        public OperationDefinition thumbOperation;
        private static OperationDefinition OperationDefinitionVintageTinted;
        private static OperationDefinition OperationDefinitionCenteredPinch;
        private static OperationDefinition OperationDefinitionAnalogGreen2;

        #endregion

        /// <summary>
        /// Compile-time constant, so its value 4 is inlined at each place it is used.
        /// </summary>
        private const int npsbmps = 4;
        /// <summary>
        /// Public state flags that this part of the class only declares and never sets.
        /// </summary>
        public bool BitmapLoaded;
        public bool BitmapModified;
        /// <summary>
        /// Public bitmap slots owned by the queue instance and reachable from outside it.
        /// </summary>
        public PSBitmap workerBitmap1;
        public PSBitmap workerBitmap2;
        public PSBitmap previewBitmap0;
        public PSBitmap previewBitmap1;
        private int iwbmpc;
        private int iwbmpp;
        private int iwbmpb;
        private int iwbmpu;
        /// <summary>
        /// Private callbacks, one per kind of change notification.
        /// </summary>
        private WorkerOperationCompletedHandler workerOperationCompletedHandler;
        private QueueChangedHandler queueChangedHandler;
        private CurrentBitmapChangedHandler currentBitmapChangedHandler;

        #region identity (structwithoutname)

        /// <summary>
        /// Sepia3 keeps the source dimensions, so the destination bitmap has the same size as the
        /// input.
        /// </summary>
        private static IntSize OPSSepia3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Four chained steps. Step 1 adds 3 percent monochrome noise. Step 2 shifts channel index
        /// 1 over a range. Step 3 applies sepia. Step 4 shifts channel index 0 and returns true to
        /// end the chain. Levels are written as fractions of 255, so 50d/255d ≈ 0.196. A step
        /// outside 1 to 4 copies the source unchanged.
        /// </summary>
        private static bool OPISepia3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // The step is read once, so the whole call runs a single stage of the chain.
            int _step = engine.step;
            switch (_step)
            {
                case 1:
                    dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                    return false;
                case 2:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 1, 50d / 255d, 205d / 255d, 0d, 205d / 255d);
                    return false;
                case 3:
                    dstbmp.PSOISepia(srcbmp);
                    return false;
                case 4:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 30d / 255d, 225d / 255d, 0d, 200d / 255d);
                    return true;

                default:
                    // OPIIdentity ignores its engine and args, so passing null for both is
                    // harmless here.
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        private static IntSize OPSAnalogGreen1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Seven chained steps. The first channel is lowered by 0.06 in step 1 and raised by 0.15
        /// in step 7. Steps 4 and 6 reuse the box blur and oval vignetting operations, passing
        /// fixed OperationArgs instead of slider values: blur 2, and vignetting 60 and 90 with
        /// black.
        /// </summary>
        private static bool OPIAnalogGreen1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int _step = engine.step;
            switch (_step)
            {
                case 1:
                    dstbmp.PSOIAddRGB(srcbmp, -0.06, 0d, 0d);
                    return false;
                case 2:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 0d, 200d / 255d, 0d, 255d / 255d);
                    return false;
                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 40d / 255d, 220d / 255d, 0d, 245d / 255d);
                    return false;
                case 4:
                    // The same engine is passed on, so the blur runs in the engine's current mode,
                    // preview portion or full image.
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2d, null, null));
                    return false;
                case 5:
                    dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                    return false;
                case 6:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(60d, 90d, Colors.Black));
                    return false;
                case 7:
                    dstbmp.PSOIAddRGB(srcbmp, 0.15, 0d, 0d);
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        private static IntSize OPSRotation180(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// Single-step operation that ignores engine.step and always reports completion.
        /// </summary>
        private static bool OPIRotation180(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIRotation180(srcbmp);
            return true;
        }

        #region default null slider1 (STD)
        /// <summary>
        /// Shared setup for operations without a first slider. Uid 0 marks the slider as
        /// unassigned, and collapsing hides it.
        /// </summary>
        private static void OPDSlider1Def_Disabled(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Uid = 0;
            slider1.Type = HSliderType.Disabled;
            slider1.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region default null slider2 (STD)
        /// <summary>
        /// Same shape as the other second-slider setups, so it can replace any of them. The slider1
        /// value it receives is ignored.
        /// </summary>
        private static void OPDSlider2Def_Disabled(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Uid = 0;
            slider2.Type = HSliderType.Disabled;
            slider2.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region default null slider3 (STD)
        /// <summary>
        /// The disabled third slider likewise ignores both earlier slider values.
        /// </summary>
        private static void OPDSlider3Def_Disabled(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            slider3.Uid = 0;
            slider3.Type = HSliderType.Disabled;
            slider3.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region operation size (structwithoutname)
        /// <summary>
        /// Reads the pixel size straight from the source's bitmap, so srcbmp and its wbmp must both
        /// be non-null. For example, an 800×600 source yields IntSize(800, 600).
        /// </summary>
        private static IntSize OPSIdentity(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return new IntSize(srcbmp.wbmp.PixelWidth, srcbmp.wbmp.PixelHeight);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Public copy step, also used as the fallback branch of the step switches. It never reads
        /// engine or args, which is why those callers pass null.
        /// </summary>
        public static bool OPIIdentity(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIIdentity(srcbmp);

            // Return true = Operation is completed
            return true;
        }
        #endregion

        #region dummy operation implementation
        /// <summary>
        /// Like OPIIdentity it finishes in one call, but it calls PSOINull instead of copying.
        /// </summary>
        private static bool OPINull(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOINull(srcbmp);

            return true;
        }
        #endregion

        #endregion

        #region AddNoise

        #region default value (STD)
        /// <summary>
        /// Noise level slider from 0 to 100, starting at 5. OPIAddNoise turns it into a 0 to 1
        /// fraction, so 5 becomes 0.05.
        /// </summary>
        private static void OPDSlider1Def_AddNoise(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersAddNoiseLevelTitle;
            slider1.Range = new HSliderRange(0d, 100d);
            slider1.InitValue = new HSliderItem(5d);
        }
        #endregion

        #region default value (STD)
        private static void OPDSlider2Def_AddNoise(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Discrete;
            slider2.Title = AppResources.SlidersAddNoiseColorTitle;
            // The discrete range wraps the shared static list, and its first entry is the initial
            // choice.
            slider2.Range = new HSliderRange(SlidersRangeAddNoiseColor);
            slider2.InitValue = new HSliderItem(SlidersRangeAddNoiseColor[0]);
        }
        #endregion

        #region operation size (structwithoutname)
        private static IntSize OPSAddNoise(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        private static bool OPIAddNoise(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // The unboxing cast needs a boxed double. The slider is set up with double values, and
            // a boxed int here would throw.
            double _level = (double)args.slider1;
            // Divides by 100 and then clamps to 0 to 1. For example 150 becomes 1.5 and is bounded
            // to 1, while -10 becomes 0.
            double level = MathExtensions.Bound(_level / 100d, 0d, 1d);

            bool color = (bool)args.slider2;
            dstbmp.PSOIAddNoise(srcbmp, level, color);

            // Return true = Operation is completed
            return true;
        }
        #endregion

        #endregion

        #region TextBubble
        #region default value (STD)
        /// <summary>
        /// Bubble-type picker over the shared type list, starting at its first entry.
        /// </summary>
        private static void OPDSlider1Def_AddTextBubble(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersBubbleTypeTitle;
            slider1.Range = new HSliderRange(SlidersRangeAddTextBubbleType);
            slider1.InitValue = new HSliderItem(SlidersRangeAddTextBubbleType[0]);
        }
        #endregion

        #region default value (STD)
        /// <summary>
        /// Free-text input with no range. It starts with a sample text from the app resources.
        /// </summary>
        private static void OPDSlider2Def_AddTextBubble(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Text;
            slider2.Title = AppResources.SlidersBubbleTextTitle;
            slider2.Range = null;
            slider2.InitValue = new HSliderItem(AppResources.SlidersBubbleTextSample);
        }
        #endregion

        #region operation size (structwithoutname)
        private static IntSize OPSAddTextBubble(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Works out the bubble's type, position and font size, then draws on the UI thread.
        /// Slider1 value 1 selects textBubbleDefinition[0]. A negative args.x means no point was
        /// given, so the bubble is centred: an 800×600 source gives (400, 300). Otherwise
        /// Convert.ToInt32 rounds the given point to the nearest integer.
        /// </summary>
        private static bool OPIStdAddTextBubble(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int Type = (int)args.slider1 - 1;
            string text = (string)args.slider2;

            int xc;
            int yc;
            if (args.x < 0D)
            {
                xc = srcbmp.wbmp.PixelWidth / 2;
                yc = srcbmp.wbmp.PixelHeight / 2;
            }
            else
            {
                xc = Convert.ToInt32(args.x);
                yc = Convert.ToInt32(args.y);
            }

            // Font size comes from args.bmp, not srcbmp. It is the smaller side divided by 25,
            // rounded, then clamped to 12 to 96. For example 800×600 gives 24, 3000×2000 gives 80,
            // and 200×150 gives 6, which is raised to 12.
            double fontsize = System.Math.Min(((double)args.bmp.PixelWidth) / 25.0, ((double)args.bmp.PixelHeight) / 25.0);
            fontsize = System.Math.Round(fontsize);
            fontsize = System.Math.Min(96.0, fontsize);
            fontsize = System.Math.Max(12.0, fontsize);
            // Zoom is applied after the clamp, so a preview font size may fall outside 12 to 96.
            if (engine.portion)
            {
                // On Preview, apply zoom for same apparence as full size image
                fontsize = fontsize * engine.zoom;
            }

            // The drawing creates Canvas, Image and TextBlock elements and renders them, which
            // must happen on the UI thread. A worker thread therefore queues the drawing with
            // BeginInvoke and blocks until the delegate signals. engine.uithread must be true when
            // the call already runs on the UI thread, or WaitOne would block the very thread that
            // must run the delegate.
            if (engine.uithread)
            {
                OPIAddTextBubble(dstbmp, srcbmp, Type, text, fontsize, xc, yc);
            }
            else
            {
                // We are Creating an AutoResetEvent object  
                // setting its initial state to false, which blocks the threads  
                using (AutoResetEvent are = new AutoResetEvent(false))
                {
                    // We are moving to our main UI thread  
                    // and then calling our static function.  
                    Deployment.Current.Dispatcher.BeginInvoke(
                    delegate
                    {
                        // Type, text, fontsize and the centre are captured by the delegate, so
                        // they are fixed before it is queued.
                        OPIAddTextBubble(dstbmp, srcbmp, Type, text, fontsize, xc, yc);

                        // We are settings the state of the   
                        // AutoResetEvent to true allowing  
                        // our threads to proceed.  
                        are.Set();
                    });

                    // We are suspending current threads until  
                    // are.Set() is called on the AutoResetEvent  
                    are.WaitOne();
                }
            }
            // Return true = Operation is completed
            return true;
        }

        /// <summary>
        /// Stacks three layers on a Canvas: the source picture, the scaled balloon and the wrapped
        /// text centred on (xc, yc). It then renders the canvas into dstbmp's bitmap. The source is
        /// one of the layers, so the result is the photo with the bubble on top.
        /// </summary>
        private static void OPIAddTextBubble(PSBitmap dstbmp, PSBitmap srcbmp, int Type, string text, double fontsize, int xc, int yc)
        {
            Canvas canvas = new Canvas();

            Image imagebmp = new Image();
            imagebmp.Source = srcbmp.wbmp;

            // Throws IndexOutOfRangeException when Type is outside the definition array, for
            // example when slider1 is 0.
            TextBubbleDefinition t = textBubbleDefinition[Type];

            // The balloon picture is loaded from a resource in this assembly, named by the chosen
            // definition, each time a bubble is drawn, and its stream closed once decoded.
            StreamResourceInfo sri = Application.GetResourceStream(new Uri(ApplicationEnvironment.AssemblyName + ";component/" + t.Name, UriKind.Relative));
            // A fresh BitmapImage is made on each call and decoded from the stream before the
            // stream is closed.
            bitmapimageballon = new BitmapImage();
            bitmapimageballon.SetSource(sri.Stream);
            sri.Stream.Close();
            Image imageballon = new Image();
            imageballon.Source = bitmapimageballon;
            // Target width-to-height ratio of the text area. For example a ClientRect of 200×100
            // gives 2, so the text is widened until it is at least twice as wide as it is tall.
            double ratio = Convert.ToDouble(t.ClientRect.Width) / Convert.ToDouble(t.ClientRect.Height);

            TextBlock textblock = new TextBlock();
            textblock.TextWrapping = TextWrapping.Wrap;
            textblock.TextAlignment = TextAlignment.Center;
            textblock.FontWeight = FontWeights.SemiBold;
            textblock.FontSize = fontsize;
            textblock.Foreground = new SolidColorBrush(Colors.Black);
            textblock.Text = text;
            // Starting narrow makes the text wrap onto several lines, and the loop below then
            // widens it step by step.
            textblock.Width = 3 * fontsize; // start with a small width
            textblock.InvalidateMeasure();
            // Widens by one font size per pass while the text is still narrower than the target
            // ratio, still spans more than one line (height above 1.3 font sizes), and is under
            // 1000 wide. With font size 24 the width goes 72, 96, 120 and so on. The 1000 limit
            // stops the loop for text that never reaches the ratio.
            while (textblock.ActualWidth < ratio * textblock.ActualHeight && textblock.ActualHeight > 1.3 * fontsize && textblock.Width < 1000)
            {
                textblock.Width = textblock.Width + fontsize;
                textblock.InvalidateMeasure();
            }
            // Shrinks the set width to the width the wrapped text actually uses, so the balloon is
            // sized to the text and not to the last loop step.
            textblock.Width = textblock.ActualWidth; // maximum required width
            textblock.InvalidateMeasure();

            // Later children of a Canvas draw above earlier ones, so the text sits on the balloon
            // and the balloon sits on the photo.
            canvas.Children.Add(imagebmp);
            canvas.Children.Add(imageballon);
            canvas.Children.Add(textblock);

            // Position textblock on image position
            textblock.Margin = new Thickness(xc - textblock.ActualWidth / 2, yc - textblock.ActualHeight / 2, 0, 0);

            // Resize imageballon approximatley at the same size as textblock
            double ratioX = textblock.ActualWidth / t.ClientRect.Width;
            double ratioY = textblock.ActualHeight / t.ClientRect.Height;
            // Taking the larger ratio lets the balloon's client area cover the text in both
            // directions. For example text of 240×60 in a 200×100 ClientRect gives ratioX 1.2 and
            // ratioY 0.6, so the whole balloon picture is scaled by 1.2.
            double ratioXY = System.Math.Max(ratioX, ratioY);
            imageballon.Width = ratioXY * Convert.ToDouble(bitmapimageballon.PixelWidth);
            imageballon.Height = ratioXY * Convert.ToDouble(bitmapimageballon.PixelHeight);

            // Position ballon image
            double Left = Convert.ToDouble(xc) - ratioXY * (t.ClientRect.Left + 0.5 * t.ClientRect.Width);
            double Top = Convert.ToDouble(yc) - ratioXY * (t.ClientRect.Top + 0.5 * t.ClientRect.Height);
            imageballon.Margin = new Thickness(Left, Top, 0, 0);

            // A WriteableBitmap shows rendered content only after Invalidate, so Render must be
            // followed by it.
            dstbmp.wbmp.Render(canvas, null);
            dstbmp.wbmp.Invalidate();
        }
        #endregion
        #endregion

        #region Sepia2

        #region operation size (structwithoutname)
        private static IntSize OPSSepia2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Three chained steps: 3 percent monochrome noise, sepia, and then the same channel-0
        /// shift that ends Sepia3. Only step 3 returns true.
        /// </summary>
        private static bool OPISepia2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int _step = engine.step;
            switch (_step)
            {
                case 1:
                    dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                    return false;
                case 2:
                    dstbmp.PSOISepia(srcbmp);
                    return false;

                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 30d / 255d, 225d / 255d, 0d, 200d / 255d);
                    return true;

                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }
        #endregion

        #endregion

        #region Grayscale
        #region operation size (structwithoutname)
        private static IntSize OPSGrayscale(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }

        /// <summary>
        /// One-pass grayscale that returns true whatever engine.step is.
        /// </summary>
        private static bool OPIGrayscale(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIGrayscale(srcbmp);

            return true;
        }
        #endregion
        #endregion


        #region AddHSL
        #region default value (STD)
        /// <summary>
        /// Hue slider spans −180 to 180 and is passed to the colour matrix unscaled.
        /// </summary>
        private static void OPDSlider1Def_AddHSL(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersHSLHueTitle;
            slider1.Range = new HSliderRange(-180d, 180d);
            slider1.InitValue = new HSliderItem(0d);
        }
        #endregion

        #region default value (STD)
        private static void OPDSlider2Def_AddHSL(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersHSLSaturationTitle;
            slider2.Range = new HSliderRange(-100d, 100d);
            slider2.InitValue = new HSliderItem(0d);
        }
        #endregion

        #region default value (STD)
        /// <summary>
        /// Sets up the lightness slider only when it does not already carry Uid 302. Re-running the
        /// setup after slider 1 or 2 changes therefore keeps the lightness value the user has set.
        /// </summary>
        private static void OPDSlider3Def_AddHSL(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            if (slider3.Uid != 302)
            {
                slider3.Uid = 302;
                slider3.Type = HSliderType.Double;
                slider3.Title = AppResources.SlidersHSLLightnessTitle;
                slider3.Range = new HSliderRange(-100d, 100d);
                slider3.InitValue = new HSliderItem(0d);
            }
        }
        #endregion

        #region operation size (structwithoutname)
        private static IntSize OPSAddHSL(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Saturation and lightness are divided by 100, so a slider value of 50 becomes 0.5 and the
        /// full range becomes −1 to 1. Hue goes through as set.
        /// </summary>
        private static bool OPIAddHSL(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            double hue = (double)args.slider1;

            double _satur = (double)args.slider2;
            double satur = _satur / 100d;

            double _lightn = (double)args.slider3;
            double lightn = _lightn / 100d;

            dstbmp.PSOIMatrixAddHSL(srcbmp, hue, satur, lightn);

            // Return true = Operation is completed
            return true;
        }
        #endregion
        #endregion

        #region Sepia1

        #region operation size (structwithoutname)
        private static IntSize OPSSepia1(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Only step 1 applies sepia. Step 0 and any other step copy the source unchanged.
        /// </summary>
        private static bool OPISepia1(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int _step = engine.step;
            switch (_step)
            {
                case 1:
                    dstbmp.PSOISepia(srcbmp);
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }
        #endregion
        #endregion

        #region AnalogRed3

        #region operation size (structwithoutname)
        private static IntSize OPSAnalogRed3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Six chained steps. The second channel is lowered by 0.06, channel 1 and then channel 0
        /// are shifted, then box blur 2 and 3 percent noise are applied. The chain ends with an
        /// oval vignette at 85 and 90 in black, where AnalogGreen1 uses 60 and then adds a seventh
        /// step.
        /// </summary>
        private static bool OPIAnalogRed3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int _step = engine.step;
            switch (_step)
            {
                case 1:
                    dstbmp.PSOIAddRGB(srcbmp, 0d, -0.06, 0d);
                    return false;
                case 2:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 1, 0d, 200d / 255d, 0d, 255d / 255d);
                    return false;
                case 3:
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 40d / 255d, 220d / 255d, 0d, 245d / 255d);
                    return false;
                case 4:
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2d, null, null));
                    return false;
                case 5:
                    dstbmp.PSOIAddNoise(srcbmp, 0.03, false);
                    return false;
                case 6:
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(85d, 90d, Colors.Black));
                    return true;

                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }
        #endregion

        #endregion

        #region SimpleColorEffects
        #region default value (STD)
        /// <summary>
        /// Effect-type picker over the shared type list, starting at its first entry.
        /// </summary>
        private static void OPDSlider1Def_SimpleColorEffects(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersTypeTitle;
            slider1.Range = new HSliderRange(SlidersRangeSimpleColorEffectsType);
            slider1.InitValue = new HSliderItem(SlidersRangeSimpleColorEffectsType[0]);
        }
        #endregion

        #region default value (STD)
        /// <summary>
        /// The second slider depends on the chosen effect. Only type 4 (Threshold) gets a 0 to 255
        /// level starting at 128. Every other type disables it with Uid 0. Unlike
        /// OPDSlider2Def_Disabled, this branch does not change the slider's Visibility.
        /// </summary>
        private static void OPDSlider2Def_SimpleColorEffects(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            // The unboxing cast needs slider1value to be a boxed int, so the discrete items must
            // carry int values.
            int _type = (int)slider1value;
            switch (_type)
            {
                case 4: // Threshold
                    slider2.Type = HSliderType.Double;
                    slider2.Title = AppResources.SlidersThresholdLevelTitle;
                    slider2.Range = new HSliderRange(0d, 255d);
                    slider2.InitValue = new HSliderItem(128d);
                    break;

                default:
                    slider2.Uid = 0;
                    slider2.Type = HSliderType.Disabled;
                    break;
            }
        }
        #endregion

        #region operation size (structwithoutname)
        private static IntSize OPSSimpleColorEffects(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Applies one of four single-pass colour effects and returns true in every branch. A type
        /// outside 1 to 4 copies the source.
        /// </summary>
        private static bool OPISimpleColorEffects(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int type = (int)args.slider1;
            switch (type)
            {
                case 1: // Grayscale
                    dstbmp.PSOIGrayscale(srcbmp);
                    break;
                case 2: // Sepia
                    dstbmp.PSOISepia(srcbmp);
                    break;
                case 3: // NegateColors
                    dstbmp.PSOINegateColors(srcbmp);
                    break;
                case 4: // Threshold
                    double _level = (double)args.slider2;
                    // The threshold level is inverted and scaled to 0 to 1. A slider value of 128
                    // gives 1 − 128/255 ≈ 0.498, 0 gives 1, and 255 gives 0.
                    double level = 1d - _level / 255d;
                    dstbmp.PSOIThreshold(srcbmp, level);
                    break;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    break;
            }
            // Return true = Operation is completed
            return true;
        }
        #endregion

        #endregion

        #region SoftEdgeBorder
        #region operation size (structwithoutname)
        /// <summary>
        /// The soft-edge border keeps the source size like the other operations here.
        /// </summary>
        private static IntSize OPSSoftEdgeBorder(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        #endregion

        #region operation implementation (structwithoutname)
        /// <summary>
        /// Takes no slider input. It always passes a fixed 0.05 and finishes in one call, ignoring
        /// engine and args.
        /// </summary>
        private static bool OPIStdSoftEdgeBorder(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            OPISoftEdgeBorder(dstbmp, srcbmp, 0.05d);
            return true;
        }
        #endregion
        #endregion
    }
}
