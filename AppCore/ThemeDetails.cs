/*
 * Carries the two user-chosen colors that ThemeManager saves to and loads from application
 * settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace AppCore
{
    public class ThemeDetails
    {

        public Color AccentColor { get; set; }
        public Color FontColor { get; set; }
    
    }

}
