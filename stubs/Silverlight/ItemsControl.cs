// Stand-in for Silverlight's ItemsControl family (System.Windows.Controls): Items and ItemsSource
// following collection changes, containers through the Override methods, ItemContainerGenerator,
// ItemsPresenter, and ListBox selection.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public sealed class ItemCollection : IList<object>, IList, INotifyCollectionChanged
    {
        readonly List<object> items = new List<object>();
        IEnumerable source;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return source != null; } }
        bool IList.IsFixedSize { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        bool ICollection.IsSynchronized { get { return false; } }

        public object this[int index]
        {
            get { return items[index]; }
            set
            {
                CheckWritable();
                var old = items[index];
                items[index] = value;
                Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public void Add(object item) { Insert(items.Count, item); }
        int IList.Add(object item) { Add(item); return items.Count - 1; }
        public bool Contains(object item) { return items.Contains(item); }
        public int IndexOf(object item) { return items.IndexOf(item); }
        public void CopyTo(object[] array, int index) { items.CopyTo(array, index); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public IEnumerator<object> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        public void Insert(int index, object item)
        {
            CheckWritable();
            InsertItem(index, item);
        }

        public bool Remove(object item)
        {
            CheckWritable();
            int index = items.IndexOf(item);
            if (index < 0) return false;
            RemoveItem(index);
            return true;
        }

        void IList.Remove(object item) { Remove(item); }

        public void RemoveAt(int index)
        {
            CheckWritable();
            RemoveItem(index);
        }

        public void Clear()
        {
            CheckWritable();
            items.Clear();
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void CheckWritable()
        {
            if (source != null) throw new InvalidOperationException("Operation not supported while ItemsSource is set.");
        }

        void InsertItem(int index, object item)
        {
            items.Insert(index, item);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        void RemoveItem(int index)
        {
            var item = items[index];
            items.RemoveAt(index);
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>Mirrors a source collection (ItemsSource), following its changes.</summary>
        internal void SetSource(IEnumerable newSource)
        {
            var notify = source as INotifyCollectionChanged;
            if (notify != null) notify.CollectionChanged -= OnSourceChanged;
            source = newSource;
            notify = source as INotifyCollectionChanged;
            if (notify != null) notify.CollectionChanged += OnSourceChanged;
            Reload();
        }

        void Reload()
        {
            items.Clear();
            if (source != null) items.AddRange(source.Cast<object>());
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    if (e.NewStartingIndex < 0) goto default;
                    for (int i = 0; i < e.NewItems.Count; i++) InsertItem(e.NewStartingIndex + i, e.NewItems[i]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    if (e.OldStartingIndex < 0) goto default;
                    for (int i = 0; i < e.OldItems.Count; i++) RemoveItem(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    if (e.NewStartingIndex < 0) goto default;
                    var old = items[e.NewStartingIndex];
                    items[e.NewStartingIndex] = e.NewItems[0];
                    Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, e.NewItems[0], old, e.NewStartingIndex));
                    break;
                case NotifyCollectionChangedAction.Move:
                    RemoveItem(e.OldStartingIndex);
                    InsertItem(e.NewStartingIndex, e.NewItems[0]);
                    break;
                default:
                    Reload();
                    break;
            }
        }

        void Raise(NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null) CollectionChanged(this, e);
        }
    }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner)
        {
            this.owner = owner;
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < owner.Containers.Count ? owner.Containers[index] : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            return ContainerFromIndex(owner.Items.IndexOf(item));
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return owner.Containers.IndexOf(container);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int index = IndexFromContainer(container);
            return index < 0 ? DependencyProperty.UnsetValue : owner.Items[index];
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), null);
        public static readonly DependencyProperty ItemsPanelProperty = DependencyProperty.Register("ItemsPanel", typeof(ItemsPanelTemplate), typeof(ItemsControl), new PropertyMetadata(OnItemsPanelChanged));
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        readonly ItemCollection items = new ItemCollection();
        readonly List<DependencyObject> containers = new List<DependencyObject>();
        readonly ItemContainerGenerator generator;
        ItemsPresenter presenter;

        public ItemsControl()
        {
            generator = new ItemContainerGenerator(this);
            items.CollectionChanged += OnItemCollectionChanged;
        }

        public ItemCollection Items { get { return items; } }
        public ItemContainerGenerator ItemContainerGenerator { get { return generator; } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public ItemsPanelTemplate ItemsPanel { get { return (ItemsPanelTemplate)GetValue(ItemsPanelProperty); } set { SetValue(ItemsPanelProperty, value); } }
        public string DisplayMemberPath { get { return (string)GetValue(DisplayMemberPathProperty); } set { SetValue(DisplayMemberPathProperty, value); } }

        internal List<DependencyObject> Containers { get { return containers; } }
        internal Panel ItemsHost { get; private set; }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            var element = container as UIElement;
            if (element == null || element.VisualParent == null) return null;
            var panel = element.VisualParent as Panel;
            return panel == null ? null : panel.ItemsOwner;
        }

        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            var panel = element as Panel;
            return panel == null ? null : panel.ItemsOwner;
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item) return;
            var template = ItemTemplate ?? DisplayMemberTemplate();
            var control = element as ContentControl;
            if (control != null)
            {
                control.Content = item;
                if (template != null) control.ContentTemplate = template;
                if (!(item is UIElement)) control.DataContext = item;
            }
            var presenter = element as ContentPresenter;
            if (presenter != null)
            {
                presenter.Content = item;
                if (template != null) presenter.ContentTemplate = template;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        DataTemplate DisplayMemberTemplate()
        {
            var path = DisplayMemberPath;
            if (string.IsNullOrEmpty(path)) return null;
            return new DataTemplate
            {
                Factory = parent =>
                {
                    var text = new TextBlock();
                    text.SetBinding(TextBlock.TextProperty, new Binding(path));
                    return text;
                }
            };
        }

        internal override FrameworkElement CreateDefaultTemplateRoot()
        {
            return new ItemsPresenter { TemplatedParent = this };
        }

        internal override void OnTemplateInstantiated()
        {
            presenter = TemplateRoot.SelfAndDescendants().OfType<ItemsPresenter>().FirstOrDefault(p => p.TemplatedParent == this);
            BuildItemsHost();
        }

        void BuildItemsHost()
        {
            if (presenter == null) return;
            if (ItemsHost != null)
            {
                RemoveAllContainers();
                presenter.RemoveVisualChild(ItemsHost);
            }
            var panel = (ItemsPanel != null ? ItemsPanel.Instantiate(null) : null) as Panel ?? new StackPanel();
            panel.ItemsOwner = this;
            ItemsHost = panel;
            presenter.AddVisualChild(panel);
            for (int i = 0; i < items.Count; i++) AddContainer(i, items[i]);
        }

        void AddContainer(int index, object item)
        {
            var container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
            containers.Insert(index, container);
            PrepareContainerForItemOverride(container, item);
            ItemsHost.Children.Insert(index, (UIElement)container);
        }

        void RemoveContainer(int index, object item)
        {
            var container = containers[index];
            containers.RemoveAt(index);
            ClearContainerForItemOverride(container, item);
            ItemsHost.Children.Remove((UIElement)container);
        }

        void RemoveAllContainers()
        {
            while (containers.Count > 0)
            {
                var container = containers[containers.Count - 1];
                containers.RemoveAt(containers.Count - 1);
                ClearContainerForItemOverride(container, null);
            }
            ItemsHost.Children.Clear();
        }

        void OnItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ItemsHost != null)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        AddContainer(e.NewStartingIndex, e.NewItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        RemoveContainer(e.OldStartingIndex, e.OldItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        RemoveContainer(e.NewStartingIndex, e.OldItems[0]);
                        AddContainer(e.NewStartingIndex, e.NewItems[0]);
                        break;
                    default:
                        RemoveAllContainers();
                        for (int i = 0; i < items.Count; i++) AddContainer(i, items[i]);
                        break;
                }
            }
            OnItemsChangedInternal(e);
            OnItemsChanged(e);
        }

        internal virtual void OnItemsChangedInternal(NotifyCollectionChangedEventArgs e)
        {
        }

        static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsControl)d).items.SetSource((IEnumerable)e.NewValue);
        }

        static void OnItemsPanelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ItemsControl)d).BuildItemsHost();
        }
    }

    /// <summary>Marks where an ItemsControl's template puts the panel that holds the containers.</summary>
    public class ItemsPresenter : FrameworkElement
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector), new PropertyMetadata(OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            int index = selector.Items.IndexOf(e.NewValue);
            if (e.NewValue != null && index < 0)
            {
                selector.SelectedItem = null;
                return;
            }
            selector.SelectedIndex = index;
            selector.UpdateContainers();
            var handler = selector.SelectionChanged;
            if (handler != null)
                handler(selector, new SelectionChangedEventArgs(e.OldValue == null ? new object[0] : new[] { e.OldValue }, e.NewValue == null ? new object[0] : new[] { e.NewValue }));
        }

        static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selector = (Selector)d;
            int index = (int)e.NewValue;
            selector.SelectedItem = index >= 0 && index < selector.Items.Count ? selector.Items[index] : null;
        }

        internal override void OnItemsChangedInternal(NotifyCollectionChangedEventArgs e)
        {
            if (SelectedItem != null && !Items.Contains(SelectedItem)) SelectedItem = null;
            else if (SelectedItem != null) SelectedIndex = Items.IndexOf(SelectedItem);
            UpdateContainers();
        }

        void UpdateContainers()
        {
            for (int i = 0; i < Containers.Count; i++)
            {
                var item = Containers[i] as ListBoxItem;
                if (item != null) item.IsSelected = i == SelectedIndex;
            }
        }

        internal void Select(DependencyObject container)
        {
            int index = Containers.IndexOf(container);
            if (index >= 0) SelectedItem = Items[index];
        }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ListBox), null);

        public ListBox()
        {
            DefaultStyleKey = typeof(ListBox);
        }

        public Style ItemContainerStyle { get { return (Style)GetValue(ItemContainerStyleProperty); } set { SetValue(ItemContainerStyleProperty, value); } }

        /// <summary>
        /// The body is empty, so nothing scrolls, unlike Silverlight's ListBox, which scrolls the
        /// item into view.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ListBoxItem;
            if (container == null) return;
            if (ItemContainerStyle != null && container.Style == null) container.Style = ItemContainerStyle;
            container.IsSelected = Items.IndexOf(item) == SelectedIndex && SelectedIndex >= 0;
        }
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem), null);

        public ListBoxItem()
        {
            DefaultStyleKey = typeof(ListBoxItem);
        }

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled) return;
            e.Handled = true;
            Focus();
            var owner = ItemsControl.ItemsControlFromItemContainer(this) as Selector;
            if (owner != null) owner.Select(this);
        }
    }
}
