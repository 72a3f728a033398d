using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class ColorPickerPage : PhoneApplicationPage
    {
        //work variables
        private BitmapQueue bitmapQueue;
        private App app;

        // Constructor
        public ColorPickerPage()
        {
            InitializeComponent();

            // Get instances for singletons
            try
            {
                // A failure here is swallowed, but app is used right after, so a missing App still
                // throws below.
                app = System.Windows.Application.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch { }

            //add events to this page only
            colorPicker.ButtonOkClicked += new DraraRio.Phone.Controls.ColorPicker.ButtonOkClickedHandler(colorPicker_ButtonOkClicked);

            //init
            colorPicker.InitPresets(app.ColorPickerPresets);
            // Starts from the colour last picked, kept on App across page navigations.
            colorPicker.SetColor(app.pnavColorPicked);
            
            //apply resolution and orientation related layout preferences
            FixUI_Layout();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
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
            // The colour is piled into the presets and stored on App before leaving so the main
            // page can read it after GoBack.
            colorPicker.PileColorToPreset();
            app.pnavColorPicked = colorPicker.GetSelectedColorRGB;
            // Tells the main page which subpage it is returning from.
            app.pnavFromSubpage = pnavPages.colorpicker;
            NavigationService.GoBack();
        }

        private void btBack_Click(object sender, RoutedEventArgs e)
        {
            NavigateBackToMain();
        }

        /// <summary>
        /// The back key goes back through NavigateBackToMain and is cancelled for the frame.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            NavigateBackToMain();
            // The page went back itself, so the frame must not go back once more.
            e.Cancel = true;
        }

        private void colorPicker_ButtonOkClicked(object sender, RoutedEventArgs args)
        {
            NavigateBackToMain();
        }
    }
}
