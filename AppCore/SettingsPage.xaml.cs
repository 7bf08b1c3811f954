/*
 * Drives a settings screen: an application bar with review and social buttons, rows that open the
 * theme and help pages, a website link, an optional extra link and a recommend-by-email row. Text
 * and links come from SettingsManager's static properties, while colors and the background image
 * come from ThemeManager. Each arrival reloads the stored theme, rebinds the page to itself so the
 * brush properties are re-read, and restores the text blocks that the tap animations fade out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;

namespace AppCore
{
    public partial class SettingsPage : PhoneApplicationPage
    {

        #region Bindings
        /// <summary>
        /// Bound from XAML once DataContext is this page; the values reflect ThemeManager's colors
        /// at the moment of binding.
        /// </summary>
        public SolidColorBrush AccentBrush { get { return ThemeManager.GetAccentBrush(); } }
        public SolidColorBrush FontBrush { get { return ThemeManager.GetFontBrush(); } }
        #endregion

        public SettingsPage()
        {
            InitializeComponent();
            CreateApplicationBar();
            // The title is read once at construction, so a later change to SettingsManager.Title
            // shows only on a new page instance.
            txtTitle.Text = SettingsManager.Title;
        }
        #region application bar

        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            // Alpha 110 of 255 gives a partly see-through black bar over the background image.
            ApplicationBar.BackgroundColor = Color.FromArgb(110, 0, 0, 0);

            var btnReview = new ApplicationBarIconButton(new Uri("Images/appbar.add.rest.png", UriKind.Relative));
            btnReview.Text = "Review";
            btnReview.Click += new EventHandler(btnReview_Click);

            var btnFollow = new ApplicationBarIconButton(new Uri("Images/twitter3.png", UriKind.Relative));
            btnFollow.Text = "Follow";
            btnFollow.Click += new EventHandler(btnFollow_Click);

            var btnLike = new ApplicationBarIconButton(new Uri("Images/facebook-like.png", UriKind.Relative));
            btnLike.Text = "Facebook";
            btnLike.Click += new EventHandler(btnLike_Click);

            // Buttons appear in the order added: Review, Follow, Facebook.
            ApplicationBar.Buttons.Add(btnReview);
            ApplicationBar.Buttons.Add(btnFollow);
            ApplicationBar.Buttons.Add(btnLike);
        }

        void btnLike_Click(object sender, EventArgs e)
        {
            var task = new WebBrowserTask();
            task.Uri = new Uri("http://www.facebook.com/belvivik");
            task.Show();
        }

        void btnFollow_Click(object sender, EventArgs e)
        {
            var task = new WebBrowserTask();
            task.Uri = new Uri("http://twitter.com/belvivik");
            task.Show();
        }

        void btnReview_Click(object sender, EventArgs e)
        {
            // Opens the store's review screen for the running app; no app ID is passed.
            var task = new MarketplaceReviewTask();
            task.Show();
        }

        #endregion

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            #region sets image

            // Gives a brush with no image when no background file is stored, so the page then
            // shows no picture.
            LayoutRoot.Background = ThemeManager.GetThemeImageBrush();

            #endregion

            #region sets colors
            // Loads the stored colors into ThemeManager's static properties; this must come before
            // the DataContext reset so the re-read brushes use them.
            ThemeManager.GetThemeDetails();

            // Setting null first makes the next assignment a real change; assigning the same
            // object again would not refresh the AccentBrush and FontBrush bindings.
            DataContext = null;
            DataContext = this;

            // The theme, help and extra rows are faded to 0 by AnimationRight before navigating
            // away; their local opacity is set back to 1 on each arrival.
            txtTheme.Opacity = 1;
            txtHelp.Opacity = 1;
            txtCompany.Opacity = 1;
            txtWebsite.Opacity = 1;
            txtExtraText.Opacity = 1;
            #endregion

            // The extra row is shown whenever ExtraLinkText is non-blank, so ExtraLink is expected
            // to hold a navigable URI in that case; the web link's top margin is 60 with the row
            // and 100 without it.
            if (!String.IsNullOrWhiteSpace(SettingsManager.ExtraLinkText))
            {
                objExtra.Visibility = Visibility.Visible;
                txtExtraText.Text = SettingsManager.ExtraLinkText;
                objWebLink.Margin = new Thickness(0, 60, 0, 0);
            }
            else
            {
                objExtra.Visibility = Visibility.Collapsed;
                objWebLink.Margin = new Thickness(0, 100, 0, 0);
            }


        }

        private void Grid_Tap(object sender, GestureEventArgs e)
        {
            // Starts the slide-and-fade storyboard and navigates at once, without waiting for the
            // animation to finish.
            var sb = new Storyboard();
            ThemeManager.AnimationRight(txtTheme, sb);
            sb.Begin();

            NavigationService.Navigate(new Uri("/AppCore;component/ThemePage.xaml", UriKind.Relative));

        }

        private void Grid_Tap_1(object sender, GestureEventArgs e)
        {
            var sb = new Storyboard();
            ThemeManager.AnimationRight(txtHelp, sb);
            sb.Begin();

            NavigationService.Navigate(new Uri("/AppCore;component/HelpPage.xaml", UriKind.Relative));
        }

        private void Grid_Tap_2(object sender, GestureEventArgs e)
        {
            var task = new WebBrowserTask();
            task.Uri = new Uri("http://www.belvivik.com");
            task.Show();
        }

        private void objExtra_Tap(object sender, GestureEventArgs e)
        {
            var sb = new Storyboard();
            ThemeManager.AnimationRight(txtExtraText, sb);
            sb.Begin();
            NavigationService.Navigate(SettingsManager.ExtraLink);
        }

        private void objFriend_Tap(object sender, GestureEventArgs e)
        {
            var email = new EmailComposeTask();
            // The body ends with a store address built by appending SettingsManager.AppID, so both
            // AppName and AppID need to be set before this row is tapped.
            email.Subject = "App Suggestion: " + SettingsManager.AppName;
            email.Body = "Check out this great Windows Phone app " + SettingsManager.AppName + Environment.NewLine + Environment.NewLine + "http://www.windowsphone.com/en-US/apps/" + SettingsManager.AppID;
            email.Show();
        }




    }
}
