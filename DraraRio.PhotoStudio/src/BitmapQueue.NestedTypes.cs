/*
 * Declares nested helpers for BitmapQueue: a private holder pairing a name with a client
 * rectangle, and three delegate signatures taking a sender and RoutedEventArgs.
 */
using System.Windows;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
	public partial class BitmapQueue
	{
        private class TextBubbleDefinition
        {
            public string Name;
            public Rect ClientRect;
        }

        public delegate void CurrentBitmapChangedHandler(object sender, RoutedEventArgs args);
        public delegate void QueueChangedHandler(object sender, RoutedEventArgs args);
        public delegate void WorkerOperationCompletedHandler(object sender, RoutedEventArgs args);
	}
}
