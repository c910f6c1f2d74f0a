// Stand-in for Silverlight's input (System.Windows.Input): mouse and key event arguments, keys,
// cursors and focus. The host, or a test, raises input at an element.
using System.Linq;

namespace System.Windows.Input
{
    /// <summary>
    /// This stub has far fewer members than Silverlight's Key, which also has letters, digits,
    /// function keys and CapsLock, so the numeric values from Escape on do not match Silverlight's.
    /// </summary>
    public enum Key { None, Back, Tab, Enter, Shift, Ctrl, Alt, Escape, Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Delete, Add, Subtract, Multiply, Divide, Unknown }

    /// <summary>
    /// This stub has no Windows or Apple member, unlike Silverlight's ModifierKeys.
    /// </summary>
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4 }

    public class MouseEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        readonly Point rootPosition;

        /// <summary>A mouse event at a point in the coordinates of the element tree's root.</summary>
        public MouseEventArgs(Point rootPosition)
        {
            this.rootPosition = rootPosition;
        }

        public bool Handled { get; set; }

        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return rootPosition;
            return relativeTo.AbsoluteTransform.Inverse.Transform(rootPosition);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point rootPosition) : base(rootPosition) { }
        public int ClickCount { get; set; }
    }

    public class MouseWheelEventArgs : MouseEventArgs
    {
        public MouseWheelEventArgs(Point rootPosition, int delta) : base(rootPosition) { Delta = delta; }
        public int Delta { get; private set; }
    }

    public class KeyEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        public int PlatformKeyCode { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public sealed class Cursor
    {
        readonly string name;
        internal Cursor(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get { return new Cursor("Arrow"); } }
        public static Cursor Hand { get { return new Cursor("Hand"); } }
        public static Cursor Wait { get { return new Cursor("Wait"); } }
    }
}

namespace System.Windows.Controls
{
    using System.Windows.Input;

    public static class FocusManager
    {
        static Control focused;

        public static object GetFocusedElement()
        {
            return focused;
        }

        internal static bool Focus(Control control)
        {
            if (!control.IsEnabled || !control.IsTabStop || control.Visibility != Visibility.Visible) return false;
            if (focused == control) return true;
            var previous = focused;
            focused = control;
            if (previous != null) previous.RaiseRoutedEvent(UIElement.LostFocusEvent, new RoutedEventArgs());
            control.RaiseRoutedEvent(UIElement.GotFocusEvent, new RoutedEventArgs());
            return true;
        }

        /// <summary>Where key input goes: the focused control, else nothing.</summary>
        internal static Control Focused
        {
            get { return focused; }
        }

        internal static void Clear()
        {
            var previous = focused;
            focused = null;
            if (previous != null) previous.RaiseRoutedEvent(UIElement.LostFocusEvent, new RoutedEventArgs());
        }
    }
}

namespace System.Windows
{
    /// <summary>Finds a type by its short name among the loaded assemblies (for XAML and property paths).</summary>
    internal static class KnownTypes
    {
        static readonly Collections.Generic.Dictionary<string, Type> cache = new Collections.Generic.Dictionary<string, Type>();

        internal static Type Find(string name)
        {
            Type type;
            if (cache.TryGetValue(name, out type)) return type;
            var stand = typeof(KnownTypes).Assembly.GetTypes().Where(t => t.IsPublic && t.Name == name);
            var others = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes(); } catch (Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).Where(t => t.IsPublic && t.Name == name);
            type = stand.Concat(others).FirstOrDefault();
            cache[name] = type;
            return type;
        }
    }
}
