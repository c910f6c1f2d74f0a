// Stand-in for Silverlight's UIElement (System.Windows): the visual tree, a simple layout pass,
// render transforms, TransformToVisual, mouse capture and the routed input events.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class RoutedEvent
    {
        internal RoutedEvent(string name) { Name = name; }
        internal string Name { get; private set; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible, OnLayoutPropertyChanged));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown");
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp");
        /// <summary>
        /// Only the Up half of the right button is routed here; Silverlight 4 also has
        /// MouseRightButtonDown.
        /// </summary>
        public static readonly RoutedEvent MouseRightButtonUpEvent = new RoutedEvent("MouseRightButtonUp");
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove");
        public static readonly RoutedEvent MouseWheelEvent = new RoutedEvent("MouseWheel");
        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown");
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp");
        public static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus");
        public static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus");

        static UIElement captured;

        readonly List<UIElement> visualChildren = new List<UIElement>();
        readonly Dictionary<RoutedEvent, List<KeyValuePair<Delegate, bool>>> handlers = new Dictionary<RoutedEvent, List<KeyValuePair<Delegate, bool>>>();

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(MouseLeftButtonDownEvent, value, false); } remove { RemoveHandler(MouseLeftButtonDownEvent, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(MouseLeftButtonUpEvent, value, false); } remove { RemoveHandler(MouseLeftButtonUpEvent, value); } }
        public event MouseButtonEventHandler MouseRightButtonUp { add { AddHandler(MouseRightButtonUpEvent, value, false); } remove { RemoveHandler(MouseRightButtonUpEvent, value); } }
        public event MouseEventHandler MouseMove { add { AddHandler(MouseMoveEvent, value, false); } remove { RemoveHandler(MouseMoveEvent, value); } }
        public event MouseWheelEventHandler MouseWheel { add { AddHandler(MouseWheelEvent, value, false); } remove { RemoveHandler(MouseWheelEvent, value); } }
        public event KeyEventHandler KeyDown { add { AddHandler(KeyDownEvent, value, false); } remove { RemoveHandler(KeyDownEvent, value); } }
        public event KeyEventHandler KeyUp { add { AddHandler(KeyUpEvent, value, false); } remove { RemoveHandler(KeyUpEvent, value); } }
        public event RoutedEventHandler GotFocus { add { AddHandler(GotFocusEvent, value, false); } remove { RemoveHandler(GotFocusEvent, value); } }
        public event RoutedEventHandler LostFocus { add { AddHandler(LostFocusEvent, value, false); } remove { RemoveHandler(LostFocusEvent, value); } }
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Transform RenderTransform
        {
            get { return (Transform)GetValue(RenderTransformProperty); }
            set { SetValue(RenderTransformProperty, value); }
        }

        public Point RenderTransformOrigin
        {
            get { return (Point)GetValue(RenderTransformOriginProperty); }
            set { SetValue(RenderTransformOriginProperty, value); }
        }

        public Geometry Clip
        {
            get { return (Geometry)GetValue(ClipProperty); }
            set { SetValue(ClipProperty, value); }
        }

        public bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set { SetValue(IsHitTestVisibleProperty, value); }
        }

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; private set; }

        /// <summary>Where the last arrange put this element inside its parent.</summary>
        internal Point VisualOffset { get; private set; }
        internal UIElement VisualParent { get; private set; }
        internal IList<UIElement> VisualChildren { get { return visualChildren; } }

        internal override DependencyObject InheritanceParent
        {
            get { return VisualParent; }
        }

        #region Tree

        internal void AddVisualChild(UIElement child)
        {
            InsertVisualChild(visualChildren.Count, child);
        }

        internal void InsertVisualChild(int index, UIElement child)
        {
            if (child.VisualParent != null) child.VisualParent.RemoveVisualChild(child);
            visualChildren.Insert(index, child);
            child.SetVisualParent(this);
            InvalidateMeasure();
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (visualChildren.Remove(child))
            {
                child.SetVisualParent(null);
                InvalidateMeasure();
            }
        }

        void SetVisualParent(UIElement parent)
        {
            var oldInherited = InheritedValues();
            VisualParent = parent;
            OnVisualParentChanged();
            if (VisualParentChanged != null) VisualParentChanged();
            foreach (var pair in oldInherited)
                NotifyInheritedChange(pair.Key, pair.Value);
        }

        /// <summary>The current values of inheriting properties that this element takes from above.</summary>
        List<KeyValuePair<DependencyProperty, object>> InheritedValues()
        {
            return InheritingProperties.Where(dp => !HasLocalValue(dp)).Select(dp => new KeyValuePair<DependencyProperty, object>(dp, GetValue(dp))).ToList();
        }

        internal virtual IEnumerable<DependencyProperty> InheritingProperties
        {
            get { return Enumerable.Empty<DependencyProperty>(); }
        }

        /// <summary>Tells this element and the children that inherit from it that an inherited value may have changed.</summary>
        internal void NotifyInheritedChange(DependencyProperty dp, object oldValue)
        {
            if (HasLocalValue(dp)) return;
            object newValue = GetValue(dp);
            if (Equals(oldValue, newValue)) return;
            RaisePropertyChanged(dp, oldValue, newValue);
        }

        internal override void OnPropertyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyValueChanged(e);
            if (e.Property.Inherits)
                foreach (var child in visualChildren.ToList())
                    child.NotifyInheritedChange(e.Property, e.OldValue);
        }

        internal event Action VisualParentChanged;

        internal virtual void OnVisualParentChanged()
        {
        }

        internal IEnumerable<UIElement> SelfAndAncestors()
        {
            for (UIElement e = this; e != null; e = e.VisualParent) yield return e;
        }

        internal IEnumerable<UIElement> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in visualChildren.ToList())
                foreach (var d in child.SelfAndDescendants())
                    yield return d;
        }

        internal UIElement Root
        {
            get { return SelfAndAncestors().Last(); }
        }

        #endregion

        #region Layout

        // What the last measure and arrange were given, and whether they still hold. A valid element
        // given the same again hands its children what they had; its own override runs only when a
        // child's desired size changed (measure), or when it was measured again (arrange).
        Size? measuredWith;
        Rect? arrangedIn;
        bool measureValid, arrangeValid;

        public void Measure(Size availableSize)
        {
            if (measureValid && measuredWith == availableSize && (Visibility == Visibility.Collapsed || !MeasureChildrenAgain())) return;
            measuredWith = availableSize;
            arrangeValid = false;
            DesiredSize = Visibility == Visibility.Collapsed ? new Size() : MeasureCore(availableSize);
            measureValid = true;
        }

        /// <summary>Measures the children with what they were last given; true if a desired size changed.</summary>
        bool MeasureChildrenAgain()
        {
            bool changed = false;
            foreach (var child in visualChildren.Where(c => c.measuredWith.HasValue).ToList())
            {
                var previous = child.DesiredSize;
                child.Measure(child.measuredWith.Value);
                changed |= child.DesiredSize != previous;
            }
            return changed;
        }

        public void Arrange(Rect finalRect)
        {
            if (arrangeValid && arrangedIn.Equals(finalRect))
            {
                if (Visibility != Visibility.Collapsed)
                    foreach (var child in visualChildren.Where(c => c.arrangedIn.HasValue).ToList())
                        child.Arrange(child.arrangedIn.Value);
                return;
            }
            arrangedIn = finalRect;
            arrangeValid = true;
            if (Visibility == Visibility.Collapsed)
            {
                SetRenderSize(new Size());
                return;
            }
            Point offset;
            Size size = ArrangeCore(finalRect, out offset);
            VisualOffset = offset;
            SetRenderSize(size);
        }

        void SetRenderSize(Size size)
        {
            var previous = RenderSize;
            RenderSize = size;
            if (previous != size) LayoutManager.SizeChanged(this, previous);
        }

        internal virtual Size MeasureCore(Size availableSize)
        {
            return new Size();
        }

        internal virtual Size ArrangeCore(Rect finalRect, out Point offset)
        {
            offset = new Point(finalRect.X, finalRect.Y);
            return new Size(finalRect.Width, finalRect.Height);
        }

        public void InvalidateMeasure()
        {
            measureValid = false;
            LayoutManager.Invalidate();
        }

        public void InvalidateArrange()
        {
            arrangeValid = false;
            LayoutManager.Invalidate();
        }

        public void UpdateLayout()
        {
            LayoutManager.UpdateLayout(Root);
        }

        static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateMeasure();
        }

        #endregion

        #region Transforms

        /// <summary>The transform from this element's coordinates to its root's.</summary>
        internal Matrix AbsoluteTransform
        {
            get
            {
                Matrix m = Matrix.Identity;
                foreach (var e in SelfAndAncestors())
                    m = m * e.LocalTransform;
                return m;
            }
        }

        Matrix LocalTransform
        {
            get
            {
                Matrix m = Matrix.Identity;
                if (RenderTransform != null)
                {
                    var origin = new Point(RenderTransformOrigin.X * RenderSize.Width, RenderTransformOrigin.Y * RenderSize.Height);
                    m = Matrix.Translation(-origin.X, -origin.Y) * RenderTransform.Value * Matrix.Translation(origin.X, origin.Y);
                }
                return m * Matrix.Translation(VisualOffset.X, VisualOffset.Y);
            }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            Matrix m = AbsoluteTransform;
            if (visual != null) m = m * visual.AbsoluteTransform.Inverse;
            return new MatrixTransform { Matrix = m };
        }

        #endregion

        #region Input

        public bool CaptureMouse()
        {
            if (captured != null && captured != this) return false;
            captured = this;
            return true;
        }

        /// <summary>
        /// Release only clears the shared field. Silverlight's UIElement also has a
        /// LostMouseCapture event, which this stub neither declares nor raises.
        /// </summary>
        public void ReleaseMouseCapture()
        {
            if (captured == this) captured = null;
        }

        internal static UIElement MouseCaptured
        {
            get { return captured; }
        }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            List<KeyValuePair<Delegate, bool>> list;
            if (!handlers.TryGetValue(routedEvent, out list)) handlers[routedEvent] = list = new List<KeyValuePair<Delegate, bool>>();
            list.Add(new KeyValuePair<Delegate, bool>(handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            List<KeyValuePair<Delegate, bool>> list;
            if (handlers.TryGetValue(routedEvent, out list))
            {
                int i = list.FindIndex(p => Equals(p.Key, handler));
                if (i >= 0) list.RemoveAt(i);
            }
        }

        /// <summary>Raises a routed event on this element and bubbles it up to the root.</summary>
        internal void RaiseRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            e.OriginalSource = this;
            var handledArgs = e as IHandledEventArgs;
            foreach (var element in SelfAndAncestors().ToList())
            {
                if (handledArgs == null || !handledArgs.Handled)
                    element.OnRoutedEventClass(routedEvent, e);
                List<KeyValuePair<Delegate, bool>> list;
                if (!element.handlers.TryGetValue(routedEvent, out list)) continue;
                foreach (var pair in list.ToList())
                    if (handledArgs == null || !handledArgs.Handled || pair.Value)
                        pair.Key.DynamicInvoke(element, e);
            }
        }

        /// <summary>The class handler (a control's OnXxx method) for a routed event.</summary>
        internal virtual void OnRoutedEventClass(RoutedEvent routedEvent, RoutedEventArgs e)
        {
        }

        internal void RaiseMouseEnter(MouseEventArgs e)
        {
            OnMouseEnterClass(e);
            if (MouseEnter != null) MouseEnter(this, e);
        }

        internal void RaiseMouseLeave(MouseEventArgs e)
        {
            OnMouseLeaveClass(e);
            if (MouseLeave != null) MouseLeave(this, e);
        }

        internal virtual void OnMouseEnterClass(MouseEventArgs e)
        {
        }

        internal virtual void OnMouseLeaveClass(MouseEventArgs e)
        {
        }

        #endregion
    }

    internal interface IHandledEventArgs
    {
        bool Handled { get; }
    }
}
