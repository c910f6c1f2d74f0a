// Stand-in for Silverlight's Control, ContentControl and ContentPresenter (System.Windows.Controls):
// templates from Template or the theme's default style, GetTemplateChild, focus and the input
// methods that controls override.
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplateVisualStateAttribute : Attribute
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }
        public Type StyleTargetType { get; set; }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Controls
{
    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), new PropertyMetadata(OnTemplateChanged));
        /// <summary>
        /// IsEnabled reads only the value set on this control, so a disabled ancestor neither
        /// changes it nor raises IsEnabledChanged here, whereas Silverlight makes the descendants'
        /// IsEnabled false as well.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control), new PropertyMetadata(true, OnIsEnabledChanged));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), new PropertyMetadata(int.MaxValue));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        /// <summary>
        /// FontFamily has no default here and reads null, whereas Silverlight's Control defaults to
        /// Portable User Interface.
        /// </summary>
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), null);
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), null);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), new PropertyMetadata(VerticalAlignment.Stretch));

        ControlTemplate appliedTemplate;
        bool templateApplied;

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public int TabIndex { get { return (int)GetValue(TabIndexProperty); } set { SetValue(TabIndexProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        public VerticalAlignment VerticalContentAlignment { get { return (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); } set { SetValue(VerticalContentAlignmentProperty, value); } }

        protected object DefaultStyleKey { get; set; }

        internal override object DefaultStyleKeyInternal
        {
            get { return DefaultStyleKey; }
        }

        /// <summary>The root of the applied template.</summary>
        internal FrameworkElement TemplateRoot { get; private set; }

        /// <summary>False when this control or a control above it is disabled, or its command cannot execute.</summary>
        internal bool IsEffectivelyEnabled
        {
            get { return SelfAndAncestors().OfType<Control>().All(c => c.IsEnabled && c.IsEnabledOwn); }
        }

        internal virtual bool IsEnabledOwn
        {
            get { return true; }
        }

        public bool ApplyTemplate()
        {
            ApplyThemeStyle();
            var template = Template;
            if (templateApplied && template == appliedTemplate) return false;
            if (TemplateRoot != null) RemoveVisualChild(TemplateRoot);
            appliedTemplate = template;
            templateApplied = true;
            TemplateRoot = template != null ? template.Instantiate(this) : CreateDefaultTemplateRoot();
            if (TemplateRoot == null) return false;
            AddVisualChild(TemplateRoot);
            OnTemplateInstantiated();
            OnApplyTemplate();
            return true;
        }

        /// <summary>The content a control shows when neither it nor its theme gives a template.</summary>
        internal virtual FrameworkElement CreateDefaultTemplateRoot()
        {
            return null;
        }

        internal virtual void OnTemplateInstantiated()
        {
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (TemplateRoot == null || TemplateRoot.NameScope == null) return null;
            object child;
            return TemplateRoot.NameScope.TryGetValue(childName, out child) ? child as DependencyObject : null;
        }

        internal DependencyObject FindTemplateChild(string childName)
        {
            return GetTemplateChild(childName);
        }

        public bool Focus()
        {
            return FocusManager.Focus(this);
        }

        internal override void OnMeasuring()
        {
            base.OnMeasuring();
            ApplyTemplate();
        }

        static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control.templateApplied) control.ApplyTemplate();
        }

        static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (Control)d;
            if (control.IsEnabledChanged != null) control.IsEnabledChanged(control, e);
        }

        internal override void OnRoutedEventClass(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (routedEvent == MouseLeftButtonDownEvent) OnMouseLeftButtonDown((MouseButtonEventArgs)e);
            else if (routedEvent == MouseLeftButtonUpEvent) OnMouseLeftButtonUp((MouseButtonEventArgs)e);
            else if (routedEvent == MouseRightButtonUpEvent) OnMouseRightButtonUp((MouseButtonEventArgs)e);
            else if (routedEvent == MouseMoveEvent) OnMouseMove((MouseEventArgs)e);
            else if (routedEvent == MouseWheelEvent) OnMouseWheel((MouseWheelEventArgs)e);
            else if (routedEvent == KeyDownEvent) OnKeyDown((KeyEventArgs)e);
            else if (routedEvent == KeyUpEvent) OnKeyUp((KeyEventArgs)e);
            else if (routedEvent == GotFocusEvent && e.OriginalSource == this) OnGotFocus(e);
            else if (routedEvent == LostFocusEvent && e.OriginalSource == this) OnLostFocus(e);
        }

        internal override void OnMouseEnterClass(MouseEventArgs e) { OnMouseEnter(e); }
        internal override void OnMouseLeaveClass(MouseEventArgs e) { OnMouseLeave(e); }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnMouseWheel(MouseWheelEventArgs e) { }
        protected virtual void OnMouseEnter(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl), new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl), null);

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
        }

        internal override FrameworkElement CreateDefaultTemplateRoot()
        {
            return new ContentPresenter { TemplatedParent = this };
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue);
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl), new PropertyMetadata(OnContentChanged));

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UserControl)d;
            if (e.OldValue != null) control.RemoveVisualChild((UIElement)e.OldValue);
            if (e.NewValue != null) control.AddVisualChild((UIElement)e.NewValue);
        }
    }

    /// <summary>Shows content: an element as itself, data through ContentTemplate, anything else as text.</summary>
    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter), new PropertyMetadata(OnContentChanged));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter), new PropertyMetadata(OnContentChanged));

        UIElement child;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        internal override void OnTemplatedParentSet()
        {
            // Inside a content control's template the presenter shows that control's content unless told otherwise.
            if (TemplatedParent is ContentControl)
            {
                SetBinding(ContentProperty, new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                SetBinding(ContentTemplateProperty, new Binding("ContentTemplate") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            }
        }

        static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContentPresenter)d).Rebuild();
        }

        void Rebuild()
        {
            if (child != null) RemoveVisualChild(child);
            child = null;
            object content = Content;
            if (content is UIElement)
            {
                child = (UIElement)content;
                ClearValue(DataContextProperty);
            }
            else
            {
                if (content == null) ClearValue(DataContextProperty);
                else DataContext = content;
                if (ContentTemplate != null) child = ContentTemplate.LoadContent() as UIElement;
                else if (content != null) child = new TextBlock { Text = content.ToString() };
            }
            if (child != null) AddVisualChild(child);
        }
    }
}
