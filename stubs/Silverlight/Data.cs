// Stand-in for Silverlight's data binding (System.Windows.Data): Binding with Path (dotted), Source,
// ElementName, RelativeSource, Mode OneWay/TwoWay, Converter, ValidatesOnExceptions and
// UpdateSource; TemplateBinding; property paths and the conversion of values and XAML strings.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace System.Windows
{
    /// <summary>
    /// Splits binding paths into dot-separated steps, resolves each step to a dependency property
    /// or a public CLR property, and converts values and XAML strings to the types properties want.
    /// BindingExpression.Refresh finds the source, walks the steps while subscribing to each one's
    /// change notifications, and passes the result through converter, null and fallback values,
    /// format and type conversion into the target. UpdateSource sends a two-way target value back
    /// to the owner of the last step.
    /// </summary>
    public sealed class PropertyPath
    {
        readonly DependencyProperty property;
        readonly List<string> steps = new List<string>();

        public PropertyPath(DependencyProperty property)
        {
            this.property = property;
            Path = "(" + property + ")";
        }

        public PropertyPath(string path, params object[] pathParameters)
        {
            Path = path ?? string.Empty;
            int depth = 0, start = 0;
            for (int i = 0; i <= Path.Length; i++)
            {
                if (i == Path.Length || (Path[i] == '.' && depth == 0))
                {
                    var step = Path.Substring(start, i - start).Trim();
                    if (step.Length > 0) steps.Add(step);
                    start = i + 1;
                }
                else if (Path[i] == '(') depth++;
                else if (Path[i] == ')') depth--;
            }
        }

        public string Path { get; private set; }

        internal IList<string> Steps
        {
            get { return property != null ? new[] { Path } : (IList<string>)steps; }
        }

        /// <summary>Walks all but the last step from the target; gives the object and the dependency property of the last.</summary>
        internal DependencyObject ResolveOwner(DependencyObject target, out DependencyProperty dp)
        {
            dp = property;
            if (dp != null) return target;
            object current = target;
            for (int i = 0; i < steps.Count - 1 && current != null; i++)
                current = PathStep.GetValue(current, steps[i]);
            var owner = current as DependencyObject;
            if (owner != null && steps.Count > 0) dp = PathStep.FindProperty(owner, steps[steps.Count - 1]);
            return owner;
        }
    }

    /// <summary>One step of a property path: a name, an attached "(Owner.Name)", or a name with an index "[n]".</summary>
    internal static class PathStep
    {
        internal static DependencyProperty FindProperty(object owner, string step)
        {
            if (step.StartsWith("(", StringComparison.Ordinal))
            {
                var inner = step.Trim('(', ')');
                int dot = inner.LastIndexOf('.');
                var typeName = inner.Substring(0, dot);
                if (typeName.Contains(':')) typeName = typeName.Substring(typeName.IndexOf(':') + 1);
                var name = inner.Substring(dot + 1);
                var type = KnownTypes.Find(typeName);
                return type == null ? null : DependencyProperty.Find(type, name);
            }
            return DependencyProperty.Find(owner.GetType(), step);
        }

        internal static object GetValue(object owner, string step)
        {
            string index;
            step = SplitIndex(step, out index);
            object value = GetNamed(owner, step);
            if (index != null && value != null)
            {
                var list = value as System.Collections.IList;
                int i;
                if (list != null && int.TryParse(index, out i)) return i < list.Count ? list[i] : null;
                var indexer = value.GetType().GetProperty("Item");
                return indexer == null ? null : indexer.GetValue(value, new object[] { index });
            }
            return value;
        }

        static object GetNamed(object owner, string step)
        {
            if (step.Length == 0) return owner;
            var d = owner as DependencyObject;
            if (d != null)
            {
                var dp = FindProperty(owner, step);
                if (dp != null) return d.GetValue(dp);
            }
            var property = FindClrProperty(owner, step);
            return property == null ? null : property.GetValue(owner, null);
        }

        internal static PropertyInfo FindClrProperty(object owner, string name)
        {
            return owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderBy(p => p.DeclaringType == owner.GetType() ? 0 : 1).FirstOrDefault();
        }

        internal static string SplitIndex(string step, out string index)
        {
            index = null;
            int open = step.IndexOf('[');
            if (open < 0) return step;
            index = step.Substring(open + 1, step.IndexOf(']') - open - 1);
            return step.Substring(0, open);
        }

        internal static void SetValue(object owner, string step, object value)
        {
            var d = owner as DependencyObject;
            var dp = d == null ? null : FindProperty(owner, step);
            if (dp != null)
            {
                d.SetValue(dp, ValueConverter.ConvertTo(value, dp.PropertyType));
                return;
            }
            var property = FindClrProperty(owner, step);
            if (property != null && property.CanWrite)
            {
                try
                {
                    property.SetValue(owner, ValueConverter.ConvertTo(value, property.PropertyType), null);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
        }

        internal static Type StepType(object owner, string step)
        {
            var d = owner as DependencyObject;
            var dp = d == null ? null : FindProperty(owner, step);
            if (dp != null) return dp.PropertyType;
            var property = FindClrProperty(owner, step);
            return property == null ? typeof(object) : property.PropertyType;
        }

        /// <summary>Calls back when the step's value may have changed on this owner.</summary>
        internal static Action Subscribe(object owner, string step, Action changed)
        {
            string index;
            var name = SplitIndex(step, out index).Trim('(', ')');
            if (name.Contains('.')) name = name.Substring(name.LastIndexOf('.') + 1);
            var d = owner as DependencyObject;
            Action unsubscribe = () => { };
            if (d != null)
            {
                Action<DependencyObject, DependencyProperty> handler = (o, p) => { if (p.Name == name) changed(); };
                d.PropertyValueChanged += handler;
                unsubscribe = () => d.PropertyValueChanged -= handler;
            }
            var notify = owner as INotifyPropertyChanged;
            if (notify != null)
            {
                PropertyChangedEventHandler handler = (o, e) => { if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name) changed(); };
                notify.PropertyChanged += handler;
                var previous = unsubscribe;
                unsubscribe = () => { previous(); notify.PropertyChanged -= handler; };
            }
            return unsubscribe;
        }
    }

    /// <summary>Turns values, and strings written in XAML, into the type a property wants.</summary>
    internal static class ValueConverter
    {
        internal static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null) return ConvertTo(value, underlying);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            var text = value as string;
            if (text != null) return Parse(text.Trim(), type) ?? value;
            if (value is TimeSpan && type == typeof(Duration)) return new Duration((TimeSpan)value);
            if (value is TimeSpan && type == typeof(KeyTime)) return KeyTime.FromTimeSpan((TimeSpan)value);
            if (value is Color && typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush((Color)value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type) && !type.IsEnum)
            {
                try { return Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
                catch (FormatException) { }
                catch (InvalidCastException) { }
            }
            return value;
        }

        static double[] Numbers(string text)
        {
            return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseDouble).ToArray();
        }

        static double ParseDouble(string text)
        {
            if (text == "Auto") return double.NaN;
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        static object Parse(string text, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(double)) return ParseDouble(text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Duration)) return text == "Automatic" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(KeyTime)) return KeyTime.FromTimeSpan(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            if (type == typeof(PropertyPath)) return new PropertyPath(text);
            if (type == typeof(Color)) return ParseColor(text);
            if (typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(ParseColor(text));
            if (typeof(ImageSource).IsAssignableFrom(type)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Input.Cursor)) return new Input.Cursor(text);
            if (type == typeof(FontFamily)) return new FontFamily(text);
            if (type == typeof(GridLength))
            {
                if (text == "Auto") return GridLength.Auto;
                if (text.EndsWith("*", StringComparison.Ordinal)) return new GridLength(text.Length == 1 ? 1 : ParseDouble(text.TrimEnd('*')), GridUnitType.Star);
                return new GridLength(ParseDouble(text));
            }
            if (typeof(IConvertible).IsAssignableFrom(type)) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            var n = Numbers(text);
            if (type == typeof(Thickness)) return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            // Only the first number is used here, so "4,4,0,0" gives four equal corners, while
            // Silverlight's CornerRadius also takes four values and keeps each corner apart.
            if (type == typeof(CornerRadius)) return new CornerRadius(n[0]);
            if (type == typeof(Point)) return new Point(n[0], n[1]);
            if (type == typeof(Size)) return new Size(n[0], n[1]);
            if (type == typeof(Rect)) return new Rect(n[0], n[1], n[2], n[3]);
            return null;
        }

        static Color ParseColor(string text)
        {
            if (!text.StartsWith("#", StringComparison.Ordinal))
            {
                var named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                // An unknown color name gives black in this stub, whereas Silverlight's XAML
                // parser rejects it with an error.
                return named == null ? Colors.Black : (Color)named.GetValue(null, null);
            }
            var hex = text.Substring(1);
            if (hex.Length == 6) hex = "FF" + hex;
            uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default, Explicit }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public abstract class BindingBase
    {
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        public string StringFormat { get; set; }
    }

    /// <summary>
    /// Every property here can be changed at any time and several sources can be set at once;
    /// Silverlight's Binding throws InvalidOperationException once it has been used, or when more
    /// than one of Source, ElementName and RelativeSource is set.
    /// </summary>
    public class Binding : BindingBase
    {
        public Binding() { Mode = BindingMode.OneWay; }
        public Binding(string path) : this() { Path = new PropertyPath(path); }

        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public CultureInfo ConverterCulture { get; set; }
        public bool ValidatesOnExceptions { get; set; }
        public bool NotifyOnValidationError { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
    }

    public abstract class BindingExpressionBase : Expression
    {
        internal abstract bool IsTwoWay { get; }
        internal bool IsUpdatingTarget { get; set; }
        internal abstract void Attach(DependencyObject target, DependencyProperty dp);
        internal abstract void Detach();
        internal abstract void OnTargetChanged();
    }

    public abstract class Expression
    {
    }

    public sealed class BindingExpression : BindingExpressionBase
    {
        readonly Binding binding;
        readonly List<Action> subscriptions = new List<Action>();
        DependencyObject target;
        DependencyProperty property;
        object leaf;
        bool dirty;
        bool updatingSource;

        internal BindingExpression(Binding binding)
        {
            this.binding = binding;
        }

        public Binding ParentBinding { get { return binding; } }
        public object DataItem { get; private set; }

        internal override bool IsTwoWay
        {
            get { return binding.Mode == BindingMode.TwoWay; }
        }

        internal override void Attach(DependencyObject target, DependencyProperty dp)
        {
            this.target = target;
            property = dp;
            target.PropertyValueChanged += OnTargetPropertyChanged;
            var element = target as UIElement;
            if (element != null) element.VisualParentChanged += Refresh;
            // An element named from inside a template is found once the template's content is in the tree.
            var framework = target as FrameworkElement;
            if (framework != null && binding.ElementName != null) framework.Loaded += (sender, e) => Refresh();
            Refresh();
        }

        internal override void Detach()
        {
            Unsubscribe();
            if (target == null) return;
            target.PropertyValueChanged -= OnTargetPropertyChanged;
            var element = target as UIElement;
            if (element != null) element.VisualParentChanged -= Refresh;
        }

        void Unsubscribe()
        {
            foreach (var unsubscribe in subscriptions) unsubscribe();
            subscriptions.Clear();
        }

        void OnTargetPropertyChanged(DependencyObject sender, DependencyProperty dp)
        {
            bool fromDataContext = dp == FrameworkElement.DataContextProperty && property != FrameworkElement.DataContextProperty
                && binding.Source == null && binding.ElementName == null && binding.RelativeSource == null;
            if (fromDataContext) Refresh();
        }

        object FindSource()
        {
            // When several sources are set, Source wins, then ElementName, then RelativeSource,
            // where Silverlight would have refused the binding when it was built.
            if (binding.Source != null) return binding.Source;
            var element = target as FrameworkElement;
            if (binding.ElementName != null) return element == null ? null : element.FindName(binding.ElementName);
            if (binding.RelativeSource != null)
                return binding.RelativeSource.Mode == RelativeSourceMode.Self ? target : target.TemplatedParent;
            if (element == null) return null;
            if (property != FrameworkElement.DataContextProperty) return element.DataContext;
            var parent = element.VisualParent as FrameworkElement;
            if (parent != null) subscriptions.Add(PathStep.Subscribe(parent, "DataContext", Refresh));
            return parent == null ? null : parent.DataContext;
        }

        /// <summary>Walks the path again, listening to each step, and updates the target.</summary>
        void Refresh()
        {
            if (updatingSource) return;
            Unsubscribe();
            object current = FindSource();
            DataItem = current;
            var steps = binding.Path == null ? new string[0] : binding.Path.Steps;
            bool resolved = current != null;
            leaf = null;
            for (int i = 0; i < steps.Count && current != null; i++)
            {
                subscriptions.Add(PathStep.Subscribe(current, steps[i], Refresh));
                if (i == steps.Count - 1) leaf = current;
                current = PathStep.GetValue(current, steps[i]);
                if (current == null && i < steps.Count - 1) resolved = false;
            }
            object value = current;
            if (value == null && binding.TargetNullValue != null) value = binding.TargetNullValue;
            if (!resolved) value = binding.FallbackValue ?? property.DefaultValue;
            else if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.PropertyType, binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
            if (binding.StringFormat != null && value != null)
                value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat.Contains("{") ? binding.StringFormat : "{0:" + binding.StringFormat + "}", value);
            IsUpdatingTarget = true;
            try
            {
                target.SetValueFromBinding(property, ValueConverter.ConvertTo(value, property.PropertyType));
            }
            finally
            {
                IsUpdatingTarget = false;
            }
            if (binding.Mode == BindingMode.OneTime) Unsubscribe();
        }

        internal override void OnTargetChanged()
        {
            dirty = true;
            bool deferred = binding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit
                || (target is TextBox && property == TextBox.TextProperty);
            if (!deferred) UpdateSourceIfChanged();
        }

        /// <summary>Writes the target's value to the source when it changed since the last write.</summary>
        internal void UpdateSourceIfChanged()
        {
            if (dirty) UpdateSource();
        }

        /// <summary>Writes the target's value to the source; an exception becomes a validation error when the binding asks.</summary>
        public void UpdateSource()
        {
            if (!IsTwoWay || leaf == null) return;
            dirty = false;
            var steps = binding.Path.Steps;
            var last = steps[steps.Count - 1];
            object value = target.GetValue(property);
            updatingSource = true;
            try
            {
                if (binding.Converter != null)
                    value = binding.Converter.ConvertBack(value, PathStep.StepType(leaf, last), binding.ConverterParameter, binding.ConverterCulture ?? CultureInfo.CurrentCulture);
                PathStep.SetValue(leaf, last, value);
                Validation.ClearErrors(target, this);
            }
            catch (Exception e)
            {
                // Without ValidatesOnExceptions the binding drops the exception, as Silverlight's does.
                if (binding.ValidatesOnExceptions) Validation.AddError(target, new ValidationError(this, e), binding.NotifyOnValidationError);
            }
            finally
            {
                updatingSource = false;
            }
        }
    }
}
