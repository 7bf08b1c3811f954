/*
 * Keeps the app's theme in static state: an accent and a font color loaded from or saved to
 * isolated application settings, and a background image stored as a file in isolated storage.
 * Pages call GetThemeDetails to load the colors into the static properties, then read brushes that
 * fall back to the phone's own theme resources when a color is transparent black. It also builds
 * the slide-and-fade storyboards that pages run when a row is tapped before navigating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;

namespace AppCore
{
    public class ThemeManager 
    {

        #region acent color
        /// <summary>
        /// Zero ARGB, the default value, means no custom accent.
        /// </summary>
        public static Color AccentColor { get; private set; }
        /// <summary>
        /// Returns the phone's accent brush resource unless AccentColor differs from transparent
        /// black (all four channels 0), in which case a new brush of that color is made; for
        /// example a color with alpha 0 but red 255 still counts as custom.
        /// </summary>
        public static SolidColorBrush GetAccentBrush()
        {

            //defaluts
            var brush = (SolidColorBrush)Application.Current.Resources["PhoneAccentBrush"];

            //regular code
            if (AccentColor != Color.FromArgb(0, 0, 0, 0)) brush = new SolidColorBrush(AccentColor);

            return brush;
        }

        #endregion

        #region font color
        public static Color FontColor { get; private set; }
        /// <summary>
        /// Same rule as GetAccentBrush, falling back to the phone's foreground brush.
        /// </summary>
        public static SolidColorBrush GetFontBrush()
        {
            //defaluts
            var brush = (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"];

            //regular code
            if (FontColor != Color.FromArgb(0, 0, 0, 0)) brush = new SolidColorBrush(FontColor);
            return brush;
        }
        #endregion

        #region background image
        /// <summary>
        /// Relative path inside the app's isolated store; ThemePage writes the chosen photo to the
        /// same folder and name, so the two must change together.
        /// </summary>
        static string ImageFile = "TSTheme/Background.png";
        public static bool ImageSet { get; private set; }

        /// <summary>
        /// Returns null when the file is missing or has zero length; otherwise decodes it into a
        /// new BitmapImage and sets ImageSet to true.
        /// </summary>
        public static BitmapImage GetThemeImage()
        {
            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {

                if (!storage.FileExists(ImageFile))
                {
                    ThemeManager.ImageSet = false;
                    return null;
                }
                var bitmap = new BitmapImage();
                using (var isoFileStream = storage.OpenFile(ImageFile, FileMode.Open))
                {
                    if (isoFileStream.Length == 0) return null;
                    // SetSource reads the stream here, inside the using block, before the stream
                    // is disposed.
                    bitmap.SetSource(isoFileStream);
                    ThemeManager.ImageSet = true;
                }
                return bitmap;

            }
        }

        public static ImageBrush GetThemeImageBrush()
        {
                // With a null image source the brush draws nothing, so a page using it shows no
                // background picture.
                var background = new ImageBrush();
                background.ImageSource = ThemeManager.GetThemeImage();
                // UniformToFill keeps the image's aspect ratio and crops whatever overflows the
                // area.
                background.Stretch = Stretch.UniformToFill;
                return background;
        }

        public static void ClearThemeImage()
        {
            using (var isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Deleting only when present makes this a no-op without a stored image; ImageSet
                // is updated by the next GetThemeImage call, not here.
                if (isoStore.FileExists(ImageFile)) isoStore.DeleteFile(ImageFile);
            }
        }

        #endregion

        #region save and get

        public static void SaveThemeDetails(ThemeDetails details)
        {
            // The whole object is stored under one settings key, and Save writes the settings to
            // storage at once.
            IsolatedStorageSettings.ApplicationSettings["WelverenThemeDetails"] = details;
            IsolatedStorageSettings.ApplicationSettings.Save();
            // Updating the statics lets the brush getters reflect the new colors without reloading
            // settings.
            ThemeManager.AccentColor = details.AccentColor;
            ThemeManager.FontColor = details.FontColor;
        }

        public static ThemeDetails GetThemeDetails()
        {
            // Without a stored entry, a new ThemeDetails with transparent-black colors is
            // returned, which makes both brush getters fall back to the phone theme.
            ThemeDetails details = new ThemeDetails();
            if (IsolatedStorageSettings.ApplicationSettings.Contains("WelverenThemeDetails")) details = (ThemeDetails)IsolatedStorageSettings.ApplicationSettings["WelverenThemeDetails"];
            ThemeManager.AccentColor = details.AccentColor;
            ThemeManager.FontColor = details.FontColor;
            return details;
        }
        #endregion

        #region - Animation methods

        /// <summary>
        /// Adds two 500 ms animations to sb, each starting at 15 ms: opacity goes from 1 to 0 and
        /// holds there, while TranslateX slides from 0 to 400 and back by AutoReverse, ending near
        /// 1015 ms. The caller must begin the storyboard.
        /// </summary>
        public static void AnimationRight(TextBlock item, Storyboard sb)
        {
            var OpacityAnimation = new DoubleAnimation();
            OpacityAnimation.From = 1;
            OpacityAnimation.To = 0;
            OpacityAnimation.BeginTime = new TimeSpan(0, 0, 0, 0, 15);
            OpacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            Storyboard.SetTarget(OpacityAnimation, item);
            Storyboard.SetTargetProperty(OpacityAnimation, new PropertyPath("Opacity"));
            sb.Children.Add(OpacityAnimation);

            // A fresh CompositeTransform is needed for the TranslateX property path to resolve; it
            // replaces any transform the element had.
            item.RenderTransform = new CompositeTransform();
            var translateAnimation = new DoubleAnimation();
            translateAnimation.AutoReverse = true;
            translateAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            translateAnimation.BeginTime = new TimeSpan(0, 0, 0, 0, 15);
            translateAnimation.To = 400;
            translateAnimation.From = 0;

            sb.Children.Add(translateAnimation);
            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTarget(translateAnimation, item);

        }

        /// <summary>
        /// Same as AnimationRight but slides to -400, to the left.
        /// </summary>
        public static void AnimationLeft(TextBlock item, Storyboard sb)
        {
            var OpacityAnimation = new DoubleAnimation();
            OpacityAnimation.From = 1;
            OpacityAnimation.To = 0;


            OpacityAnimation.BeginTime = new TimeSpan(0, 0, 0, 0, 15);
            OpacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));

            Storyboard.SetTarget(OpacityAnimation, item);
            Storyboard.SetTargetProperty(OpacityAnimation, new PropertyPath("Opacity"));
            sb.Children.Add(OpacityAnimation);

            item.RenderTransform = new CompositeTransform();
            var translateAnimation = new DoubleAnimation();
            translateAnimation.AutoReverse = true;
            translateAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            translateAnimation.BeginTime = new TimeSpan(0, 0, 0, 0, 15);
            translateAnimation.To = -400;
            translateAnimation.From = 0;

            sb.Children.Add(translateAnimation);
            Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(UIElement.RenderTransform).(CompositeTransform.TranslateX)"));
            Storyboard.SetTarget(translateAnimation, item);


        }

        #endregion



    }
}
