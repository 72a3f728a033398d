/*
 * Shows the about screen: the app version in the title, a portrait or landscape layout, and a
 * purchase button only in trial mode. It also offers actions to email a friend, email support,
 * open the website or buy the full version. The constructor takes the shared bitmap queue from the
 * App and lays out the page, and each orientation change lays it out again. Both the on-screen
 * back button and the hardware back key record in shared App state that the return came from a
 * subpage, and then go back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using DraraRio.Media.Imaging;
using Microsoft.Phone.Tasks;

namespace DraraRio.PhotoStudio
{
    public partial class AboutPage : PhoneApplicationPage
    {
        BitmapQueue bitmapQueue;
        App app = null;

        #region AboutPage

        public AboutPage()
        {
            InitializeComponent();
            
            // Any exception while reading the App or its queue is swallowed, so the fields keep
            // whatever value they had reached.
            try
            {
                app = App.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch { }
            FixUI_Layout();
        }
        
        /// <summary>
        /// Check the orientation and use appropriate layout.
        /// </summary>
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            FixUI_Layout();
        }

        /// <summary>
        /// Check the orientation and use appropriate layout.
        /// </summary>
        private void FixUI_Layout()
        {
            // ApplicationVersioning.String already carries a " TRIAL" suffix in trial mode, so the
            // title shows the trial state as well.
            this.TopApplicationTitle.Text = "Photo Studio  version " + ApplicationVersioning.String;

            // Each branch matches three orientation values; an orientation matching neither branch
            // leaves both layouts and the buttons as they were.
            if ((Orientation == PageOrientation.Portrait) || (Orientation == PageOrientation.PortraitUp) || (Orientation == PageOrientation.PortraitDown))
            {
                LayoutPortrait.Visibility = Visibility.Visible;
                LayoutLandscape.Visibility = Visibility.Collapsed;
                // In portrait the purchase button and its placeholder swap, so exactly one of them
                // is visible.
                if (TrialMode.IsTrialMode())
                {
                    btpPurchaseFull.Visibility = Visibility.Visible;
                    btpPurchaseFullPlaceHolder.Visibility = Visibility.Collapsed;
                    // When the button is shown, the collapsed placeholder is also set to zero
                    // height; when the button is hidden, the placeholder is shown at height 90.
                    btpPurchaseFullPlaceHolder.Height = 0;
                }
                else
                {
                    btpPurchaseFull.Visibility = Visibility.Collapsed;
                    btpPurchaseFullPlaceHolder.Visibility = Visibility.Visible;
                    btpPurchaseFullPlaceHolder.Height = 90;
                }
            }
            else if ((Orientation == PageOrientation.Landscape) || (Orientation == PageOrientation.LandscapeLeft) || (Orientation == PageOrientation.LandscapeRight))
            {
                LayoutPortrait.Visibility = Visibility.Collapsed;
                LayoutLandscape.Visibility = Visibility.Visible;
                // The landscape layout has no placeholder, so only the button's visibility
                // changes.
                if (TrialMode.IsTrialMode())
                {
                    btlPurchaseFull.Visibility = Visibility.Visible;
                }
                else
                {
                    btlPurchaseFull.Visibility = Visibility.Collapsed;
                }
            }
        }
        
        private void NavigateBackToMain()
        {
            // The flag is set before GoBack so that the shared App state is already updated when
            // the previous page comes back.
            app.pnavFromSubpage = pnavPages.other;
            NavigationService.GoBack();
        }
        #endregion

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

        private void btPurchase_Click(object sender, RoutedEventArgs e)
        {
            // Buying is handed entirely to TrialMode; this page does not refresh its layout
            // afterwards.
            TrialMode.PurchaseNow();
        }
        #endregion

        private void btEmailToFriend_Click(object sender, RoutedEventArgs e)
        {
            EmailFriend();
        }

        private void btEmailToDraraRio_Click(object sender, RoutedEventArgs e)
        {
            EmailDraraRioCom();
        }

        private void btVisit_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            VisitWwwDraraRioCom();
        }
        #region Commands
        private void EmailFriend()
        {
            // Each call builds a new launcher; Show opens the system email composer with subject
            // and body taken from localized resources.
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "";
            emailComposeTask.Subject = AppResources.TextEmailFriendSubject;
            emailComposeTask.Body = AppResources.TextEmailFriendBody;

            emailComposeTask.Show();
        }

        /// <summary>
        /// Email the maker
        /// </summary>
        private void EmailDraraRioCom()
        {
            // Same pattern as EmailFriend, but with a fixed recipient and its own localized
            // subject and body.
            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = "support@vendor.example";
            emailComposeTask.Subject = AppResources.TextEmailDraraRioSubject;
            emailComposeTask.Body = AppResources.TextEmailDraraRioBody;

            emailComposeTask.Show();
        }
        
        /// <summary>
        /// Visit the maker's website
        /// </summary>
        private void VisitWwwDraraRioCom()
        {
            // The browser launcher opens the maker's site outside the app.
            WebBrowserTask webtask = new WebBrowserTask();
            webtask.URL = "http://www.vendor.example";

            webtask.Show();
        }
        #endregion
    }
}
