/*
 * Holds process-wide static text, links and app identity that SettingsPage reads: its title, an
 * optional extra link row, and the name and ID used in the recommendation email.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;

namespace AppCore
{
    public class SettingsManager
    {
        public static string Title {get;set;}
        public static string HelpText {get;set;}
        public static Uri ExtraLink { get; set; }
        public static string ExtraLinkText { get; set; }

        public static string AppName { get; set; }
        public static string AppID { get; set; }
    }




}
