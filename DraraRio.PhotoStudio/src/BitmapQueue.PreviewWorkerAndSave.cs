/*
 * Defines per-operation callbacks and the preview, worker and save paths that drive them.
 * Slider-definition functions configure up to three HSliders, and a later slider can depend on
 * earlier values. Size functions give the output bitmap size, and image functions render a source
 * into a destination of that size, returning false while more numbered steps remain. Preview mode
 * renders previewBitmap0 into previewBitmap1 on each value change. Worker mode runs an operation
 * either at once on the calling thread or one step per BackgroundWorker job, feeding each step's
 * output into the next, then stacks the old CurrentBitmap and replaces it. The shared
 * operationMode field keeps preview and worker from starting while another operation is active.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Media.Effects;
using DraraRio.Media.Imaging;
using System.Windows.Controls;
using Microsoft.Phone.Info;
using DraraRio.Math;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Shell;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        private static bool OPIAddRGB(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Slider values are read as percentages and clamped to ±0.99, so a slider at 150
            // becomes 1.5 and then 0.99, and -40 becomes -0.4.
            double v1 = (double)args.slider1 / 100.0;
            double v2 = (double)args.slider2 / 100.0;
            double v3 = (double)args.slider3 / 100.0;
            v1 = MathExtensions.Bound(v1, -0.99, 0.99);
            v2 = MathExtensions.Bound(v2, -0.99, 0.99);
            v3 = MathExtensions.Bound(v3, -0.99, 0.99);
            dstbmp.PSOIAddRGB(srcbmp, v1, v2, v3);
            return true;
        }
        /// <summary>
        /// Uid 110 tags this slider, and its choices and initial value are taken from the range
        /// list shared with the colour-pop action, using its first entry.
        /// </summary>
        private static void OPDSlider1Def_FixRedEyes(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Uid = 110;
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersDirectDrawingActionTitle;
            slider1.Range = new HSliderRange(BitmapQueue.SlidersRangeColorPopAction);
            slider1.InitValue = new HSliderItem(BitmapQueue.SlidersRangeColorPopAction[0]);
        }
        /// <summary>
        /// Slider 1 must hold a boxed int or the cast throws; the value 1 turns slider 2 into an
        /// info line, and any other value disables it and resets its Uid to 0.
        /// </summary>
        private static void OPDSlider2Def_FixRedEyes(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            int v1 = (int)slider1value;
            if (v1 == 1)
            {
                slider2.Type = HSliderType.Info;
                slider2.Title = null;
                slider2.Range = null;
                slider2.InitValue = new HSliderItem(AppResources.SlidersFixRedEyesInfo);
            }
            else
            {
                slider2.Uid = 0;
                slider2.Type = HSliderType.Disabled;
            }
        }
        /// <summary>
        /// Red-eye repair keeps the source dimensions.
        /// </summary>
        private static IntSize OPSFixRedEyes(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIFixRedEyes(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int x = Convert.ToInt32(args.x);
            int y = Convert.ToInt32(args.y);
            // The correction radius is 24 screen units turned into image pixels: at zoom 2 it is
            // 12, at zoom 0.5 it is 48. Zoom must be nonzero, since 24.0/0 is infinity and
            // Convert.ToInt32 then throws.
            int r = Convert.ToInt32(24.0 / engine.zoom);
            // A negative coordinate means no point was picked, so the repair call is skipped.
            if ((x >= 0) && (y >= 0))
            {
                dstbmp.PSOIFixRedEyes(srcbmp, x, y, r);
            }
            return true;
        }
        private static void OPDSlider1Def_AddFrame(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Discrete;
            slider1.Title = AppResources.SlidersFrameTypeTitle;
            slider1.Range = new HSliderRange(BitmapQueue.SlidersRangeAddFrameType);
            slider1.InitValue = new HSliderItem(BitmapQueue.SlidersRangeAddFrameType[0]);
        }
        /// <summary>
        /// Frame types 1 to 3 take a colour in slider 2 and type 6 takes title text in slider 2;
        /// OPIAddFrame casts slider 2 to match, so these cases must stay in step with it.
        /// </summary>
        private static void OPDSlider2Def_AddFrame(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            int v1 = (int)slider1value;
            if ((v1 == 1) || (v1 == 2) || (v1 == 3))
            {
                slider2.Type = HSliderType.Color;
                slider2.Title = AppResources.SlidersColorTitle;
                slider2.TextChange = AppResources.SlidersColorTextChange;
                slider2.InitValue = new HSliderItem(Colors.White);
            }
            else if (v1 == 6)
            {
                slider2.Type = HSliderType.Text;
                slider2.Title = AppResources.SlidersFrameTitleTitle;
                slider2.Range = null;
                slider2.InitValue = new HSliderItem(AppResources.SlidersFrameTitleSample);
            }
            else
            {
                slider2.Uid = 0;
                slider2.Type = HSliderType.Disabled;
            }
        }
        /// <summary>
        /// Only frame type 3 uses a third slider, for its title. When Uid is already 301 the slider
        /// is left as it stands, so repeated calls do not rebuild it.
        /// </summary>
        private static void OPDSlider3Def_AddFrame(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            int v1 = (int)slider1value;
            if (v1 == 3)
            {
                if (slider3.Uid != 301)
                {
                    slider3.Uid = 301;
                    slider3.Type = HSliderType.Text;
                    slider3.Title = AppResources.SlidersFrameTitleTitle;
                    slider3.Range = null;
                    slider3.InitValue = new HSliderItem(AppResources.SlidersFrameTitleSample);
                }
            }
            else
            {
                slider3.Uid = 0;
                slider3.Type = HSliderType.Disabled;
            }
        }
        /// <summary>
        /// The border fractions here (0.025, 0.05, 0.075) must equal the ones OPIAddFrame draws
        /// with, because the destination bitmap is allocated at this size before the image function
        /// runs.
        /// </summary>
        private static IntSize OPSAddFrame(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int v1 = (int)args.slider1;
            if (v1 == 1)
                return TransformSize_RectangleBorder(srcbmp, 0.025);
            else if (v1 == 2)
                return TransformSize_RectangleBorder(srcbmp, 0.05);
            else if (v1 == 3)
                return TransformSize_RectangleBorder(srcbmp, 0.075);
            else if (v1 == 4)
                return OPSSoftEdgeBorder(srcbmp, engine, args);
            else if (v1 == 5)
                return OPSNoisyEdgeBorder(srcbmp, engine, args);
            else if (v1 == 6)
                return OPSPolaroidBorder(srcbmp, engine, args);
            else
                return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIAddFrame(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int v1 = (int)args.slider1;
            int colorargb = 0;
            // Slider 2 is a Color only for frame types 1 to 3; for type 6 it is a string, so the
            // colour cast is limited to these types.
            if ((v1 == 1) || (v1 == 2) || (v1 == 3))
            {
                Color color = (Color)args.slider2;
                colorargb = ColorExtensions.RGBtoINT(color);
            }

            // Types without a title pass an empty string; type 3 reads its title from slider 3 and
            // type 6 from slider 2.
            string title = "";
            if (v1 == 3)
                title = (string)args.slider3;
            else if (v1 == 6)
                title = (string)args.slider2;

            if (v1 == 1)
            {
                TransformImage_RectangleBorder(dstbmp, srcbmp, 0.025, colorargb);
            }
            else if (v1 == 2)
            {
                TransformImage_RectangleBorder(dstbmp, srcbmp, 0.05, colorargb);
            }
            else if (v1 == 3)
            {
                // engine.uithread must match the real thread: if this ran on the UI thread with
                // the flag false, WaitOne would block the very dispatcher the work was queued to.
                if (engine.uithread)
                {
                    TransformImage_RectangleBorderEx(dstbmp, srcbmp, 0.075, colorargb, title);
                }
                else
                {
                    // Off the UI thread, the titled border is queued to the dispatcher and the
                    // worker thread waits on the event, so dstbmp is fully drawn before this
                    // function returns true.
                    using (AutoResetEvent autoResetEvent = new AutoResetEvent(false))
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(delegate
                        {
                            TransformImage_RectangleBorderEx(dstbmp, srcbmp, 0.075, colorargb, title);
                            autoResetEvent.Set();
                        });
                        autoResetEvent.WaitOne();
                    }
                }
            }
            else if (v1 == 4)
            {
                OPIStdSoftEdgeBorder(dstbmp, srcbmp, engine, args);
            }
            else if (v1 == 5)
            {
                OPIStdNoisyEdgeBorder(dstbmp, srcbmp, engine, args);
            }
            else if (v1 == 6)
            {
                OPIStdPolaroidBorder(dstbmp, srcbmp, engine, args);
            }

            return true;
        }

        #region Preview Sliders Operation
        /// <summary>
        /// Returns to OperationMode.None and drops both preview bitmaps; StartPreviewOperation and
        /// StartWorkerOperation refuse to start until the mode is None again.
        /// </summary>
        public void ResetPreviewOperation()
        {
            operationMode = OperationMode.None;
            previewOperation = null;
            slidersOperation = null;
            previewBitmap0 = null;
            previewBitmap1 = null;
        }

        /// <summary>
        /// Fails when no operation is given or any preview or worker operation is active.
        /// previewBitmap0 is not set here, yet PreviewOperation_ValueChanged reads it as its
        /// source.
        /// </summary>
        public bool StartPreviewOperation(OperationDefinition operation)
        {
            if ((operation == null) || (operationMode != OperationMode.None))
                return false;

            previewOperation = operation;
            slidersOperation = operation;
            operationMode = OperationMode.Preview;
            return true;
        }

        /// <summary>
        /// Needs StartPreviewOperation to have run first, or previewOperation is null. For
        /// variable-size operations a new previewBitmap1 is allocated on every change; for
        /// fixed-size ones the existing previewBitmap1 is reused and must already have the right
        /// size.
        /// </summary>
        public void PreviewOperation_ValueChanged(object sender, EngineArgs engine, OperationArgs values)
        {
            if (!previewOperation.fixedSize)
            {
                IntSize size = previewOperation.transformSize(previewBitmap0, engine, values);
                previewBitmap1 = new PSBitmap(size.Width, size.Height);
            }
            previewOperation.transformImage(previewBitmap1, previewBitmap0, engine, values);
        }
        #endregion

        private static IntSize OPSBlur(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIBlur(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIBlur(srcbmp);
            return true;
        }
        private static IntSize OPSAnalogBlue3(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        /// <summary>
        /// A stepped operation: the worker calls it with engine.step 1, 2, 3 and so on, each call
        /// reading the previous step's output. False asks for another step and true ends the run
        /// after step 9. Levels are given on a 0–255 scale and divided by 255, so 35 becomes about
        /// 0.137.
        /// </summary>
        private static bool OPIAnalogBlue3(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1: // Normalize image level
                    dstbmp.PSOIAutoLevel(srcbmp);
                    return false;
                case 2: // Red
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 1, 35.0 / 255.0, 210.0 / 255.0, 0, 195.0 / 255.0);
                    return false;
                case 3: // Green
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 30.0 / 255.0, 220.0 / 255.0, 0, 200.0 / 255.0);
                    return false;
                case 4: // Blue
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 3, 0, 225.0 / 255.0, 40.0 / 255.0, 1);
                    return false;
                case 5: // Luminosity
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 0, 20.0 / 255.0, 235.0 / 255.0, 0, 1);
                    return false;
                case 6:
                    // Box blur gets its radius, 2.5, through slider 1 of a fresh argument set.
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.5, null, null));
                    return false;
                case 7:
                    dstbmp.PSOIAddNoise(srcbmp, 0.1, false);
                    return false;
                case 8:
                    dstbmp.PSOIAddPlainColor(srcbmp, Color.FromArgb(255, 0, 128, 255), 0.25);
                    return false;
                case 9: // Vignetting
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(85.0, 96.0, Colors.Black));
                    return true;
                // Any step outside 1–9 copies the source unchanged and ends the run.
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }

        public bool Load()
        {
            return LoadCurrentFromIsolatedStorage();
        }

        /// <summary>
        /// The result reflects only the isolated-storage save. The library copy is made only when
        /// not in trial mode, auto-save is on and the bitmap has changed since the last library
        /// save; a null CurrentBitmap returns false and saves nothing.
        /// </summary>
        public bool Save()
        {
            bool ret = false;
            if (CurrentBitmap != null)
            {
                ret = SaveCurrentToIsolatedStorage();
                if (!TrialMode.IsTrialMode() && ApplicationSettings.S.SettingAutoSave) // and modifications in image
                {
                    if (BitmapModified)
                        SaveBitmapToLibrarySync(CurrentBitmap, GetAutoSaveFilename(), 95);
                }
            }

            return ret;
        }

        private string GetAutoSaveFilename()
        {
            // The counter is post-incremented, so PSN 42 yields "PS_000042.jpg" and leaves PSN at
            // 43. Values past 999999 simply print more digits.
            return "PS_" + ((ApplicationSettings.S.PSN++)).ToString("000000") + ".jpg";
        }

        private void SaveBitmapToLibrarySync(PSBitmap psbmp, string name, int quality)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    int psbmpwidth = psbmp.wbmp.PixelWidth;
                    int psbmpheight = psbmp.wbmp.PixelHeight;
                    // Square images are saved one row short, so 1000×1000 is written as 1000×999.
                    if (psbmpwidth == psbmpheight)
                        psbmpheight--;

                    psbmp.wbmp.SaveJpeg(stream, psbmpwidth, psbmpheight, 0, quality);
                    // SaveJpeg leaves the stream at its end, and SavePicture reads from the
                    // current position, so it is rewound first.
                    stream.Seek(0L, SeekOrigin.Begin);

                    Microsoft.Xna.Framework.Media.MediaLibrary library = new Microsoft.Xna.Framework.Media.MediaLibrary();
                    library.SavePicture(name, stream);
                    // Any failure is swallowed before this line, leaving BitmapModified true so a
                    // later Save tries the library export again.
                    BitmapModified = false;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reports the BitmapLoaded flag; pixels are not examined.
        /// </summary>
        public bool IsImageNonEmpty()
        {
            return BitmapLoaded;
        }

        private static IntSize OPSHorizontalMirror(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIHorizontalMirror(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            dstbmp.PSOIHorizontalMirror(srcbmp);
            return true;
        }

        #region Worker
        /// <summary>
        /// Passes null engine and args, so a new EngineArgs is created and the operation gets no
        /// slider values.
        /// </summary>
        public bool StartWorkerOperation(OperationDefinition operation)
        {
            return StartWorkerOperation(operation, null, null);
        }

        /// <summary>
        /// Returns true only when an asynchronous run was started and WorkerOperationCompleted will
        /// follow. It returns false both when refused (null operation, active mode, busy worker)
        /// and when a synchronous operation already finished here without raising the event.
        /// </summary>
        public bool StartWorkerOperation(OperationDefinition operation, EngineArgs engine, OperationArgs args)
        {
            if ((operation == null) || (operationMode != OperationMode.None) || bgOpWorker.IsBusy)
                return false;

            workerOperation = operation;
            if (engine == null)
                workerEngine = new EngineArgs();
            else
                workerEngine = engine;
            workerEngine.EnterWorkerMode();
            workerArguments = args;

            // Synchronous path: one transformImage call on the calling thread, and its step return
            // value is ignored. The previous bitmap is stacked before CurrentBitmap is replaced,
            // which keeps the old image in the queue.
            if (!workerOperation.run_async)
            {
                operationMode = OperationMode.Worker;
                workerEngine.uithread = true;

                // Transform image :
                IntSize newSize = workerOperation.transformSize(CurrentBitmap, workerEngine, args);
                workerBitmap2 = new PSBitmap(newSize.Width, newSize.Height);
                workerOperation.transformImage(workerBitmap2, CurrentBitmap, workerEngine, args);

                StackBitmapInQueue();
                CurrentBitmap = workerBitmap2;
                workerBitmap2 = null;

                operationMode = OperationMode.None;
                workerOperation = null;
                BitmapModified = true;

                return false;
            }
            else
            {
                operationMode = OperationMode.Worker;
                workerEngine.uithread = false;

                // WorkerOperationDoOneStep moves workerBitmap2 into workerBitmap1 as the step's
                // source, so seeding workerBitmap2 with CurrentBitmap makes step 1 read the
                // current image.
                workerBitmap2 = CurrentBitmap;
                workerEngine.step = 1;
                WorkerOperationDoOneStep();

                return true;
            }
        }

        /// <summary>
        /// Each step sizes its destination from the current step's input and step number, so a step
        /// may change dimensions. A new BackgroundWorker is built per step with its handlers
        /// attached.
        /// </summary>
        private void WorkerOperationDoOneStep()
        {
            workerBitmap1 = workerBitmap2;
            IntSize newSize = workerOperation.transformSize(workerBitmap1, workerEngine, workerArguments);
            workerBitmap2 = new PSBitmap(newSize.Width, newSize.Height);

            bgOpWorker = new BackgroundWorker();
            bgOpWorker.WorkerReportsProgress = false;
            bgOpWorker.WorkerSupportsCancellation = false;
            bgOpWorker.DoWork += new DoWorkEventHandler(bgOpWorker_DoWork);
            bgOpWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgOpWorker_RunWorkerCompleted);
            bgOpWorker.RunWorkerAsync(new WorkerOperationsArgs(workerBitmap1, workerBitmap2));
        }

        /// <summary>
        /// Runs on a background thread and reads the shared workerOperation, workerEngine and
        /// workerArguments, which StartWorkerOperation keeps fixed while operationMode is Worker.
        /// Source, destination and the completion flag are handed back through e.Result.
        /// </summary>
        private void bgOpWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool stepsCompleted = false;
            stepsCompleted = workerOperation.transformImage((e.Argument as WorkerOperationsArgs).dstbmp, (e.Argument as WorkerOperationsArgs).srcbmp, workerEngine, workerArguments);

            e.Result = new WorkerOperationsArgs((e.Argument as WorkerOperationsArgs).srcbmp, (e.Argument as WorkerOperationsArgs).dstbmp, stepsCompleted);
        }
        /// <summary>
        /// Runs when a step's job ends. An unfinished run bumps engine.step and chains the next
        /// job, whose source is this step's destination. Intermediate bitmaps are dropped; only the
        /// final result replaces CurrentBitmap.
        /// </summary>
        private void bgOpWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bool stepsCompleted = (e.Result as WorkerOperationsArgs).stepsCompleted;
            if (!stepsCompleted)
            {
                workerEngine.step++;
                WorkerOperationDoOneStep();
            }
            else
            {
                // Finishing resets the mode and the operation before raising WorkerOperationCompleted, so a handler can
                // start a new operation right away.
                StackBitmapInQueue();
                CurrentBitmap = (e.Result as WorkerOperationsArgs).dstbmp;
                workerBitmap1 = null;
                workerBitmap2 = null;

                operationMode = OperationMode.None;
                workerOperation = null;
                BitmapModified = true;

                if (WorkerOperationCompleted != null)
                {
                    RoutedEventArgs args = new RoutedEventArgs();
                    WorkerOperationCompleted(this, args);
                }
            }
        }
        #endregion

        /// <summary>
        /// Histo2 sliders choose a low and high bound on 0–255, starting at (0, 255), the full
        /// range. The histogram comes from bq.CurrentBitmap, which must not be null.
        /// </summary>
        private static void OPDSlider1Def_ShiftRGB(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Histo2;
            slider1.Title = AppResources.SlidersRGBRedTitle;
            slider1.Range = new HSliderRange(0.0, 255.0);
            slider1.InitValue = new HSliderItem(new Bidouble(0.0, 255.0));
            slider1.SetHisto2Histo(bq.CurrentBitmap.HistoSHR);
        }
        private static void OPDSlider2Def_ShiftRGB(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Histo2;
            slider2.Title = AppResources.SlidersRGBGreenTitle;
            slider2.Range = new HSliderRange(0.0, 255.0);
            slider2.InitValue = new HSliderItem(new Bidouble(0.0, 255.0));
            slider2.SetHisto2Histo(bq.CurrentBitmap.HistoSHG);
        }
        private static void OPDSlider3Def_ShiftRGB(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            // The Uid 306 check keeps an already built blue slider from being set up again.
            if (slider3.Uid != 306)
            {
                slider3.Uid = 306;
                slider3.Type = HSliderType.Histo2;
                slider3.Title = AppResources.SlidersRGBBlueTitle;
                slider3.Range = new HSliderRange(0.0, 255.0);
                slider3.InitValue = new HSliderItem(new Bidouble(0.0, 255.0));
                slider3.SetHisto2Histo(bq.CurrentBitmap.HistoSHB);
            }
        }
        private static IntSize OPSShiftRGB(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIShiftRGB(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            Bidouble slider1value = (Bidouble)args.slider1;
            Bidouble slider2value = (Bidouble)args.slider2;
            Bidouble slider3value = (Bidouble)args.slider3;
            // Each bound is mapped from 0–255 to 0–1, so the initial (0, 255) pairs become (0, 1)
            // for every channel.
            dstbmp.PSOIShiftRGB(srcbmp, slider1value.value1 / 255.0, slider1value.value2 / 255.0, slider2value.value1 / 255.0, slider2value.value2 / 255.0, slider3value.value1 / 255.0, slider3value.value2 / 255.0);
            return true;
        }
        private static void OPDSlider1Def_Bulge(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersDistortionRadiusTitle;
            slider1.Range = new HSliderRange(0.0, 50.0);
            slider1.InitValue = new HSliderItem(10.0);
        }
        private static void OPDSlider2Def_Bulge(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersDistortionQTitle;
            slider2.Range = new HSliderRange(0.0, 40.0);
            slider2.InitValue = new HSliderItem(10.0);
        }
        private static IntSize OPSBulge(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIBulge(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // The radius is slider 1 as a percentage of the shorter side of args.bmp: 10 on an
            // 800×600 image gives 60 pixels. Slider 2's 0–40 range maps to a 0–1 stretch, so 10
            // gives 0.25.
            double offset = (double)args.slider1 / 100.0 * Convert.ToDouble(System.Math.Min(args.bmp.PixelWidth, args.bmp.PixelHeight));
            double stretch = (double)args.slider2 / 40.0;

            int dx, dy;
            // A negative x means no point was chosen, and the effect is centred on srcbmp; note
            // the radius is measured on args.bmp, not srcbmp.
            if (args.x < 0)
            {
                dx = srcbmp.wbmp.PixelWidth / 2;
                dy = srcbmp.wbmp.PixelHeight / 2;
            }
            else
            {
                dx = Convert.ToInt32(args.x);
                dy = Convert.ToInt32(args.y);
            }
            // engine.quickanddirty picks the faster variant; both receive the same arguments plus
            // engine.zoom.
            if (engine.quickanddirty)
                dstbmp.PSOIBulge_QuickAndDirty(srcbmp, offset, stretch, dx, dy, engine.zoom);
            else
                dstbmp.PSOIBulge(srcbmp, offset, stretch, dx, dy, engine.zoom);

            return true;
        }
        private static void OPDSlider1Def_Pinch(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersDistortionRadiusTitle;
            slider1.Range = new HSliderRange(0.0, 50.0);
            slider1.InitValue = new HSliderItem(10.0);
        }
        private static void OPDSlider2Def_Pinch(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersDistortionQTitle;
            slider2.Range = new HSliderRange(0.0, 40.0);
            slider2.InitValue = new HSliderItem(10.0);
        }
        private static IntSize OPSPinch(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPIPinch(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            // Same mapping as the bulge: slider 1 percent of the shorter side of args.bmp, and
            // slider 2 over 40.
            double offset = (double)args.slider1 / 100.0 * Convert.ToDouble(System.Math.Min(args.bmp.PixelWidth, args.bmp.PixelHeight));
            double stretch = (double)args.slider2 / 40.0;

            int dx;
            int dy;
            if (args.x < 0)
            {
                dx = srcbmp.PixelWidth / 2;
                dy = srcbmp.PixelHeight / 2;
            }
            else
            {
                dx = Convert.ToInt32(args.x);
                dy = Convert.ToInt32(args.y);
            }
            if (engine.quickanddirty)
                dstbmp.PSOIPinch_QuickAndDirty(srcbmp, offset, stretch, dx, dy, engine.zoom);
            else
                dstbmp.PSOIPinch(srcbmp, offset, stretch, dx, dy, engine.zoom);

            return true;
        }
        private static void OPDSlider1Def_TestSCurves(ref HSlider slider1, BitmapQueue bq)
        {
            slider1.Type = HSliderType.Double;
            slider1.Title = AppResources.SlidersRGBRedTitle;
            slider1.Range = new HSliderRange(0.0, 100.0);
            slider1.InitValue = new HSliderItem(0.0);
        }
        private static void OPDSlider2Def_TestSCurves(ref HSlider slider2, object slider1value, BitmapQueue bq)
        {
            slider2.Type = HSliderType.Double;
            slider2.Title = AppResources.SlidersRGBGreenTitle;
            slider2.Range = new HSliderRange(0.0, 100.0);
            slider2.InitValue = new HSliderItem(0.0);
        }
        private static void OPDSlider3Def_TestSCurves(ref HSlider slider3, object slider1value, object slider2value, BitmapQueue bq)
        {
            if (slider3.Uid != 305)
            {
                slider3.Uid = 305;
                slider3.Type = HSliderType.Double;
                slider3.Title = AppResources.SlidersRGBBlueTitle;
                slider3.Range = new HSliderRange(0.0, 100.0);
                slider3.InitValue = new HSliderItem(0.0);
            }
        }
        private static IntSize OPSTestSCurves(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        private static bool OPITestSCurves(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            double v1 = (double)args.slider1 / 100.0;
            double v2 = (double)args.slider2 / 100.0;
            double v3 = (double)args.slider3 / 100.0;

            // Each channel gets a spline through four points lifted by the slider fraction: at 0
            // they lie on the identity line (0,0), (64,64), (128,128), (255,255); at 1 they become
            // (0,48), (64,96), (128,136), (255,255), brightening shadows most.
            SplineCurve curveR = new SplineCurve(new Point[] { new Point(0, Convert.ToInt32(48.0 * v1)), new Point(64, 64 + Convert.ToInt32(32.0 * v1)), new Point(128, 128 + Convert.ToInt32(8.0 * v1)), new Point(255, 255) });
            byte[] tableR = new byte[256];
            for (int i = 0; i < 256; i++)
                tableR[i] = Convert.ToByte(System.Math.Round(curveR.f(Convert.ToDouble(i))));
            SplineCurve curveG = new SplineCurve(new Point[] { new Point(0, Convert.ToInt32(48.0 * v2)), new Point(64, 64 + Convert.ToInt32(32.0 * v2)), new Point(128, 128 + Convert.ToInt32(8.0 * v2)), new Point(255, 255) });
            byte[] tableG = new byte[256];
            for (int i = 0; i < 256; i++)
                tableG[i] = Convert.ToByte(System.Math.Round(curveG.f(Convert.ToDouble(i))));
            SplineCurve curveB = new SplineCurve(new Point[] { new Point(0, Convert.ToInt32(48.0 * v3)), new Point(64, 64 + Convert.ToInt32(32.0 * v3)), new Point(128, 128 + Convert.ToInt32(8.0 * v3)), new Point(255, 255) });
            byte[] tableB = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                tableB[i] = Convert.ToByte(System.Math.Round(curveB.f(Convert.ToDouble(i))));
            }

            dstbmp.PSOITransformRGBLevels(srcbmp, tableR, tableG, tableB);
            return true;
        }


        private static IntSize OPSAnalogBlue2(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            return OPSIdentity(srcbmp, engine, args);
        }
        /// <summary>
        /// Eight-step variant of the analog-blue chain: no separate luminosity step, stronger noise
        /// (0.15), pure blue tint, and vignetting at 90; step 8 ends the run, and any step outside
        /// 1–8 copies the source and ends.
        /// </summary>
        private static bool OPIAnalogBlue2(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            switch (engine.step)
            {
                case 1: // Normalize image level
                    dstbmp.PSOIAutoLevel(srcbmp);
                    return false;
                case 2: // Red
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 1, 35.0 / 255.0, 210.0 / 255.0, 0, 195.0 / 255.0);
                    return false;
                case 3: // Green
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 2, 30.0 / 255.0, 220.0 / 255.0, 0, 200.0 / 255.0);
                    return false;
                case 4: // Blue
                    dstbmp.PSOIAdvShiftRGB(srcbmp, 3, 0, 225.0 / 255.0, 40.0 / 255.0, 1);
                    return false;
                case 5:
                    OPIBoxblur(dstbmp, srcbmp, engine, new OperationArgs(2.5, null, null));
                    return false;
                case 6:
                    dstbmp.PSOIAddNoise(srcbmp, 0.15, false);
                    return false;
                case 7:
                    dstbmp.PSOIAddPlainColor(srcbmp, Color.FromArgb(255, 0, 0, 255), 0.25);
                    return false;
                case 8: // Vignetting
                    OPIAddOvaleVignetting(dstbmp, srcbmp, engine, new OperationArgs(90.0, 96.0, Colors.Black));
                    return true;
                default:
                    OPIIdentity(dstbmp, srcbmp, null, null);
                    return true;
            }
        }


        private static IntSize OPSPolaroidBorder(PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            int px = srcbmp.wbmp.PixelWidth;
            int py = srcbmp.wbmp.PixelHeight;
            // The border unit is a twentieth of the shorter side, using integer division. For
            // 1000×800, pb is 40, giving 1080×980: 2pb across the width and 4.5pb down the height,
            // where (pb*9)/2 truncates, so pb 41 adds 184 rows.
            int pb = System.Math.Min(srcbmp.wbmp.PixelWidth / 20, srcbmp.wbmp.PixelHeight / 20);
            return new IntSize(px + (pb * 2), py + ((pb * 9) / 2));
        }
    }
}
