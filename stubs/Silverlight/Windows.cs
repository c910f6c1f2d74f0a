// Stand-in for Silverlight's SDK windows and dialogs (ChildWindow, MessageBox, OpenFileDialog,
// ComboBox), its navigation (Frame, Page, HyperlinkButton, UriMapper) and the toolkit's
// ListBoxDragDropTarget. Dialogs answer at once: a message box OK, a file dialog with the file the
// host was given.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Navigation;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
    }

    public static class MessageBox
    {
        /// <summary>Shows the text in the host's log; the user's answer is OK.</summary>
        public static MessageBoxResult Show(string messageText)
        {
            HtmlPage.Log.Add("message box: " + messageText);
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>A modal window over the page: Show puts it on top, DialogResult closes it.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(ChildWindow), null);

        bool? dialogResult;

        public event EventHandler Closed;

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                if (value != null) Close();
            }
        }

        public void Show()
        {
            dialogResult = null;
            if (LayoutManager.Roots.Contains(this)) return;
            LayoutManager.Roots.Add(this);
            InvalidateMeasure();
        }

        public void Close()
        {
            if (!LayoutManager.Roots.Remove(this)) return;
            if (Closed != null) Closed(this, EventArgs.Empty);
        }

        internal override FrameworkElement CreateDefaultTemplateRoot()
        {
            var title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            var panel = new StackPanel { TemplatedParent = this };
            panel.Children.Add(title);
            panel.Children.Add(new ContentPresenter { TemplatedParent = this });
            return panel;
        }
    }

    public class OpenFileDialog
    {
        /// <summary>The file the host gives the next dialog; none means the user cancels.</summary>
        internal static string NextFile;

        public string Filter { get; set; }
        public bool Multiselect { get; set; }
        public IEnumerable<FileInfo> Files { get; private set; }

        public bool? ShowDialog()
        {
            var path = NextFile;
            NextFile = null;
            Files = path == null ? null : new[] { new FileInfo(path) };
            return path != null;
        }
    }

    public class ComboBox : ListBox
    {
    }

    /// <summary>Shows the page that its Source, through the UriMapper, names.</summary>
    public class Frame : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(Frame), new PropertyMetadata(OnSourceChanged));

        bool navigating;

        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public UriMapper UriMapper { get; set; }

        public bool Navigate(Uri source)
        {
            var page = XamlLoader.CreateComponent(Application.Current.GetType().Assembly, UriMapper == null ? source : UriMapper.MapUri(source));
            var args = new NavigationEventArgs(page, source);
            var old = Content as Page;
            if (old != null) old.NavigatedFrom(args);
            Content = page;
            navigating = true;
            Source = source;
            navigating = false;
            var next = page as Page;
            if (next != null) next.NavigatedTo(args);
            return true;
        }

        static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A source set in XAML is shown once the rest of the XAML (the mapper) is read.
            var frame = (Frame)d;
            if (!frame.navigating) Deployment.Current.Dispatcher.BeginInvoke(() => frame.Navigate((Uri)e.NewValue));
        }
    }

    public class Page : UserControl
    {
        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    /// <summary>A button that navigates the frame TargetName names to NavigateUri.</summary>
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            var root = SelfAndAncestors().Last() as FrameworkElement;
            var frame = root.SelfAndDescendants().OfType<Frame>().FirstOrDefault(f => TargetName == null || f.Name == TargetName);
            if (NavigateUri != null && frame != null) frame.Navigate(NavigateUri);
        }
    }

    public class ItemDragEventArgs : EventArgs
    {
        internal ItemDragEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }

    /// <summary>The toolkit's drag and drop inside a ListBox: a drag moves an item in its ItemsSource.</summary>
    public class ListBoxDragDropTarget : ContentControl
    {
        public event EventHandler<ItemDragEventArgs> ItemDragCompleted;

        /// <summary>Stops a drag in progress; drags here end at once, so there is none to stop.</summary>
        public void Cancel()
        {
        }

        /// <summary>Drops the item at the index, as a drag with the mouse would.</summary>
        internal void Drag(object item, int index)
        {
            var list = (IList)((ItemsControl)Content).ItemsSource;
            list.Remove(item);
            list.Insert(index, item);
            if (ItemDragCompleted != null) ItemDragCompleted(this, new ItemDragEventArgs(new SelectionCollection { new Selection(item) }));
        }
    }
}

namespace System.Collections.ObjectModel
{
    public class Selection
    {
        public Selection(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    public class SelectionCollection : Collection<Selection>
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public sealed class UriMapping
    {
        public Uri Uri { get; set; }
        public Uri MappedUri { get; set; }
    }

    [ContentProperty("UriMappings")]
    public class UriMapper
    {
        readonly Collection<UriMapping> uriMappings = new Collection<UriMapping>();

        public Collection<UriMapping> UriMappings
        {
            get { return uriMappings; }
        }

        public Uri MapUri(Uri uri)
        {
            var mapping = uriMappings.FirstOrDefault(m => m.Uri.OriginalString == uri.OriginalString);
            return mapping == null ? uri : mapping.MappedUri;
        }
    }
}

namespace System.Windows.Ink
{
    public sealed class Stroke
    {
    }
}

namespace System.Windows.Automation
{
    public static class AutomationProperties
    {
    }
}
