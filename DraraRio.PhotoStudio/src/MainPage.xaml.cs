/*
 * Runs the main photo-editing page: pictures come in from the camera, the photo library, a media
 * token or an app resource and go into the BitmapQueue held by the App object. From there the user
 * applies effects, crops, undoes or redoes changes, and saves a JPEG to the media library on a
 * background worker. StartOperation looks up each effect by type and routes it by its mode. In
 * Preview and Direct modes up to three sliders and a cursor write into the static operationArgs
 * and engineArgs, which go to the queue's rendering calls. In Worker mode a busy popup stays up
 * until the queue raises WorkerOperationCompleted, and cropping uses a Selection mode with
 * draggable handles. bitmapQueue.operationMode is the state that the slider, drag, OK, Cancel,
 * back-key and most menu-enabling code reads to decide what runs, and every mode change also
 * switches multiTouchImage between pan/zoom and single-finger cursor picking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.IO;
using System.Diagnostics;
using System.Windows.Navigation;

using DraraRio.Phone.Controls;
using DraraRio.Math;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Static, so one instance is shared by every MainPage instance. It carries slider values,
        /// the cursor position and the source bitmap into the queue's operations. Each slider mode
        /// overwrites x, y and bmp on entry, but slider1 to slider3 are set only for sliders that
        /// have a definition, so a field an operation doesn't define keeps its value from an
        /// earlier operation.
        /// </summary>
        private static OperationArgs operationArgs = new OperationArgs();
        /// <summary>
        /// Rendering settings passed next to operationArgs. Each time a slider mode starts it is
        /// switched with EnterDirectMode or EnterPreviewMode, and zoom is copied from
        /// multiTouchImage.
        /// </summary>
        private static EngineArgs engineArgs = new EngineArgs();

        // sliders
        private double slidersOperationargsXi = 0;
        /// <summary>
        /// Together with slidersOperationargsXi, this holds the last cursor position in bitmap
        /// coordinates. In Preview mode operationArgs.x and y hold preview coordinates instead, so
        /// at OK these two fields are copied back into operationArgs before the full-size worker
        /// run.
        /// </summary>
        private double slidersOperationargsYi = 0;

        // bitmap queue management
        private BitmapQueue bitmapQueue = null;
        
        // preferences
        private Themes themes = new Themes();

        // singleton
        private App app = null;

        // view model
        private ViewModel _viewModel;

        // ---------------------------------------------------------------
        // multitouch image management: capabilities 
        // ---------------------------------------------------------------

        private void MultiTouchImage_DisableMultiTouch()
        {
            multiTouchImage.MultiTouchEnable = false;
        }

        /// <summary>
        /// Browsing mode: pan and pinch-zoom. Most callers pair this with
        /// MultiTouchImage_DisableSingleTouch, while the slider modes do the opposite so that one
        /// finger moves the effect cursor instead of panning.
        /// </summary>
        private void MultiTouchImage_EnableMultiTouch()
        {
            multiTouchImage.MultiTouchEnableDelayMs = 200;
            multiTouchImage.MultiTouchEnable = true;
        }

        private void MultiTouchImage_DisableSingleTouch()
        {
            multiTouchImage.SingleTouchEnable = false;
        }

        private void MultiTouchImage_EnableSingleTouch()
        {
            multiTouchImage.SingleTouchEnable = true;
        }


        #region Operation - DirectOperation

        /// <summary>
        /// The queue decides first whether the operation may start. If it refuses, the page and its
        /// controls stay exactly as they were. If it accepts, the page enters slider mode, which
        /// reads bitmapQueue.directOperation for its title.
        /// </summary>
        private void StartDirectOperation(OperationDefinition operation)
        {
            bool bOperationStarted = bitmapQueue.StartDirectOperation(operation);
            if (!bOperationStarted) return;
            DirectOperation_EnterSliderMode();
        }


        /// <summary>
        /// Direct mode renders into a bitmap with the same pixel size as CurrentBitmap and shows
        /// that bitmap in place of the picture. So OK can commit it as it stands, and Cancel only
        /// has to show CurrentBitmap again.
        /// </summary>
        private void DirectOperation_EnterSliderMode()
        {
            // += Multitouch Image : Direct Operation         
            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_EnableSingleTouch();
            multiTouchImage.EnterDirectMode();

            // initialize arguments
            bitmapQueue.previewBitmap1 = new PSBitmap(
                bitmapQueue.CurrentBitmap.PixelWidth,
                bitmapQueue.CurrentBitmap.PixelHeight);
            // OPIIdentity fills the freshly allocated preview from CurrentBitmap before it is
            // shown, so the display never starts from an unfilled bitmap of the right size.
            BitmapQueue.OPIIdentity(bitmapQueue.previewBitmap1, bitmapQueue.CurrentBitmap, engineArgs, operationArgs);
            multiTouchImage.SetImage(bitmapQueue.previewBitmap1.wbmp);

            engineArgs.EnterDirectMode();
            // The zoom level is taken once here. It is refreshed only when the Uid 110 slider
            // switches back to single touch, because the user can zoom only while multi-touch is
            // on.
            engineArgs.zoom = multiTouchImage.GetZoomLevel();

            // The effect always reads from the committed bitmap, never from previewBitmap1, so
            // repeated renders don't stack the effect on itself.
            operationArgs.bmp = bitmapQueue.CurrentBitmap;

            // -= Menu Bar - Left Panel  / Right Panel
            BottomBar.Visibility = Visibility.Collapsed;
            btt1.Visibility = btt2.Visibility = Visibility.Collapsed;
            // Uids are cleared before the slider definitions run. A definition that doesn't assign
            // one leaves 0, so a Uid such as 110 from an earlier operation can't stay on the
            // slider and trigger the touch switching in DirectOperation_SliderValuesChanged.
            hSlider1.Uid = 0;
            hSlider2.Uid = 0;
            hSlider3.Uid = 0;

           //  += Sliders
            SlidersOperation_InitSlider1();
            // The sliders must be set up in the order 1, 2, 3, because slider2Def receives
            // hSlider1.Value and slider3Def receives both earlier values.
            SlidersOperation_InitSlider2();
            SlidersOperation_InitSlider3();
            // The starting cursor is the preview point (-1, -1). Its conversion to bitmap
            // coordinates through PIPtoBMP becomes the stored bitmap-space position, and that
            // position is used at OK if the user never moves the cursor.
            operationArgs.x = -1;
            operationArgs.y = -1;
            Point pp = new Point(operationArgs.x, operationArgs.y);
            Point pi = multiTouchImage.PIPtoBMP(pp);
            this.slidersOperationargsXi = pi.X;
            this.slidersOperationargsYi = pi.Y;
            // -= Sliders

            // += Bottom Panel
            tbbEffectName.Text = bitmapQueue.directOperation.title;
            // The bottom panel holds the OK and Cancel buttons, whose handlers dispatch on
            // operationMode back to this mode's handlers.
            MenuSlidersBottomPanel.Visibility = Visibility.Visible;
            // -= Bottom Panel

            // Beurk : Force Preview view update
            hSlider1.NotifyValueChangedNow();
        }

        /// <summary>
        /// In Direct mode a slider change doesn't re-render by itself. hSliders_ValueChanged has
        /// already copied the values into operationArgs, and they take effect at the next
        /// DirectOperation_PointerPositionChanged. Only the slider with Uid 110 does something
        /// here: it toggles the image between cursor picking and pan/zoom.
        /// </summary>
        private void DirectOperation_SliderValuesChanged(object sender)
        {
            HSlider source = (HSlider) sender;

            if (source.Uid == 110)
            {
                // The cast truncates the slider's double value, so only a value of exactly 1 (or
                // anything from 1 up to just under 2) selects cursor picking.
                int fromPan = (int) source.Value;
                if (fromPan == 1)
                {
                    MultiTouchImage_DisableMultiTouch();
                    MultiTouchImage_EnableSingleTouch();
                    // While pan/zoom was on, the user may have changed the zoom, so it is read
                    // again before rendering resumes with cursor input.
                    engineArgs.zoom = multiTouchImage.GetZoomLevel();
                }
                else
                {
                    // Any value other than 1 hands the image back to pan and pinch-zoom. Cursor
                    // events then stop, so no rendering happens until the slider returns to 1.
                    MultiTouchImage_EnableMultiTouch();
                    MultiTouchImage_DisableSingleTouch();
                }
            }
        }



        /// <summary>
        /// Renders previewBitmap1 again from CurrentBitmap at the cursor position and current
        /// slider values, then rebinds it so the display picks up the new pixels.
        /// </summary>
        private void DirectOperation_PointerPositionChanged(object sender)
        {
            bitmapQueue.DirectOperation_ValueChanged(sender, engineArgs, operationArgs);
            multiTouchImage.SetImage(bitmapQueue.previewBitmap1.wbmp);
        }


        /// <summary>
        /// This undoes the UI side of DirectOperation_EnterSliderMode: it hides the sliders and the
        /// OK/Cancel panel and shows the bottom bar again. It then leaves the image's direct mode,
        /// lets the queue reset its direct-operation state and restores browsing touch.
        /// </summary>
        private void DirectOperation_LeaveSliderMode()
        {
            hSlider1.Visibility = Visibility.Collapsed;
            hSlider2.Visibility = Visibility.Collapsed;
            hSlider3.Visibility = Visibility.Collapsed;
            this.MenuSlidersBottomPanel.Visibility = Visibility.Collapsed;
            BottomBar.Visibility = Visibility.Visible;
            btt1.Visibility = btt2.Visibility = Visibility.Visible;

            // The image leaves direct mode before the queue resets its direct operation, and touch
            // is restored only after both, so no cursor event reaches the queue between the two
            // steps.
            multiTouchImage.ExitDirectMode();
            bitmapQueue.ResetDirectOperation();
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }


        private void DirectOperation_btCancelClick(object sender, RoutedEventArgs e)
        {
            DirectOperation_LeaveSliderMode();
            // CurrentBitmap still holds the unedited picture. Assigning it to itself goes through
            // the property setter, and if that setter raises CurrentBitmapChanged,
            // bitmapQueue_CurrentBitmapChanged puts CurrentBitmap back on screen in place of the
            // discarded preview.
            bitmapQueue.CurrentBitmap = bitmapQueue.CurrentBitmap;
        }

        private void DirectOperation_btOkClick(object sender, RoutedEventArgs e)
        {
            // StackBitmapInQueue is called while CurrentBitmap is still the picture without the
            // effect, before the rendered preview replaces it.
            bitmapQueue.StackBitmapInQueue();
            bitmapQueue.CurrentBitmap = bitmapQueue.previewBitmap1;
            // Once the preview bitmap has become CurrentBitmap, the preview reference is cleared,
            // so the committed bitmap is no longer also known as a preview buffer.
            bitmapQueue.previewBitmap1 = null;
            DirectOperation_LeaveSliderMode();
        }
        #endregion


        #region SlidersOperation

        /// <summary>
        /// The operation's slider1Def configures the slider through a ref parameter and may set its
        /// type, range, title and value. With no definition the slider is marked Disabled.
        /// Visibility is decided afterwards from Type alone, so a definition can also hide the
        /// slider by disabling it.
        /// </summary>
        private void SlidersOperation_InitSlider1()
        {
            if (bitmapQueue.slidersOperation.slider1Def != null)
            {
                // The value the definition leaves on the slider is copied into operationArgs at
                // once, so the first render already uses it.
                bitmapQueue.slidersOperation.slider1Def(ref hSlider1, bitmapQueue);
                operationArgs.slider1 = hSlider1.Value;
            }
            else
            {
                hSlider1.Uid = 0;
                hSlider1.Type = HSliderType.Disabled;
            }

            // After this step only the Type decides visibility. A Disabled slider is collapsed
            // whether or not a definition exists.
            if (hSlider1.Type != HSliderType.Disabled)
            {
                hSlider1.Visibility = Visibility.Visible;
            }
            else
            {
                hSlider1.Visibility = Visibility.Collapsed;
            }
        }

        private void SlidersOperation_InitSlider2()
        {
            if (bitmapQueue.slidersOperation.slider2Def != null)
            {
                // slider2Def gets the first slider's current value, so the second slider's range
                // or value may depend on the first. hSliders_ValueChanged runs this again whenever
                // slider 1 moves, unless the operation's sliders are fixed.
                bitmapQueue.slidersOperation.slider2Def(ref hSlider2, hSlider1.Value, bitmapQueue);
                operationArgs.slider2 = hSlider2.Value;
            }
            else
            {
                hSlider2.Uid = 0;
                hSlider2.Type = HSliderType.Disabled;
            }

            if (hSlider2.Type != HSliderType.Disabled)
            {
                hSlider2.Visibility = Visibility.Visible;
            }
            else
            {
                hSlider2.Visibility = Visibility.Collapsed;
            }
        }

        private void SlidersOperation_InitSlider3()
        {
            if (bitmapQueue.slidersOperation.slider3Def != null)
            {
                // slider3Def gets both earlier values and runs again after a change to either of
                // them when the sliders are not fixed.
                bitmapQueue.slidersOperation.slider3Def(ref hSlider3, hSlider1.Value, hSlider2.Value, bitmapQueue);
                operationArgs.slider3 = hSlider3.Value;
            }
            else
            {
                hSlider3.Uid = 0;
                hSlider3.Type = HSliderType.Disabled;
            }

            if (hSlider3.Type != HSliderType.Disabled)
            {
                hSlider3.Visibility = Visibility.Visible;
            }
            else
            {
                hSlider3.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// This single handler serves all three sliders, and it branches on operationMode. Preview
        /// and Direct share the dependent-slider refresh and the copy into operationArgs, then go
        /// to their own update. Selection mode uses hSlider1 only, as the crop-type picker. In None
        /// and Worker modes a slider change does nothing.
        /// </summary>
        private void hSliders_ValueChanged(object sender, HSliderValueChangedEventArgs args)
        {
            if (bitmapQueue.operationMode == OperationMode.Preview ||
                bitmapQueue.operationMode == OperationMode.Direct)
            {
                // Dependent sliders are rebuilt when one before them changes. Moving slider 1
                // rebuilds sliders 2 and 3, moving slider 2 rebuilds slider 3, and moving slider 3
                // rebuilds nothing.
                if (!bitmapQueue.slidersOperation.fixedSliders)
                {
                    if (sender == hSlider1)
                    {
                        this.SlidersOperation_InitSlider2();
                        this.SlidersOperation_InitSlider3();
                    }
                    else if (sender == hSlider2)
                    {
                        this.SlidersOperation_InitSlider3();
                    }
                }

                // All three values are copied after the rebuild, so operationArgs holds any value
                // a definition reset during the rebuild rather than the value from before.
                operationArgs.slider1 = hSlider1.Value;
                operationArgs.slider2 = hSlider2.Value;
                operationArgs.slider3 = hSlider3.Value;

                if (bitmapQueue.operationMode == OperationMode.Preview)
                {
                    this.PreviewOperation_ValuesChanged(sender);
                }
                else if (bitmapQueue.operationMode == OperationMode.Direct)
                {
                    this.DirectOperation_SliderValuesChanged(sender);
                }
                
            }
            else if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                this.SelectionOperation_ValuesChanged(sender);
            }

        }

        /// <summary>
        /// Cursor moves count only for operations flagged xyAdjustable. Preview renders into a
        /// bitmap the size of the preview, so it takes the preview coordinates Xp and Yp. Direct
        /// renders into a bitmap the size of CurrentBitmap, so it takes the bitmap coordinates Xi
        /// and Yi. Both modes store Xi and Yi for a later full-size run.
        /// </summary>
        private void multiTouchImage_PreviewCursorChanged(object sender, MultiTouchImage.PreviewCursorChangedEventArgs args)
        {
            if (bitmapQueue.slidersOperation.xyAdjustable)
            {
                if (bitmapQueue.operationMode == OperationMode.Preview)
                {
                    // The preview-space point drives the on-screen render, while the bitmap-space
                    // point saved beside it is what PreviewOperation_btOkClick passes to the
                    // worker.
                    operationArgs.x = args.Xp;
                    operationArgs.y = args.Yp;
                    this.slidersOperationargsXi = args.Xi;
                    this.slidersOperationargsYi = args.Yi;

                    this.PreviewOperation_ValuesChanged(sender);
                }
                else if (bitmapQueue.operationMode == OperationMode.Direct)
                {
                    operationArgs.x = args.Xi;
                    operationArgs.y = args.Yi;
                    this.slidersOperationargsXi = args.Xi;
                    this.slidersOperationargsYi = args.Yi;

                    this.DirectOperation_PointerPositionChanged(sender);
                }
            }
        }

       


        private void hSliders_EnterPressed(object sender, RoutedEventArgs args)
        {
            // Remove focus on slider : MSDN help recommandation!!
            btbOk.Focus();
        }

        /// <summary>
        /// Used by color-valued sliders. The slider and its current colour are stored on the App
        /// object across the navigation. When pnavFromSubpage is colorpicker, OnNavigatedTo writes
        /// app.pnavColorPicked back into that same slider.
        /// </summary>
        private void hSliders_Clicked(object sender, RoutedEventArgs args)
        {
            // Start navigation
            HSlider hs = (HSlider)sender;
            app.pnavColorSlider = hs;
            app.pnavColorPicked = (Color)hs.Value;
            app.RootFrame.Navigate(new Uri("/ColorPickerPage.xaml", UriKind.Relative));
        }

        #endregion



        #region Menu
        // += MENU - Left Panel / Right Panel

        private void btbCancel_Click(object sender, RoutedEventArgs e)
        {
            // OK and Cancel dispatch on operationMode to the active mode's handler, and in None or
            // Worker mode they do nothing. The back-key handler calls this with a null
            // RoutedEventArgs, which the three cancel handlers never read.
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                this.Selection_btCancelClick(sender, e);
            }
            else if (bitmapQueue.operationMode == OperationMode.Preview)
            {
                this.PreviewOperation_btCancelClick(sender, e);
            }
            else if (bitmapQueue.operationMode == OperationMode.Direct)
            {
                this.DirectOperation_btCancelClick(sender, e);
            }
        }

        /// <summary>
        /// Same dispatch as Cancel. Each mode's OK handler commits its own result and restores the
        /// page's normal state.
        /// </summary>
        private void btbOk_Click(object sender, RoutedEventArgs e)
        {
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                this.Selection_btOkClick(sender, e);
            }
            else if (bitmapQueue.operationMode == OperationMode.Preview)
            {
                this.PreviewOperation_btOkClick(sender, e);
            }
            else if (bitmapQueue.operationMode == OperationMode.Direct)
            {
                this.DirectOperation_btOkClick(sender, e);
            }
        }


        /// <summary>
        /// Every effect menu handler from here on follows one pattern. It returns early when the
        /// queue reports no image, and otherwise calls StartOperation with its OperationType.
        /// StartOperation then picks the preview, direct or worker path from the operation's
        /// definition.
        /// </summary>
        private void MenuBrightnessContrast_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.BrightnessContrast);
        }

        private void MenuAddRGB_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddRGB);
        }

        private void MenuShiftRGB_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.ShiftRGB);
        }

        private void MenuAdvShiftRGB_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AdvShiftRGB);
        }

        private void MenuHueSaturation_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddHSL);
        }

        private void MenuColorize_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Colorize);
        }

        private void MenuPosterize_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Posterize);
        }

        private void MenuBoxblur_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Boxblur);
        }

        private void MenuAddPlainColor_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddPlainColor);
        }

        private void MenuAddNoise_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddNoise);
        }
      
        private void MenuAddFrame_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            // This handler, like those for AddOvaleVignetting, AddColorGradient and Symetries,
            // resets zoom and pan before starting. The slider modes read GetZoomLevel on entry, so
            // these operations capture the unzoomed level.
            multiTouchImage.ResetZoomPan();
            StartOperation(OperationType.AddFrame);
        }

        private void MenuAddTextBubble_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddTextBubble);
        }

        private void MenuAddOvaleVignetting_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            multiTouchImage.ResetZoomPan();
            StartOperation(OperationType.AddOvaleVignetting);
        }

        private void MenuAddColorGradient_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            multiTouchImage.ResetZoomPan();
            StartOperation(OperationType.AddColorGradient);
        }

        private void MenuFixRedEyes_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.FixRedEyes);
        }

        private void MenuColorPop_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.ColorPop);
        }

        private void MenuAddPenDrawing_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AddPenDrawing);
        }

        private void MenuBulge_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Bulge);
        }

        private void MenuPinch_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Pinch);
        }

        private void MenuTestCurves_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.TestCurves);
        }

        private void MenuSymetries_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            multiTouchImage.ResetZoomPan();
            StartOperation(OperationType.Symetries);
        }


        private void MenuAutoLevel_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.AutoLevel);
        }

        private void MenuSimpleColorEffects_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;

            StartOperation(OperationType.SimpleColorEffects);
        }

        private void MenuSharpen_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartOperation(OperationType.Sharpen);
        }

        private void MenuBlur_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;
            // This starts the same OperationType as MenuBoxblur_Click.
            StartOperation(OperationType.Boxblur);
        }

        /// <summary>
        /// Presets are handled on a separate page, and this only navigates to it once an image
        /// exists.
        /// </summary>
        private void MenuPresets_Click(object sender, RoutedEventArgs e)
        {
            if (!bitmapQueue.IsImageNonEmpty()) return;

            // Start navigation
            app.RootFrame.Navigate(new Uri("/PresetsPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// There is no guard here. GetMenuEnabler reports Undo as enabled only in None mode and
        /// only when CanUnstackBitmapInQueue is true. After the swap the image is shown again, zoom
        /// is reset and all menu enable states are recomputed, since Undo and Redo availability
        /// depend on the queue.
        /// </summary>
        private void MenuUndo_Click(object sender, RoutedEventArgs e)
        {
            bitmapQueue.UnstackBitmapInQueue();
            multiTouchImage.SetImage(bitmapQueue.CurrentBitmap.wbmp);
            multiTouchImage.ResetZoomPan();
            this.FixUI_Buttons();
        }

        /// <summary>
        /// This mirrors MenuUndo_Click using RestackBitmapInQueue. GetMenuEnabler reports Redo as
        /// enabled only in None mode when CanRestackBitmapInQueue is true.
        /// </summary>
        private void MenuRedo_Click(object sender, RoutedEventArgs e)
        {
            bitmapQueue.RestackBitmapInQueue();
            multiTouchImage.SetImage(bitmapQueue.CurrentBitmap.wbmp);
            multiTouchImage.ResetZoomPan();
            this.FixUI_Buttons();
        }

        // -=Menu-Left-Panel_Right_Panel

        private void MenuCropTransform_Click(object sender, RoutedEventArgs e)
        {
            // Cropping doesn't go through OperationDefinition. It has its own Selection mode, and
            // StartCropOperation refuses to start unless the queue is in None mode.
            if (!bitmapQueue.IsImageNonEmpty()) return;
            StartCropOperation();
        }


        // ===============================================================
        // += Preview - Direct - Worker Operation
        // ===============================================================

        void StartOperation(OperationType operationtype)
        {
            // A type with no definition is ignored silently. Only Preview, Direct and Worker are
            // dispatched, so a definition with any other mode also starts nothing.
            OperationDefinition operation = bitmapQueue.GetOperationDefinition(operationtype);
            if (operation == null) return;

            if (operation.mode == OperationMode.Preview)
            {
                this.StartPreviewOperation(operation);
            }
            else if (operation.mode == OperationMode.Direct)
            {
                this.StartDirectOperation(operation);
            }
            else if (operation.mode == OperationMode.Worker)
            {
                this.StartWorkerOperation(operation);
            }

        }
        #endregion



        #region Unused or future development

        // ---------------------------------------------------------------
        // == Following methods may be used in the future
        // ---------------------------------------------------------------

        // Called when a menu item is selected.
        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }
 

        private void OnTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
        }

        private void OnHold(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
        }

        /// <summary>
        /// The three drag handlers forward gestures only in Selection mode. In every other mode
        /// dragging is left to multiTouchImage's own touch handling.
        /// </summary>
        private void OnDragStarted(object sender, DragStartedGestureEventArgs e)
        {
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                Selection_OnDragStarted(sender, e);
            }
        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                Selection_OnDragDelta(sender, e);
            }
        }

        private void OnDragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                Selection_OnDragCompleted(sender, e);
            }
        }


        /// <summary>
        /// Navigates to the settings page. Settings such as SettingAutoLevel are read later from
        /// ApplicationSettings.S, for example after each successful load.
        /// </summary>
        void MenuSettings_Click(object sender, RoutedEventArgs e)
        {
            // Start navigation
            app.RootFrame.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // Start navigation
            app.RootFrame.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        private void MenuInfo_Click(object sender, RoutedEventArgs e)
        {
            // Start navigation
            app.RootFrame.Navigate(new Uri("/InfoPage.xaml", UriKind.Relative));
        }


        private void MenuTestColorPicker_Click(object sender, RoutedEventArgs e)
        {
            // Start navigation
            app.RootFrame.Navigate(new Uri("/ColorPickerPage.xaml", UriKind.Relative));
        }

        // ---------------------------------------------------------------
        #endregion

        #region Constructor / Initialization
        // ---------------------------------------------------------------
        // == Constructor / Initialization
        // ---------------------------------------------------------------
        public MainPage()
        {
            // InitializeComponent must run first, because every statement after it uses controls
            // created from the XAML.
            InitializeComponent();

            // Setup the view model as main data context
            _viewModel = new ViewModel();
            // The menu enabler command calls back into GetMenuEnabler on this page, which is why
            // the page is handed to it just below.
            _viewModel.Notify += new System.EventHandler<CommandEventArgs>(viewModel_Notify);

            // Setup the enabler delegate to enable/disable UI buttons.
            ((MenuEnablerICommand)_viewModel.MenuEnablerCommand).page = this;

            // Attach view model to UserControls
            MenuTopPanel.DataContext = _viewModel;
            // The top panel and the bottom bar share one view model, so FixUI_Buttons refreshes
            // the enable state of both with a single NotifyAll.
            BottomBar.DataContext = _viewModel;

            // The queue comes from the App object rather than being created here, so the picture,
            // its history and the operation mode belong to the App object and not to this page
            // instance.
            try
            {
                app = Application.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch
            {
            }

            // Public methods 
            // - Access to Private BitmapQueue 
            // - as service locator
            bitmapQueue.WorkerOperationCompleted += new BitmapQueue.WorkerOperationCompletedHandler(bitmapQueue_WorkerOperationCompleted);
            // These queue events drive the display. WorkerOperationCompleted ends the busy state,
            // and CurrentBitmapChanged rebinds the image and resets zoom when the size changes.
            bitmapQueue.QueueChanged += new BitmapQueue.QueueChangedHandler(bitmapQueue_QueueChanged);
            bitmapQueue.CurrentBitmapChanged += new BitmapQueue.CurrentBitmapChangedHandler(bitmapQueue_CurrentBitmapChanged);

            // Preview Operation
            multiTouchImage.PreviewCursorChanged += new MultiTouchImage.PreviewCursorChangedHandler(multiTouchImage_PreviewCursorChanged);
            multiTouchImage.ImageSizeChanged += new MultiTouchImage.ImageSizeChangedHandler(multiTouchImage_ImageSizeChanged);
            // Preview Operation

            this.ResetOperationMode();
            // ResetOperationMode runs before the layout and button updates. It sets the queue's
            // mode to None, so GetMenuEnabler, called by FixUI_Buttons, sees a settled state.
            this.FixUI_Layout();
            this.FixUI_Buttons();

            // CurrentBitmap is null until a picture has been loaded, so an empty page has nothing
            // to bind.
            if (bitmapQueue.CurrentBitmap != null)
            {
                multiTouchImage.SetImage(bitmapQueue.CurrentBitmap.wbmp);
            }
        }

        /// <summary>
        /// Returns the page to browsing from any Selection or Preview state. The selection
        /// rectangle is cleared and its UI hidden, Preview slider mode is exited, the mode becomes
        /// None, zoom and pan are reset, and pan/zoom touch is restored. It also hides the working
        /// popup, so calling it after a save has started removes the busy indicator early.
        /// </summary>
        void ResetOperationMode()
        {
            // Hide working popup
            WorkingPopup.Visibility = Visibility.Collapsed;

            // Selection operation
            this.ClearBitmapSelection();
            // Selection_LeaveSelectionMode already sets the mode to None. Setting it again below
            // also covers the Preview path.
            this.Selection_LeaveSelectionMode();

            // Preview operation
            this.PreviewOperation_LeaveSliderMode();

            // Global bitmap management
            bitmapQueue.operationMode = OperationMode.None;
            // The view is reset to fit, so the next mode starts from an unzoomed picture.
            multiTouchImage.ResetZoomPan();

            // Multitouch Image : Browsing Mode
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }

        // ---------------------------------------------------------------
        // == End : Constructor / Initialization
        // ---------------------------------------------------------------
        #endregion

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // thumbOperation is an operation queued on the shared queue for this page to run when
            // it loads. It is cleared right after starting, so a later Loaded event doesn't run it
            // again.
            if (bitmapQueue.thumbOperation != null)
            {
                // Demande d'opération générique
                StartWorkerOperation(bitmapQueue.thumbOperation);
                bitmapQueue.thumbOperation = null;
            }


            // Touch is restored from the queue's mode, because Unloaded turned both kinds off.
            // Slider and worker modes get cursor picking, Selection gets neither so drags reach
            // the selection handlers, and None gets pan/zoom.
            if (bitmapQueue.operationMode == OperationMode.Worker ||
                bitmapQueue.operationMode == OperationMode.Preview ||
                bitmapQueue.operationMode == OperationMode.Direct)
            {
                MultiTouchImage_DisableMultiTouch();
                MultiTouchImage_EnableSingleTouch();
            }
            else if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                MultiTouchImage_DisableMultiTouch();
                MultiTouchImage_DisableSingleTouch();
            }
            else
            {
                MultiTouchImage_EnableMultiTouch();
                MultiTouchImage_DisableSingleTouch();
            }
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IDictionary<string, string> queryStrings = this.NavigationContext.QueryString;

            // A media token is honoured only when the app isn't returning from one of its own
            // subpages, so coming back from the colour picker doesn't reload the original picture.
            // pnavFromSubpage is not cleared here.
            if (app.pnavFromSubpage == pnavPages.none)
            {
                if (queryStrings.ContainsKey("token"))
                {
                    // Get BmpImage and send it to WorkareaImage
                    MediaLibrary library = new MediaLibrary();
                    // A token in the query string names a picture in the media library, for
                    // example when another app opens a picture with this one. The picture is
                    // loaded through the same reset-then-load path as the other sources.
                    Picture image = library.GetPictureFromToken(queryStrings["token"]);
                    LoadBitmapFromPicture(image);
                }
            }
            else if (app.pnavFromSubpage == pnavPages.colorpicker)
            {
                // Writes the picked colour into the slider that opened the picker. If assigning
                // Value raises the slider's ValueChanged, hSliders_ValueChanged renders again with
                // the new colour.
                app.pnavColorSlider.Value = app.pnavColorPicked;
            }
        }

        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.FixUI_Layout();
        }


        /// <summary>
        /// When the image's size on screen changes during cropping, the default selection is
        /// rebuilt from the new visible area and the size constraint is applied again. Any
        /// adjustment the user made to the rectangle is replaced.
        /// </summary>
        private void multiTouchImage_ImageSizeChanged(object sender, RoutedEventArgs args)
        {
            if (bitmapQueue.operationMode == OperationMode.Selection)
            {
                this.InitBitmapSelection();
                this.Selection_FixSizeConstraint();
            }
        }



        #region UI

        /// <summary>
        /// Fixed pixel layouts are used for the two orientation families. Portrait shows the top
        /// menu panel and a 480 by 608 image area. Landscape hides the top row and uses 728 by 400,
        /// and it also shows btb1, btb2 and the title in the bottom bar.
        /// </summary>
        private void FixUI_Layout()
        {
            if (this.Orientation == PageOrientation.Portrait ||
                this.Orientation == PageOrientation.PortraitUp ||
                this.Orientation == PageOrientation.PortraitDown)
            {
                // Top Bar
                MenuTopPanel.Visibility = Visibility.Visible;
                LayoutRoot.RowDefinitions[0].Height = new GridLength(80);

                // Image
                multiTouchImageGrid.Width = 480;
                multiTouchImageGrid.Height = 608;
                // The touch clip rectangle is the area where touches reach the image. In portrait
                // it starts 110 down and is 480 wide by 608 tall.
                multiTouchImage.TouchClipRectangle = new Rect(0, 110, multiTouchImageGrid.Width, multiTouchImageGrid.Height);

                // Bottom Bar
                BottomApplicationTitle.Visibility = Visibility.Collapsed;
                btb1.Visibility = Visibility.Collapsed;
                btb2.Visibility = Visibility.Collapsed;
                // In portrait btb1 and btb2 are collapsed, so only btb3 to btb7 get margins. The
                // t2 margin on btt1 depends on t1, so changing t1 also moves btt1.
                int t1 = 24;
                btb3.Margin = new Thickness(t1, 0, t1, 0);
                btb4.Margin = new Thickness(t1, 0, t1, 0);
                btb5.Margin = new Thickness(t1, 0, t1, 0);
                btb6.Margin = new Thickness(t1, 0, t1, 0);
                btb7.Margin = new Thickness(t1, 0, t1, 0);
                // With t1 = 24 this gives t2 = 268 - 2 * (48 + 48) + 24 = 268 - 192 + 24 = 100.
                int t2 = 268 - 2 * (48 + 2*t1) + t1;
                btt1.Margin = new Thickness(t2, 0, t1, 0);
                btt2.Margin = new Thickness(t1, 0, t1, 0);
            }
            else if (this.Orientation == PageOrientation.Landscape ||
                     this.Orientation == PageOrientation.LandscapeLeft ||
                     this.Orientation == PageOrientation.LandscapeRight)
            {
                // TopBar
                MenuTopPanel.Visibility = Visibility.Collapsed;
                // A zero-height first row removes the top panel's space entirely in landscape.
                LayoutRoot.RowDefinitions[0].Height = new GridLength(0);

                // Image
                multiTouchImageGrid.Width = 728;
                multiTouchImageGrid.Height = 400;
                // With the landscape sizes above this evaluates to Rect(80, 0, 400, 728).
                multiTouchImage.TouchClipRectangle = new Rect(80, 0, multiTouchImageGrid.Height, multiTouchImageGrid.Width);

                // Bottom Bar
                BottomApplicationTitle.Visibility = Visibility.Visible;
                btb1.Visibility = Visibility.Visible;
                btb2.Visibility = Visibility.Visible;
                // In landscape all seven bottom buttons are visible and share a margin of 19 on
                // each side.
                int t = 19;
                btb1.Margin = new Thickness(t, 0, t, 0);
                btb2.Margin = new Thickness(t, 0, t, 0);
                btb3.Margin = new Thickness(t, 0, t, 0);
                btb4.Margin = new Thickness(t, 0, t, 0);
                btb5.Margin = new Thickness(t, 0, t, 0);
                btb6.Margin = new Thickness(t, 0, t, 0);
                btb7.Margin = new Thickness(t, 0, t, 0);
            }
        }

        /// <summary>
        /// Every change of CurrentBitmap is shown. Zoom and pan are reset only when the pixel size
        /// differs from PreviousBitmap. A crop from 3000x2000 to 1200x900 resets the view, while a
        /// colour effect at 3000x2000 keeps the user's zoom.
        /// </summary>
        private void bitmapQueue_CurrentBitmapChanged(object sender, RoutedEventArgs args)
        {
            multiTouchImage.SetImage(bitmapQueue.CurrentBitmap.wbmp);

            if (bitmapQueue.PreviousBitmap != null)
            {
                if (bitmapQueue.PreviousBitmap.PixelWidth != bitmapQueue.CurrentBitmap.PixelWidth ||
                   bitmapQueue.PreviousBitmap.PixelHeight != bitmapQueue.CurrentBitmap.PixelHeight)
                {
                    multiTouchImage.ResetZoomPan();
                }
            }
        }


        private void bitmapQueue_QueueChanged(object sender, RoutedEventArgs args)
        {
        }

        /// <summary>
        /// NotifyAll makes every bound menu item ask GetMenuEnabler again. It needs calling after
        /// any change to operationMode or to the queue's undo history.
        /// </summary>
        private void FixUI_Buttons()
        {
            ((MenuEnablerICommand)_viewModel.MenuEnablerCommand).NotifyAll();
        }

        // Delegate proc for the MenuEnablerICommand
        // Enable menu items where there is no pre-condition or 
        // the precondition is not satisifed.
        public bool GetMenuEnabler(string parameter)
        {
            // The parameter strings come from the menu bindings. Undo, Redo, Save and
            // ImageNonEmpty are all false outside None mode, so the menus stay inert during
            // Preview, Direct, Selection and Worker. SelectionNonEmpty ignores the mode, and any
            // other string is enabled unconditionally.
            bool ret;

            if (parameter == "Undo")
            {
                ret = (bitmapQueue.operationMode == OperationMode.None) && bitmapQueue.CanUnstackBitmapInQueue();
            }
            else if (parameter == "Redo")
            {
                ret = (bitmapQueue.operationMode == OperationMode.None) && bitmapQueue.CanRestackBitmapInQueue();
            }
            else if (parameter == "Save")
            {
                ret = (bitmapQueue.operationMode == OperationMode.None) && bitmapQueue.IsImageNonEmpty();
            }
            else if (parameter == "ImageNonEmpty")
            {
                ret = (bitmapQueue.operationMode == OperationMode.None) && bitmapQueue.IsImageNonEmpty();
            }
            else if (parameter == "SelectionNonEmpty")
            {
                // This reads the page's own crop rectangle, not the queue, so it can be true only
                // between InitBitmapSelection and ClearBitmapSelection.
                ret = this.IsSelectionNonEmpty();
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        // ---------------------------------------------------------------
        // += Context menu management 
        // ---------------------------------------------------------------
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Pan/zoom is suspended while a context menu is open, so gestures meant for the menu
            // don't move the image. Closing the menu turns it back on whatever mode the page is
            // in.
            this.MultiTouchImage_DisableMultiTouch();
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            this.MultiTouchImage_EnableMultiTouch();
        }
        // ---------------------------------------------------------------
        // -= Context Menu Management
        // ---------------------------------------------------------------


        private void OnDoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // A double tap restores the unzoomed view only while browsing. In the other modes the
            // gesture is ignored, so a crop rectangle or an effect cursor isn't thrown off by a
            // zoom reset.
            if (bitmapQueue.operationMode == OperationMode.None)
            {
                this.MultiTouchImage_EnableMultiTouch();
                this.multiTouchImage.ResetZoomPan();
                this.FixUI_Buttons();
            }
        }

        // ---------------------------------------------------------------
        // += PhoneApplicationPage_BackKeyPress 
        // ---------------------------------------------------------------

        /// <summary>
        /// Usefull to manage modal editing dialogs:
        /// Override back key press to cancel current operation, like
        /// Editing text, drawing, undistord improve, selecting erase,
        /// selecting zoom/enlarge action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a queue the default back navigation goes ahead.
            if (bitmapQueue == null) return;

            // In an editing mode Back cancels the edit and stays on the page. In None or Worker
            // mode the event isn't cancelled, so the normal back navigation happens, even while a
            // worker runs.
            if (bitmapQueue.operationMode == OperationMode.Preview ||
                bitmapQueue.operationMode == OperationMode.Direct ||
                bitmapQueue.operationMode == OperationMode.Selection)
            {
                btbCancel_Click(this, null);
                
                // Don't pop the background page
                e.Cancel = true;
            }
        }
        // ---------------------------------------------------------------
        // -= PhoneApplicationPage_BackKeyPress 
        // ---------------------------------------------------------------

        #endregion




        // ---------------------------------------------------------------
        #region Operation - SelectionOperation
        // ---------------------------------------------------------------


        private bool IsSelectionNonEmpty()
        {
            // The selection counts as non-empty if either dimension is nonzero.
            // ClearBitmapSelection sets both to 0, so right after clearing it is empty.
            return (this.bitmapSelection.Width != 0) || (this.bitmapSelection.Height != 0);
        }

        /// <summary>
        /// The item values 1 to 9 match the case labels in Selection_FixSizeConstraint. Value 1 has
        /// no case of its own and takes the default free branch. Index 1 of this list is the item
        /// with value 2, which Selection_EnterSelectionMode uses as the starting choice.
        /// </summary>
        private static List<HSliderDiscreteItem> SlidersCropSizeType = new List<HSliderDiscreteItem>()
        {
            new HSliderDiscreteItem(1, AppResources.SlidersCropSizeTypeFree),
            new HSliderDiscreteItem(2, AppResources.SlidersCropSizeTypeSame),
            new HSliderDiscreteItem(3, AppResources.SlidersCropSizeType100),
            new HSliderDiscreteItem(4, AppResources.SlidersCropSizeType133),
            new HSliderDiscreteItem(5, AppResources.SlidersCropSizeType150),
            new HSliderDiscreteItem(6, AppResources.SlidersCropSizeType177),
            new HSliderDiscreteItem(7, AppResources.SlidersCropSizeType235),
            new HSliderDiscreteItem(8, AppResources.SlidersCropSizeType275),
            new HSliderDiscreteItem(9, AppResources.SlidersCropSizeTypeVisible),
        };

        /// <summary>
        /// The crop rectangle in the page's screen coordinates, relative to multiTouchImageGrid. It
        /// becomes bitmap coordinates only at OK, through LRPtoBMP.
        /// </summary>
        private BitmapSelection bitmapSelection = new BitmapSelection();
        /// <summary>
        /// The ratio is width divided by height. 0.0 means free, and every resize step tests for a
        /// value above 0.0 before forcing proportions.
        /// </summary>
        private double selectionFixedAspectRatio = 1.0;
        /// <summary>
        /// This is false only for the visible-area crop type, whose rectangle is pinned to the
        /// bounds, so all three drag handlers return at once.
        /// </summary>
        private bool selectionDragEnabled = true;
        /// <summary>
        /// These four bounds are the visible image area in screen coordinates, taken from
        /// GetLRP_VisibleArea. Every drag and ratio adjustment clamps against them.
        /// </summary>
        private int selectionXMin = 0;
        private int selectionXMax = 100;
        private int selectionYMin = 0;
        private int selectionYMax = 100;
        /// <summary>
        /// It starts at 0, which takes the default free branch until the crop-type slider reports a
        /// value.
        /// </summary>
        private int selectionSizeType = 0;

        /// <summary>
        /// Sets the drag bounds to the visible area and puts a default selection covering the
        /// middle 70 percent of it on each axis, with 15 percent margins. For a visible area of (0,
        /// 0, 480, 600) this gives X1 = 72, Y1 = 90, XDelta = 336 and YDelta = 420. Convert.ToInt32
        /// rounds to the nearest integer, with halves going to the even one.
        /// </summary>
        private void InitBitmapSelection()
        {
            // Screen Clip Area
            Rect r = multiTouchImage.GetLRP_VisibleArea();

            // Size constraint
            this.selectionXMin = System.Convert.ToInt32(r.Left);
            this.selectionXMax = System.Convert.ToInt32(r.Right);
            this.selectionYMin = System.Convert.ToInt32(r.Top);
            this.selectionYMax = System.Convert.ToInt32(r.Bottom);

            // Default Selection
            this.bitmapSelection.X1 = System.Convert.ToInt32(r.Left + r.Width * 0.15);
            this.bitmapSelection.Y1 = System.Convert.ToInt32(r.Top + r.Height * 0.15);
            this.bitmapSelection.XDelta = System.Convert.ToInt32(r.Width * 0.7);
            this.bitmapSelection.YDelta = System.Convert.ToInt32(r.Height * 0.7);
        }

        /// <summary>
        /// Zeroes the rectangle, which makes IsSelectionNonEmpty false, and hides the four mask
        /// rectangles.
        /// </summary>
        private void ClearBitmapSelection()
        {
            this.bitmapSelection.X1 = 0;
            this.bitmapSelection.Y1 = 0;
            this.bitmapSelection.XDelta = 0;
            this.bitmapSelection.YDelta = 0;

            // The four masks shade the area outside the selection. Collapsing them removes the
            // shading without touching their sizes.
            rectSelectionLeft.Visibility = rectSelectionRight.Visibility = rectSelectionTop.Visibility = rectSelectionBottom.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sizes four mask rectangles around the selection. The left strip spans 0 to Left, the
        /// right strip spans Right to the grid's width, and the top and bottom strips fill the
        /// width between Left and Right above Top and below Bottom. With Left 72, Right 408 and a
        /// grid 480 wide, the left strip is 72 wide, the right strip starts at 408 and is 72 wide,
        /// and the top and bottom strips are 336 wide.
        /// </summary>
        private void DrawBitmapSelection()
        {
            rectSelectionLeft.Width = this.bitmapSelection.Left;

            // The right strip is placed by its left margin, so only its width depends on the
            // grid's actual width.
            rectSelectionRight.Margin = new Thickness(this.bitmapSelection.Right, 0, 0, 0);
            rectSelectionRight.Width = this.multiTouchImageGrid.ActualWidth - this.bitmapSelection.Right;

            rectSelectionTop.Margin = new Thickness(this.bitmapSelection.Left, 0, 0, 0);
            rectSelectionTop.Width = this.bitmapSelection.Width;
            rectSelectionTop.Height = this.bitmapSelection.Top;

            // The bottom strip's height runs from Bottom to the grid's actual height. A selection
            // reaching the grid's bottom edge gives it height 0.
            rectSelectionBottom.Margin = new Thickness(this.bitmapSelection.Left, this.bitmapSelection.Bottom, 0, 0);
            rectSelectionBottom.Width = this.bitmapSelection.Width;
            rectSelectionBottom.Height = this.multiTouchImageGrid.ActualHeight - this.bitmapSelection.Bottom;
        }
        /// <summary>
        /// Cropping starts only from None, so it can't overlap another operation.
        /// </summary>
        private void StartCropOperation()
        {
            if (bitmapQueue.operationMode != OperationMode.None) return;
            this.InitBitmapSelection();
            // The mode must be Selection before Selection_EnterSelectionMode, because
            // hSliders_ValueChanged routes to SelectionOperation_ValuesChanged only in Selection
            // mode and entering forces a slider notification.
            bitmapQueue.operationMode = OperationMode.Selection;

            this.Selection_EnterSelectionMode();
        }


        /// <summary>
        /// Turns the crop-type value into a fixed aspect ratio and a drag permission, then reshapes
        /// the current rectangle. With a ratio, X1, Y1 and the width are kept and the height is
        /// derived. If the bottom edge would leave the Y bounds, it is clamped and the width is
        /// derived from the height instead. The visible type pins the rectangle to the bounds. Free
        /// leaves the rectangle as it is. Every call ends by redrawing the masks.
        /// </summary>
        private void Selection_FixSizeConstraint()
        {
            switch(selectionSizeType)
            {
                case 2: // type "Same than image"
                    {
                        selectionDragEnabled = true;
                        // This ratio is taken from the picture itself, width over height. A
                        // 3264x2448 picture gives 3264 / 2448 = 1.333, the same as the 4/3 type.
                        this.selectionFixedAspectRatio = System.Convert.ToDouble(bitmapQueue.CurrentBitmap.PixelWidth) / System.Convert.ToDouble(bitmapQueue.CurrentBitmap.PixelHeight);
                    }
                    break;

                case 3: // type "100%"
                {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 1.0;
                    }
                    break;

                case 4: // type "4/3"
                    {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 4.0 / 3.0;
                    }
                    break;

                case 5: // type "3/2"
                    {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 3.0 / 2.0;
                    }
                    break;

                case 6: // type "16/9"
                    {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 16.0 / 9.0;
                    }
                    break;

                case 7: // type "235/100"
                    {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 2.35 / 1.0;
                    }
                    break;

                case 8: // type "275/100"
                    {
                    selectionDragEnabled = true;
                    this.selectionFixedAspectRatio = 2.75 / 1.0;
                    }
                    break;

                case 9: // type "visible"
                    {
                        // The ratio is set to 0.0 so the ratio step below doesn't reshape the
                        // pinned rectangle. Dragging is disabled, so the crop stays exactly the
                        // visible area.
                        this.selectionFixedAspectRatio = 0.0;
                        selectionDragEnabled = false;
                        this.bitmapSelection.X1 = selectionXMin;
                        this.bitmapSelection.X2 = selectionXMax;
                        this.bitmapSelection.Y1 = selectionYMin;
                        this.bitmapSelection.Y2 = selectionYMax;
                    }
                    break;

                default: // type "free"
                    {
                        this.selectionFixedAspectRatio = 0.0;
                        selectionDragEnabled = true;
                    }
                    break;
            }

            // With the default 70 percent selection (X1 72, Y1 90, XDelta 336) and the 4/3 type,
            // Y2 = 90 + Convert.ToInt32(336 / 1.333) = 90 + 252 = 342.
            if (this.selectionFixedAspectRatio > 0.0)
            {
                // Fixed aspect ratio
                this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);

                // When the derived bottom edge leaves the allowed range, the bottom edge is
                // clamped and the width is recomputed from the height times the ratio.
                if (this.bitmapSelection.Y2 < this.selectionYMin)
                {
                    this.bitmapSelection.Y2 = this.selectionYMin;
                    this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                }
                else if (this.bitmapSelection.Y2 > this.selectionYMax)
                {
                    this.bitmapSelection.Y2 = this.selectionYMax;
                    this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                }
            }

            this.DrawBitmapSelection();
        }

        private void SelectionOperation_ValuesChanged(object sender)
        {
            // The crop-type slider's value is truncated to the integer item value, 1 to 9, from
            // SlidersCropSizeType.
            this.selectionSizeType = (int)((HSlider)sender).Value;
            this.Selection_FixSizeConstraint();
        }


        /// <summary>
        /// Both touch modes are turned off, so neither pan/zoom nor cursor picking reacts. Finger
        /// drags are then left to the Selection_OnDrag handlers, which adjust the rectangle. Only
        /// hSlider1 is reused here, as a discrete crop-type picker.
        /// </summary>
        private void Selection_EnterSelectionMode()
        {
            // += Multitouch Image : Selection
            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_DisableSingleTouch();

            // -= Menu Bar - Left Panel  / Right Panel
            BottomBar.Visibility = Visibility.Collapsed;
            btt1.Visibility = btt2.Visibility = Visibility.Collapsed;
            hSlider1.Uid = 0;
            hSlider1.Type = HSliderType.Discrete;
            hSlider1.Title = AppResources.SlidersCropSizeTitle;
            hSlider1.Range = new HSliderRange(SlidersCropSizeType);
            // The initial choice is the second list entry (value 2), which sets the ratio from the
            // picture's own width and height.
            hSlider1.InitValue = new HSliderItem(SlidersCropSizeType[1]);
            hSlider1.Visibility =  Visibility.Visible;

            // += Bottom Panel
            tbbEffectName.Text = AppResources.MenuCrop;
            MenuSlidersBottomPanel.Visibility = Visibility.Visible;

            // += Selection
            rectSelectionLeft.Visibility = rectSelectionRight.Visibility = rectSelectionTop.Visibility = rectSelectionBottom.Visibility = Visibility.Visible;

            // Beurk : Force Preview view update
            hSlider1.NotifyValueChangedNow();
        }


        /// <summary>
        /// Hides the crop UI and sets the mode to None, but doesn't touch multiTouchImage's touch
        /// flags. Each caller restores browsing touch itself.
        /// </summary>
        private void Selection_LeaveSelectionMode()
        {
            this.MenuSlidersBottomPanel.Visibility = Visibility.Collapsed;
            rectSelectionLeft.Visibility = rectSelectionRight.Visibility = rectSelectionTop.Visibility = rectSelectionBottom.Visibility = Visibility.Collapsed;
            BottomBar.Visibility = Visibility.Visible;
            btt1.Visibility = btt2.Visibility = Visibility.Visible;
            // Once the mode is None, OK, Cancel and drags no longer route to the selection
            // handlers.
            bitmapQueue.operationMode = OperationMode.None;
            hSlider1.Visibility = Visibility.Collapsed;
        }


        private void Selection_btCancelClick(object sender, RoutedEventArgs e)
        {
            this.Selection_LeaveSelectionMode();
            // The crop rectangle is never drawn into the picture. Re-assigning CurrentBitmap to
            // itself goes through its setter, and if that raises CurrentBitmapChanged, the picture
            // is rebound and shown again.
            bitmapQueue.CurrentBitmap = bitmapQueue.CurrentBitmap;
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }

        /// <summary>
        /// Maps the selection's screen corners to bitmap pixels and crops into a new bitmap of that
        /// size. It pushes the uncropped picture to the history and makes the crop current. Rect
        /// built from two points takes the smaller and larger coordinates itself, so the corner
        /// order doesn't matter.
        /// </summary>
        private void Selection_btOkClick(object sender, RoutedEventArgs e)
        {
            Point p1 = new Point(this.bitmapSelection.Left, this.bitmapSelection.Top);
            Point p2 = new Point(this.bitmapSelection.Right, this.bitmapSelection.Bottom);

            // LRPtoBMP converts from screen to bitmap coordinates at the current zoom and pan, so
            // the same screen rectangle covers fewer pixels when zoomed in.
            Point p1bmp = multiTouchImage.LRPtoBMP(p1);
            Point p2bmp = multiTouchImage.LRPtoBMP(p2);
            
            Rect r = new Rect(p1bmp, p2bmp);
            
            // The target size is the mapped rectangle's width and height rounded with
            // Convert.ToInt32. A width of 1199.6 becomes 1200.
            bitmapQueue.workerBitmap1 = new PSBitmap(System.Convert.ToInt32(r.Width), System.Convert.ToInt32(r.Height));

            // += Operating Image
            BitmapQueue.OPICrop(bitmapQueue.workerBitmap1, bitmapQueue.CurrentBitmap, new Rect(p1bmp, p2bmp));

            // -= Menu Bar - Bottom
            this.Selection_LeaveSelectionMode();
            // The selection is cleared after leaving the mode so the masks stay hidden and
            // IsSelectionNonEmpty reports false.
            this.ClearBitmapSelection();

            // Stack
            bitmapQueue.StackBitmapInQueue();
            bitmapQueue.CurrentBitmap = bitmapQueue.workerBitmap1;
            bitmapQueue.workerBitmap1 = null;

            // Flags the picture as changed after the crop is committed.
            bitmapQueue.BitmapModified = true;

            // += Multitouch Image 
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }

        /// <summary>
        /// Straight-line distance in screen units: points (0, 0) and (3, 4) give 5.
        /// </summary>
        private double distance(Point p1, Point p2)
        {
            double xDelta = p1.X - p2.X;
            double yDelta = p1.Y - p2.Y;
            return System.Math.Sqrt(xDelta * xDelta + yDelta * yDelta);
        }

        /// <summary>
        /// Which part of the selection a drag moves. The drag code moves X1 and Y1 for P1, X2 and
        /// Y1 for P2, X2 and Y2 for P3, X1 and Y2 for P4, and all four for PC.
        /// </summary>
        private enum Selection_DragMode
        {
            None,
            P1,
            P2,
            P3,
            P4,
            PC,
        }

        /// <summary>
        /// Chosen once when a drag starts and kept for its delta events. With None the deltas
        /// change nothing apart from the redraw.
        /// </summary>
        private Selection_DragMode dragMode = Selection_DragMode.None;

        /// <summary>
        /// Picks what the drag will move. The nearest of the four handle points and the centre
        /// point wins if it lies within 80 units. Failing that, a touch strictly inside the
        /// rectangle moves the whole selection. A touch outside and far from every handle moves
        /// nothing.
        /// </summary>
        private void Selection_OnDragStarted(object sender, DragStartedGestureEventArgs e)
        {
            if (!selectionDragEnabled) return;

            double d1, d2, d3, d4, dC, dMin;
            Point p = e.GetPosition(multiTouchImageGrid);

            d1 = distance(p, this.bitmapSelection.P1);
            d2 = distance(p, this.bitmapSelection.P2);
            d3 = distance(p, this.bitmapSelection.P3);
            d4 = distance(p, this.bitmapSelection.P4);
            dC = distance(p, this.bitmapSelection.PC);
            // On a tie the earlier test wins, in the order P1, P2, P3, P4, PC. On a very small
            // selection, where the corners lie close together, this can favour a corner over the
            // centre.
            dMin = System.Math.Min(d1, System.Math.Min(d2, System.Math.Min(d3, System.Math.Min(d4, dC))));

            dragMode = Selection_DragMode.None;

            // Touching 50 units from P3 and 90 from every other point selects P3. Touching 85 from
            // every point doesn't pass this test, so only the inside check below can start a drag.
            if (dMin <= 80)
            {
                if (dMin == d1) 
                    dragMode = Selection_DragMode.P1;
                else if (dMin == d2)
                    dragMode = Selection_DragMode.P2;
                else if (dMin == d3)
                    dragMode = Selection_DragMode.P3;
                else if (dMin == d4)
                    dragMode = Selection_DragMode.P4;
                else if (dMin == dC)
                    dragMode = Selection_DragMode.PC;
            }

            // If we are inside the selection zone, force point center
            if ((dragMode == Selection_DragMode.None) && 
                (p.X > this.bitmapSelection.Left) && 
                (p.X < this.bitmapSelection.Right) && 
                (p.Y > this.bitmapSelection.Top) && 
                (p.Y < this.bitmapSelection.Bottom))
            {
                dragMode = Selection_DragMode.PC;
            }
        }

        /// <summary>
        /// Each handle branch moves along the stronger axis of the delta. With a fixed ratio the
        /// other edge is derived so that the handle's opposite corner stays put. If that derived
        /// edge leaves its bounds it is clamped and the first edge is recomputed from the other
        /// dimension. Without a ratio both axes simply move and are clamped. A move of the whole
        /// selection shifts all four edges, keeping its size.
        /// </summary>
        private void Selection_OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (!selectionDragEnabled) return;

            if (dragMode == Selection_DragMode.P1)
            {
                // A horizontal drag of 12 with a vertical change of 5 counts as horizontal. Equal
                // magnitudes count as vertical.
                if (System.Math.Abs(e.HorizontalChange) > System.Math.Abs(e.VerticalChange))
                {
                    this.bitmapSelection.X1 = this.bitmapSelection.X1 + System.Convert.ToInt32(e.HorizontalChange);
                    this.bitmapSelection.X1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X1, this.selectionXMin, this.selectionXMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        // The ratio is kept by deriving the top edge from the width: Y1 = Y2 -
                        // XDelta / ratio, which keeps the bottom-right corner (X2, Y2) fixed while
                        // P1 moves.
                        this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta)/ selectionFixedAspectRatio);
                        // If the derived top edge passes its bound, it is clamped and the left
                        // edge is recomputed from the height, X1 = X2 - YDelta * ratio, so the
                        // ratio still holds.
                        if (this.bitmapSelection.Y1 < this.selectionYMin)
                        {
                            this.bitmapSelection.Y1 = this.selectionYMin;
                            this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.Y1 > this.selectionYMax)
                        {
                            this.bitmapSelection.Y1 = this.selectionYMax;
                            this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        // In free mode the minor axis is applied too, each axis clamped to its own
                        // bounds independently.
                        this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + System.Convert.ToInt32(e.VerticalChange);
                        this.bitmapSelection.Y1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y1, this.selectionYMin, this.selectionYMax);
                    }
                }
                else
                {
                    // The vertical drag on P1 mirrors the horizontal one. Y1 moves first and X1 is
                    // derived from the height, X1 = X2 - YDelta * ratio.
                    this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + System.Convert.ToInt32(e.VerticalChange);
                    this.bitmapSelection.Y1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y1, this.selectionYMin, this.selectionYMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        if (this.bitmapSelection.X1 < this.selectionXMin)
                        {
                            this.bitmapSelection.X1 = this.selectionXMin;
                            this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.X1 > this.selectionXMax)
                        {
                            this.bitmapSelection.X1 = this.selectionXMax;
                            this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.X1 = this.bitmapSelection.X1 + System.Convert.ToInt32(e.HorizontalChange);
                        this.bitmapSelection.X1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X1, this.selectionXMin, this.selectionXMax);
                    }
                }
            }
            else if (dragMode == Selection_DragMode.P2)
            {
                // P2 moves X2 and Y1 and keeps the corner (X1, Y2) fixed. The arithmetic mirrors
                // P1, with the left edge as the anchor for X.
                if (System.Math.Abs(e.HorizontalChange) > System.Math.Abs(e.VerticalChange))
                {
                    this.bitmapSelection.X2 = this.bitmapSelection.X2 + System.Convert.ToInt32(e.HorizontalChange);
                    this.bitmapSelection.X2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X2, this.selectionXMin, this.selectionXMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        // The top edge comes from the width, Y1 = Y2 - XDelta / ratio. If it
                        // passes its bound, X2 is recomputed from the height, X2 = X1 + YDelta *
                        // ratio.
                        this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        if (this.bitmapSelection.Y1 < this.selectionYMin)
                        {
                            this.bitmapSelection.Y1 = this.selectionYMin;
                            this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.Y1 > this.selectionYMax)
                        {
                            this.bitmapSelection.Y1 = this.selectionYMax;
                            this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + System.Convert.ToInt32(e.VerticalChange);
                        this.bitmapSelection.Y1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y1, this.selectionYMin, this.selectionYMax);
                    }
                }
                else
                {
                    this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + System.Convert.ToInt32(e.VerticalChange);
                    this.bitmapSelection.Y1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y1, this.selectionYMin, this.selectionYMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        if (this.bitmapSelection.X2 < this.selectionXMin)
                        {
                            this.bitmapSelection.X2 = this.selectionXMin;
                            this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.X2 > this.selectionXMax)
                        {
                            this.bitmapSelection.X2 = this.selectionXMax;
                            this.bitmapSelection.Y1 = this.bitmapSelection.Y2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.X2 = this.bitmapSelection.X2 + System.Convert.ToInt32(e.HorizontalChange);
                        this.bitmapSelection.X2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X2, this.selectionXMin, this.selectionXMax);
                    }
                }
            }
            else if (dragMode == Selection_DragMode.P3)
            {
                // P3 moves X2 and Y2 and keeps (X1, Y1) fixed, the same relation that
                // Selection_FixSizeConstraint uses.
                if (System.Math.Abs(e.HorizontalChange) > System.Math.Abs(e.VerticalChange))
                {
                    this.bitmapSelection.X2 = this.bitmapSelection.X2 + System.Convert.ToInt32(e.HorizontalChange);
                    this.bitmapSelection.X2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X2, this.selectionXMin, this.selectionXMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        // The bottom edge comes from the width, Y2 = Y1 + XDelta / ratio. With
                        // XDelta 336 and ratio 4/3 it lies 252 below Y1.
                        this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        if (this.bitmapSelection.Y2 < this.selectionYMin)
                        {
                            this.bitmapSelection.Y2 = this.selectionYMin;
                            this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.Y2 > this.selectionYMax)
                        {
                            this.bitmapSelection.Y2 = this.selectionYMax;
                            this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + System.Convert.ToInt32(e.VerticalChange);
                        this.bitmapSelection.Y2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y2, this.selectionYMin, this.selectionYMax);
                    }
                }
                else
                {
                    this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + System.Convert.ToInt32(e.VerticalChange);
                    this.bitmapSelection.Y2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y2, this.selectionYMin, this.selectionYMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        this.bitmapSelection.X2 = this.bitmapSelection.X1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        if (this.bitmapSelection.X2 < this.selectionXMin)
                        {
                            this.bitmapSelection.X2 = this.selectionXMin;
                            this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.X2 > this.selectionXMax)
                        {
                            this.bitmapSelection.X2 = this.selectionXMax;
                            this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.X2 = this.bitmapSelection.X2 + System.Convert.ToInt32(e.HorizontalChange);
                        this.bitmapSelection.X2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X2, this.selectionXMin, this.selectionXMax);
                    }
                }
            }
            else if (dragMode == Selection_DragMode.P4)
            {
                // P4 moves X1 and Y2 and keeps (X2, Y1) fixed.
                if (System.Math.Abs(e.HorizontalChange) > System.Math.Abs(e.VerticalChange))
                {
                    this.bitmapSelection.X1 = this.bitmapSelection.X1 + System.Convert.ToInt32(e.HorizontalChange);
                    this.bitmapSelection.X1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X1, this.selectionXMin, this.selectionXMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        // The bottom edge comes from the width, Y2 = Y1 + XDelta / ratio. If that
                        // passes its bound, X1 is recomputed, X1 = X2 - YDelta * ratio.
                        this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        if (this.bitmapSelection.Y2 < this.selectionYMin)
                        {
                            this.bitmapSelection.Y2 = this.selectionYMin;
                            this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.Y2 > this.selectionYMax)
                        {
                            this.bitmapSelection.Y2 = this.selectionYMax;
                            this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + System.Convert.ToInt32(e.VerticalChange);
                        this.bitmapSelection.Y2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y2, this.selectionYMin, this.selectionYMax);
                    }
                }
                else
                {
                    this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + System.Convert.ToInt32(e.VerticalChange);
                    this.bitmapSelection.Y2 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.Y2, this.selectionYMin, this.selectionYMax);
                    if (this.selectionFixedAspectRatio > 0.0)
                    {
                        this.bitmapSelection.X1 = this.bitmapSelection.X2 - System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.YDelta) * selectionFixedAspectRatio);
                        if (this.bitmapSelection.X1 < this.selectionXMin)
                        {
                            this.bitmapSelection.X1 = this.selectionXMin;
                            this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                        else if (this.bitmapSelection.X1 > this.selectionXMax)
                        {
                            this.bitmapSelection.X1 = this.selectionXMax;
                            this.bitmapSelection.Y2 = this.bitmapSelection.Y1 + System.Convert.ToInt32(System.Convert.ToDouble(this.bitmapSelection.XDelta) / selectionFixedAspectRatio);
                        }
                    }
                    else
                    {
                        this.bitmapSelection.X1 = this.bitmapSelection.X1 + System.Convert.ToInt32(e.HorizontalChange);
                        this.bitmapSelection.X1 = DraraRio.Math.MathExtensions.Bound(this.bitmapSelection.X1, this.selectionXMin, this.selectionXMax);
                    }
                }
            }
            else if (dragMode == Selection_DragMode.PC)
            {
                // Both horizontal edges shift by the same amount. If either edge leaves the
                // bounds, both are pushed back by the overshoot, so the width stays the same.
                // Example: with XMin 0, X1 10, X2 350 and a change of -25, the edges go to -15 and
                // 325, then are pushed right by 15 to 0 and 340.
                this.bitmapSelection.X1 = this.bitmapSelection.X1 + System.Convert.ToInt32(e.HorizontalChange);
                this.bitmapSelection.X2 = this.bitmapSelection.X2 + System.Convert.ToInt32(e.HorizontalChange);

                // The left-edge check runs first and the right-edge check second. If the selection
                // is wider than the bounds, the second check wins and the left edge can end up
                // outside.
                if (this.bitmapSelection.X1 < this.selectionXMin)
                {
                    this.bitmapSelection.X2 = this.bitmapSelection.X2 + (this.selectionXMin - this.bitmapSelection.X1);
                    this.bitmapSelection.X1 = this.selectionXMin;
                }
                else if (this.bitmapSelection.X1 > this.selectionXMax)
                {
                    this.bitmapSelection.X2 = this.bitmapSelection.X2 - (this.bitmapSelection.X1 - this.selectionXMax);
                    this.bitmapSelection.X1 = this.selectionXMax;
                }

                if (this.bitmapSelection.X2 < this.selectionXMin)
                {
                    this.bitmapSelection.X1 = this.bitmapSelection.X1 + (this.selectionXMin - this.bitmapSelection.X2);
                    this.bitmapSelection.X2 = this.selectionXMin;
                }
                else if (this.bitmapSelection.X2 > this.selectionXMax)
                {
                    this.bitmapSelection.X1 = this.bitmapSelection.X1 - (this.bitmapSelection.X2 - this.selectionXMax);
                    this.bitmapSelection.X2 = this.selectionXMax;
                }

                // The vertical shift uses the same push-back rule as the horizontal one, so the
                // height is kept as well.
                this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + System.Convert.ToInt32(e.VerticalChange);
                this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + System.Convert.ToInt32(e.VerticalChange);

                if (this.bitmapSelection.Y1 < this.selectionYMin)
                {
                    this.bitmapSelection.Y2 = this.bitmapSelection.Y2 + (this.selectionYMin - this.bitmapSelection.Y1);
                    this.bitmapSelection.Y1 = this.selectionYMin;
                }
                else if (this.bitmapSelection.Y1 > this.selectionYMax)
                {
                    this.bitmapSelection.Y2 = this.bitmapSelection.Y2 - (this.bitmapSelection.Y1 - this.selectionYMax);
                    this.bitmapSelection.Y1 = this.selectionYMax;
                }

                if (this.bitmapSelection.Y2 < this.selectionYMin)
                {
                    this.bitmapSelection.Y1 = this.bitmapSelection.Y1 + (this.selectionYMin - this.bitmapSelection.Y2);
                    this.bitmapSelection.Y2 = this.selectionYMin;
                }
                else if (this.bitmapSelection.Y2 > this.selectionYMax)
                {
                    this.bitmapSelection.Y1 = this.bitmapSelection.Y1 - (this.bitmapSelection.Y2 - this.selectionYMax);
                    this.bitmapSelection.Y2 = this.selectionYMax;
                }
            }

            // Masks are redrawn on every delta, so the shading follows the finger during the drag.
            this.DrawBitmapSelection();
        }

        /// <summary>
        /// The final redraw runs only when dragging is allowed, matching the guard in the other two
        /// drag handlers.
        /// </summary>
        private void Selection_OnDragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (!selectionDragEnabled) return;
            this.DrawBitmapSelection();
        }
        #endregion
        // ---------------------------------------------------------------
        #region Menu Actions Methods
        // ---------------------------------------------------------------

        private void MenuTakePhoto_Click(object sender, RoutedEventArgs e)
        {
            // CameraCaptureTask opens the camera outside the page. The photo comes back
            // asynchronously through cameratask_Completed.
            CameraCaptureTask cameratask = new CameraCaptureTask();
            cameratask.Completed += new EventHandler<PhotoResult>(cameratask_Completed);
            cameratask.Show();
        }

        void cameratask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed capture leaves the current picture and history untouched.
            if (e.TaskResult != TaskResult.OK)
            {
                return;
            }

            // Builds a fresh history from the captured photo. It then rotates according to the
            // JPEG's EXIF orientation, saves a copy to the media library under the next numbered
            // name and restores the normal page state. BitmapModified is set to true after the
            // save call, which itself set it to false.
            Stream imageStream = e.ChosenPhoto;
            if (imageStream != null)
            {
                // Clear and Show Bitmap
                bitmapQueue.ResetBitmapInQueue();

                // The photo is decoded into a BitmapImage, which PSBitmap wraps as CurrentBitmap.
                BitmapImage src = new BitmapImage();
                src.SetSource(imageStream);
                bitmapQueue.CurrentBitmap = new PSBitmap(src);
                // BitmapLoaded is set here, before the rotation and the save, and
                // PostSuccessfulLoadOperations sets it again.
                bitmapQueue.BitmapLoaded = true;

                // The EXIF orientation is read from the raw stream after decoding. The stream is
                // rewound first because SetSource has consumed it. Read failures leave Undefined
                // and no rotation.
                ExifOrientation exifOrientation = ExifOrientation.Undefined;
                try
                {
                    imageStream.Seek(0, SeekOrigin.Begin);
                    JpegInfo ji = ExifReader.ReadJpeg(imageStream, e.OriginalFileName);
                    exifOrientation = ji.Orientation;
                }
                catch(Exception ex)
                {
                }

                // Only the TopRight, BottomLeft and BottomRight orientations start a rotation. Any
                // other value, including Undefined after a read failure, keeps the picture as
                // decoded. The rotations go through StartOperation, so they follow whatever mode
                // their definitions give.
                if (exifOrientation == ExifOrientation.TopRight)
                {
                    StartOperation(OperationType.RotationMinus90);
                }
                else if (exifOrientation == ExifOrientation.BottomLeft)
                {
                    StartOperation(OperationType.RotationPlus90);
                }
                else if (exifOrientation == ExifOrientation.BottomRight)
                {
                    StartOperation(OperationType.Rotation180);
                }

                // Quality 95 goes to SaveJpeg on the worker. GetAutoSaveFilename moves the
                // persistent counter forward on every call, including this automatic save.
                this.SaveBitmapToLibraryAsync(bitmapQueue.CurrentBitmap, this.GetAutoSaveFilename(), 95);

                // Post operations and remove operation mode
                this.PostSuccessfulLoadOperations();

                // Set Modified to true to avoid confusion
                bitmapQueue.BitmapModified = true;
            }
            else
            {
                // A capture reported as OK but without a stream marks the picture as not loaded
                // and returns the page to browsing.
                this.PostFailedLoadOperations();
            }
        }

        private void MenuLoadBitmapFromLibrary_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the camera. The result comes back in phototask_Completed.
            PhotoChooserTask phototask = new PhotoChooserTask();
            phototask.Completed += new EventHandler<PhotoResult>(phototask_Completed);
            phototask.Show();
        }

        /// <summary>
        /// Loads a library photo as a new history. Unlike the camera path it applies no EXIF
        /// rotation and doesn't auto-save, and it sets BitmapModified to false because the picture
        /// already exists in the library.
        /// </summary>
        private void phototask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult != TaskResult.OK)
            {
                return;
            }

            Stream imageStream = e.ChosenPhoto;
            // The image control is unbound first, so it doesn't keep showing the old bitmap while
            // the queue is reset.
            if (imageStream != null)
            {
                // Remove image contol binding
                multiTouchImage.SetImage(null);

                // Clear and Show Bitmap : Invalidate
                bitmapQueue.ResetBitmapInQueue();

                BitmapImage src = new BitmapImage();
                src.SetSource(imageStream);
                // PostSuccessfulLoadOperations may start an auto-level worker straight after this
                // assignment.
                bitmapQueue.CurrentBitmap = new PSBitmap(src);

                // Post operations and remove operation mode
                this.PostSuccessfulLoadOperations();

                // Consider that loading a file is not an modif on a modif
                bitmapQueue.BitmapModified = false;
            }
            else
            {
                this.PostFailedLoadOperations();
            }
        }

        #endregion
        // ---------------------------------------------------------------
        #region Load image
        // ---------------------------------------------------------------

        private void LoadBitmapFromResource(String Name)
        {
            // Loads a picture packaged with the app. The resource URI is built from the assembly
            // component prefix plus Name.
            bitmapQueue.ResetBitmapInQueue();
            BitmapImage src;
            // GetResourceStream returns a null StreamResourceInfo for an unknown name, so reading
            // its Stream below throws.
            StreamResourceInfo resStream = Application.GetResourceStream(new Uri("Photo Studio;component/" + Name, UriKind.Relative));
            src = new BitmapImage();
            src.SetSource(resStream.Stream);
            bitmapQueue.CurrentBitmap = new PSBitmap(src);

            // Post operations and remove operation mode
            this.PostSuccessfulLoadOperations();

            // Display an alert
            bitmapQueue.BitmapModified = true;
        }

        /// <summary>
        /// Loads a MediaLibrary picture, for example one reached through a navigation token. It
        /// uses the same reset, decode and wrap steps as the other sources and marks the picture as
        /// modified.
        /// </summary>
        private void LoadBitmapFromPicture(Picture picture)
        {
            bitmapQueue.ResetBitmapInQueue();
            BitmapImage src = new BitmapImage();
            // GetImage returns the full-size image stream, which SetSource decodes.
            src.SetSource(picture.GetImage());
            bitmapQueue.CurrentBitmap = new PSBitmap(src);

            // Post operations and remove operation mode
            this.PostSuccessfulLoadOperations();

            // Display an alert
            bitmapQueue.BitmapModified = true;
        }

        /// <summary>
        /// Shared tail of every successful load: the picture is marked loaded, the page returns to
        /// browsing mode and the menus are refreshed.
        /// </summary>
        private void PostSuccessfulLoadOperations()
        {
            bitmapQueue.BitmapLoaded = true;
            this.ResetOperationMode();
            this.FixUI_Buttons();

            // With the AutoLevel setting on, an auto-level pass starts on the queue right after
            // each load. It calls the queue directly rather than StartWorkerOperation on the page,
            // so the working popup isn't shown for it.
            if (ApplicationSettings.S.SettingAutoLevel)
            {
                bitmapQueue.StartWorkerOperation(BitmapQueue.OperationDefinitionAutoLevel);
            }
        }

        /// <summary>
        /// Shared tail of a failed load. The previous picture, if any, stays in place, but
        /// BitmapLoaded is set to false.
        /// </summary>
        private void PostFailedLoadOperations()
        {
            bitmapQueue.BitmapLoaded = false;
            this.ResetOperationMode();
            this.FixUI_Buttons();
        }


        /// <summary>
        /// PSN is read and then incremented in the settings, so each call returns a new number.
        /// With PSN at 41 the result is PS_000041.jpg and PSN becomes 42. The format pads to six
        /// digits, and larger numbers print in full.
        /// </summary>
        private string GetAutoSaveFilename()
        {
            int psindex = ApplicationSettings.S.PSN++;
            return "PS_" + psindex.ToString("000000") + ".jpg";
        }


        #endregion
        // ---------------------------------------------------------------
        #region Save image
        // ---------------------------------------------------------------

        private void MenuSaveBitmapToLibrary_Click(object sender, RoutedEventArgs e)
        {
            // In trial mode saving is replaced by a prompt. OK leads to the purchase flow, Cancel
            // does nothing, and nothing is saved either way.
            if (TrialMode.IsTrialMode())
            {
                MessageBoxResult result = MessageBox.Show(
                    AppResources.MsgBoxTextSaveDisabled,
                    AppResources.MsgBoxTitleSaveDisabled,
                    MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    TrialMode.PurchaseNow();
                }
            }
            else
            {
                // Saves the current bitmap under the next numbered name at quality 95, the same as
                // the camera auto-save.
                this.SaveBitmapToLibraryAsync(bitmapQueue.CurrentBitmap, this.GetAutoSaveFilename(), 95);
            }
        }

        #region BackgroundWorker version
        // += Sample 36_BackgroundWorker - 
        //   http://code.msdn.microsoft.com/wpapps/36_BackgroundWorker-ddddef1b
        // 
        // Note: 
        // - Most of the code below is based on the code sample above.



        public class SaveWorkerArgs
        {
            /// <summary>
            /// RunWorkerAsync takes a single argument object, so the bitmap, the file name and the
            /// JPEG quality travel together in this class.
            /// </summary>
            public PSBitmap psbmp;
            public string name;
            public int quality;
        }

        /// <summary>
        /// Saves on a background thread with the working popup shown and touch disabled. A call
        /// while the previous worker is still busy returns without saving. A new BackgroundWorker
        /// is created for every save, and IsBusy is checked on the one from the previous call.
        /// </summary>
        private void SaveBitmapToLibraryAsync(PSBitmap psbmp, string name, int quality)
        {
            // Prevent reentrancy
            if (bgSaveWorker.IsBusy) return;

            // Show user that work has started.
            WorkingPopup.Visibility = Visibility.Visible;
            // Touch is switched off for the duration of the save so the picture can't be panned or
            // edited while it is encoded.
            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_DisableSingleTouch();

            // Now we can create the BackgroundWorker and run it
            bgSaveWorker = new BackgroundWorker();
            // No progress or cancellation is reported. The only feedback is the popup, which
            // bgSaveWorker_RunWorkerCompleted hides.
            bgSaveWorker.WorkerReportsProgress = false;
            bgSaveWorker.WorkerSupportsCancellation = false;
            bgSaveWorker.DoWork += new DoWorkEventHandler(bgSaveWorker_DoWork);
            bgSaveWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgSaveWorker_RunWorkerCompleted);

            // The arguments are accessed via e.Argument inside the bw_DoWork.
            bgSaveWorker.RunWorkerAsync(
                new SaveWorkerArgs() { psbmp = psbmp, name = name, quality = quality });

            // Set Modified to false when user save - before saving effectively
            bitmapQueue.BitmapModified = false;
        }

        /// <summary>
        /// A non-null worker is created at construction, so the IsBusy check works on the very
        /// first save.
        /// </summary>
        private BackgroundWorker bgSaveWorker = new BackgroundWorker();

        // On your marks, get ready, go!
        private void bgSaveWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. It reads only the arguments object and the bitmap it
            // references, not page controls.
            SaveWorkerArgs saveWorkerArgs = e.Argument as SaveWorkerArgs;

            try
            {
                using (MemoryStream memstm = new MemoryStream())
                {
                    // Image height is reduced of 1 pixel when width == height.
                    // This fix the saving issue on output image when width == height
                    int w = saveWorkerArgs.psbmp.PixelWidth;
                    int h = saveWorkerArgs.psbmp.PixelHeight;
                    // For example, a 1000x1000 picture is written as 1000x999, while 1000x800 is
                    // written unchanged.
                    if (w == h) h--;

                    // SaveJpeg encodes the WriteableBitmap at the given width and height. The 0 is
                    // the orientation argument and the last value is quality, 0 to 100.
                    saveWorkerArgs.psbmp.wbmp.SaveJpeg(memstm, w, h, 0, saveWorkerArgs.quality);
                    // The stream is rewound because SaveJpeg leaves its position at the end, and
                    // SavePicture reads from the current position.
                    memstm.Seek(0, SeekOrigin.Begin);
                    // The picture is saved to the phone's media library under the given name.
                    new MediaLibrary().SavePicture(saveWorkerArgs.name, memstm);
                }
            }
            catch (Exception ex)
            {
                // Handed on to RunWorkerCompleted as e.Error.
                throw;
            }

            // The arguments are handed back as the result, so RunWorkerCompleted could tell which
            // save finished.
            e.Result = e.Argument;
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, so touching the popup and
        /// the queue here is done on the UI thread.
        /// </summary>
        private void bgSaveWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hide progress indicator
            WorkingPopup.Visibility = Visibility.Collapsed;
            // A failed save leaves the picture modified, so it is saved again later.
            if (e.Error != null)
                bitmapQueue.BitmapModified = true;
        }

        #endregion
        #endregion
        // ---------------------------------------------------------------
        #region Apply Preview operation
        // ---------------------------------------------------------------
        private void StartPreviewOperation(OperationDefinition operation)
        {
            // The queue may refuse the preview operation, in which case the page stays in its
            // current state.
            bool bOperationStarted = bitmapQueue.StartPreviewOperation(operation);
            if (!bOperationStarted) return;
            PreviewOperation_EnterSliderMode();
        }

        /// <summary>
        /// Preview mode renders from a reduced image, GetPreviewImage, rather than the full bitmap.
        /// Sliders and cursor drive quick renders of it, and the full-size result is produced only
        /// at OK by a worker.
        /// </summary>
        private void PreviewOperation_EnterSliderMode()
        {
            // += Multitouch Image : DirectMode         
            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_EnableSingleTouch();
            multiTouchImage.EnterPreviewMode();

            // initialize arguments
            bitmapQueue.previewBitmap0 = multiTouchImage.GetPreviewImage();
            // Zoom is read after EnterPreviewMode, so it reflects the view at the moment the
            // preview starts.
            engineArgs.EnterPreviewMode();
            engineArgs.zoom = multiTouchImage.GetZoomLevel();
            operationArgs.bmp = bitmapQueue.CurrentBitmap;

            // Operations whose output size doesn't depend on the sliders get the output bitmap
            // allocated once here, sized by transformSize on the preview image. The other
            // operations leave previewBitmap1 to the queue.
            if (bitmapQueue.previewOperation.fixedSize)
            {
                // transformSize gets the preview bitmap and both argument sets, so operations such
                // as a frame can report an output larger than their input.
                IntSize nds = bitmapQueue.previewOperation.transformSize(bitmapQueue.previewBitmap0, engineArgs, operationArgs);
                bitmapQueue.previewBitmap1 = new PSBitmap(nds.Width, nds.Height);
            }

            // -= Menu Bar - Left Panel  / Right Panel
            BottomBar.Visibility = Visibility.Collapsed;
            btt1.Visibility = btt2.Visibility = Visibility.Collapsed;
            hSlider1.Uid = 0;
            hSlider2.Uid = 0;
            hSlider3.Uid = 0;

            //  += Sliders
            SlidersOperation_InitSlider1();
            SlidersOperation_InitSlider2();
            SlidersOperation_InitSlider3();
            // The same (-1, -1) start point as Direct mode, converted with PIPtoBMP, sets the
            // bitmap-space fallback position.
            operationArgs.x = -1;
            operationArgs.y = -1;
            Point pp = new Point(operationArgs.x, operationArgs.y);
            Point pi = multiTouchImage.PIPtoBMP(pp);
            this.slidersOperationargsXi = pi.X;
            this.slidersOperationargsYi = pi.Y;
            // -= Sliders

            // += Bottom Panel
            tbbEffectName.Text = bitmapQueue.previewOperation.title;
            MenuSlidersBottomPanel.Visibility = Visibility.Visible;
            // -= Bottom Panel

            // Beurk : Force Preview view update
            hSlider1.NotifyValueChangedNow();
        }

        /// <summary>
        /// Each slider or cursor change renders the preview again and shows previewBitmap1.
        /// </summary>
        private void PreviewOperation_ValuesChanged(object sender)
        {
            // The queue renders from previewBitmap0 into previewBitmap1 with the current
            // operationArgs.
            bitmapQueue.PreviewOperation_ValueChanged(sender, engineArgs, operationArgs);
            multiTouchImage.SetPreviewImage(bitmapQueue.previewBitmap1);
            // NotifyValueChangedSoon is static, so it concerns the HSlider class as a whole and no
            // particular slider instance.
            HSlider.NotifyValueChangedSoon();
        }

        /// <summary>
        /// Hides the slider UI, leaves the image's preview mode and clears the queue's preview
        /// operation. ResetOperationMode also calls this, so it runs even when no preview is
        /// active.
        /// </summary>
        private void PreviewOperation_LeaveSliderMode()
        {
            hSlider1.Visibility = Visibility.Collapsed;
            hSlider2.Visibility = Visibility.Collapsed;
            hSlider3.Visibility = Visibility.Collapsed;
            this.MenuSlidersBottomPanel.Visibility = Visibility.Collapsed;
            BottomBar.Visibility = Visibility.Visible;
            btt1.Visibility = btt2.Visibility = Visibility.Visible;

            // The image leaves preview mode before the queue resets its preview buffers, so the
            // control stops showing them before they are released.
            multiTouchImage.ExitPreviewMode();
            bitmapQueue.ResetPreviewOperation();
        }



        /// <summary>
        /// Drops the preview without a worker run, restores browsing touch and shows CurrentBitmap
        /// again through its setter.
        /// </summary>
        private void PreviewOperation_btCancelClick(object sender, RoutedEventArgs e)
        {
            this.PreviewOperation_LeaveSliderMode();
            bitmapQueue.CurrentBitmap = bitmapQueue.CurrentBitmap;
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }

        /// <summary>
        /// Turns the previewed settings into a full-size worker run. The slider UI is hidden, the
        /// mode is set to None and the queue's preview operation is cleared, but the image stays in
        /// preview mode until the worker finishes. workerFromPreview tells
        /// bitmapQueue_WorkerOperationCompleted to finish the preview cleanup.
        /// </summary>
        private void PreviewOperation_btOkClick(object sender, RoutedEventArgs e)
        {
            // The definition is kept in a local, because bitmapQueue.previewOperation is set to
            // null below before the worker starts.
            OperationDefinition operation = bitmapQueue.previewOperation;

            // Hide Sliders
            hSlider1.Visibility = Visibility.Collapsed;
            hSlider2.Visibility = Visibility.Collapsed;
            hSlider3.Visibility = Visibility.Collapsed;

            // Hide SlidersBottomPanel
            this.MenuSlidersBottomPanel.Visibility = Visibility.Collapsed;

            // Show BottomBar
            BottomBar.Visibility = Visibility.Visible;
            btt1.Visibility = btt2.Visibility = Visibility.Visible;

            // Remove preview state
            bitmapQueue.operationMode = OperationMode.None;

            // Switch Multitouch modes
            bitmapQueue.previewOperation = null;
            // Only single touch is turned off. Multi-touch stays off until the preview cleanup
            // turns it back on.
            MultiTouchImage_DisableSingleTouch();

            // Prepare launch of WorkerOperation
            bitmapQueue.workerFromPreview = true;
            // The worker renders at bitmap resolution, so the cursor switches from preview
            // coordinates to the bitmap-space position saved in the cursor handler, or to the (-1,
            // -1) fallback conversion.
            operationArgs.x = slidersOperationargsXi;
            operationArgs.y = slidersOperationargsYi;
            // The worker gets the same engineArgs and operationArgs the preview used, so the
            // committed result follows the last slider and cursor values.
            bool bOperationStarted = bitmapQueue.StartWorkerOperation(operation, engineArgs, operationArgs);
            // Start worker instead of directly apply the operation
            if (bOperationStarted)
            {
                this.WorkerOperation_EnterWorkingMode();
            }
            else
            {
                // If the worker doesn't start, the preview cleanup runs at once, so the page
                // doesn't stay half in preview mode.
                this.PreviewOperation_btOkComplete();
            }
        }

        /// <summary>
        /// Finishes a Preview OK. It is called directly when the worker doesn't start, or from
        /// bitmapQueue_WorkerOperationCompleted once it has finished. It tears down the preview
        /// display and buffers and restores browsing touch.
        /// </summary>
        private void PreviewOperation_btOkComplete()
        {
            // The preview stays on screen until this point, so the user sees the previewed effect
            // while the full-size render runs.
            multiTouchImage.ExitPreviewMode();
            bitmapQueue.ResetPreviewOperation();
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }
        #endregion



        #region View model notification

        // Called when a menu item is selected.
        private void viewModel_Notify(object sender, CommandEventArgs e)
        {
        }


        // ---------------------------------------------------------------
        #region Start Worker operation
        // ---------------------------------------------------------------

        void StartWorkerOperation(OperationDefinition operation)
        {
            // Starts a worker operation with no slider stage, for example auto level or the EXIF
            // rotations. A refusal from the queue leaves the page unchanged.
            bool bOperationStarted = bitmapQueue.StartWorkerOperation(operation);
            if (!bOperationStarted) return;
            WorkerOperation_EnterWorkingMode();
        }

        /// <summary>
        /// Shows the busy popup and turns off all touch until the queue reports completion.
        /// </summary>
        private void WorkerOperation_EnterWorkingMode()
        {
            // The menus are refreshed first. While the queue's mode isn't None, GetMenuEnabler
            // reports Undo, Redo, Save and ImageNonEmpty as disabled.
            this.FixUI_Buttons();

            WorkingPopup.Visibility = Visibility.Visible;

            MultiTouchImage_DisableMultiTouch();
            MultiTouchImage_DisableSingleTouch();
        }


        /// <summary>
        /// Raised by the queue when a worker finishes. The busy state always ends, and the preview
        /// cleanup runs only when this worker came from Preview OK.
        /// </summary>
        private void bitmapQueue_WorkerOperationCompleted(object sender, RoutedEventArgs args)
        {
            WorkerOperation_LeaveWorkingMode();

            // Call this from OP_COMPLETED event
            if (bitmapQueue.workerFromPreview)
            {
                // This finishes the cleanup that PreviewOperation_btOkClick left for after the
                // worker, leaving preview mode and freeing the preview buffers.
                this.PreviewOperation_btOkComplete();
            }
        }

        /// <summary>
        /// Ends the busy state, restores browsing touch and refreshes the menus so Undo and Save
        /// reflect the new history.
        /// </summary>
        private void WorkerOperation_LeaveWorkingMode()
        {
            WorkingPopup.Visibility = Visibility.Collapsed;
            // Touch goes back to pan/zoom even if the worker was started from a state that used
            // other touch settings.
            MultiTouchImage_EnableMultiTouch();
            MultiTouchImage_DisableSingleTouch();

            // Don't forget this!
            this.FixUI_Buttons();
        }



        #endregion
        // ---------------------------------------------------------------

        #endregion
    }
}
