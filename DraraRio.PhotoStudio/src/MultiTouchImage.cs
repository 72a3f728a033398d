/*
 * Shows one bitmap that the user pans and zooms through the MultiTouchBehavior attached to the
 * inner image, and maps touches back to bitmap pixels. SetImage and size changes record the bitmap
 * and control sizes, and SetZoomRange turns them into minimum, normal and maximum scales for the
 * behavior. The conversion methods rebuild the image's on-screen rectangle from the behavior's
 * current transform. Preview mode swaps the live image for a snapshot of its visible part, while
 * direct mode keeps the live image. In either mode, with SingleTouchEnable set, touches raise
 * PreviewCursorChanged with bitmap and control coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using System.Windows.Interactivity;
using MultiTouch.Behaviors.WP7;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public partial class MultiTouchImage : UserControl
    {
        /// <summary>
        /// Holds the moment from which touch may act; MultiTouchEnableDelayMs moves it forward.
        /// </summary>
        private DateTime _multitouchenabletime = DateTime.Now;
        /// <summary>
        /// Several members use this without a null check, so a MultiTouchBehavior must be attached
        /// to image.
        /// </summary>
        public MultiTouchBehavior _multiTouchBehavior;
        private bool _multitouchenable,_singletouchenable;
        /// <summary>
        /// These defaults stand until SetImage and the first size change replace them. SetZoomRange
        /// treats a zero among the four sizes as having no image.
        /// </summary>
        private double _bitmap_width = 1000, _bitmap_height = 1000;
        private double _control_width = 480, _control_height = 480;
        private double _scale_x_maximum = 1, _scale_y_maximum = 1, _scale_maximum = 1;
        private double _scale_x_normal = 1, _scale_y_normal = 1, _scale_normal = 1;
        private double _scale_minimum = 1;
        /// <summary>
        /// The maximum scale is this many times the normal scale, and the conversion methods divide
        /// MaximumScale by it to get the normal scale back.
        /// </summary>
        private const double MaximumUserZoom = 10;
        private ImageSource _bitmapsource;

        public MultiTouchImage()
        {
            InitializeComponent();
            // Only the first attached behavior is used, and only if it is a MultiTouchBehavior;
            // otherwise the field stays null.
            var b = Interaction.GetBehaviors(image);
            if (b != null && b.Count > 0)
            {
                _multiTouchBehavior = b[0] as MultiTouchBehavior;
            }
        }

        public bool MultiTouchEnable
        {
            set
            {
                _multitouchenable = value;
                _multiTouchBehavior.TouchEnable = value;
            }
            get { return (_multitouchenable); }
        }

        public int MultiTouchEnableDelayMs
        {
            set
            {
                // The delay is counted from the moment of assignment, and the behavior receives
                // that absolute time.
                _multitouchenabletime = DateTime.Now.AddMilliseconds(value);
                _multiTouchBehavior.TouchEnableTime = _multitouchenabletime;
            }
        }
       
        /// <summary>
        /// Gates every PreviewCursorChanged raise from the four pointer handlers.
        /// </summary>
        public bool SingleTouchEnable
        {
            set
            {
                _singletouchenable = value;
           }
            get { return (_singletouchenable); }
        }

        public void SetImage(BitmapSource source)
        {
            // A null source counts as a 0 by 0 bitmap, which makes SetZoomRange fall back to
            // scales of 1.
            if (source == null)
            {
                SetImage(source, 0, 0);
            }
            else
            {
                SetImage(source, source.PixelWidth, source.PixelHeight);
            }
        }

        public void SetImage(ImageSource Source, double Width, double Height)
        {
            // Leaves preview mode and recomputes the zoom range for the new size, but does not
            // call ResetZoomPan itself.
            blockWelcome.Visibility = Visibility.Collapsed;

            // The source is kept so that ExitPreviewMode can restore it after preview mode empties
            // image.
            _bitmapsource = Source;
            _bitmap_width = Width;
            _bitmap_height = Height;

            _preview_mode = false;
            image.Source = _bitmapsource;
            previewImage.Visibility = Visibility.Collapsed;
            previewImage.Source = null;
            
            SetZoomRange();
        }

        public delegate void ImageSizeChangedHandler(object sender, RoutedEventArgs args);
        public event ImageSizeChangedHandler ImageSizeChanged;

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip rectangle doubles as the last known control size, so the work runs only
            // when the size actually changed.
            if (imageClip.Rect.Width != e.NewSize.Width ||
                imageClip.Rect.Height != e.NewSize.Height)
            {
                _control_width = e.NewSize.Width;
                _control_height = e.NewSize.Height;
                // Clipping to the control keeps the zoomed image inside it. The range and the pan
                // are then rebuilt for the new size before listeners are told.
                imageClip.Rect = new Rect(0, 0, _control_width, _control_height);
                SetZoomRange();
                ResetZoomPan();

                if (ImageSizeChanged != null)
                {
                    ImageSizeChanged(this, new RoutedEventArgs());
                }
            }
        }

        /// <summary>
        /// Each normal scale is bitmap size over control size, and the larger of the two wins. A
        /// 2000 by 1000 bitmap in a 480 by 480 control gives about 4.17 and 2.08, so normal is
        /// 4.17, minimum is 1 and maximum is 41.7. A 240 by 240 bitmap gives normal 0.5, minimum
        /// 0.5 and maximum 5. The minimum never exceeds 1 or the normal scale.
        /// </summary>
        private void SetZoomRange()
        {
            if (_bitmap_width != 0 && _bitmap_height != 0 && _control_width != 0 && _control_height != 0)
            {
                _scale_x_normal = _bitmap_width / _control_width;
                _scale_y_normal = _bitmap_height / _control_height;
                _scale_normal = System.Math.Max(_scale_x_normal, _scale_y_normal);

                if (_scale_normal >= 1)
                    _scale_minimum = 1;
                else
                    _scale_minimum = _scale_normal;

                _scale_maximum = MaximumUserZoom * _scale_normal;
                _scale_x_maximum = MaximumUserZoom * _scale_x_normal;
                _scale_y_maximum = MaximumUserZoom * _scale_y_normal;
            }
            else
            {
                _scale_x_maximum = _scale_y_maximum = _scale_maximum =
                _scale_x_normal = _scale_y_normal = _scale_normal =
                _scale_minimum = 1.0;
            }

            if (_multiTouchBehavior != null)
            {
                _multiTouchBehavior.MinimumScale = _scale_minimum;
                _multiTouchBehavior.NormalScale = _scale_normal;
                _multiTouchBehavior.MaximumScale = _scale_maximum;
            }
        }

        public Rect TouchClipRectangle
        {
            set { _multiTouchBehavior.TouchClipRectangle = value; } 
        }

        public void ResetZoomPan()
        {
            double x = 0;

            // Above 1, the bitmap starts at the left edge. At or below 1 with height bounding the
            // fit, a 200 by 400 bitmap in a 480 by 480 control has normal 0.833 and gets 200 times
            // (1.2 minus 1) over 2, or 20. With width bounding the fit, a 400 by 200 bitmap gets
            // (480 minus 400) over 2, or 40.
            if (_scale_normal == 0)
            {
                // no image
                x = 0;
            }
            else if (_scale_normal > 1)
            {
                // zoomed in, align left
                x = 0;
            }
            else if (_scale_normal == _scale_y_normal)
            {
                // matching height with container, align horizontal center
                x = _bitmap_width * ((1 / _scale_normal) - 1) / 2;
            }
            else
            {
                // matching width with container, align horizontal center
                x = ((_control_width - (_bitmap_width / 1)) / 2);
            }

            _multiTouchBehavior.ResetCentered(x);
        }

        /// <summary>
        /// Returns the part of the control that the image covers, in control coordinates.
        /// </summary>
        public Rect GetLRP_VisibleArea()
        {
            CompositeTransform ct = _multiTouchBehavior.GetTransform();
   
            var c = new Rect(0, 0, _control_width, _control_height);
            var b = new Rect(0, 0, _bitmap_width, _bitmap_height);
            // When MaximumScale is the value SetZoomRange set, z is the normal scale, and the
            // bitmap size divided by z is the bitmap fitted to the control.
            double z = _multiTouchBehavior.MaximumScale / MaximumUserZoom;
            double dx = (c.Width - b.Width / z) / 2;
            double dy = (c.Height - b.Height / z) / 2;
            // m is the image at rest, centred horizontally and aligned to the top. n adds the
            // behavior's translation, and q applies its scale from n's top-left corner.
            var m = new Rect(dx, 0, b.Width / z, b.Height / z);
            var n = new Rect(m.X + ct.TranslateX, m.Y + ct.TranslateY, m.Width, m.Height);
            var q = new Rect(n.X, n.Y, (n.Width) * (ct.ScaleX), (n.Height) * (ct.ScaleY));

            Rect p;
            {
                    // Intersecting q with the control: a 960 by 480 bitmap in 480 by 480 has z of
                    // 2 and m of (0, 0, 480, 240). Translated by (-100, 20) and scaled by 2, it
                    // gives q of (-100, 20, 960, 480) and a visible area of (0, 20, 480, 460).
                    double x1 = System.Math.Max(0, q.X);
                    double y1 = System.Math.Max(0, q.Y);
                    double x2 = System.Math.Min(c.Width, q.X + q.Width);
                    double y2 = System.Math.Min(c.Height, q.Y + q.Height);
                    p = new Rect(x1, y1, x2 - x1, y2 - y1);
            }

            return (p);
        }

        /// <summary>
        /// Maps a point in control coordinates to bitmap pixels by stretching q over the whole
        /// bitmap. The results are not clamped, so points off the image fall outside the bitmap.
        /// </summary>
        public Point LRPtoBMP(Point lrp)
        {
            CompositeTransform ct = _multiTouchBehavior.GetTransform();

            var c = new Rect(0, 0, _control_width, _control_height);
            var b = new Rect(0, 0, _bitmap_width, _bitmap_height);
            double z = _multiTouchBehavior.MaximumScale / MaximumUserZoom;
            double dx = (c.Width - b.Width / z) / 2;
            double dy = (c.Height - b.Height / z) / 2;
            var m = new Rect(dx, 0, b.Width / z, b.Height / z);
            var n = new Rect(m.X + ct.TranslateX, m.Y + ct.TranslateY, m.Width, m.Height);
            var q = new Rect(n.X, n.Y, (n.Width) * (ct.ScaleX), (n.Height) * (ct.ScaleY));

            // With the q above, point (380, 260) gives 960 times 480 over 960 and 480 times 240
            // over 480, or (480, 240).
            double ix = ((b.Width) * (lrp.X - q.Left)) / q.Width;
            double iy = ((b.Height) * (lrp.Y - q.Top)) / q.Height;

            return (new Point(ix, iy));
        }

        /// <summary>
        /// Uses the same mapping for a point measured from previewImage, whose origin is the
        /// visible area's corner rather than the control's.
        /// </summary>
        public Point PIPtoBMP(Point pip)
        {
            CompositeTransform ct = _multiTouchBehavior.GetTransform();

            var c = new Rect(0, 0, _control_width, _control_height);
            var b = new Rect(0, 0, _bitmap_width, _bitmap_height);
            double z = _multiTouchBehavior.MaximumScale / MaximumUserZoom;
            double dx = (c.Width - b.Width / z) / 2;
            double dy = (c.Height - b.Height / z) / 2;
            var m = new Rect(dx, 0, b.Width / z, b.Height / z);
            var n = new Rect(m.X + ct.TranslateX, m.Y + ct.TranslateY, m.Width, m.Height);
            var q = new Rect(n.X, n.Y, (n.Width) * (ct.ScaleX), (n.Height) * (ct.ScaleY));

            double ix, iy;

            // If the image starts right of the control's left edge, the visible area and the
            // preview begin at q.Left, so the point is already measured from the image edge.
            // Otherwise the preview begins at 0 and q.Left has to be subtracted.
            if (q.Left > 0)
            {
                ix = ((b.Width) * (pip.X)) / q.Width;
            }
            else
            {
                ix = ((b.Width) * (pip.X - q.Left)) / q.Width;
            }

            // The vertical case follows the same rule with q.Top.
            if (q.Top > 0)
            {
                iy = ((b.Height) * (pip.Y)) / q.Height;
            }
            else
            {
                iy = ((b.Height) * (pip.Y - q.Top)) / q.Height;
            }

            return (new Point(ix, iy));
        }

        private bool _preview_mode = false;
        private PSBitmap _preview_wbmp = null;
        
        /// <summary>
        /// Repeated calls do nothing until ExitPreviewMode or SetImage clears the flag.
        /// </summary>
        public void EnterPreviewMode()
        {
            if (!_preview_mode)
            {
                var tvarea = GetLRP_VisibleArea();

                // Convert.ToInt32 rounds the fractional visible size to whole pixels for the
                // snapshot.
                _preview_wbmp = new PSBitmap(Convert.ToInt32(tvarea.Width), Convert.ToInt32(tvarea.Height));
                
                // Shifting by the negative of the visible area's corner puts that corner at pixel
                // 0,0 of the snapshot.
                TranslateTransform transform1 = new TranslateTransform();
                transform1.X = -tvarea.X;
                transform1.Y = -tvarea.Y;
                _preview_wbmp.wbmp.Render(imageGrid,transform1);
                // A WriteableBitmap shows Render output only after Invalidate.
                _preview_wbmp.wbmp.Invalidate();
                
                //layout snapshot to image
                previewImage.Margin = new Thickness(tvarea.X, tvarea.Y, 0, 0);
                // The snapshot is laid over the spot it was taken from, and the live image is
                // emptied so that only the snapshot shows.
                previewImage.Width = tvarea.Width;
                previewImage.Height = tvarea.Height;
                previewImage.Source = _preview_wbmp.wbmp;

                previewImage.Visibility = Visibility.Visible;
                image.Source = null;

                _preview_mode = true;
            }
        }

        /// <summary>
        /// Restores the stored source whether or not preview mode was on. The snapshot stays
        /// referenced, but GetPreviewImage returns null once the flag is cleared.
        /// </summary>
        public void ExitPreviewMode()
        {
            previewImage.Visibility = Visibility.Collapsed;
            previewImage.Source = null;

            image.Source = _bitmapsource;
            _preview_mode = false;
        }

        public PSBitmap GetPreviewImage()
        {
            if (_preview_mode) return (_preview_wbmp); else return (null);
        }

        /// <summary>
        /// ScaleX over MaximumScale, times 10, is ScaleX over the normal scale: with normal 2 and
        /// ScaleX 4, 4 over 20 times 10 gives 2. Outside both modes, the level reads 1.0.
        /// </summary>
        public double GetZoomLevel()
        {
            if (_preview_mode)
            {
                CompositeTransform ct = _multiTouchBehavior.GetTransform();
                double z = _multiTouchBehavior.MaximumScale;
                return ((ct.ScaleX / z) * MaximumUserZoom);
            }
            if (_direct_mode)
            {
                CompositeTransform ct = _multiTouchBehavior.GetTransform();
                double z = _multiTouchBehavior.MaximumScale;
                return ((ct.ScaleX / z) * MaximumUserZoom);
            }
            else
                return (1.0);
        }

        /// <summary>
        /// Swaps only the picture shown and keeps preview mode, the layout and the stored snapshot.
        /// psbmp must not be null.
        /// </summary>
        public void SetPreviewImage(PSBitmap psbmp)
        {
            previewImage.Source = psbmp.wbmp;
        }

        /// <summary>
        /// Xi and Yi are bitmap pixels. Xp and Yp are the raw point, relative to previewImage in
        /// preview mode or to imageGrid in direct mode.
        /// </summary>
        public class PreviewCursorChangedEventArgs : EventArgs 
        {
            public double Xi;
            public double Yi;
            public double Xp;
            public double Yp;
            public PreviewCursorChangedEventArgs(double xi,double yi,double xp,double yp) 
            { 
                Xi=xi; 
                Yi=yi;
                Xp = xp;
                Yp = yp;
            }
        }

        public delegate void PreviewCursorChangedHandler(object sender, PreviewCursorChangedEventArgs args);
        public event PreviewCursorChangedHandler PreviewCursorChanged;

        private void previewImage_MouseMove(object sender, MouseEventArgs e)
        {
            // The event is raised only when single touch is on, preview mode is active and a
            // listener exists; a press and a move report the same way.
            if (_singletouchenable)
            if (_preview_mode && PreviewCursorChanged != null)
            {
                Point mp1 = e.GetPosition(previewImage);
                Point mp3 = PIPtoBMP(mp1);
                PreviewCursorChanged(this, new PreviewCursorChangedEventArgs(mp3.X, mp3.Y,mp1.X,mp1.Y));
            }
        }

        private void previewImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_singletouchenable)
            if (_preview_mode && PreviewCursorChanged != null)
            {
                Point mp1 = e.GetPosition(previewImage);
                Point mp3 = PIPtoBMP(mp1);
                PreviewCursorChanged(this, new PreviewCursorChangedEventArgs(mp3.X, mp3.Y,mp1.X,mp1.Y));
            }
        }

        /* Coordinates with VisibleArea */
        private bool _direct_mode = false;

        /// <summary>
        /// Direct mode only sets a flag. The live image stays shown, and the flag lets the
        /// imageGrid handlers report touches and lets GetZoomLevel read the transform.
        /// </summary>
        public void EnterDirectMode()
        {
            if (!_direct_mode)
            {
                _direct_mode = true;
            }
        }

        public void ExitDirectMode()
        {
            if (_direct_mode)
            {
                _direct_mode = false;
            }
        }

        private void directImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (_singletouchenable)
            if (_direct_mode && PreviewCursorChanged != null)
            {
                // The point is taken relative to imageGrid, so LRPtoBMP maps it rather than
                // PIPtoBMP.
                Point mp1 = e.GetPosition(imageGrid);
                Point mp3 = LRPtoBMP(mp1);
                PreviewCursorChanged(this, new PreviewCursorChangedEventArgs(mp3.X, mp3.Y, mp1.X, mp1.Y));
            }
        }

        private void directImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_singletouchenable)
            if (_direct_mode && PreviewCursorChanged != null)
            {
                Point mp1 = e.GetPosition(imageGrid);
                Point mp3 = LRPtoBMP(mp1);
                PreviewCursorChanged(this, new PreviewCursorChangedEventArgs(mp3.X, mp3.Y, mp1.X, mp1.Y));
            }
        }
    }
}
