// Stand-in for the browser plug-in that hosts a Silverlight app: starts the app's Application
// class with the plug-in's initParams, runs the UI thread, shows the screen as indented text and
// takes commands (click, type, select, check, drag, key, wheel, file, quit). Tests use the same API.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SilverlightHost
{
    /// <summary>A command the host can't carry out: no such element, or the wrong kind.</summary>
    public class CommandException : InvalidOperationException
    {
        public CommandException(string message) : base(message) { }
    }

    public class Host
    {
        readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        int logShown;

        public Host(Application application)
        {
            Application = application;
            dispatcher.AttachToCurrentThread();
            LayoutManager.Roots.Clear();
            System.Windows.Browser.HtmlPage.Log.Clear();
        }

        public Application Application { get; private set; }

        /// <summary>The plug-in's initParams string: key=value,key=value.</summary>
        public static IDictionary<string, string> ParseInitParams(string text)
        {
            return (text ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1].Trim() : string.Empty);
        }

        public void Start(string initParams)
        {
            dispatcher.BeginInvoke(() => Application.Start(ParseInitParams(initParams)));
            Pump();
        }

        /// <summary>Runs queued work until the dispatcher has been quiet for the given time.</summary>
        public void Pump(int quietMilliseconds = 200)
        {
            var quietSince = DateTime.UtcNow;
            while ((DateTime.UtcNow - quietSince).TotalMilliseconds < quietMilliseconds)
            {
                if (dispatcher.ProcessQueue()) quietSince = DateTime.UtcNow;
                else dispatcher.WaitForWork(20);
            }
        }

        /// <summary>Pumps until the condition holds or the time runs out; true if it held.</summary>
        public bool PumpUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                if (!dispatcher.ProcessQueue()) dispatcher.WaitForWork(20);
            }
            return true;
        }

        #region Commands

        /// <summary>Carries out one command line, pumps, and gives what it has to say (empty when it worked).</summary>
        public string Run(string line)
        {
            // First the work that came in while the host waited for the command.
            Pump(20);
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1] : string.Empty;
            string result;
            try
            {
                result = Execute(parts[0], rest);
            }
            catch (Exception e) when (!(e is CommandException))
            {
                if (!Application.ReportUnhandled(e)) throw;
                result = string.Empty;
            }
            Pump();
            return result;
        }

        string Execute(string verb, string rest)
        {
            var split = SplitTarget(rest);
            string target = split[0], argument = split[1];
            switch (verb)
            {
                case "quit":
                    Application.Stop();
                    return string.Empty;
                case "click":
                case "check":
                    return Click(Find(target));
                case "type":
                    var box = Find(target) as TextBox ?? throw new CommandException(target + " is no text box");
                    // Text is set in one step after focusing, so the characters raise no KeyDown
                    // or KeyUp events, unlike typing into the plug-in, where each key press is
                    // delivered as input.
                    box.Focus();
                    box.Text = Unquote(argument);
                    return string.Empty;
                case "select":
                    var list = Find(target) as ItemsControl ?? throw new CommandException(target + " is no list");
                    var container = list.Containers.OfType<UIElement>().FirstOrDefault(c => Shown(c).Contains(Unquote(argument))) ?? throw new CommandException("No item " + argument);
                    return Click(container);
                case "key":
                    var element = Find(target);
                    var control = element as Control;
                    if (control != null) control.Focus();
                    var key = (Key)Enum.Parse(typeof(Key), argument, true);
                    var focused = (UIElement)FocusManager.GetFocusedElement() ?? element;
                    // Only the routed KeyDown and KeyUp events are raised, so a focused TextBox
                    // gets no character from them; the text changes only through the type command.
                    focused.RaiseRoutedEvent(UIElement.KeyDownEvent, new KeyEventArgs(key));
                    focused.RaiseRoutedEvent(UIElement.KeyUpEvent, new KeyEventArgs(key));
                    return string.Empty;
                case "drag":
                    // drag T item onto: the item takes the place of the other one; drag T dx dy: the mouse moves by (dx, dy) over T.
                    var dragElement = Find(target);
                    var places = SplitTarget(argument);
                    var dragTarget = dragElement as ListBoxDragDropTarget;
                    // A drag over a plain element goes to DragBy; only a ListBoxDragDropTarget
                    // gets the item-onto-item form, where the two arguments are the shown text of
                    // items rather than numbers.
                    if (dragTarget == null) return DragBy(dragElement, double.Parse(places[0], CultureInfo.InvariantCulture), double.Parse(places[1], CultureInfo.InvariantCulture));
                    var dragged = (ItemsControl)dragTarget.Content;
                    var from = dragged.Containers.FindIndex(c => Shown((UIElement)c) == places[0]);
                    var onto = dragged.Containers.FindIndex(c => Shown((UIElement)c) == places[1]);
                    if (from < 0 || onto < 0) throw new CommandException("No item " + (from < 0 ? places[0] : places[1]));
                    dragTarget.Drag(dragged.Items[from], onto);
                    return string.Empty;
                case "file":
                    OpenFileDialog.NextFile = rest.Trim().Trim('\'');
                    return string.Empty;
                case "wheel":
                    var wheeled = Find(target);
                    wheeled.RaiseRoutedEvent(UIElement.MouseWheelEvent, new MouseWheelEventArgs(Center(wheeled), int.Parse(argument)));
                    return string.Empty;
                default:
                    return "Unknown command " + verb;
            }
        }

        static string Unquote(string text)
        {
            return text.Length > 1 && text.StartsWith("'") && text.EndsWith("'") ? text.Substring(1, text.Length - 2) : text;
        }

        /// <summary>"name rest" or "'shown text' rest".</summary>
        static string[] SplitTarget(string text)
        {
            if (text.StartsWith("'"))
            {
                int close = text.IndexOf('\'', 1);
                return new[] { text.Substring(1, close - 1), text.Substring(close + 1).Trim() };
            }
            var parts = text.Split(new[] { ' ' }, 2);
            return new[] { parts[0], parts.Length > 1 ? parts[1] : string.Empty };
        }

        public string Click(UIElement element)
        {
            if (!element.SelfAndAncestors().OfType<Control>().All(c => c.IsEffectivelyEnabled))
                return "disabled";
            var point = Center(element);
            // Only the button events are raised, at the element's middle. No MouseEnter or
            // MouseMove comes first, and no hit test is made, so an element that another one
            // covers still gets the click, unlike in the plug-in, where the topmost element under
            // the pointer receives it.
            element.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(point) { ClickCount = 1 });
            var up = UIElement.MouseCaptured ?? element;
            up.RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(point) { ClickCount = 1 });
            return string.Empty;
        }

        /// <summary>Presses the left button at the element's middle, moves by (dx, dy) and releases.</summary>
        static string DragBy(UIElement element, double dx, double dy)
        {
            var from = Center(element);
            var to = new Point(from.X + dx, from.Y + dy);
            // The whole distance is covered by a single MouseMove between press and release, where
            // a real drag in the plug-in delivers a series of moves along the way.
            element.RaiseRoutedEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(from));
            (UIElement.MouseCaptured ?? element).RaiseRoutedEvent(UIElement.MouseMoveEvent, new MouseEventArgs(to));
            (UIElement.MouseCaptured ?? element).RaiseRoutedEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(to));
            return string.Empty;
        }

        static Point Center(UIElement element)
        {
            return element.TransformToVisual(null).Transform(new Point(element.RenderSize.Width / 2, element.RenderSize.Height / 2));
        }

        /// <summary>
        /// The visible element with that x:Name, else the one whose shown text it is. "Outer/inner"
        /// looks inside Outer; "name[2]" takes the second of several.
        /// </summary>
        public UIElement Find(string target)
        {
            UIElement scope = Top();
            foreach (var part in target.Split('/'))
            {
                int index = 1;
                var name = part;
                if (part.EndsWith("]") && part.Contains("["))
                {
                    name = part.Substring(0, part.LastIndexOf('['));
                    index = int.Parse(part.Substring(name.Length + 1).TrimEnd(']'));
                }
                var visible = Visible(scope).ToList();
                var named = visible.OfType<FrameworkElement>().Where(e => e.Name == name).ToList<UIElement>();
                var matches = named.Count > 0 ? named : visible.Where(e => OwnText(e) == name).ToList();
                scope = matches.Skip(index - 1).FirstOrDefault() ?? throw new CommandException("Nothing on the screen is named or shows '" + target + "'");
            }
            return scope;
        }

        UIElement Top()
        {
            return ScreenRoots().Last();
        }

        IEnumerable<UIElement> ScreenRoots()
        {
            return LayoutManager.Roots;
        }

        static IEnumerable<UIElement> Visible(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed) yield break;
            yield return element;
            foreach (var child in element.VisualChildren)
                foreach (var e in Visible(child)) yield return e;
        }

        static string OwnText(UIElement element)
        {
            var text = element as TextBlock;
            if (text != null) return text.Text;
            var box = element as TextBox;
            return box != null ? box.Text : null;
        }

        static string Shown(UIElement element)
        {
            return string.Join(" ", Visible(element).Select(OwnText).Where(t => !string.IsNullOrEmpty(t)));
        }

        #endregion

        #region Screen

        /// <summary>The visible element tree as indented text, with the host's own messages at the end.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var root in ScreenRoots()) Print(root, 0, text);
            // Message boxes and the browser log: what came since the screen was last shown.
            var log = System.Windows.Browser.HtmlPage.Log;
            foreach (var line in log.Skip(logShown)) text.AppendLine(line);
            logShown = log.Count;
            return text.ToString();
        }

        static void Print(UIElement element, int depth, StringBuilder text)
        {
            if (element.Visibility == Visibility.Collapsed) return;
            var line = Describe(element);
            if (line != null)
            {
                text.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }
            foreach (var child in element.VisualChildren) Print(child, depth, text);
        }

        static string Describe(UIElement element)
        {
            var fe = element as FrameworkElement;
            var name = fe != null && !string.IsNullOrEmpty(fe.Name) ? " #" + fe.Name : string.Empty;
            var text = element as TextBlock;
            if (text != null) return string.IsNullOrEmpty(text.Text) ? null : "\"" + text.Text + "\"" + name;
            bool plain = element is Panel || element is Border || element is ContentPresenter || element is ItemsPresenter || element is UserControl;
            if (plain && name.Length == 0) return null;
            var line = new StringBuilder(element.GetType().Name + name);
            var box = element as TextBox;
            if (box != null) line.Append(" [" + box.Text + "]");
            var image = element as Image;
            if (image != null) line.Append(" " + (image.Source as BitmapImage));
            var toggle = element as ToggleButton;
            if (toggle != null && toggle.IsChecked == true) line.Append(" (checked)");
            var item = element as ListBoxItem;
            if (item != null && item.IsSelected) line.Append(" (selected)");
            // Where a canvas placed it and how far its render transform scales it, when it shows.
            bool onCanvas = element.VisualParent is Canvas;
            var left = onCanvas ? Canvas.GetLeft(element) : 0;
            var top = onCanvas ? Canvas.GetTop(element) : 0;
            var zoom = element.RenderTransform != null ? element.RenderTransform.Value.M11 : 1;
            if (left != 0 || top != 0 || zoom != 1) line.AppendFormat(CultureInfo.InvariantCulture, " at ({0:0.##}, {1:0.##})", left, top);
            if (zoom != 1) line.AppendFormat(CultureInfo.InvariantCulture, " zoom {0:0.###}", zoom);
            var control = element as Control;
            if (control != null && !control.IsEffectivelyEnabled) line.Append(" (disabled)");
            foreach (var error in Validation.GetErrors(element)) line.Append(" !" + error.ErrorContent);
            return line.ToString();
        }

        #endregion
    }
}
