/*
 * Shows one bitmap as a tappable, titled thumbnail with an image operation applied to it. Setting
 * Operation looks up that operation's definition in the app's bitmap queue and sets Title from it.
 * Setting Original then runs the definition through StartThumbOperation into modified and shows
 * the result's wbmp. Operation and ZoomFromInitial have to be set before Original, because
 * ApplyEffect reads both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public partial class GalleryImage : UserControl
    {
        //Dependaency Properties
        public static readonly DependencyProperty ImageSourceProperty =
                DependencyProperty.Register("ImageSource", typeof(ImageSource),
                typeof(UserControl), null);
        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(string),
                typeof(UserControl), null);
        public static readonly DependencyProperty OperationProperty =
                DependencyProperty.Register("Operation", typeof(OperationType),
                typeof(UserControl), null);

        //work variables
        private BitmapQueue bitmapQueue;
        private App app;
        private PSBitmap original;
        private PSBitmap modified;
        private OperationDefinition operationDefinition;
        private double zoomFromInitial;

        /// <summary>
        /// Each assignment runs the effect at once; the output arrives in modified through the out
        /// parameter and replaces the shown image.
        /// </summary>
        public PSBitmap Original
        {
            set{
                original = value;
                ApplyEffect();
                ImageSource = modified.wbmp;
            }
            get{
                return (original);
            }
        }

        /// <summary>
        /// The child image is updated inside this setter, and the property has no change callback,
        /// so a value stored through SetValue or a binding alone does not reach imgImage.
        /// </summary>
        public ImageSource ImageSource
        {
            set
            {
                SetValue(ImageSourceProperty, value);
                imgImage.Source = ImageSource;
            }
            get { return (ImageSource)GetValue(ImageSourceProperty); }
        }

        /// <summary>
        /// As with ImageSource, tbTitle changes only through this setter.
        /// </summary>
        public string Title
        {
            set
            {
                SetValue(TitleProperty, value);
                tbTitle.Text = Title;
            }
            get { return (string)GetValue(TitleProperty); }
        }

        public OperationType Operation
        {
            set
            {
                SetValue(OperationProperty, value);
                // With no bitmap queue, the previous definition stays. It starts as null, which
                // gives the title "unsupported".
                if (bitmapQueue != null)
                {
                    operationDefinition = bitmapQueue.GetOperationDefinition(value);
                }
                if (operationDefinition != null)
                {
                    Title = operationDefinition.title;
                }
                else
                {
                    Title = "unsupported";
                }
            }
            get { return (OperationType)GetValue(OperationProperty); }
        }

        public OperationDefinition OperationDefinition
        {
            get { return (operationDefinition); }
        }

        /// <summary>
        /// Write-only. The value is passed to StartThumbOperation the next time the effect runs and
        /// does not change the current thumbnail.
        /// </summary>
        public double ZoomFromInitial
        {
            set { zoomFromInitial = value; }
        }

        public GalleryImage()
        {
            InitializeComponent();

            // Get instances for singletons
            try
            {
                // If the current application is not an App, app is null and the next line throws.
                // The catch then leaves bitmapQueue null, so Operation falls back to
                // "unsupported".
                app = System.Windows.Application.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch { }
        }

        public void ApplyEffect()
        {
            bitmapQueue.StartThumbOperation(out modified, original, operationDefinition, zoomFromInitial);
        }

        public delegate void ClickHandler(object sender, RoutedEventArgs args);
        public event ClickHandler Click;

        /// <summary>
        /// Re-raises the inner button's click as this control's Click, with the control as sender
        /// and new event args.
        /// </summary>
        private void buttonRoot_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(this, new RoutedEventArgs());
            }
        }
    }
}
