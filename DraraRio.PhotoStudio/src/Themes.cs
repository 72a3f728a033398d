/*
 * Picks text colour and button icons to match the phone's theme by reading the
 * "PhoneBackgroundBrush" application resource and checking whether its colour is dark. ThemesLite
 * reduces this to one foreground colour, and Themes loads a set of icon images from either a dark
 * or a light image folder. Both classes make this decision independently, once, when they are
 * constructed, using the same test, so an existing instance keeps whatever it chose even if the
 * resource changes later. Application.Current must already be available when either class is
 * created, because the resource lookup runs during construction.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    /// <summary>
    /// Class used to manage the foreground color with dark theme and light theme
    /// </summary>
    public class ThemesLite
    {
        /// <summary>
        /// Assigned only in the constructor, to either opaque white or opaque black, and never
        /// changed afterwards.
        /// </summary>
        private Color foreground;

        /// <summary>
        /// Offer Color for Foreground (White on dark theme, Black on light theme)
        /// </summary>
        public Color Foreground
        {
            get { return foreground; }
        }

        /// <summary>
        /// This field initializer runs before the constructor body. The value is null when the key
        /// is missing, and also when the resource exists but is not a SolidColorBrush, because the
        /// "as" cast yields null.
        /// </summary>
        private readonly SolidColorBrush phoneBackgroundBrush = Application.Current.Resources.Contains("PhoneBackgroundBrush") ? Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush : null;

        /// <summary>
        /// Create a new instance of ThemesLite
        /// </summary>
        public ThemesLite()
        {
            // A null brush skips the dark test entirely and falls through to the black foreground
            // below.
            if (phoneBackgroundBrush != null)
            {
                // Only the blue channel is compared. For example, a black background (B = 0)
                // counts as dark and gives white text, while a white background (B = 255) gives
                // black text. A background with high blue but low red and green would also count
                // as light.
                if (phoneBackgroundBrush.Color.B < 128)
                {
                    foreground = Color.FromArgb(255, 255, 255, 255);
                    // Returning here stops the black assignment below from overwriting the white
                    // just chosen.
                    return;
                }
            }
            // Reached when the brush is missing, is not a SolidColorBrush, or has a blue value of
            // 128 or more.
            foreground = Color.FromArgb(255, 0, 0, 0);
        }

    }
    /// <summary>
    /// Classe used to manage icons with dark theme and light theme
    /// </summary>
    public class Themes
    {
        /// <summary>
        /// One backing field for each read-only property below. Each is set exactly once by the
        /// constructor, and there is no setter or change notification, so bindings see only the
        /// images loaded at construction.
        /// </summary>
        private ImageSource imageSourceBaseCircle;
        private ImageSource imageSourceBtFolder;
        private ImageSource imageSourceBtUndos;
        private ImageSource imageSourceBtMagic;
        private ImageSource imageSourceBtSymetries;
        private ImageSource imageSourceBtColors;
        private ImageSource imageSourceBtEffects;
        private ImageSource imageSourceBtSpecialEffects;
        private ImageSource imageSourceBtDistortions;
        private ImageSource imageSourceBtDrawing;
        /// <summary>
        /// Base icon used by multirange buttons
        /// </summary>
        public ImageSource ImageSourceBaseCircle
        {
            get { return imageSourceBaseCircle; }
        }
        /// <summary>
        /// Folder button icon
        /// </summary>
        public ImageSource ImageSourceBtFolder
        {
            get { return imageSourceBtFolder; }
        }
        /// <summary>
        /// Undos button icon
        /// </summary>
        public ImageSource ImageSourceBtUndos
        {
            get { return imageSourceBtUndos; }
        }
        /// <summary>
        /// Magic button icon
        /// </summary>
        public ImageSource ImageSourceBtMagic
        {
            get { return imageSourceBtMagic; }
        }
        /// <summary>
        /// Symetries button icon
        /// </summary>
        public ImageSource ImageSourceBtSymetries
        {
            get { return imageSourceBtSymetries; }
        }
        /// <summary>
        /// Colors button icon
        /// </summary>
        public ImageSource ImageSourceBtColors
        {
            get { return imageSourceBtColors; }
        }
        /// <summary>
        /// Effects button icon
        /// </summary>
        public ImageSource ImageSourceBtEffects
        {
            get { return imageSourceBtEffects; }
        }
        /// <summary>
        /// Special effects button icon
        /// </summary>
        public ImageSource ImageSourceBtSpecialEffects
        {
            get { return imageSourceBtSpecialEffects; }
        }
        /// <summary>
        /// Distortions button icon
        /// </summary>
        public ImageSource ImageSourceBtDistortions
        {
            get { return imageSourceBtDistortions; }
        }
        /// <summary>
        /// Drawing button icon
        /// </summary>
        public ImageSource ImageSourceBtDrawing
        {
            get { return imageSourceBtDrawing; }
        }

        /// <summary>
        /// Same resource lookup as in ThemesLite, evaluated separately for each Themes instance
        /// before its constructor body runs.
        /// </summary>
        private readonly SolidColorBrush phoneBackgroundBrush = Application.Current.Resources.Contains("PhoneBackgroundBrush") ? Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush : null;
        /// <summary>
        /// Create a new instance of Themes class
        /// </summary>
        public Themes()
        {
            if (phoneBackgroundBrush != null)
            {
                // Uses the same blue-below-128 threshold as ThemesLite, so these icons switch at
                // the same point as the text colour does.
                if (phoneBackgroundBrush.Color.B < 128)
                {
                    // Relative URIs resolve against the application's own content. Every Themes
                    // instance creates new BitmapImage objects rather than sharing previously
                    // loaded ones.
                    imageSourceBaseCircle = new BitmapImage(new Uri("Themes/Images/dark/appbar.basecircle.rest.png", UriKind.Relative));
                    imageSourceBtFolder = new BitmapImage(new Uri("Themes/Images/dark/appbar.feature.camera.rest.png", UriKind.Relative));
                    imageSourceBtUndos = new BitmapImage(new Uri("Themes/Images/dark/button.undos.rest.png", UriKind.Relative));
                    imageSourceBtMagic = new BitmapImage(new Uri("Themes/Images/dark/button.magic3.rest.png", UriKind.Relative));
                    imageSourceBtSymetries = new BitmapImage(new Uri("Themes/Images/dark/button.symetries.rest.png", UriKind.Relative));
                    imageSourceBtColors = new BitmapImage(new Uri("Themes/Images/dark/button.colors.rest.png", UriKind.Relative));
                    imageSourceBtEffects = new BitmapImage(new Uri("Themes/Images/dark/appbar.favs.rest.png", UriKind.Relative));
                    imageSourceBtSpecialEffects = new BitmapImage(new Uri("Themes/Images/dark/button.specialeffects.rest.png", UriKind.Relative));
                    imageSourceBtDistortions = new BitmapImage(new Uri("Themes/Images/dark/button.distortions3.rest.png", UriKind.Relative));
                    imageSourceBtDrawing = new BitmapImage(new Uri("Themes/Images/dark/appbar.edit.rest.png", UriKind.Relative));
                    // Returning here keeps the fallback assignments below from replacing the
                    // dark-folder images.
                    return;
                }
            }
            // The fallback branch, used when the brush is missing, is not a SolidColorBrush, or
            // has a blue value of 128 or more. It assigns the same ten fields as the dark branch,
            // using the paths listed in the lines that follow.
            imageSourceBaseCircle = new BitmapImage(new Uri("Themes/Images/light/appbar.basecircle.rest.png", UriKind.Relative));
            imageSourceBtFolder = new BitmapImage(new Uri("Themes/Images/light/appbar.feature.camera.rest.png", UriKind.Relative));
            imageSourceBtUndos = new BitmapImage(new Uri("Themes/Images/light/button.undos.rest.png", UriKind.Relative));
            imageSourceBtMagic = new BitmapImage(new Uri("Themes/Images/light/button.magic3.rest.png", UriKind.Relative));
            imageSourceBtSymetries = new BitmapImage(new Uri("Themes/Images/light/button.symetries.rest.png", UriKind.Relative));
            imageSourceBtColors = new BitmapImage(new Uri("Themes/Images/dark/button.colors.rest.png", UriKind.Relative));
            imageSourceBtEffects = new BitmapImage(new Uri("Themes/Images/light/appbar.favs.rest.png", UriKind.Relative));
            imageSourceBtSpecialEffects = new BitmapImage(new Uri("Themes/Images/dark/button.specialeffects.rest.png", UriKind.Relative));
            imageSourceBtDistortions = new BitmapImage(new Uri("Themes/Images/light/button.distortions3.rest.png", UriKind.Relative));
            imageSourceBtDrawing = new BitmapImage(new Uri("Themes/Images/light/appbar.edit.rest.png", UriKind.Relative));
        }

    }
}
