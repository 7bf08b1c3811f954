/*
 * Lets the user pick a background photo, reset the theme, or open the color page for the accent or
 * font color. A chosen photo is copied into isolated storage at the path ThemeManager reads, and
 * the background is rebuilt from it. Reset clears the image and stores transparent-black colors,
 * then the page rebinds to itself so its brushes revert to the phone theme.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.IO;
using System.IO.IsolatedStorage;

namespace AppCore
{
    public partial class ThemePage : PhoneApplicationPage
    {
        #region Bindings
        public SolidColorBrush AccentBrush { get { return ThemeManager.GetAccentBrush(); } }
        public SolidColorBrush FontBrush { get { return ThemeManager.GetFontBrush(); } }
        #endregion
        

        /// <summary>
        /// Created once in the constructor and reused by each tap on the image row.
        /// </summary>
        PhotoChooserTask pct;
        
        public ThemePage()
        {
            InitializeComponent();
            LayoutRoot.Background = ThemeManager.GetThemeImageBrush();
            ThemeManager.GetThemeDetails();

            // Creating the chooser and subscribing in the constructor lets its Completed result
            // reach this page when the app returns from the photo picker.
            pct = new PhotoChooserTask();
            pct.Completed += new EventHandler<Microsoft.Phone.Tasks.PhotoResult>(pct_Completed);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // txtAccent and txtFont are faded to 0 by AnimationRight before navigating; all three
            // rows are set back to opacity 1 on return.
            txtImage.Opacity = 1;
            txtAccent.Opacity = 1;
            txtFont.Opacity = 1;
            DataContext = null;
            DataContext = this;
        }

        void pct_Completed(object sender, Microsoft.Phone.Tasks.PhotoResult e)
        {
            // ChosenPhoto is null when no photo was picked, such as when the user cancels.
            if (e.ChosenPhoto == null) return;
            try
            {
                
                var newFolder = "TSTheme";
                // Must match ThemeManager's image path, or the copied photo would never be read
                // back.
                var newFile = newFolder + "/Background.png";

                using (var isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                {

                    if (!isoFile.DirectoryExists(newFolder))
                        isoFile.CreateDirectory(newFolder);

                    // An existing file is deleted first because FileMode.CreateNew throws when the
                    // file already exists.
                    if (isoFile.FileExists(newFile))
                    {
                        isoFile.DeleteFile(newFile);
                    }

                    using (var writer = isoFile.OpenFile(newFile, FileMode.CreateNew))
                    {
                        var bytes = StreamHelper.ReadToEnd(e.ChosenPhoto);
                        writer.Write(bytes, 0, bytes.Length);

                        e.ChosenPhoto.Close();
                        writer.Close();

                    }

                }

                // Re-reads the file just written; when any step above throws, this line is skipped
                // and the old background stays.
                LayoutRoot.Background = ThemeManager.GetThemeImageBrush();

            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        private void Grid_Tap(object sender, GestureEventArgs e)
        {
            pct.Show();
            
        }

        private void Grid_Tap_1(object sender, GestureEventArgs e)
        {
            // Order matters: the image is removed before the background is rebuilt, so the new
            // brush has no picture.
            ThemeManager.ClearThemeImage();
            ThemeDetails details = ThemeManager.GetThemeDetails();
            // Transparent black is the value the brush getters treat as no custom color.
            details.AccentColor = Color.FromArgb(0, 0, 0, 0);
            details.FontColor = Color.FromArgb(0, 0, 0, 0);
            ThemeManager.SaveThemeDetails(details);
            LayoutRoot.Background = ThemeManager.GetThemeImageBrush();
            // Null first so the reassignment counts as a change and the brush bindings are
            // re-read.
            DataContext = null;
            DataContext = this;
        }

        private void Grid_Tap_2(object sender, GestureEventArgs e)
        {
            var sb = new Storyboard();
            ThemeManager.AnimationRight(txtAccent, sb);
            sb.Begin();

            // Passes ColorTypes.acent as the type query value; Grid_Tap_3 does the same with
            // ColorTypes.font.
            NavigationService.Navigate(new Uri("/AppCore;component/ColorPage.xaml?type=" + ColorTypes.acent, UriKind.Relative));
        }

        private void Grid_Tap_3(object sender, GestureEventArgs e)
        {
            var sb = new Storyboard();
            ThemeManager.AnimationRight(txtFont, sb);
            sb.Begin();

            NavigationService.Navigate(new Uri("/AppCore;component/ColorPage.xaml?type=" + ColorTypes.font, UriKind.Relative));
        }

      
    }
}
