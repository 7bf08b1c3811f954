/*
 * Exercises the app core's pages and helpers by navigating a PhoneApplicationFrame to a page,
 * finding named elements, tapping labels through DeviceConsole, and checking what the page shows,
 * what task output is printed and what ThemeManager stores. The constructor resets the stored
 * theme image, the theme details and the photo chooser, so each test starts from a blank theme.
 * Tests that change other static state restore it themselves. Swatches waits for the colour grid
 * to finish filling before any swatch is tapped. One test runs the app as a separate process twice
 * over the same data folder, to show that the theme lasts after a restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AppCore;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Xunit;

namespace Tests
{
    public class AppCoreTests
    {
        /// <summary>
        /// These are the colours the tests pick: the assertions expect swatch "12" to give Accent
        /// and swatch "13" to give Font, so if the swatch order changes these values must change
        /// with it.
        /// </summary>
        static readonly Color Accent = Color.FromArgb(200, 25, 25, 75), Font = Color.FromArgb(200, 25, 25, 100);

        /// <summary>
        /// xUnit builds a new instance for every test, so this reset runs before each one. The
        /// chooser returning null acts as a person who picks no photo.
        /// </summary>
        public AppCoreTests()
        {
            ThemeManager.ClearThemeImage();
            ThemeManager.SaveThemeDetails(new ThemeDetails());
            DeviceConsole.ChoosePhoto = () => null;
        }

        /// <summary>
        /// Each call gives a fresh frame with an empty back stack, so GoBack only works after a
        /// further navigation inside the same frame.
        /// </summary>
        static PhoneApplicationFrame Open(string page)
        {
            var frame = new PhoneApplicationFrame();
            frame.Navigate(new Uri("/AppCore;component/" + page, UriKind.Relative));
            return frame;
        }

        /// <summary>
        /// Looks the element up by x:Name in the current page. It returns null when the name is
        /// absent or the element is of another type, so the caller's cast or member access fails
        /// there.
        /// </summary>
        static T Named<T>(PhoneApplicationFrame frame, string name) where T : class
        {
            return frame.Content.FindName(name) as T;
        }

        /// <summary>
        /// The cast throws if the label's foreground is a brush that is not a SolidColorBrush.
        /// </summary>
        static Color Foreground(PhoneApplicationFrame frame, string name)
        {
            return ((SolidColorBrush)Named<TextBlock>(frame, name).Foreground).Color;
        }

        /// <summary>
        /// Asserts that the tap found its target, so a renamed label fails here instead of letting
        /// the test go on against the wrong page.
        /// </summary>
        static void Tap(PhoneApplicationFrame frame, string target)
        {
            Assert.True(DeviceConsole.Tap(frame.Content, target));
        }

        /// <summary>
        /// Returns the swatch grid only once it is completely filled, so taps by swatch name can
        /// find their target.
        /// </summary>
        static Panel Swatches(PhoneApplicationFrame frame)
        {
            var grid = Named<Grid>(frame, "objGrid");
            Device.WaitFor(() => grid.Children.Count > 0);
            // the grid is filled in one job of the UI thread: wait until it has finished
            var rendered = new ManualResetEventSlim();
            // The dispatcher runs jobs in order, so when this posted job runs, the filling job
            // queued before it has finished.
            Deployment.Current.Dispatcher.BeginInvoke(() => rendered.Set());
            rendered.Wait();
            return grid;
        }

        [Fact]
        public void SettingsPageShowsTitleAndHidesBlankExtraRow()
        {
            SettingsManager.Title = "MY APP";
            // Text that is only whitespace counts as blank, so the extra row is collapsed.
            SettingsManager.ExtraLinkText = "  ";
            var frame = Open("SettingsPage.xaml");
            Assert.Equal("MY APP", Named<TextBlock>(frame, "txtTitle").Text);
            Assert.Equal(Visibility.Collapsed, Named<Grid>(frame, "objExtra").Visibility);
        }

        [Fact]
        public void SettingsPageOpensEmailBrowserAndReviewTasks()
        {
            SettingsManager.AppName = "Sample";
            SettingsManager.AppID = "1234-abcd";
            var frame = Open("SettingsPage.xaml");
            // Device.Output captures what the launched tasks print. Each tap opens one task, and
            // the assertions check the email subject and body built from AppName, the store link
            // built from AppID, and the review and browser tasks.
            string output = Device.Output(() =>
            {
                foreach (var target in new[] { "tell a friend", "more apps", "Review", "Follow", "Facebook" }) Tap(frame, target);
            });
            Assert.Contains("[EmailComposeTask] Subject: App Suggestion: Sample", output);
            Assert.Contains("Check out this great Windows Phone app Sample", output);
            Assert.Contains("/apps/1234-abcd", output);
            Assert.Contains("[WebBrowserTask] http://www.belvivik.com/", output);
            Assert.Contains("[MarketplaceReviewTask]", output);
            Assert.Contains("[WebBrowserTask] http://twitter.com/belvivik", output);
            Assert.Contains("[WebBrowserTask] http://www.facebook.com/belvivik", output);
        }

        [Fact]
        public void SettingsPageOpensHelpAndTheExtraLink()
        {
            SettingsManager.Title = "MY APP";
            SettingsManager.HelpText = "How to use it";
            SettingsManager.ExtraLinkText = "about";
            SettingsManager.ExtraLink = new Uri("/AppCore;component/Temp.xaml", UriKind.Relative);
            var frame = Open("SettingsPage.xaml");
            Tap(frame, "help");
            Assert.IsType<HelpPage>(frame.Content);
            Assert.Equal("MY APP", Named<TextBlock>(frame, "txtTitle").Text);
            Assert.Equal("How to use it", Named<TextBlock>(frame, "txtHelp").Text);
            // Back on the settings page, the help entry is fully opaque and the extra row is
            // visible because ExtraLinkText is not blank; tapping it navigates to ExtraLink.
            frame.GoBack();
            Assert.Equal(1, Named<TextBlock>(frame, "txtHelp").Opacity);
            Assert.Equal(Visibility.Visible, Named<Grid>(frame, "objExtra").Visibility);
            Tap(frame, "about");
            Assert.IsType<Temp>(frame.Content);
        }

        [Fact]
        public void ThemePageStoresTheChosenPhotoAsBackground()
        {
            var frame = Open("ThemePage.xaml");
            Tap(frame, "background image");
            // The chooser still returns null, so the first tap leaves the background brush without
            // an image.
            Assert.Null(((ImageBrush)Named<Grid>(frame, "LayoutRoot").Background).ImageSource);

            // Now the chooser supplies a 64x48 PNG. The page shows it at that size and saves it
            // under TSTheme so that later runs can load it.
            DeviceConsole.ChoosePhoto = () => new MemoryStream(Device.Png(64, 48));
            Tap(frame, "background image");
            var image = (BitmapImage)((ImageBrush)Named<Grid>(frame, "LayoutRoot").Background).ImageSource;
            Assert.Equal(64, image.PixelWidth);
            Assert.Equal(48, image.PixelHeight);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.True(store.FileExists("TSTheme/Background.png"));
        }

        [Fact]
        public void ColourPagePreviewsAndSavesTheAccentColour()
        {
            var frame = Open("SettingsPage.xaml");
            Tap(frame, "theme");
            Tap(frame, "accent color");
            // The page mode is chosen by the query value "acent", spelled as the code spells it.
            // 739 is the swatch count the grid is expected to hold.
            Assert.Equal("acent", frame.Content.NavigationContext.QueryString["type"]);
            Assert.Equal(739, Swatches(frame).Children.Count);
            // Picking a swatch previews it on objAccent and objBorder before anything is saved.
            Tap(frame, "12");
            Assert.Equal(Accent, ((SolidColorBrush)Named<Border>(frame, "objAccent").Background).Color);
            Assert.Equal(Accent, ((SolidColorBrush)Named<Border>(frame, "objBorder").BorderBrush).Color);
            // Save stores the colour and returns to the theme page, whose labels already use it.
            // Going back once more shows the settings page using it too, and ThemeManager reports
            // it as stored.
            Tap(frame, "Save");
            Assert.IsType<ThemePage>(frame.Content);
            Assert.Equal(Accent, Foreground(frame, "txtClear"));
            frame.GoBack();
            Assert.Equal(Accent, Foreground(frame, "txtCompany"));
            Assert.Equal(Accent, ThemeManager.GetThemeDetails().AccentColor);
        }

        [Fact]
        public void ColourPageSavesTheFontColourAndClearThemeResetsAll()
        {
            var frame = Open("ThemePage.xaml");
            Tap(frame, "font color");
            Assert.Equal("font", frame.Content.NavigationContext.QueryString["type"]);
            Swatches(frame);
            // Saving before any swatch is tapped stores the default all-zero Color as the font
            // colour.
            Tap(frame, "Save");
            Assert.Equal(new Color(), ThemeManager.GetThemeDetails().FontColor);

            Tap(frame, "font color");
            Swatches(frame);
            // In font mode the border keeps the phone's accent resource instead of previewing the
            // pick.
            Tap(frame, "13");
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], Named<Border>(frame, "objBorder").BorderBrush);
            Tap(frame, "Save");
            Assert.Equal(Font, Foreground(frame, "txtImage"));

            // An image is set first so that clear theme has both colours and an image to reset.
            // Afterwards the labels use the phone theme resources again.
            DeviceConsole.ChoosePhoto = () => new MemoryStream(Device.Png(8, 8));
            Tap(frame, "background image");
            Tap(frame, "clear theme");
            Assert.Null(((ImageBrush)Named<Grid>(frame, "LayoutRoot").Background).ImageSource);
            Assert.Same(Application.Current.Resources["PhoneForegroundBrush"], Named<TextBlock>(frame, "txtImage").Foreground);
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], Named<TextBlock>(frame, "txtClear").Foreground);
        }

        [Fact]
        public void ColourPageQueryRule()
        {
            // no type: acent, without preview
            var frame = Open("ColorPage.xaml");
            // Without a type query the page works in accent mode, but objAccent gets no preview
            // background.
            Assert.Null(Named<Border>(frame, "objAccent").Background);
            Swatches(frame);
            Tap(frame, "12");
            Assert.Equal(Accent, ((SolidColorBrush)Named<Border>(frame, "objBorder").BorderBrush).Color);
            // any value other than "acent" means font
            frame.Navigate(new Uri("/AppCore;component/ColorPage.xaml?type=other", UriKind.Relative));
            // In font mode objAccent shows the phone foreground brush.
            Assert.Same(Application.Current.Resources["PhoneForegroundBrush"], Named<Border>(frame, "objAccent").Background);
            Swatches(frame);
            Tap(frame, "13");
            // Saving in font mode writes only FontColor; AccentColor keeps its default.
            Tap(frame, "Save");
            Assert.Equal(Font, ThemeManager.GetThemeDetails().FontColor);
            Assert.Equal(new Color(), ThemeManager.GetThemeDetails().AccentColor);
        }

        [Fact]
        public void HelpAndTempPagesShowTheTheme()
        {
            // Writes a 10x20 background straight into the store and saves both colours, so these
            // pages must read the theme from storage rather than receive it from another page.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("TSTheme");
                using (var file = store.CreateFile("TSTheme/Background.png")) file.Write(Device.Png(10, 20));
            }
            ThemeManager.SaveThemeDetails(new ThemeDetails { AccentColor = Accent, FontColor = Font });
            foreach (var page in new[] { "HelpPage.xaml", "Temp.xaml" })
            {
                var frame = Open(page);
                Assert.Equal(20, ((BitmapImage)((ImageBrush)Named<Grid>(frame, "LayoutRoot").Background).ImageSource).PixelHeight);
                // Temp and Help name their labels differently, which is why each page gets its own
                // names.
                Assert.Equal(Accent, Foreground(frame, page == "Temp.xaml" ? "txtCompany" : "txtTitle"));
                Assert.Equal(Font, Foreground(frame, page == "Temp.xaml" ? "txtWebsite" : "txtHelp"));
            }
        }

        [Fact]
        public void ThemeLastsAfterTheAppStartsAgain()
        {
            // The photo is written to a real file so that the separate app process can read it.
            // Its path is typed into the script as the answer to the photo chooser.
            string photo = Path.Combine(Setup.DataHome, "photo.png");
            Directory.CreateDirectory(Setup.DataHome);
            File.WriteAllBytes(photo, Device.Png(64, 48));
            string data = Path.Combine(Setup.DataHome, "phone-app");
            // First run: a script of taps, one per line, sets a background photo, the accent
            // colour and the font colour. Both runs share the same data folder.
            RunPhone(data, "tap theme\ntap background image\n" + photo + "\ntap accent color\ntap 12\ntap Save\ntap font color\ntap 13\ntap Save\n");
            // The second run gets empty input and only prints its start screen, so what that
            // screen shows must come from stored theme data.
            string screen = RunPhone(data, "");
            Assert.Contains("LayoutRoot [Grid] Background=image 64x48", screen);
            Assert.Contains("txtCompany [TextBlock] Text=\"more apps\" Foreground=" + Accent, screen);
            Assert.Contains("txtTheme [TextBlock] Text=\"theme\" Foreground=" + Font, screen);
        }

        static string RunPhone(string dataHome, string input)
        {
            // Starts the app as its own process with the given data folder in XDG_DATA_HOME, feeds
            // the script on standard input and returns everything the process printed.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Phone.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            };
            start.Environment["XDG_DATA_HOME"] = dataHome;
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing input tells the app that the script has ended. Output is read to its end
                // before waiting, so a full pipe cannot block the child while the test waits on
                // it.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        [Fact]
        public void SilentNotificationFadesInThenOutThenCloses()
        {
            var notification = new SilentNotification();
            var border = (Border)notification.FindName("objBorder");
            notification.PageOrientationLocal = PageOrientation.LandscapeLeft;
            // Border width follows the orientation: 800 in landscape and 480 in portrait.
            Assert.Equal(800, border.Width);
            notification.PageOrientationLocal = PageOrientation.PortraitUp;
            Assert.Equal(480, border.Width);

            var clock = Stopwatch.StartNew();
            notification.Text = "Saved";
            notification.IsOpen = true;
            // Opening shows the border fully opaque. It fades to zero no sooner than about 1.9
            // seconds, and the popup stays open after the fade until it closes by itself.
            Assert.Equal(1, border.Opacity);
            Device.WaitFor(() => border.Opacity == 0);
            Assert.True(clock.ElapsedMilliseconds >= 1900);
            Assert.True(notification.IsOpen);
            Device.WaitFor(() => !notification.IsOpen);
        }

        [Fact]
        public void CoreViewModelAsksTheLicenceOnceAndFollowsTheTheme()
        {
            var model = new CoreViewModel();
            // IsTrial is read once per model: after the licence flag changes, the old model still
            // reports a trial and only a new model sees the change.
            Assert.True(model.IsTrial);
            LicenseInformation.Trial = false;
            try
            {
                Assert.True(model.IsTrial);
                Assert.False(new CoreViewModel().IsTrial);
            }
            finally { LicenseInformation.Trial = true; }
            // The brushes of an existing model follow theme details saved after the model was
            // built.
            ThemeManager.SaveThemeDetails(new ThemeDetails { AccentColor = Accent, FontColor = Font });
            Assert.Equal(Accent, model.AccentBrush.Color);
            Assert.Equal(Font, model.FontBrush.Color);
        }

        [Fact]
        public void BrushesFallBackToThePhoneThemeOnlyOnTheAllZeroColour()
        {
            // A transparent but non-zero colour is still used as stored. Only the all-zero default
            // falls back to the phone resources, as the font brush does here and the accent brush
            // does after the reset.
            ThemeManager.SaveThemeDetails(new ThemeDetails { AccentColor = Color.FromArgb(0, 0, 0, 1) });
            Assert.Equal(Color.FromArgb(0, 0, 0, 1), ThemeManager.GetAccentBrush().Color);
            Assert.Same(Application.Current.Resources["PhoneForegroundBrush"], ThemeManager.GetFontBrush());
            ThemeManager.SaveThemeDetails(new ThemeDetails());
            Assert.Same(Application.Current.Resources["PhoneAccentBrush"], ThemeManager.GetAccentBrush());
        }

        [Fact]
        public void ThemeImageIsNullWhenMissingOrEmpty()
        {
            // With no file the image is null and ImageSet is false. An empty file also yields null
            // instead of throwing.
            Assert.Null(ThemeManager.GetThemeImage());
            Assert.False(ThemeManager.ImageSet);
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory("TSTheme");
                store.CreateFile("TSTheme/Background.png").Dispose();
            }
            Assert.Null(ThemeManager.GetThemeImage());
        }

        [Fact]
        public void ReadToEndReadsAllFromTheStartAndRestoresThePosition()
        {
            var bytes = new byte[10000];
            new Random(1).NextBytes(bytes);
            // Seeded bytes and a start position of 123 show that the helper reads from the
            // beginning and then puts the position back.
            var stream = new MemoryStream(bytes) { Position = 123 };
            Assert.Equal(bytes, AppCore.StreamHelper.ReadToEnd(stream));
            Assert.Equal(123, stream.Position);
        }
    }
}
