/*
 * Shows a gallery of 29 preset thumbnails, each previewing an operation on a small copy of the
 * current image. The constructor wires a click handler to every thumbnail and takes the shared
 * bitmap queue from the App. On load, one scaled-down bitmap of the current image is built and
 * handed to every thumbnail. Tapping a thumbnail stores its operation definition in the queue as
 * thumbOperation and goes back to the main page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using System.Windows.Media;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public partial class PresetsPage : PhoneApplicationPage
    {
        BitmapQueue bitmapQueue;
        App app;
        GalleryImage[] images;

        public PresetsPage()
        {
            InitializeComponent();

            // Only thumbnails listed here get the click handler and the preview bitmap.
            images = new GalleryImage[] { thumb1, thumb2, thumb3, 
                thumb4, thumb5, thumb6, thumb7, thumb8, thumb9, thumb10, 
                thumb11, thumb12, thumb13, thumb14, thumb15, thumb16, thumb17, thumb18, thumb19, thumb20, 
                thumb21, thumb22, thumb23, thumb24, thumb25, thumb26, thumb27, thumb28, thumb29 };

            foreach (GalleryImage image in images)
            {
                image.Click += new GalleryImage.ClickHandler(galleryImageClick);
            }

            try
            {
                app = App.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch { }

            FixUI_Layout();
        }
        
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
			// O1. Computation of zoom of thumb image
			Image srcImageUI = new Image();
		    srcImageUI.Source = bitmapQueue.CurrentBitmap.wbmp;
		    // The scale fits the image inside a 128 by 128 box and keeps its aspect; for 1024 by
		    // 768, ratioWidth is 0.125, ratioHeight is about 0.167, the minimum is 0.125, and the
		    // thumbnail is 128 by 96.
		    double ratioWidth = 128.0/((double)bitmapQueue.CurrentBitmap.PixelWidth);
		    double ratioHeight = 128.0 / ((double)bitmapQueue.CurrentBitmap.PixelHeight);
		    double ratioMin = System.Math.Min(ratioWidth, ratioHeight);

		    // O2. Zoomed image in memory for thumb image
			PSBitmap thumbPSBitmap = new PSBitmap(Convert.ToInt32(System.Math.Round(ratioMin * bitmapQueue.CurrentBitmap.PixelWidth)),
			    Convert.ToInt32(System.Math.Round(ratioMin * bitmapQueue.CurrentBitmap.PixelHeight)));
			// Render draws the Image element through the scale into the thumbnail's bitmap;
			// Invalidate then makes the drawn pixels take effect.
			thumbPSBitmap.wbmp.Render(srcImageUI, new ScaleTransform() { ScaleX = ratioMin, ScaleY = ratioMin });
		    thumbPSBitmap.wbmp.Invalidate();
		    
		    // O3. reset images with same zoom thumb image
		    {
		        // Every source is cleared before any thumbnail gets the new original.
		        foreach (GalleryImage image in images)
		        {
		            image.ImageSource = null;
		        }
		        foreach (GalleryImage image in images)
		        {
		            // All thumbnails share the same thumbPSBitmap instance, together with the zoom
		            // that produced it.
		            image.ZoomFromInitial = ratioMin;
		            image.Original = thumbPSBitmap;
		        }
		    }
		}
        
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            FixUI_Layout();
        }

        private void FixUI_Layout()
        {
        }
        
        private void NavigateBackToMain()
        {
            app.pnavFromSubpage = pnavPages.other;
            NavigationService.GoBack();
        }
        #region button actions
        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            NavigateBackToMain();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            NavigateBackToMain();
            // The page went back itself, so the frame must not go back once more.
            e.Cancel = true;
        }
        
        private void galleryImageClick(object sender , RoutedEventArgs args)
        {
            // The chosen preset is passed back only through the shared queue, before navigating.
            bitmapQueue.thumbOperation = (sender as GalleryImage).OperationDefinition;
            NavigateBackToMain();
        }
        #endregion
    }
}
