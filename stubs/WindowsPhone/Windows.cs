// Stand-in for Silverlight for Windows Phone: the core element types, the application, the UI dispatcher
// and the small helper types the project's files use. It renders nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
    }

    /// <summary>An element: a property bag with its parent and children.</summary>
    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public UIElement Parent { get; internal set; }
        public event EventHandler<GestureEventArgs> Tap;

        internal virtual IEnumerable<UIElement> LogicalChildren() { yield break; }
        internal virtual void AddChild(UIElement child) { throw new InvalidOperationException(GetType().Name + " holds no children"); }

        internal UIElement Adopt(UIElement child)
        {
            if (child != null) child.Parent = this;
            return child;
        }

        /// <summary>A finger on the element: its Tap handlers run, then each parent's, up to the page.</summary>
        internal void RaiseTap()
        {
            var e = new GestureEventArgs();
            for (UIElement element = this; element != null; element = element.Parent)
                if (element.Tap != null) element.Tap(element, e);
        }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal Dictionary<string, object> Names;
        internal List<KeyValuePair<Reflection.PropertyInfo, string>> Bindings = new List<KeyValuePair<Reflection.PropertyInfo, string>>();

        public string Name { get; set; }
        public object Tag { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>Setting it re-reads every {Binding} below this element from the new value.</summary>
        public object DataContext
        {
            get { return dataContext; }
            set { dataContext = value; Rebind(this, value); }
        }

        static void Rebind(UIElement element, object source)
        {
            var fe = element as FrameworkElement;
            if (fe != null)
                foreach (var binding in fe.Bindings)
                {
                    var property = source == null ? null : source.GetType().GetProperty(binding.Value);
                    // Bindings are read only when a DataContext is set and never follow
                    // INotifyPropertyChanged, and a descendant with its own DataContext still
                    // takes values from the ancestor's, unlike Silverlight.
                    binding.Key.SetValue(fe, property == null ? null : property.GetValue(source));
                }
            foreach (var child in element.LogicalChildren()) Rebind(child, source);
        }

        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.Parent)
            {
                var names = ((FrameworkElement)element).Names;
                object found;
                if (names != null) return names.TryGetValue(name, out found) ? found : null;
            }
            return null;
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class Application
    {
        public static Application Current { get; private set; }

        /// <summary>The phone theme's resources, as the device supplies them.</summary>
        public Dictionary<object, object> Resources { get; private set; }

        public Application()
        {
            Current = this;
            // The accent brush is a fixed colour and only two theme resources exist, whereas the
            // phone supplies its full theme set and takes the accent from the user's settings.
            Resources = new Dictionary<object, object>
            {
                { "PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2)) },
                { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) }
            };
        }

        /// <summary>Builds the element tree of the XAML resource "/Assembly;component/File.xaml" into the component.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load((FrameworkElement)component, resourceLocator);
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            // The text only goes to the console and the call returns at once, whereas the phone's
            // MessageBox.Show blocks on a dialog until it is dismissed and returns a
            // MessageBoxResult.
            Console.WriteLine("[MessageBox] " + messageBoxText);
        }
    }
}

namespace System.Windows.Threading
{
    /// <summary>The UI thread: queued work runs in order on its own thread.</summary>
    public class Dispatcher
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        internal Dispatcher()
        {
            thread = new Thread(() =>
            {
                foreach (var work in queue.GetConsumingEnumerable())
                {
                    // A failing work item is printed to the error stream and the queue carries on,
                    // whereas on the phone the exception reaches Application.UnhandledException.
                    try { work(); }
                    catch (Exception e) { Console.Error.WriteLine(e); }
                }
            }) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool CheckAccess() { return Thread.CurrentThread == thread; }

        public void BeginInvoke(Action a) { queue.Add(a); }

        public void BeginInvoke(Delegate d, params object[] args) { queue.Add(() => d.DynamicInvoke(args)); }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : EventArgs { }
}

namespace System.Windows.Ink
{
    // Imported by several files; none of its types is used.
    internal static class NamespaceMarker { }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string str) { return System.Web.HttpUtility.UrlEncode(str); }
    }
}
