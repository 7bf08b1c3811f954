using System;
using System.Windows;
using System.Windows.Controls;
using AppCore;
using Microsoft.Phone.Controls;
using Xunit;

namespace Tests
{
    public class AppCoreTests
    {
        static PhoneApplicationFrame Open(string page)
        {
            var frame = new PhoneApplicationFrame();
            frame.Navigate(new Uri("/AppCore;component/" + page, UriKind.Relative));
            return frame;
        }

        static T Named<T>(PhoneApplicationFrame frame, string name) where T : class
        {
            return frame.Content.FindName(name) as T;
        }

        [Fact]
        public void SettingsPageShowsTitleAndHidesBlankExtraRow()
        {
            SettingsManager.Title = "MY APP";
            SettingsManager.ExtraLinkText = "  ";
            var frame = Open("SettingsPage.xaml");
            Assert.Equal("MY APP", Named<TextBlock>(frame, "txtTitle").Text);
            Assert.Equal(Visibility.Collapsed, Named<Grid>(frame, "objExtra").Visibility);
        }
    }
}
