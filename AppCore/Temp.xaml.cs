/*
 * Applies the stored theme and does nothing else: on each navigation it sets the background image,
 * loads the saved colors into ThemeManager, then rebinds to itself so its AccentBrush and
 * FontBrush bindings pick them up.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;


namespace AppCore
{
    public partial class Temp : PhoneApplicationPage
    {
        public SolidColorBrush AccentBrush { get { return ThemeManager.GetAccentBrush(); } }
        public SolidColorBrush FontBrush { get { return ThemeManager.GetFontBrush(); } }
         
        public Temp()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            #region sets image
            LayoutRoot.Background = ThemeManager.GetThemeImageBrush();

            #endregion

            #region sets colors
            ThemeManager.GetThemeDetails();

            // Null first so rebinding to the same page counts as a change.
            DataContext = null;
            DataContext = this;
            #endregion

        }
    }
}
