// Stand-in for Silverlight's geometry structures and layout enumerations (System.Windows).
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum TextWrapping { Wrap, NoWrap }
    /// <summary>
    /// FontWeight here is an enum of four names; in Silverlight it is a struct whose values come
    /// from the static FontWeights class, so Silverlight code reads FontWeights.Bold rather than
    /// FontWeight.Bold.
    /// </summary>
    public enum FontWeight { Normal, Bold, SemiBold, Light }

    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && (Point)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public struct Size
    {
        /// <summary>
        /// A negative width or height is accepted here, unlike Silverlight, where the constructor
        /// and the Width and Height setters throw ArgumentException for a negative value.
        /// </summary>
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty { get { return new Size(double.NegativeInfinity, double.NegativeInfinity); } }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height); }
    }

    /// <summary>
    /// This Rect declares no == operator and no Equals override, unlike Silverlight's. Equals falls
    /// back to ValueType's field-by-field comparison of X, Y, Width and Height. Its constructors
    /// also take negative sizes without the ArgumentException Silverlight throws.
    /// </summary>
    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public Rect(Size size) : this(0, 0, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height); }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniform) : this() { TopLeft = TopRight = BottomLeft = BottomRight = uniform; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomLeft { get; set; }
        public double BottomRight { get; set; }
    }

    public struct Duration
    {
        readonly TimeSpan? timeSpan;
        public Duration(TimeSpan timeSpan) { this.timeSpan = timeSpan; }
        public static Duration Automatic { get { return new Duration(); } }
        public bool HasTimeSpan { get { return timeSpan.HasValue; } }
        /// <summary>
        /// Automatic reads as TimeSpan.Zero here, while Silverlight throws
        /// InvalidOperationException when HasTimeSpan is false. This stub also has no
        /// Duration.Forever.
        /// </summary>
        public TimeSpan TimeSpan { get { return timeSpan ?? TimeSpan.Zero; } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
        public override string ToString() { return timeSpan.HasValue ? timeSpan.ToString() : "Automatic"; }
    }
}
