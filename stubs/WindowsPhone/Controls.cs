// Stand-in for Silverlight's controls: plain property bags with their children; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;
        internal UIElementCollection(UIElement owner) { this.owner = owner; }
        /// <summary>
        /// Adding an element sets its Parent without checking for an existing one, and removing it
        /// never clears Parent, unlike Silverlight, which throws when an element that already has a
        /// parent is added.
        /// </summary>
        protected override void InsertItem(int index, UIElement item) { base.InsertItem(index, owner.Adopt(item)); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren() { return Children; }
        internal override void AddChild(UIElement child) { Children.Add(child); }
    }

    public class Grid : Panel { }

    public class StackPanel : Panel { }

    public class Border : FrameworkElement
    {
        UIElement child;
        public UIElement Child { get { return child; } set { child = Adopt(value); } }
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        internal override IEnumerable<UIElement> LogicalChildren() { if (child != null) yield return child; }
        internal override void AddChild(UIElement child) { Child = child; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class UserControl : FrameworkElement
    {
        UIElement content;
        public UIElement Content { get { return content; } set { content = Adopt(value); } }
        internal override IEnumerable<UIElement> LogicalChildren() { if (content != null) yield return content; }
        internal override void AddChild(UIElement child) { Content = child; }
    }

    public class ScrollViewer : UserControl { }
}

namespace System.Windows.Controls.Primitives
{
    public class Popup : FrameworkElement
    {
        /// <summary>The popups open on the screen, which the device console shows.</summary>
        internal static readonly List<Popup> Open = new List<Popup>();
        UIElement child;
        bool isOpen;

        public UIElement Child { get { return child; } set { child = Adopt(value); } }
        public event EventHandler Opened;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value) return;
                isOpen = value;
                lock (Open) { if (value) Open.Add(this); else Open.Remove(this); }
                if (value && Opened != null) Opened(this, EventArgs.Empty);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren() { if (child != null) yield return child; }
        internal override void AddChild(UIElement child) { Child = child; }
    }
}
