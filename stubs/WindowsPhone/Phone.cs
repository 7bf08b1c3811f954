// Stand-in for Microsoft.Phone: pages and the frame's navigation, the application bar, the device tasks
// (which print what the phone would open), the store's licence (which answers trial) and, as the device
// itself, a console that shows the screen and takes taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; private set; }
    }

    public class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; private set; }
    }

    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation { None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34 }

    public class PhoneApplicationPage : UserControl
    {
        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
    }

    /// <summary>The device's frame: creates the page of "/Assembly;component/Page.xaml?query" and keeps the back stack.</summary>
    public class PhoneApplicationFrame
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public PhoneApplicationPage Content { get; private set; }
        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>
        /// Navigation here is synchronous: the page is created, the old page is pushed and
        /// OnNavigatedTo runs before Navigate returns true, whereas on the phone navigation
        /// finishes asynchronously after the call. A page or class that cannot be found throws here
        /// instead.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Assembly assembly;
            var root = XamlLoader.Read(source, out assembly);
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType((string)root.Attribute(XamlLoader.X + "Class"), true));
            var query = new Dictionary<string, string>();
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            if (parts.Length > 1)
                foreach (var pair in parts[1].Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameValue = pair.Split(new[] { '=' }, 2);
                    query[Uri.UnescapeDataString(nameValue[0])] = nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : "";
                }
            page.NavigationContext = new NavigationContext(query);
            page.NavigationService = new NavigationService(this);
            if (Content != null) backStack.Push(Content);
            Content = page;
            page.NavigatedTo(new NavigationEventArgs(source));
            return true;
        }

        /// <summary>
        /// The page coming back gets NavigationEventArgs with a null Uri in this stub, unlike the
        /// phone, where Uri names the page being navigated to.
        /// </summary>
        public void GoBack()
        {
            Content = backStack.Pop();
            Content.NavigatedTo(new NavigationEventArgs(null));
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        public Color BackgroundColor { get; set; }
        public List<ApplicationBarIconButton> Buttons { get; } = new List<ApplicationBarIconButton>();
    }

    public class ApplicationBarIconButton
    {
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void PerformClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class PhotoResult : EventArgs
    {
        public PhotoResult(Stream chosenPhoto) { ChosenPhoto = chosenPhoto; }
        /// <summary>Null when the user cancelled.</summary>
        public Stream ChosenPhoto { get; private set; }
    }

    public class PhotoChooserTask
    {
        public event EventHandler<PhotoResult> Completed;

        /// <summary>
        /// Show blocks on DeviceConsole.ChoosePhoto and raises Completed before it returns, while
        /// the phone's chooser raises Completed asynchronously after the user picks or cancels.
        /// </summary>
        public void Show()
        {
            var result = new PhotoResult(Microsoft.Phone.DeviceConsole.ChoosePhoto());
            if (Completed != null) Completed(this, result);
        }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { Console.WriteLine("[WebBrowserTask] " + Uri); }
    }

    public class EmailComposeTask
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { Console.WriteLine("[EmailComposeTask] Subject: " + Subject + Environment.NewLine + Body); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Console.WriteLine("[MarketplaceReviewTask] review this app"); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store answers unpaid: a trial, unless a test's own call sets Trial.</summary>
    public class LicenseInformation
    {
        internal static bool Trial = true;
        /// <summary>
        /// Gives back the static Trial flag, true unless set, where the phone's answer comes from
        /// the app's installed licence.
        /// </summary>
        public bool IsTrial() { return Trial; }
    }
}

namespace Microsoft.Phone
{
    /// <summary>
    /// Stand-in for the phone's screen and touch, on the console: prints the page's named elements and
    /// takes "tap &lt;name or text&gt;", "back" and "look"; each runs on the UI thread.
    /// </summary>
    public static class DeviceConsole
    {
        /// <summary>The photo chooser: asks the console for a file path, blank for cancel; tests replace it.</summary>
        public static Func<Stream> ChoosePhoto = () =>
        {
            Console.Write("photo file (blank to cancel): ");
            string path = Console.ReadLine();
            return string.IsNullOrWhiteSpace(path) ? null : new MemoryStream(File.ReadAllBytes(path.Trim()));
        };

        /// <summary>Opens the start page of the app, prints the screen, then reads commands until the input ends.</summary>
        public static void Run(Application app, Uri startUri)
        {
            var frame = new PhoneApplicationFrame();
            OnUi(() => frame.Navigate(startUri));
            string line = "look";
            do
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                // back on the first page closes the app
                if (line == "back" && !frame.CanGoBack) return;
                OnUi(() =>
                {
                    string target = line.StartsWith("tap ") ? line.Substring(4).Trim() : null;
                    if (line == "back") frame.GoBack();
                    else if (target != null && !Tap(frame.Content, target)) Console.WriteLine("nothing to tap: " + target);
                    else if (target == null && line != "look") Console.WriteLine("commands: tap <name or text>, back, look");
                });
                // lets the work that the page posted to the UI thread finish, as a person would wait
                Thread.Sleep(500);
                OnUi(() => Console.Write(Screen(frame.Content)));
            } while ((line = Console.ReadLine()) != null);
        }

        static void OnUi(Action work)
        {
            var done = new ManualResetEventSlim();
            Deployment.Current.Dispatcher.BeginInvoke(() => { try { work(); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>Taps the app bar button with that text, or else the visible element with that name or text.</summary>
        public static bool Tap(PhoneApplicationPage page, string target)
        {
            var button = page.ApplicationBar == null ? null : page.ApplicationBar.Buttons.FirstOrDefault(b => string.Equals(b.Text, target, StringComparison.OrdinalIgnoreCase));
            if (button != null)
            {
                button.PerformClick();
                return true;
            }
            var element = Find(page, target);
            if (element != null) element.RaiseTap();
            return element != null;
        }

        static UIElement Find(UIElement element, string target)
        {
            if (element.Visibility != Visibility.Visible) return null;
            var text = element as TextBlock;
            if (((FrameworkElement)element).Name == target || (text != null && string.Equals(text.Text, target, StringComparison.OrdinalIgnoreCase))) return element;
            return element.LogicalChildren().Select(child => Find(child, target)).FirstOrDefault(found => found != null);
        }

        /// <summary>The page's named elements with their text, visibility, opacity, colours and child counts, the app bar and open popups.</summary>
        public static string Screen(PhoneApplicationPage page)
        {
            var screen = new StringBuilder("== " + page.GetType().Name + " ==" + Environment.NewLine);
            foreach (var named in page.Names)
            {
                var element = (UIElement)named.Value;
                screen.Append("  " + named.Key + " [" + element.GetType().Name + "]");
                foreach (var property in new[] { "Text", "Foreground", "Background", "BorderBrush" })
                {
                    var info = element.GetType().GetProperty(property);
                    object value = info == null ? null : info.GetValue(element);
                    if (value != null) screen.Append(" " + property + (value is string ? "=\"" + value + "\"" : "=" + value));
                }
                if (element.Visibility != Visibility.Visible) screen.Append(" " + element.Visibility);
                if (element.Opacity != 1) screen.Append(" Opacity=" + element.Opacity);
                if (element is Panel) screen.Append(" Children=" + ((Panel)element).Children.Count);
                screen.AppendLine();
            }
            if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
                screen.AppendLine("  [app bar] " + string.Join(" | ", page.ApplicationBar.Buttons.Select(b => b.Text)));
            lock (Popup.Open)
                foreach (var popup in Popup.Open)
                    screen.AppendLine("  [popup] " + string.Join(" ", Texts(popup)));
            return screen.ToString();
        }

        static IEnumerable<string> Texts(UIElement element)
        {
            var text = element as TextBlock;
            return (text == null ? new string[0] : new[] { text.Text }).Concat(element.LogicalChildren().SelectMany(Texts));
        }
    }
}
