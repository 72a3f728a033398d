/*
 * Lets the user set two yes/no options, auto-level and auto-save. Each option has a SettingControl
 * fed by a two-item list that maps true and false to localized labels. On load, each control gets
 * its items and the value stored in ApplicationSettings.S, and each change is written straight
 * back there. In trial mode the auto-save control is hidden and never set up, so this page cannot
 * change that setting. Back navigation records in shared App state that the return came from a
 * subpage, as the other subpages do.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using DraraRio.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using DraraRio.Math;
using DraraRio.Phone.Controls;

namespace DraraRio.PhotoStudio
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        BitmapQueue bitmapQueue;
        App app = null;
        
        /// <summary>
        /// Static initializers read the localized labels once, when the type is first used.
        /// </summary>
        private static string[] itemAutoLevel = { AppResources.SettingsValueYes, AppResources.SettingsValueNo };
        /// <summary>
        /// Item 0 pairs the "yes" label with true and item 1 pairs "no" with false; the control's
        /// Value returns one of these booleans.
        /// </summary>
        List<SettingControlItem> settingControlItemsAutoLevel = new List<SettingControlItem>() { 
            new SettingControlItem() { Value = true,  Label = SettingsPage.itemAutoLevel[0] },
            new SettingControlItem() { Value = false, Label = SettingsPage.itemAutoLevel[1] } };

        private static string[] itemAutoSave = { AppResources.SettingsValueYes, AppResources.SettingsValueNo };
        List<SettingControlItem> settingControlItemsAutoSave = new List<SettingControlItem> { 
            new SettingControlItem() { Value = true,  Label = SettingsPage.itemAutoSave[0] },
            new SettingControlItem() { Value = false, Label = SettingsPage.itemAutoSave[1] } };

        #region SettingsPage

        public SettingsPage()
        {
            InitializeComponent();
            
            try
            {
                app = App.Current as App;
                bitmapQueue = app.BitmapQueue;
            }
            catch { }
        }
        
        /// <summary>
        /// Initialize memory of settings
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Configure AutoLevel SettingsGroup
            this.settingControlAutoLevel.Title = AppResources.SettingsAutoLevelTitle;
            // The control starts from the stored setting, so the page opens showing the current
            // choice.
            InitsettingControlAutoLevel(ApplicationSettings.S.SettingAutoLevel);
            
            // Configure AutoSave SettingsGroup
            if (TrialMode.IsTrialMode())
            {
                // Because the control stays uninitialised here, no handler is attached and the
                // stored auto-save value is left unchanged.
                settingControlAutoSave.Visibility = Visibility.Collapsed;
            }
            else
            {
                settingControlAutoSave.Visibility = Visibility.Visible;
                this.settingControlAutoSave.Title = AppResources.SettingsAutoSaveTitle;
                InitsettingControlAutoSave(ApplicationSettings.S.SettingAutoSave);
            }
            FixUI_Layout();
        }

        /// <summary>
        /// Check the orientation and use appropriate layout.
        /// </summary>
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
        #endregion

        #region AutoLevel
        private void InitsettingControlAutoLevel(bool value)
        {
            // The handler writes the control's value back to settings, so changes are saved as
            // soon as they happen and need no save step.
            this.settingControlAutoLevel.ValueChanged += new SettingControl.ValueChangedHandler(settingControlAutoLevel_ValueChanged);
            this.settingControlAutoLevel.ItemsSource = this.settingControlItemsAutoLevel;
            
            this.settingControlAutoLevel.Rotating = true;
            // The initial value is set after the items and is one of their Value entries.
            this.settingControlAutoLevel.InitValue = value;
        }

        void settingControlAutoLevel_ValueChanged(object sender, SettingControlValueChangedEventArgs args)
        {
            // Value is cast straight to bool, which works because every item's Value here is a
            // boolean.
            ApplicationSettings.S.SettingAutoLevel = (bool)this.settingControlAutoLevel.Value;
        }
        #endregion

        #region AutoSave
        private void InitsettingControlAutoSave(bool value)
        {
            this.settingControlAutoSave.ValueChanged += new SettingControl.ValueChangedHandler(settingControlAutoSave_ValueChanged);
            this.settingControlAutoSave.ItemsSource = this.settingControlItemsAutoSave;

            this.settingControlAutoSave.Rotating = true;
            this.settingControlAutoSave.InitValue = value;
        }

        void settingControlAutoSave_ValueChanged(object sender, SettingControlValueChangedEventArgs args)
        {
            // Writes through to ApplicationSettings in the same way as the auto-level handler.
            ApplicationSettings.S.SettingAutoSave = (bool)this.settingControlAutoSave.Value;
        }
        #endregion
    }
}
