/*
 * Shows the configured title and help text over the theme background. It also exposes the theme's
 * accent and font brushes as properties that can be bound through the page's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using System.Windows.Threading;

namespace AppCore
{
    public partial class HelpPage : PhoneApplicationPage
    {
        #region Properties

        public SolidColorBrush AccentBrush
        {
            get { return ThemeManager.GetAccentBrush(); }
        }

        public SolidColorBrush FontBrush
        {
            get { return ThemeManager.GetFontBrush(); }
        }

        #endregion

        public HelpPage()
        {
            InitializeComponent();
            txtTitle.Text = SettingsManager.Title;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.LayoutRoot.Background = ThemeManager.GetThemeImageBrush();
            ThemeManager.GetThemeDetails();
            // Setting DataContext to null first makes bindings re-read AccentBrush and FontBrush
            // each time the page is shown, and both return the current theme brushes.
            this.DataContext = null;
            this.DataContext = this;
            txtHelp.Text = SettingsManager.HelpText;
        }
    }
}
