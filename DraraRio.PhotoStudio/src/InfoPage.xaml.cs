/*
 * Shows details of the bitmap currently selected in the app's shared BitmapQueue: a thumbnail, its
 * size in megapixels, width, height, aspect ratio, and red, green and blue histograms. The
 * constructor gets the queue from App and then fills these in a fixed order. UpdateImage must run
 * first because the other two read psbmp, which it sets. All three histograms share one scale, the
 * largest bin across the channels, so their bar heights can be compared. Leaving by the back
 * button or the back key sets App.pnavFromSubpage to other before going back.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Media.Imaging;
using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class InfoPage : PhoneApplicationPage
    {
        BitmapQueue bitmapQueue = null;
        App app = null;
        PSBitmap psbmp = null;
        WriteableBitmap imghr = null;
        WriteableBitmap imghg = null;
        WriteableBitmap imghb = null;
        ThemesLite themes = new ThemesLite();
        public InfoPage()
        {
            InitializeComponent();
            try
            {
                app = (App)Application.Current;
                bitmapQueue = app.BitmapQueue;
            }
            catch
            { }
            UpdateImage();
            UpdateBasicInfo();
            UpdateHistograms();
        }
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            FixUI_Layout();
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
        private void UpdateImage()
        {
            psbmp = bitmapQueue.CurrentBitmap;
            imageThumb.Source = psbmp.wbmp;
        }
        private void UpdateBasicInfo()
        {
            // Example: 3264 x 2448 gives 7.990272, rounded to one decimal as 8, shown as "8 MP".
            double mp = (double)psbmp.wbmp.PixelWidth * (double)psbmp.wbmp.PixelHeight / 1000000.0;
            mp = System.Math.Round(mp * 10.0) / 10.0;
            tbMegaPixels.Text = AppResources.InfoPageDimensionTitle + ": " + mp.ToString() + " MP"; 
            tbPixelWidth.Text = AppResources.InfoPageWidthTitle + ": " + psbmp.wbmp.PixelWidth.ToString() + " pixels";
            tbPixelHeight.Text = AppResources.InfoPageHeightTitle + ": " + psbmp.wbmp.PixelHeight.ToString() + " pixels";
            // Example: 3264 / 2448 = 1.333..., shown as 1.33.
            double aspr = (double)psbmp.wbmp.PixelWidth / (double)psbmp.wbmp.PixelHeight;
            tbAspectRatio.Text = AppResources.InfoPageAspectRatioTitle + ": " + aspr.ToString("0.00");
        }
        private void UpdateHistograms()
        {
            double fixedmax = 0.0;
            int i;
            // Finds the largest bin over the three channels, so RenderHistogram scales them alike.
            double[] hs = psbmp.HistoSHR;
            for (i = 0; i < hs.Count(); i++)
            {
                if (hs[i] > fixedmax)
                    fixedmax = hs[i];
            }
            hs = psbmp.HistoSHG;
            for (i = 0; i < hs.Count(); i++)
            {
                if (hs[i] > fixedmax)
                    fixedmax = hs[i];
            }
            hs = psbmp.HistoSHB;
            for (i = 0; i < hs.Count(); i++)
            {
                if (hs[i] > fixedmax)
                    fixedmax = hs[i];
            }
            imghr = RenderHistogram(psbmp.HistoSHR, fixedmax, ColorExtensions.ARGBtoINT(255, 255, 0, 0));
            imageHistoR.Source = imghr;
            imghg = RenderHistogram(psbmp.HistoSHG, fixedmax, ColorExtensions.ARGBtoINT(255, 0, 255, 0));
            imageHistoG.Source = imghg;
            imghb = RenderHistogram(psbmp.HistoSHB, fixedmax, ColorExtensions.ARGBtoINT(255, 0, 0, 255));
            imageHistoB.Source = imghb;
        }
        private WriteableBitmap RenderHistogram(double[] histo, double fixedmax, int color)
        {
            int i;
            int hwidth = histo.Count();
            // One column per bin and 128 plot rows, plus a 2-pixel frame on each side; 256 bins
            // would give a 260 x 132 bitmap.
            int width = hwidth + 4;
            int height = 128 + 4;
            WriteableBitmap wbmp = new WriteableBitmap(width, height);
            // set frame color
            int framecol = themes.Foreground.RGBtoINT();
            int x, y;
            // Draws the two outer columns on each side, then the two outer rows at the top and
            // bottom, in the theme's foreground color.
            for (y = 0; y < height; y++)
            {
                x = 0; wbmp.SetPixelINT(x, y, framecol);
                x = 1; wbmp.SetPixelINT(x, y, framecol);
                x = width - 1; wbmp.SetPixelINT(x, y, framecol);
                x = width - 2; wbmp.SetPixelINT(x, y, framecol);
            }
            for (x = 0; x < width; x++)
            {
                y = 0; wbmp.SetPixelINT(x, y, framecol);
                y = 1; wbmp.SetPixelINT(x, y, framecol);
                y = height - 1; wbmp.SetPixelINT(x, y, framecol);
                y = height - 2; wbmp.SetPixelINT(x, y, framecol);
            }
            // compute factor to resize after log
            double max = 0.0;
            // A positive fixedmax from the caller sets a shared scale; otherwise this histogram's
            // own maximum is used.
            if (fixedmax > 0.0)
            {
                max = fixedmax;
            }
            else
            {
                for (i = 0; i < histo.Count(); i++)
                {
                    if (histo[i] > max)
                        max = histo[i];
                }
            }
            // Bar heights are logarithmic, log(count+1) / log(max+1) * 128, so the largest bin
            // fills all 128 plot rows and an empty bin draws none. Example: with max 1000, a bin
            // of 31 gives 3.466 / 6.909 * 128 ≈ 64 rows.
            max = System.Math.Log(max + 1.0);
            // render histogram
            int maxheight = height - 2;
            // Bin i goes in column i + 2, just inside the left frame.
            for (i = 0; i < histo.Count(); i++)
            {
                x = i + 2;
                // limit is the bar's top row; for a 64-row bar it is 130 - 64 = 66, and rows 66 to
                // 129 are filled, ending above the bottom frame.
                int limit = height - 2 - Convert.ToInt32(System.Math.Log(histo[i] + 1.0) / max * 128.0);
                for (y = limit; y < maxheight; y++)
                {
                    wbmp.SetPixelINT(x, y, color);
                }
            }
            return wbmp;
        }
    }
}
