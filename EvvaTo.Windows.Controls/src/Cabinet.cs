/*
 * Lays out a list of category wrappers (ICategoryWrapper) as a stack of Shelf containers, one per
 * category. Each shelf gets two sets of bindings. Its style, label and item templates are bound to
 * this control's Shelf* properties, so one setting reaches every shelf. Its visibility and items
 * are bound to its own wrapper's IsEnabled and CategoryItems. Collection changes attach or detach
 * a listener on each wrapper that raises PropertyChanged, and a wrapper's "IsEmpty" change
 * recomputes the read-only IsEmpty. Arrange gives every shelf the same height, and item clicks
 * from all shelves come out through one ShelfItemClicked event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Tells designers and tools which element type each Style-typed property styles.
    /// </summary>
    [StyleTypedProperty(Property = "ShelfStyle", StyleTargetType = typeof(Shelf))]
    [StyleTypedProperty(Property = "ShelfLabelStyle", StyleTargetType = typeof(ShelfLabel))]
    [StyleTypedProperty(Property = "ShelfItemContainerStyle", StyleTargetType = typeof(ShelfItem))]
    public class Cabinet : ItemsControl, IEventHandler<PropertyChangedEventArgs>
    {
        /// <summary>
        /// These properties are registered with null metadata, so each defaults to null and has no
        /// change callback. The control does not react to them itself; they reach each shelf only
        /// through the bindings made in GetContainerForItemOverride.
        /// </summary>
        public static readonly DependencyProperty ShelfStyleProperty =
           DependencyProperty.Register(
               "ShelfStyle",
               typeof(Style),
               typeof(Cabinet),
               null);

        public static readonly DependencyProperty ShelfLabelStyleProperty =
          DependencyProperty.Register(
              "ShelfLabelStyle",
              typeof(Style),
              typeof(Cabinet),
              null);

        public static readonly DependencyProperty ShelfLabelTemplateProperty =
         DependencyProperty.Register(
             "ShelfLabelTemplate",
             typeof(DataTemplate),
             typeof(Cabinet),
             null);

        public static readonly DependencyProperty ShelfLabelDisplayMemberPathProperty =
            DependencyProperty.Register(
                "ShelfLabelDisplayMemberPath",
                typeof(string),
                typeof(Cabinet),
                null);

        public static readonly DependencyProperty ShelfItemTemplateProperty =
          DependencyProperty.Register(
              "ShelfItemTemplate",
              typeof(DataTemplate),
              typeof(Cabinet),
              null);

        public static readonly DependencyProperty ShelfItemContainerStyleProperty =
          DependencyProperty.Register(
              "ShelfItemContainerStyle",
              typeof(Style),
              typeof(Cabinet),
              null);

        public static readonly DependencyProperty ShelfItemsPanelProperty =
         DependencyProperty.Register(
             "ShelfItemsPanel",
             typeof(ItemsPanelTemplate),
             typeof(Cabinet),
             null);

        public static readonly DependencyProperty EmptyContentProperty =
          DependencyProperty.Register(
              "EmptyContent",
              typeof(object),
              typeof(Cabinet),
              null);

        public static readonly DependencyProperty EmptyContentTemplateProperty =
          DependencyProperty.Register(
              "EmptyContentTemplate",
              typeof(DataTemplate),
              typeof(Cabinet),
              null);

        /// <summary>
        /// Defaults to true, so a cabinet with no items reports empty before any collection change
        /// runs.
        /// </summary>
        public static readonly DependencyProperty IsEmptyProperty =
            DependencyProperty.Register(
                "IsEmpty",
                typeof(bool),
                typeof(Cabinet),
                new PropertyMetadata(true));

        public static readonly DependencyProperty BackgroundTemplateProperty =
           DependencyProperty.Register(
               "BackgroundTemplate",
               typeof(DataTemplate),
               typeof(Cabinet),
               null);

        /// <summary>
        /// Keyed by wrapper so the listener made on attach can be found and detached later. A
        /// wrapper can be tracked only once, because attaching it a second time makes
        /// Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<INotifyPropertyChanged, IEventListener<INotifyPropertyChanged, PropertyChangedEventArgs>> wrappersPropertyChangedListeners = new Dictionary<INotifyPropertyChanged, IEventListener<INotifyPropertyChanged, PropertyChangedEventArgs>>();
        /// <summary>
        /// Backing delegate for the explicit ShelfItemClicked accessors; it stays null until a
        /// handler is added.
        /// </summary>
        private EventHandler<ShelfItemClickedEventArgs> shelfItemClicked;
        
        public Cabinet()
        {
            // Makes the control look up its default style and template under the Cabinet type key.
            DefaultStyleKey = typeof(Cabinet);
        }

        public event EventHandler<ShelfItemClickedEventArgs> ShelfItemClicked
        {
            add { this.shelfItemClicked += value; }
            remove { this.shelfItemClicked -= value; }
        }

        public Style ShelfStyle
        {
            get { return (Style)GetValue(ShelfStyleProperty); }
            set { this.SetValue(ShelfStyleProperty, value); }
        }

        public Style ShelfLabelStyle
        {
            get { return (Style)GetValue(ShelfLabelStyleProperty); }
            set { this.SetValue(ShelfLabelStyleProperty, value); }
        }

        public DataTemplate ShelfLabelTemplate
        {
            get { return (DataTemplate)GetValue(ShelfLabelTemplateProperty); }
            set { this.SetValue(ShelfLabelTemplateProperty, value); }
        }

        public string ShelfLabelDisplayMemberPath
        {
            get { return ((string)(GetValue(ShelfLabelDisplayMemberPathProperty))); }
            set { this.SetValue(ShelfLabelDisplayMemberPathProperty, value); }
        }

        public DataTemplate ShelfItemTemplate
        {
            get { return (DataTemplate)GetValue(ShelfItemTemplateProperty); }
            set { this.SetValue(ShelfItemTemplateProperty, value); }
        }

        public Style ShelfItemContainerStyle
        {
            get { return (Style)GetValue(ShelfItemContainerStyleProperty); }
            set { this.SetValue(ShelfItemContainerStyleProperty, value); }
        }

        public ItemsPanelTemplate ShelfItemsPanel
        {
            get { return (ItemsPanelTemplate)GetValue(ShelfItemsPanelProperty); }
            set { this.SetValue(ShelfItemsPanelProperty, value); }
        }

        public double ShelfActualHeight
        {
            // Reads only the container at index 0 and adds its vertical margins. For example,
            // ActualHeight 100 with margins of Top 5 and Bottom 10 gives 115. The result is 0 when
            // no Shelf has been generated for the first item.
            get
            {
                var firstShelf = ItemContainerGenerator.ContainerFromIndex(0) as Shelf;
                if (firstShelf != null)
                {
                    return firstShelf.ActualHeight + firstShelf.Margin.Top + firstShelf.Margin.Bottom;
                }

                return 0;
            }
        }

        public double ItemActualWidth
        {
            // Walks the shelves in item order and returns the first nonzero width. Shelves that
            // have not measured their items yet report 0 and are skipped, and the result is 0 when
            // none of them has a width.
            get
            {
                var shelves = GetShelves();

                foreach (var shelf in shelves)
                {
                    double width = shelf.ItemActualWidth;
                    if (width != 0)
                    {
                        return width;
                    }
                }

                return 0;
            }
        }

        public object EmptyContent
        {
            get { return GetValue(EmptyContentProperty); }
            set { this.SetValue(EmptyContentProperty, value); }
        }

        public DataTemplate EmptyContentTemplate
        {
            get { return (DataTemplate)GetValue(EmptyContentTemplateProperty); }
            set { this.SetValue(EmptyContentTemplateProperty, value); }
        }

        public bool IsEmpty
        {
            get { return (bool)GetValue(IsEmptyProperty); }
            // Private setter: only UpdateIsEmpty and the Reset branch of OnItemsChanged write this
            // value.
            private set { this.SetValue(IsEmptyProperty, value); }
        }

        public DataTemplate BackgroundTemplate
        {
            get { return (DataTemplate)GetValue(BackgroundTemplateProperty); }
            set { this.SetValue(BackgroundTemplateProperty, value); }
        }

        /// <summary>
        /// Called by the wrapper listeners. The sender is ignored, and any wrapper reporting
        /// "IsEmpty" makes all items be checked again. A notification with a different or empty
        /// property name changes nothing here.
        /// </summary>
        void IEventHandler<PropertyChangedEventArgs>.HandleEvent(
            object sender,
            PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (e.PropertyName == "IsEmpty")
            {
                UpdateIsEmpty();
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Each new shelf forwards its clicks through OnShelfItemClicked, so subscribers see
            // the Cabinet as sender.
            var shelf = new Shelf();
            shelf.ShelfItemClicked += 
                (sender, e) =>
                {
                    this.OnShelfItemClicked(e);
                };

            // These bindings use the Cabinet as source, so changing a Shelf* property later
            // updates every shelf already created.
            BindShelf(shelf, FrameworkElement.StyleProperty, "ShelfStyle");
            BindShelf(shelf, Shelf.LabelStyleProperty, "ShelfLabelStyle");
            BindShelf(shelf, Shelf.LabelTemplateProperty, "ShelfLabelTemplate");
            BindShelf(shelf, Shelf.LabelDisplayMemberPathProperty, "ShelfLabelDisplayMemberPath");
            BindShelf(shelf, ItemsControl.ItemTemplateProperty, "ShelfItemTemplate");
            BindShelf(shelf, ItemsControl.ItemsPanelProperty, "ShelfItemsPanel");
            BindShelf(shelf, Shelf.ItemContainerStyleProperty, "ShelfItemContainerStyle");

            return shelf;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Throws if the item is null or not an ICategoryWrapper.
            var categoryWrapper = GetCategoryWrapper(item);
            Shelf shelf = GetShelf(element);

            // The label is assigned once, not bound, so it shows whatever SourceCategoryObject
            // held when the container was prepared.
            shelf.Label = categoryWrapper.SourceCategoryObject;
            // These two bindings use the item's wrapper as source: a disabled category hides its
            // shelf, and the shelf lists the wrapper's CategoryItems.
            BindShelf(shelf, Shelf.IsVisibleProperty, "IsEnabled", categoryWrapper);
            BindShelf(shelf, ItemsControl.ItemsSourceProperty, "CategoryItems", categoryWrapper);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            Shelf shelf = GetShelf(element);

            // Removes the per-item bindings set in PrepareContainerForItemOverride, so the shelf
            // stops following its old wrapper's visibility and items.
            shelf.ClearValue(Shelf.IsVisibleProperty);
            shelf.ClearValue(ItemsControl.ItemsSourceProperty);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a Shelf is used as its own container, and no new Shelf is
            // created for it.
            return item is Shelf;
        }

        /// <summary>
        /// Reset rebuilds every listener from ItemsSource, and a null ItemsSource means empty. Remove
        /// and Replace detach from e.OldItems[0]; then Add and Replace attach to e.NewItems[0].
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Every path below either throws on a non-wrapper item or recomputes IsEmpty after the
            // listener set has changed.
            base.OnItemsChanged(e);

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Drops all old listeners before rebuilding, because Reset gives no list of
                // removed items.
                ClearCachedWrappers();

                if (ItemsSource == null)
                {
                    // With no ItemsSource, any items added directly are not checked or listened to
                    // here.
                    this.IsEmpty = true;
                }
                else
                {
                    foreach (object item in ItemsSource)
                    {
                        CheckItemType(item);
                        AttachToWrapperPropertyChanged((ICategoryWrapper)item);
                    }
                    // Runs once, after every wrapper has been checked and attached.
                    UpdateIsEmpty();
                }
            }
            else
            {
                // Detached first, so a wrapper replaced by itself keeps the listener attached again.
                if (e.Action == NotifyCollectionChangedAction.Remove ||
                    e.Action == NotifyCollectionChangedAction.Replace)
                {
                    // The cast throws if the removed item is not an ICategoryWrapper.
                    object oldItem = e.OldItems[0];
                    this.DetachFromWrapperPropertyChanged((ICategoryWrapper)oldItem);
                }

                if (e.Action == NotifyCollectionChangedAction.Add ||
                    e.Action == NotifyCollectionChangedAction.Replace)
                {
                    object newItem = e.NewItems[0];
                    CheckItemType(newItem);
                    AttachToWrapperPropertyChanged((ICategoryWrapper)newItem);
                }

                // Runs for every non-Reset action, including Move, which attaches and detaches
                // nothing.
                UpdateIsEmpty();
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Heights are evened out only after the base arrange has set each shelf's
            // ActualHeight.
            Size size = base.ArrangeOverride(finalSize);

            // give all shelves the height of the tallest one
            double maxHeight = 0;
            foreach (Shelf shelf in GetShelves())
            {
                // A shelf's content height is its template root's desired height, which the Height
                // set below does not hold up, so shelves shrink back when content goes.
                var root = VisualTreeHelper.GetChildrenCount(shelf) > 0 ? VisualTreeHelper.GetChild(shelf, 0) as UIElement : null;
                // Worked case: shelf A has ActualHeight 120 and template root desired height 80,
                // so it counts as 80. Shelf B has 100 and 100, so it counts as 100. Both shelves
                // then get Height 100.
                maxHeight = Math.Max(maxHeight, root == null ? shelf.ActualHeight : Math.Min(shelf.ActualHeight, root.DesiredSize.Height));
            }
            // With no generated shelves the maximum stays 0, and existing heights are left as they
            // are.
            if (maxHeight > 0)
            {
                // GetShelves is enumerated a second time here, which queries the container
                // generator again.
                foreach (Shelf shelf in GetShelves())
                {
                    shelf.Height = maxHeight;
                }
            }
            return size;
        }

        /// <summary>
        /// Virtual so a subclass can act on a click before or instead of raising the event. The
        /// event is raised only when a handler is attached.
        /// </summary>
        protected virtual void OnShelfItemClicked(ShelfItemClickedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (this.shelfItemClicked != null)
            {
                this.shelfItemClicked(this, e);
            }
        }

        /// <summary>
        /// Binds a shelf property to a property of the given object; it is used for the per-item
        /// wrapper bindings.
        /// </summary>
        private static void BindShelf(Shelf shelf, DependencyProperty shelfDependencyProperty, string sourcePropertyName, object sourceObject)
        {
            var binding = new Binding(sourcePropertyName);
            binding.Source = sourceObject;
            shelf.SetBinding(shelfDependencyProperty, binding);
        }

        /// <summary>
        /// Throws ArgumentNullException for null and ArgumentException for a non-wrapper, naming
        /// the parameter in both cases.
        /// </summary>
        private static ICategoryWrapper GetCategoryWrapper(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            var categoryWrapper = item as ICategoryWrapper;
            if (categoryWrapper == null)
            {
                throw new ArgumentException("Expected object of type EvvaTo.Windows.Controls.ICategoryWrapper.", "item");
            }

            return categoryWrapper;
        }

        private static Shelf GetShelf(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            var shelf = element as Shelf;
            if (shelf == null)
            {
                throw new ArgumentException("Expected object of type EvvaTo.Windows.Controls.Shelf.", "element");
            }

            return shelf;
        }

        private static void CheckItemType(object item)
        {
            // A null item also fails this test, so null items raise the same
            // InvalidOperationException.
            var isCorrectType = item is ICategoryWrapper;
            if (!isCorrectType)
            {
                throw new InvalidOperationException("Only items of type EvvaTo.Windows.Controls.ICategoryWrapper are supported.");
            }
        }

        private void AttachToWrapperPropertyChanged(ICategoryWrapper wrapper)
        {
            // A wrapper without INotifyPropertyChanged gets no listener, so its IsEmpty is read
            // again only on the next collection change.
            var notifyPropertyChanged = wrapper as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                var wrapperPropertyChangedListener = new WeakPropertyChangedListener();
                wrapperPropertyChangedListener.Attach(notifyPropertyChanged, this);
                this.wrappersPropertyChangedListeners.Add(notifyPropertyChanged, wrapperPropertyChangedListener);
            }
        }

        private void DetachFromWrapperPropertyChanged(ICategoryWrapper wrapper)
        {
            // A wrapper that was never attached is ignored, so detaching it is harmless.
            var notifyPropertyChanged = wrapper as INotifyPropertyChanged;
            if (notifyPropertyChanged != null &&
                this.wrappersPropertyChangedListeners.ContainsKey(notifyPropertyChanged))
            {
                this.wrappersPropertyChangedListeners[notifyPropertyChanged].Detach();
                this.wrappersPropertyChangedListeners.Remove(notifyPropertyChanged);
            }
        }

        private void ClearCachedWrappers()
        {
            // Detaches every listener before the dictionary forgets them, so none stays subscribed
            // to a wrapper.
            foreach (var wrapperListener in this.wrappersPropertyChangedListeners.Values)
            {
                wrapperListener.Detach();
            }

            this.wrappersPropertyChangedListeners.Clear();
        }

        /// <summary>
        /// Overload that binds a shelf property to a property of this Cabinet by name.
        /// </summary>
        private void BindShelf(Shelf shelf, DependencyProperty shelfDependencyProperty, string sourcePropertyName)
        {
            var binding = new Binding(sourcePropertyName);
            binding.Source = this;
            shelf.SetBinding(shelfDependencyProperty, binding);
        }

        private IEnumerable<Shelf> GetShelves()
        {
            IEnumerable<Shelf> shelves;
            if (ItemsSource != null)
            {
                // The query is lazy and is evaluated again on each enumeration. Items without a
                // generated container are skipped, and the cast throws if a container is not a
                // Shelf.
                shelves = from category in ItemsSource.Cast<object>()
                          let shelf = (Shelf)ItemContainerGenerator.ContainerFromItem(category)
                          where shelf != null
                          select shelf;
            }
            else
            {
                // With no ItemsSource there are no shelves, even if items were added directly.
                shelves = new Shelf[] { };
            }

            return shelves;
        }

        private void UpdateIsEmpty()
        {
            // All() returns true on an empty sequence, so a cabinet with no categories counts as
            // empty. Items holds ItemsSource's items, or those added directly when it is null. Cast
            // throws if any item is not an ICategoryWrapper.
            IsEmpty = Items.Cast<ICategoryWrapper>().All(wrapper => wrapper.IsEmpty);
        }
    }
}
