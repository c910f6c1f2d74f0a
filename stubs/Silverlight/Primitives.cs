// Stand-in for Silverlight's basic controls (System.Windows.Controls and .Primitives): TextBlock,
// TextBox, buttons, check boxes, Image, and the validation errors that bindings report. Text is
// measured with a fixed character size, since nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public sealed class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
        public override string ToString() { return UriSource == null ? string.Empty : UriSource.ToString(); }
    }
}

namespace System.Windows.Controls
{
    internal static class TextMetrics
    {
        internal static Size Measure(string text, double fontSize)
        {
            var lines = (text ?? string.Empty).Split('\n');
            return new Size(lines.Max(l => l.Length) * fontSize * 0.6, lines.Length * fontSize * 1.3);
        }
    }

    [ContentProperty("Text")]
    public sealed class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(TextBlock), null);
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(TextBlock), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(TextBlock), null);
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(TextBlock), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBlock), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextBlock), new PropertyMetadata(TextAlignment.Left));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public TextAlignment TextAlignment { get { return (TextAlignment)GetValue(TextAlignmentProperty); } set { SetValue(TextAlignmentProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = TextMetrics.Measure(Text, FontSize);
            if (TextWrapping == TextWrapping.Wrap && size.Width > availableSize.Width)
                return new Size(availableSize.Width, size.Height * Math.Ceiling(size.Width / Math.Max(1, availableSize.Width)));
            return size;
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateMeasure();
        }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata(string.Empty, OnTextChanged));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty AcceptsReturnProperty = DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(TextBox), null);
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(TextBox), new PropertyMetadata(TextWrapping.NoWrap));
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(TextBox), null);

        public TextBox()
        {
            DefaultStyleKey = typeof(TextBox);
        }

        public event TextChangedEventHandler TextChanged;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value ?? string.Empty); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public bool AcceptsReturn { get { return (bool)GetValue(AcceptsReturnProperty); } set { SetValue(AcceptsReturnProperty, value); } }
        public TextWrapping TextWrapping { get { return (TextWrapping)GetValue(TextWrappingProperty); } set { SetValue(TextWrappingProperty, value); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        /// <summary>
        /// Start and length are stored as given, with no range check, unlike Silverlight, which
        /// throws for a negative start or length.
        /// </summary>
        public void Select(int start, int length)
        {
            SelectionStart = start;
            SelectionLength = length;
        }

        public void SelectAll()
        {
            Select(0, Text.Length);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = TextMetrics.Measure(Text, FontSize);
            return new Size(Math.Max(size.Width, 60) + 8, size.Height + 6);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            Focus();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // A two-way binding on Text writes to its source when the box loses focus.
            var binding = GetBindingExpression(TextProperty);
            if (binding != null && binding.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.Default) binding.UpdateSourceIfChanged();
        }

        static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (TextBox)d;
            box.InvalidateMeasure();
            if (box.TextChanged != null) box.TextChanged(box, new TextChangedEventArgs { OriginalSource = box });
        }
    }

    public class Button : ButtonBase
    {
        public Button()
        {
            DefaultStyleKey = typeof(Button);
        }
    }

    public class CheckBox : ToggleButton
    {
        public CheckBox()
        {
            DefaultStyleKey = typeof(CheckBox);
        }
    }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image), null);
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Image), new PropertyMetadata(Stretch.Uniform));

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        /// <summary>
        /// The desired size is always 100 by 100, cut down only to the space offered, whatever the
        /// Source or Stretch and even with no Source. Silverlight sizes an Image from its bitmap
        /// and its Stretch, and an Image with no Source wants no space.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(double.IsInfinity(availableSize.Width) ? 100 : Math.Min(100, availableSize.Width), double.IsInfinity(availableSize.Height) ? 100 : Math.Min(100, availableSize.Height));
        }
    }

    public class ValidationError
    {
        internal ValidationError(object source, Exception exception)
        {
            Source = source;
            Exception = exception;
        }

        internal object Source { get; private set; }
        public Exception Exception { get; private set; }
        public object ErrorContent { get { return Exception.Message; } }
    }

    public enum ValidationErrorEventAction { Added, Removed }

    public class ValidationErrorEventArgs : RoutedEventArgs
    {
        internal ValidationErrorEventArgs(ValidationErrorEventAction action, ValidationError error) { Action = action; Error = error; }
        public ValidationErrorEventAction Action { get; private set; }
        public ValidationError Error { get; private set; }
        public bool Handled { get; set; }
    }

    public static class Validation
    {
        public static readonly DependencyProperty ErrorsProperty = DependencyProperty.RegisterAttached("Errors", typeof(ReadOnlyObservableCollection<ValidationError>), typeof(Validation), null);
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.RegisterAttached("HasError", typeof(bool), typeof(Validation), null);
        static readonly DependencyProperty ErrorListProperty = DependencyProperty.RegisterAttached("ErrorList", typeof(ObservableCollection<ValidationError>), typeof(Validation), null);

        public static ReadOnlyObservableCollection<ValidationError> GetErrors(DependencyObject element)
        {
            var errors = (ReadOnlyObservableCollection<ValidationError>)element.GetValue(ErrorsProperty);
            if (errors == null)
            {
                var list = new ObservableCollection<ValidationError>();
                element.SetValue(ErrorListProperty, list);
                element.SetValue(ErrorsProperty, errors = new ReadOnlyObservableCollection<ValidationError>(list));
            }
            return errors;
        }

        public static bool GetHasError(DependencyObject element)
        {
            return (bool)element.GetValue(HasErrorProperty);
        }

        static ObservableCollection<ValidationError> List(DependencyObject element)
        {
            GetErrors(element);
            return (ObservableCollection<ValidationError>)element.GetValue(ErrorListProperty);
        }

        internal static void AddError(DependencyObject element, ValidationError error, bool notify)
        {
            ClearErrors(element, error.Source);
            List(element).Add(error);
            element.SetValue(HasErrorProperty, true);
            var fe = element as FrameworkElement;
            if (notify && fe != null) fe.RaiseBindingValidationError(new ValidationErrorEventArgs(ValidationErrorEventAction.Added, error) { OriginalSource = fe });
        }

        internal static void ClearErrors(DependencyObject element, object source)
        {
            var list = List(element);
            foreach (var error in list.Where(e => e.Source == source).ToList()) list.Remove(error);
            element.SetValue(HasErrorProperty, list.Count > 0);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public enum ClickMode { Release, Press, Hover }

    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(OnCommandChanged));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), null);
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(ButtonBase), null);
        public static readonly DependencyProperty IsPressedProperty = DependencyProperty.Register("IsPressed", typeof(bool), typeof(ButtonBase), null);

        bool canExecute = true;

        public event RoutedEventHandler Click;

        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public ClickMode ClickMode { get { return (ClickMode)GetValue(ClickModeProperty); } set { SetValue(ClickModeProperty, value); } }
        public bool IsPressed { get { return (bool)GetValue(IsPressedProperty); } protected internal set { SetValue(IsPressedProperty, value); } }

        internal override bool IsEnabledOwn
        {
            get { return canExecute; }
        }

        protected virtual void OnClick()
        {
            if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this });
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        }

        /// <summary>
        /// Only Press and Release are handled, so a button set to Hover never clicks here, whereas
        /// Silverlight clicks it when the pointer enters.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            e.Handled = true;
            Focus();
            IsPressed = true;
            CaptureMouse();
            if (ClickMode == ClickMode.Press) OnClick();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = true;
            bool wasPressed = IsPressed;
            IsPressed = false;
            ReleaseMouseCapture();
            if (wasPressed && ClickMode == ClickMode.Release) OnClick();
        }

        /// <summary>
        /// Space clicks at once on key down here, whereas Silverlight presses the button on Space
        /// down and clicks when the key is released.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                e.Handled = true;
                OnClick();
            }
        }

        static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonBase)d;
            var old = e.OldValue as ICommand;
            if (old != null) old.CanExecuteChanged -= button.OnCanExecuteChanged;
            var command = e.NewValue as ICommand;
            if (command != null) command.CanExecuteChanged += button.OnCanExecuteChanged;
            button.OnCanExecuteChanged(null, EventArgs.Empty);
        }

        void OnCanExecuteChanged(object sender, EventArgs e)
        {
            canExecute = Command == null || Command.CanExecute(CommandParameter);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton), new PropertyMetadata(false, OnIsCheckedChanged));

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        /// <summary>
        /// There is no IsThreeState, so a click never sets null and any value other than true
        /// becomes true, unlike Silverlight's three-state toggle buttons.
        /// </summary>
        protected override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }

        static void OnIsCheckedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ToggleButton)d;
            // A change to null raises Unchecked here, whereas Silverlight raises Indeterminate for
            // null.
            var handler = (bool?)e.NewValue == true ? button.Checked : button.Unchecked;
            if (handler != null) handler(button, new RoutedEventArgs { OriginalSource = button });
        }
    }
}
