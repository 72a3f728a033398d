/*
 * Adds a white frame with equal left, right and top borders, a deeper bottom border and a title
 * centred in that bottom band. OPIStdPolaroidBorder derives the border sizes from the source and
 * calls OPIPolaroidBorderEx, either directly or through the UI dispatcher. OPIPolaroidBorder is a
 * pixel-copy variant without a title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Threading;

using DraraRio.Media.Imaging;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class BitmapQueue
    {
        private static bool OPIStdPolaroidBorder(PSBitmap dstbmp, PSBitmap srcbmp, EngineArgs engine, OperationArgs args)
        {
            String title = (String)args.slider2;
            // Border width is a twentieth of the shorter side by integer division, and the bottom
            // is 3.5 times that. An 800x600 source gives bw = 30 and a 105 pixel bottom.
            int bw = System.Math.Min(srcbmp.wbmp.PixelWidth / 20, srcbmp.wbmp.PixelHeight / 20);
            if (engine.uithread)
            {
                OPIPolaroidBorderEx(dstbmp, srcbmp, ColorExtensions.ARGBtoINT(0xFF, 0xFF, 0xFF, 0xFF), bw, bw, 7 * bw / 2, title);
            }
            else
            {
                // Off the UI thread, rendering is queued on the dispatcher and this thread blocks
                // until the delegate sets the event. The method therefore returns only after
                // dstbmp is drawn.
                using (AutoResetEvent ar = new AutoResetEvent(false))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        OPIPolaroidBorderEx(dstbmp, srcbmp, ColorExtensions.ARGBtoINT(0xFF, 0xFF, 0xFF, 0xFF), bw, bw, 7 * bw / 2, title);
                        ar.Set();
                    });
                    ar.WaitOne();
                }
            }
            return true;
        }

        /// <summary>
        /// Writes dstbmp row by row through j2, so it must be exactly (w1 + 2*bwidth) by (h1 + btop
        /// + bbottom). Pixels outside the inner rectangle take color.
        /// </summary>
        private static void OPIPolaroidBorder(PSBitmap dstbmp, PSBitmap srcbmp, int color, int bwidth, int btop, int bbottom)
        {
            int w1 = srcbmp.wbmp.PixelWidth;
            int h1 = srcbmp.wbmp.PixelHeight;
            int w2 = w1 + 2 * bwidth;
            int h2 = h1 + btop + bbottom;
            int[] src = srcbmp.wbmp.Pixels;
            int[] dst = dstbmp.wbmp.Pixels;
            int x;
            int y;
            int j;
            int j2;

            j2 = 0;
            for (y = 0; y < h2; y++)
            {
            	for (x = 0; x < w2; x++)
            	{
                    if ((y < btop) || (y >= h2 - bbottom) || (x < bwidth) || (x >= w2 - bwidth))
            		{
                        dstbmp.SetPixelINT(j2, color);
            		}
            		else
            		{
                        j = srcbmp.GetPixelINT(x - bwidth, y - btop);
                        dstbmp.SetPixelINT(j2, j);
            		}
                    j2++;
            	}
            }
        }
  
        private static void OPIPolaroidBorderEx(PSBitmap dstbmp, PSBitmap srcbmp, int color, int bwidth, int btop, int bbottom, String title)
        {
            // The background is always white and the text always black, whatever color was passed.
            Rectangle background = new Rectangle();
            background.Width = dstbmp.PixelWidth;
            background.Height = dstbmp.PixelHeight;
            background.Fill = new SolidColorBrush(Colors.White);
            background.StrokeThickness = 0;

            TextBlock textblock = new TextBlock();
            textblock.FontWeight = FontWeights.SemiBold;
            // Font size is a third of the bottom border by integer division, e.g. 35 for 105
            // pixels.
            textblock.FontSize = bbottom / 3;
            textblock.Foreground = new SolidColorBrush(Colors.Black);
            textblock.Text = title;

            Image image = new Image();
            image.Source = srcbmp.wbmp;

            dstbmp.wbmp.Render(background, null);
            dstbmp.wbmp.Render(image, new System.Windows.Media.TranslateTransform() { X = bwidth, Y = btop });
            dstbmp.wbmp.Render(textblock, new System.Windows.Media.TranslateTransform() { X = (dstbmp.PixelWidth - textblock.ActualWidth) / 2, Y = dstbmp.PixelHeight - (bbottom / 2) - textblock.ActualHeight / 2 });
            dstbmp.wbmp.Invalidate();
        }
    }
 }
