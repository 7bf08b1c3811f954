/*
 * Lets the user pick an accent or font color from a grid of tappable squares and writes the choice
 * into the saved theme. The "type" query value chooses which color is edited. OnNavigatedTo sets
 * the preview and then schedules Render on the UI thread after a short delay. Each square carries
 * its Color in Tag. ColorSquare_Tap records that color in newColor and sets colorChanged, and
 * btnSave_Click reads both before saving through ThemeManager and going back.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Threading;
using System.Windows.Media;

namespace AppCore
{
    /// <summary>
    /// Which theme color the page edits. The spelling acent is what OnNavigatedTo matches against
    /// the "type" query value.
    /// </summary>
    public enum ColorTypes
    {
        acent,
        font
    }

    public partial class ColorPage : PhoneApplicationPage
    {
        /// <summary>
        /// Only ColorSquare_Tap sets this; while it is false, saving leaves the theme untouched.
        /// </summary>
        private bool colorChanged = false;
        /// <summary>
        /// Stays acent when the query has no "type" value, because acent is the enum's first member
        /// and so the field's default.
        /// </summary>
        private ColorTypes type;
        private Color newColor;
        /// <summary>
        /// Squares sit on a 50-pixel pitch and are drawn 40 pixels wide and high: the cell size
        /// minus the padding on both sides.
        /// </summary>
        int CellSize = 50;
        int CellPadding = 5;

        // Constructor
        public ColorPage()
        {
            InitializeComponent();
            CreateApplicationBar();
        }

        private void CreateApplicationBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            // An alpha of 110 out of 255 leaves the bar partly see-through over the page.
            ApplicationBar.BackgroundColor = Color.FromArgb(110, 0, 0, 0);
            ApplicationBarIconButton btnSave = new ApplicationBarIconButton(new System.Uri("Images/appbar.save.rest.png", System.UriKind.Relative));
            btnSave.Text = "Save";
            btnSave.Click += new System.EventHandler(btnSave_Click);
            ApplicationBar.Buttons.Add(btnSave);
        }

        /// <summary>
        /// Reads the current theme, replaces only the chosen color and saves it, so the other color
        /// is kept. The page goes back whether or not anything changed.
        /// </summary>
        private void btnSave_Click(object sender, System.EventArgs e)
        {
            if (colorChanged)
            {
                ThemeDetails theme = ThemeManager.GetThemeDetails();
                if (type == ColorTypes.acent)
                    theme.AccentColor = newColor;
                else
                    theme.FontColor = newColor;

                ThemeManager.SaveThemeDetails(theme);
            }
            NavigationService.GoBack();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            objBorder.BorderBrush = ThemeManager.GetAccentBrush();

            try
            {
                string strType = "";
                // "acent" selects the accent color, and any other value, "font" included, selects
                // the font color. With no value, the preview keeps its XAML background and type
                // stays acent.
                if (this.NavigationContext.QueryString.TryGetValue("type", out strType))
                {
                    if (strType == "acent")
                    {
                        objAccent.Background = ThemeManager.GetAccentBrush();
                        type = ColorTypes.acent;
                    }
                    else
                    {
                        objAccent.Background = ThemeManager.GetFontBrush();
                        type = ColorTypes.font;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure while reading the query sends the user to the main page.
                NavigationService.Navigate(new System.Uri("/MainPage.xaml", System.UriKind.Relative));
            }

            // Render is dispatched from a worker thread after sleeping 400 ms, so the loading text
            // can appear before the UI thread is busy building several hundred squares.
            txtLoading.Visibility = System.Windows.Visibility.Visible;
            Thread thr = new Thread(() => {
                Thread.Sleep(400);
                this.Dispatcher.BeginInvoke(() =>
                {
                    Render();
                });
            });
            thr.Start();
            
        }

        public void Render()
        {
            // Clearing first means that navigating to the page again rebuilds the grid instead of
            // adding to it.
            objGrid.Children.Clear();
            int X = 0;
            int Y = 0;
            int total = 0;
            try
            {
                int w = this.CellSize - this.CellPadding * 2;
                int h = this.CellSize - this.CellPadding * 2;

                // Ten fixed colors fill column 0, rows 0 to 9. The last of these calls also moves
                // X to 1, so the generated colors start in the next column.
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Black, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.White, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Gray, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Orange, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Purple, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Red, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Green, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Blue, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X, Y++, Colors.Brown, total++));
                objGrid.Children.Add(CreateColorSquare(w, h, X++, Y++, Colors.Yellow, total++));
                Y = 0;
                // r, g and b each take the nine values 25 to 225, which gives 729 colors at alpha
                // 200, stacked ten to a column from column 1 onward. For example, the first one,
                // (25,25,25), sits at X=1, Y=0, with a left margin of 55 and a top margin of 5.
                for (int r = 25; r < 250; r += 25)
                {
                    for (int g = 25; g < 250; g += 25)
                    {
                        for (int b = 25; b < 250; b += 25)
                        {
                            Color col = Color.FromArgb(200, (byte)r, (byte)g, (byte)b);
                            Grid c = new Grid()
                            {
                                Width = w,
                                Height = h,
                                VerticalAlignment = VerticalAlignment.Top,
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Margin = new Thickness(X * this.CellSize + this.CellPadding, Y * this.CellSize + this.CellPadding, this.CellPadding, this.CellPadding),
                                Tag = col,
                                Background = new SolidColorBrush(col),
                                Name = (total++).ToString()
                            };

                            c.Tap += new System.EventHandler<System.Windows.Input.GestureEventArgs>(ColorSquare_Tap);
                            objGrid.Children.Add(c);
                            // After row 9, the next square starts at the top of the next column.
                            Y++;
                            if (Y > 9)
                            {
                                Y = 0;
                                X += 1;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are discarded here, and the finally block still hides the loading
                // text.
                ex.ToString();
            }
            finally
            {
                txtLoading.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds one tappable square at column X, row Y. Tag holds the color that the tap handler
        /// reads back, and Name is the running index.
        /// </summary>
        private Grid CreateColorSquare(int width, int height, int X, int Y, Color item, int index)
        {
            Grid returnval = new Grid()
            {
                Width = width,
                Height = height,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(X * this.CellSize + this.CellPadding, Y * this.CellSize + this.CellPadding, this.CellPadding, this.CellPadding),
                Tag = item,
                Opacity = 1,
                Background = new SolidColorBrush(item),
                Name = index.ToString()
            };

            returnval.Tap += new System.EventHandler<System.Windows.Input.GestureEventArgs>(ColorSquare_Tap);
            return returnval;
        }

        void ColorSquare_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Every square's Tag is a Color, set in Render or CreateColorSquare, so this cast
            // holds.
            Color item = (Color)((Grid)sender).Tag;
            objAccent.Background = new SolidColorBrush(item);
            
            // The border previews only accent choices; a font choice changes just the preview
            // background.
            if(type == ColorTypes.acent)
                objBorder.BorderBrush =new SolidColorBrush(item);

            colorChanged = true;
            newColor = item;
        }
    }
}
