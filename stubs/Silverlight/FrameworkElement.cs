// Stand-in for Silverlight's FrameworkElement (System.Windows) and its layout manager: sizes,
// margins and alignment, DataContext inheritance, names, resources, styles, Loaded and SizeChanged.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace System.Windows
{
    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize)
        {
            PreviousSize = previousSize;
            NewSize = newSize;
        }

        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(OnStyleChanged));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnLayoutChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnLayoutChanged));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnLayoutChanged));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnLayoutChanged));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnLayoutChanged));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnLayoutChanged));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(OnLayoutChanged));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch, OnLayoutChanged));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch, OnLayoutChanged));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(System.Windows.Input.Cursor), typeof(FrameworkElement), null);

        ResourceDictionary resources;
        Style themeStyle;

        static FrameworkElement()
        {
            DataContextProperty.Inherits = true;
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;
        public event EventHandler<System.Windows.Controls.ValidationErrorEventArgs> BindingValidationError;

        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public System.Windows.Input.Cursor Cursor { get { return (System.Windows.Input.Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }

        /// <summary>
        /// The visual parent is returned here, unlike Silverlight, whose Parent is the logical
        /// parent and can differ from VisualTreeHelper.GetParent, for example for content shown
        /// through a control template.
        /// </summary>
        public DependencyObject Parent
        {
            get { return VisualParent; }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        internal bool IsLoaded { get; set; }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>The names that XAML gave inside this element, when it is the root of a load or template.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        /// <summary>A template's root: names not found in it are looked up in the XAML that holds the template.</summary>
        internal bool IsTemplateRoot { get; set; }

        internal override IEnumerable<DependencyProperty> InheritingProperties
        {
            get { yield return DataContextProperty; }
        }

        /// <summary>
        /// When no name scope on the walk up holds the name, this stub falls back to searching this
        /// element and its descendants for a matching Name, unlike Silverlight, where FindName
        /// looks only in the name scope and gives null when the name is not registered there.
        /// </summary>
        public object FindName(string name)
        {
            foreach (var element in SelfAndAncestors().OfType<FrameworkElement>())
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found)) return found;
                if (element.NameScope != null && element.TemplatedParent == null && !element.IsTemplateRoot) break;
            }
            return SelfAndDescendants().OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(binding);
            SetBindingExpression(dp, expression);
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return GetBindingExpressionBase(dp) as BindingExpression;
        }

        protected virtual Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size();
            foreach (var child in VisualChildren)
            {
                child.Measure(availableSize);
                desired = new Size(Math.Max(desired.Width, child.DesiredSize.Width), Math.Max(desired.Height, child.DesiredSize.Height));
            }
            return desired;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in VisualChildren)
                child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            OnMeasuring();
            var margin = Margin;
            double width = Clamp(Math.Max(0, availableSize.Width - margin.Left - margin.Right), Width, MinWidth, MaxWidth);
            double height = Clamp(Math.Max(0, availableSize.Height - margin.Top - margin.Bottom), Height, MinHeight, MaxHeight);
            Size size = MeasureOverride(new Size(width, height));
            width = Clamp(size.Width, Width, MinWidth, MaxWidth);
            height = Clamp(size.Height, Height, MinHeight, MaxHeight);
            return new Size(width + margin.Left + margin.Right, height + margin.Top + margin.Bottom);
        }

        /// <summary>
        /// Sizes and offsets are not rounded to whole pixels in this stub, unlike Silverlight,
        /// where UseLayoutRounding is on by default and rounds them.
        /// </summary>
        internal override Size ArrangeCore(Rect finalRect, out Point offset)
        {
            var margin = Margin;
            double availableWidth = Math.Max(0, finalRect.Width - margin.Left - margin.Right);
            double availableHeight = Math.Max(0, finalRect.Height - margin.Top - margin.Bottom);
            double width = HorizontalAlignment == HorizontalAlignment.Stretch ? availableWidth : Math.Min(availableWidth, DesiredSize.Width - margin.Left - margin.Right);
            double height = VerticalAlignment == VerticalAlignment.Stretch ? availableHeight : Math.Min(availableHeight, DesiredSize.Height - margin.Top - margin.Bottom);
            width = Clamp(width, Width, MinWidth, MaxWidth);
            height = Clamp(height, Height, MinHeight, MaxHeight);
            Size size = ArrangeOverride(new Size(width, height));
            double x = finalRect.X + margin.Left + Align((int)HorizontalAlignment, availableWidth - size.Width);
            double y = finalRect.Y + margin.Top + Align((int)VerticalAlignment, availableHeight - size.Height);
            offset = new Point(x, y);
            return size;
        }

        static double Align(int alignment, double space)
        {
            // Left/Top = 0, Center = 1, Right/Bottom = 2, Stretch = 3 (centred when it cannot stretch).
            if (space <= 0 || alignment == 0) return 0;
            return alignment == 2 ? space : space / 2;
        }

        static double Clamp(double value, double exact, double min, double max)
        {
            if (!double.IsNaN(exact)) value = exact;
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>Work done before measuring, such as applying a control's template.</summary>
        internal virtual void OnMeasuring()
        {
            if (themeStyle == null && Style == null) ApplyThemeStyle();
        }

        internal void RaiseLoaded()
        {
            IsLoaded = true;
            if (Loaded != null) Loaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseUnloaded()
        {
            IsLoaded = false;
            if (Unloaded != null) Unloaded(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseSizeChanged(Size previous)
        {
            if (SizeChanged != null) SizeChanged(this, new SizeChangedEventArgs(previous, RenderSize) { OriginalSource = this });
        }

        /// <summary>Bubbles a validation error up the tree, as Silverlight does.</summary>
        internal void RaiseBindingValidationError(System.Windows.Controls.ValidationErrorEventArgs e)
        {
            foreach (var element in SelfAndAncestors().OfType<FrameworkElement>().ToList())
                if (element.BindingValidationError != null && !e.Handled) element.BindingValidationError(element, e);
        }

        internal void RaiseLayoutUpdated()
        {
            if (LayoutUpdated != null) LayoutUpdated(this, EventArgs.Empty);
        }

        /// <summary>Applies the default style that the control's assembly theme gives for its DefaultStyleKey.</summary>
        internal void ApplyThemeStyle()
        {
            var key = DefaultStyleKeyInternal as Type;
            if (key == null || themeStyle != null) return;
            themeStyle = Themes.Find(key);
            if (themeStyle != null) ApplyStyleValues();
        }

        internal virtual object DefaultStyleKeyInternal
        {
            get { return null; }
        }

        static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FrameworkElement)d).ApplyStyleValues();
        }

        void ApplyStyleValues()
        {
            var values = new Dictionary<DependencyProperty, object>();
            if (themeStyle != null) themeStyle.CollectValues(values);
            if (Style != null) Style.CollectValues(values);
            foreach (var dp in styledProperties.Where(p => !values.ContainsKey(p)).ToList())
                SetStyleValue(dp, DependencyProperty.UnsetValue);
            styledProperties = values.Keys.ToList();
            foreach (var pair in values)
                SetStyleValue(pair.Key, pair.Value);
        }

        List<DependencyProperty> styledProperties = new List<DependencyProperty>();

        static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateMeasure();
        }
    }

    /// <summary>Runs the layout pass over the roots that the host or a test lays out.</summary>
    internal static class LayoutManager
    {
        static readonly List<KeyValuePair<UIElement, Size>> sizeChanges = new List<KeyValuePair<UIElement, Size>>();
        static bool pending;
        static bool running;

        /// <summary>The size the host's plug-in area gives a root that has no size of its own.</summary>
        internal static Size HostSize = new Size(1000, 700);

        internal static readonly List<UIElement> Roots = new List<UIElement>();

        static LayoutManager()
        {
            Deployment.Current.Dispatcher.Idle += () =>
            {
                if (pending) RunAll();
            };
        }

        internal static void Invalidate()
        {
            pending = true;
        }

        internal static void SizeChanged(UIElement element, Size previous)
        {
            sizeChanges.Add(new KeyValuePair<UIElement, Size>(element, previous));
        }

        internal static void RunAll()
        {
            foreach (var root in Roots.ToList()) UpdateLayout(root);
            pending = false;
        }

        internal static void UpdateLayout(UIElement root)
        {
            if (running) return;
            running = true;
            try
            {
                // After ten passes that keep invalidating layout, this stub just stops without
                // error, unlike Silverlight, which reports a layout cycle as an error.
                for (int pass = 0; pass < 10; pass++)
                {
                    pending = false;
                    var fe = root as FrameworkElement;
                    var size = new Size(
                        fe != null && !double.IsNaN(fe.Width) ? fe.Width : HostSize.Width,
                        fe != null && !double.IsNaN(fe.Height) ? fe.Height : HostSize.Height);
                    root.Measure(size);
                    root.Arrange(new Rect(size));

                    var changes = sizeChanges.ToList();
                    sizeChanges.Clear();
                    foreach (var change in changes)
                    {
                        var element = change.Key as FrameworkElement;
                        if (element != null) element.RaiseSizeChanged(change.Value);
                    }
                    foreach (var element in root.SelfAndDescendants().OfType<FrameworkElement>().Where(e => !e.IsLoaded).ToList())
                        element.RaiseLoaded();
                    foreach (var element in root.SelfAndDescendants().OfType<FrameworkElement>().ToList())
                        element.RaiseLayoutUpdated();
                    if (!pending) break;
                }
            }
            finally
            {
                running = false;
            }
        }
    }
}
