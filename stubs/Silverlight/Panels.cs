// Stand-in for Silverlight's panels and Border (System.Windows.Controls): Panel children,
// StackPanel, Canvas, Grid basics, with a simple measure and arrange for each.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        /// <summary>
        /// The value and unit are stored without any check, unlike Silverlight, whose GridLength
        /// throws for a negative, NaN or infinite value.
        /// </summary>
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
    }
}

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public sealed class UIElementCollection : Collection<UIElement>
    {
        readonly UIElement owner;

        internal UIElementCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            owner.InsertVisualChild(index, item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.RemoveVisualChild(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList()) owner.RemoveVisualChild(item);
            base.ClearItems();
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        readonly UIElementCollection children;

        protected Panel()
        {
            children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get { return children; } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public bool IsItemsHost { get { return ItemsOwner != null; } }
        internal ItemsControl ItemsOwner { get; set; }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);

        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double along = 0, across = 0;
            foreach (var child in Children)
            {
                child.Measure(horizontal ? new Size(double.PositiveInfinity, availableSize.Height) : new Size(availableSize.Width, double.PositiveInfinity));
                along += horizontal ? child.DesiredSize.Width : child.DesiredSize.Height;
                across = Math.Max(across, horizontal ? child.DesiredSize.Height : child.DesiredSize.Width);
            }
            return horizontal ? new Size(along, across) : new Size(across, along);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = Orientation == Orientation.Horizontal;
            double offset = 0;
            foreach (var child in Children)
            {
                if (horizontal)
                {
                    child.Arrange(new Rect(offset, 0, child.DesiredSize.Width, finalSize.Height));
                    offset += child.DesiredSize.Width;
                }
                else
                {
                    child.Arrange(new Rect(0, offset, finalSize.Width, child.DesiredSize.Height));
                    offset += child.DesiredSize.Height;
                }
            }
            return finalSize;
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in Children) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in Children)
                child.Arrange(new Rect(new Point(GetLeft(child), GetTop(child)), child.DesiredSize));
            return finalSize;
        }

        static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The canvas places its children, so it is the one that arranges again.
            var element = d as UIElement;
            if (element != null && element.VisualParent != null) element.VisualParent.InvalidateArrange();
        }
    }

    public class RowDefinition : DependencyObject
    {
        public RowDefinition() { Height = new GridLength(1, GridUnitType.Star); }
        public GridLength Height { get; set; }
        /// <summary>
        /// MinHeight is only stored: the Grid below never reads it, unlike Silverlight, whose
        /// layout keeps each row at least this tall.
        /// </summary>
        public double MinHeight { get; set; }
        public double ActualHeight { get; internal set; }
    }

    public class ColumnDefinition : DependencyObject
    {
        public ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star); }
        public GridLength Width { get; set; }
        /// <summary>
        /// MinWidth is only stored: the Grid below never reads it, unlike Silverlight, whose layout
        /// keeps each column at least this wide.
        /// </summary>
        public double MinWidth { get; set; }
        public double ActualWidth { get; internal set; }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        readonly Collection<RowDefinition> rows = new Collection<RowDefinition>();
        readonly Collection<ColumnDefinition> columns = new Collection<ColumnDefinition>();
        double[] widths = new double[1];
        double[] heights = new double[1];

        public Collection<RowDefinition> RowDefinitions { get { return rows; } }
        public Collection<ColumnDefinition> ColumnDefinitions { get { return columns; } }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        static int Cell(UIElement child, DependencyProperty dp, int count)
        {
            return Math.Max(0, Math.Min(count - 1, (int)child.GetValue(dp)));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Only the children that size an auto row or column (any, where the space is infinite) are measured
            // before the sizes are known; the others are measured once, in their cells.
            bool infinite = double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height);
            GridLength[] rowLengths = RowLengths, columnLengths = ColumnLengths;
            foreach (var child in Children.Where(c => infinite || rowLengths[Cell(c, RowProperty, rowLengths.Length)].IsAuto || columnLengths[Cell(c, ColumnProperty, columnLengths.Length)].IsAuto))
                child.Measure(availableSize);
            ComputeSizes(availableSize);
            foreach (var child in Children)
                child.Measure(CellRect(child).Size());
            for (int i = 0; i < columns.Count; i++) columns[i].ActualWidth = widths[i];
            for (int i = 0; i < rows.Count; i++) rows[i].ActualHeight = heights[i];
            return new Size(widths.Sum(), heights.Sum());
        }

        /// <summary>The column widths and row heights as given; one star where none are.</summary>
        GridLength[] ColumnLengths
        {
            get { return columns.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : columns.Select(c => c.Width).ToArray(); }
        }

        GridLength[] RowLengths
        {
            get { return rows.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : rows.Select(r => r.Height).ToArray(); }
        }

        void ComputeSizes(Size size)
        {
            widths = Sizes(ColumnLengths, size.Width, ColumnProperty, ColumnSpanProperty, c => c.DesiredSize.Width);
            heights = Sizes(RowLengths, size.Height, RowProperty, RowSpanProperty, c => c.DesiredSize.Height);
        }

        /// <summary>Pixel sizes stay, auto sizes take their largest single-cell child, stars share what is left.</summary>
        double[] Sizes(GridLength[] lengths, double available, DependencyProperty index, DependencyProperty span, Func<UIElement, double> desired)
        {
            // Children that span more than one row or column add nothing to an auto size here,
            // whereas Silverlight's Grid also grows auto rows and columns to fit spanning
            // children.
            var sizes = new double[lengths.Length];
            bool infinite = double.IsInfinity(available);
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i].GridUnitType == GridUnitType.Pixel) sizes[i] = lengths[i].Value;
                else if (lengths[i].IsAuto || infinite)
                    sizes[i] = Children.Where(c => Cell(c, index, lengths.Length) == i && (int)c.GetValue(span) == 1).Select(desired).DefaultIfEmpty(0).Max();
            }
            if (!infinite)
            {
                double stars = lengths.Where(l => l.IsStar).Sum(l => l.Value);
                double left = Math.Max(0, available - sizes.Where((s, i) => !lengths[i].IsStar).Sum());
                for (int i = 0; i < lengths.Length; i++)
                    if (lengths[i].IsStar) sizes[i] = stars == 0 ? 0 : left * lengths[i].Value / stars;
            }
            return sizes;
        }

        Rect CellRect(UIElement child)
        {
            int column = Cell(child, ColumnProperty, widths.Length), row = Cell(child, RowProperty, heights.Length);
            int columnSpan = Math.Min((int)child.GetValue(ColumnSpanProperty), widths.Length - column);
            int rowSpan = Math.Min((int)child.GetValue(RowSpanProperty), heights.Length - row);
            return new Rect(widths.Take(column).Sum(), heights.Take(row).Sum(), widths.Skip(column).Take(columnSpan).Sum(), heights.Skip(row).Take(rowSpan).Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ComputeSizes(finalSize);
            foreach (var child in Children) child.Arrange(CellRect(child));
            return finalSize;
        }
    }

    internal static class RectExtensions
    {
        internal static Size Size(this Rect rect)
        {
            return new Size(rect.Width, rect.Height);
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(OnChildChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var inner = Inner();
            if (Child == null) return inner;
            Child.Measure(new Size(Math.Max(0, availableSize.Width - inner.Width), Math.Max(0, availableSize.Height - inner.Height)));
            return new Size(Child.DesiredSize.Width + inner.Width, Child.DesiredSize.Height + inner.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var inner = Inner();
            if (Child != null)
                Child.Arrange(new Rect(BorderThickness.Left + Padding.Left, BorderThickness.Top + Padding.Top, Math.Max(0, finalSize.Width - inner.Width), Math.Max(0, finalSize.Height - inner.Height)));
            return finalSize;
        }

        Size Inner()
        {
            var b = BorderThickness;
            var p = Padding;
            return new Size(b.Left + b.Right + p.Left + p.Right, b.Top + b.Bottom + p.Top + p.Bottom);
        }

        static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            if (e.OldValue != null) border.RemoveVisualChild((UIElement)e.OldValue);
            if (e.NewValue != null) border.AddVisualChild((UIElement)e.NewValue);
        }
    }
}
