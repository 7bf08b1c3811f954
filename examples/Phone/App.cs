// The host app's part: it sets what AppCore's pages show and opens the settings page on the device.
using System;
using System.Windows;
using AppCore;
using Microsoft.Phone;

namespace Phone
{
    public class App : Application
    {
        public App()
        {
            SettingsManager.Title = "SAMPLE APP";
            SettingsManager.HelpText = "Tap theme to choose a background photo and colours; they stay until you clear them.";
            SettingsManager.AppName = "Sample App";
            SettingsManager.AppID = "0a1b2c3d-4e5f-6071-8293-a4b5c6d7e8f9";
            SettingsManager.ExtraLinkText = "about";
            SettingsManager.ExtraLink = new Uri("/AppCore;component/Temp.xaml", UriKind.Relative);
        }

        static void Main()
        {
            DeviceConsole.Run(new App(), new Uri("/AppCore;component/SettingsPage.xaml", UriKind.Relative));
        }
    }
}
