/*
 * Holds a mutable integer width and height, both set by the constructor.
 */
using System.Windows;

namespace DraraRio.PhotoStudio
{
    public class IntSize
    {
        public int Width;
        public int Height;
        public IntSize(int w, int h) { Width = w; Height = h; }
    }
}
