/*
 * Checks the rules the control library's jobs depend on by using its classes directly, mostly
 * without a host. It covers how SelfFilteringObservableCollection turns source edits and filter
 * changes into single-item notifications, and how CategoryCollection wraps categories while the
 * filter, emptiness and enabled visitors update the wrappers. It also covers how Cabinet tracks
 * IsEmpty and shelf heights, how DetailsWindow's Closing can cancel, and what the converters
 * accept or refuse. Actions records each notification as "Action@index" so the sequence can be
 * compared exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvvaTo.Windows.Controls;
using Xunit;

namespace Bookshelf.Tests
{
    /// <summary>The rules the control library's jobs rest on, through its own classes.</summary>
    public class ControlLibraryRulesTests
    {
        /// <summary>
        /// A case-sensitive prefix filter over strings; Cast&lt;string&gt; throws if a source holds
        /// anything else.
        /// </summary>
        static readonly Func<IEnumerable, IEnumerable> StartsWithA = items => items.Cast<string>().Where(s => s.StartsWith("a"));

        /// <summary>
        /// Subscribes before any edit and returns the live list, which fills as events arrive.
        /// Remove records the old index and every other action the new one, so a Replace logs its
        /// position in the view.
        /// </summary>
        static List<string> Actions(INotifyCollectionChanged collection)
        {
            var actions = new List<string>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action + "@" + (e.Action == NotifyCollectionChangedAction.Remove ? e.OldStartingIndex : e.NewStartingIndex));
            return actions;
        }

        [Fact]
        public void SelfFilteringCollectionMapsSourceIndexesThroughTheFilter()
        {
            var source = new ObservableCollection<string> { "apple", "bean", "avocado" };
            var filtered = new SelfFilteringObservableCollection(source) { FilterFunc = StartsWithA };
            // Attached before the source edits below, which the filtered view must follow.
            filtered.AttachToSourceCollection(new WeakCollectionChangedListener());
            // Recording starts after attaching, so setting up the view logs nothing.
            var actions = Actions(filtered);

            source.Insert(2, "apricot");   // apple, bean, apricot, avocado
            source.Insert(0, "banana");    // rejected by the filter: no change
            source.RemoveAt(3);            // apricot
            source[1] = "blueberry";       // apple leaves the filtered view
            source[2] = "almond";          // bean is replaced by a passing item
            source[3] = "acorn";           // avocado replaced by acorn, both pass

            // Trace of the view: apple, avocado; then apple, apricot, avocado (Add@1); apricot
            // removed (Remove@1); apple out (Remove@0); almond placed in front of avocado (Add@0);
            // and acorn replacing avocado in place (Replace@1).
            Assert.Equal(new[] { "almond", "acorn" }, filtered.Cast<string>());
            Assert.Equal(new[] { "Add@1", "Remove@1", "Remove@0", "Add@0", "Replace@1" }, actions);
        }

        [Fact]
        public void ChangingTheFilterSendsSingleInsertsAndRemoves()
        {
            var source = new ObservableCollection<string> { "apple", "bean", "avocado", "beet" };
            var filtered = new SelfFilteringObservableCollection(source) { FilterFunc = StartsWithA };
            var actions = Actions(filtered);

            // Going from apple, avocado to apple, bean, beet, the inserts come first at their
            // target places (bean at 1, beet at 2, ahead of avocado). Avocado is then removed at
            // 3, with one item per notification.
            filtered.FilterFunc = items => items.Cast<string>().Where(s => s.Contains("e"));

            Assert.Equal(new[] { "apple", "bean", "beet" }, filtered.Cast<string>());
            Assert.Equal(new[] { "Add@1", "Add@2", "Remove@3" }, actions);

            // A filter that returns null empties the view rather than throwing.
            filtered.FilterFunc = items => null;
            Assert.Empty(filtered.Cast<string>());
        }

        [Fact]
        public void CategoryCollectionWrapsEachCategoryAndTheVisitorsFilterEmptyAndDisable()
        {
            var categories = new ObservableCollection<string> { "a-fruit", "b-veg" };
            var items = new Dictionary<string, string[]> { { "a-fruit", new[] { "apple", "banana" } }, { "b-veg", new[] { "bean" } }, { "c-grain", new string[0] } };
            var collection = new CategoryCollection(categories);
            // Attached before c-grain is added, so the third category also gets a wrapper.
            collection.AttachToSourceCollection(new WeakCollectionChangedListener());
            categories.Add("c-grain");
            foreach (IVisitableCategoryWrapper wrapper in collection)
                wrapper.CategoryItems = new SelfFilteringObservableCollection(items[(string)wrapper.SourceCategoryObject]);
            Func<string, IEnumerable, IEnumerable> filter = (text, source) => source.Cast<string>().Where(s => s.StartsWith(text));
            // A snapshot of the wrappers, so later checks still reach the wrapper that gets
            // removed from the collection.
            var wrappers = collection.ToList();

            // Filter "a" leaves apple in a-fruit and nothing in b-veg or c-grain. The emptiness
            // visitor then reads the filtered items, giving false, true, true, and the enabled
            // visitor leaves only a-fruit enabled.
            collection.Accept(new FilterItemsVisitor("a", filter));
            collection.Accept(new UpdateIsEmptyVisitor());
            collection.Accept(new UpdateIsEnabledVisitor("a", filter));

            Assert.Equal(new[] { "a-fruit", "b-veg", "c-grain" }, wrappers.Select(w => w.SourceCategoryObject));
            Assert.Equal(new[] { "apple" }, wrappers[0].CategoryItems.Cast<string>());
            Assert.Equal(new[] { false, true, true }, wrappers.Select(w => w.IsEmpty));
            Assert.Equal(new[] { true, false, false }, wrappers.Select(w => w.IsEnabled));

            // An empty filter text restores every item, and an empty category stays enabled.
            collection.Accept(new FilterItemsVisitor("", filter));
            collection.Accept(new UpdateIsEmptyVisitor());
            collection.Accept(new UpdateIsEnabledVisitor("", filter));
            Assert.Equal(new[] { "apple", "banana" }, wrappers[0].CategoryItems.Cast<string>());
            Assert.Equal(new[] { true, true, true }, wrappers.Select(w => w.IsEnabled));

            categories.RemoveAt(0);
            // Removing a source category drops its wrapper from the collection.
            Assert.Equal(new object[] { "b-veg", "c-grain" }, collection.Select(w => w.SourceCategoryObject));

            // wrappers[1] is b-veg's wrapper, still in the collection; with a plain List as its
            // items, the filter visitor throws ArgumentException instead of skipping it.
            wrappers[1].CategoryItems = new List<string>();
            Assert.Throws<ArgumentException>(() => collection.Accept(new FilterItemsVisitor("a", filter)));
        }

        [Fact]
        public void CabinetIsEmptyFollowsItsWrappers()
        {
            // One wrapper is empty and the other is not, so IsEmpty starts false.
            var wrappers = new ObservableCollection<object> { new CategoryWrapper("a") { IsEmpty = true }, new CategoryWrapper("b") };
            var cabinet = new Cabinet { ItemsSource = wrappers };
            Assert.False(cabinet.IsEmpty);

            ((CategoryWrapper)wrappers[1]).IsEmpty = true;
            // IsEmpty is true only while every wrapper reports empty, and it follows IsEmpty
            // changes on wrappers already in the source.
            Assert.True(cabinet.IsEmpty);

            wrappers.Add(new CategoryWrapper("c"));
            Assert.False(cabinet.IsEmpty);
            wrappers.RemoveAt(2);
            Assert.True(cabinet.IsEmpty);

            // A wrapper replaced by itself keeps its listener.
            wrappers[1] = wrappers[1];
            ((CategoryWrapper)wrappers[1]).IsEmpty = false;
            Assert.False(cabinet.IsEmpty);

            cabinet.ItemsSource = null;
            // With no wrappers at all, IsEmpty is true.
            Assert.True(cabinet.IsEmpty);
            cabinet.Items.Add(new CategoryWrapper("d"));
            Assert.False(cabinet.IsEmpty);
            // Items are cleared first because an ItemsControl refuses an ItemsSource while Items
            // holds entries; that way the throw checked next comes from the non-wrapper string.
            cabinet.Items.Clear();

            Assert.Throws<InvalidOperationException>(() => cabinet.ItemsSource = new[] { "not a wrapper" });
        }

        [Fact]
        public void CabinetShelvesTakeTheTallestShelfsHeightAndShrinkBack()
        {
            // A host with a RootVisual and Pump supplies a real layout pass, which the
            // ActualHeight checks need.
            var host = new SilverlightHost.Host(new Application());
            var wrappers = new ObservableCollection<object>
            {
                new CategoryWrapper("tall") { IsEnabled = true, CategoryItems = new[] { new Border { Height = 100 } } },
                new CategoryWrapper("short") { IsEnabled = true, CategoryItems = new[] { new Border { Height = 20 } } },
            };
            var cabinet = new Cabinet { ItemsSource = wrappers };
            host.Application.RootVisual = new StackPanel { Children = { cabinet } };
            host.Pump();
            var shelves = wrappers.Select(w => (FrameworkElement)cabinet.ItemContainerGenerator.ContainerFromItem(w)).ToList();
            double tall = shelves[0].ActualHeight;
            Assert.True(tall > 100);
            Assert.Equal(tall, shelves[1].ActualHeight);

            wrappers.RemoveAt(0);
            host.Pump();
            // Without the 100-unit item, the remaining shelf shrinks by the 80-unit difference;
            // for example, 110 becomes 30.
            Assert.Equal(tall - 80, shelves[1].ActualHeight, 3);
        }

        [Fact]
        public void DetailsWindowCloseCanBeCancelled()
        {
            // Used through IDetailsWindow; ShowDialog comes first so there is an open window to
            // close.
            IDetailsWindow window = new DetailsWindow();
            var events = new List<string>();
            bool cancel = true;
            window.Closing += (s, e) => { events.Add("Closing"); e.Cancel = cancel; };
            window.Closed += (s, e) => events.Add("Closed");
            window.Content = "book";
            window.ShowDialog();

            window.Close();
            // A cancelled Closing keeps Closed from firing, and the window stays open for the
            // second Close.
            Assert.Equal(new[] { "Closing" }, events);

            cancel = false;
            window.Close();
            Assert.Equal(new[] { "Closing", "Closing", "Closed" }, events);
            // Closing leaves the content in place.
            Assert.Equal("book", ((ContentControl)window).Content);
        }

        [Fact]
        public void ConvertersGiveTheirResultsAndRefuseOtherValues()
        {
            var culture = CultureInfo.InvariantCulture;
            var visibility = new BooleanToVisibilityConverter();
            // BooleanToVisibilityConverter maps true to Visible and a bool? false to Collapsed,
            // and Inverted swaps the two. Null, non-bool values and ConvertBack all throw.
            Assert.Equal(Visibility.Visible, visibility.Convert(true, typeof(Visibility), null, culture));
            Assert.Equal(Visibility.Collapsed, visibility.Convert((bool?)false, typeof(Visibility), null, culture));
            visibility.Inverted = true;
            Assert.Equal(Visibility.Collapsed, visibility.Convert(true, typeof(Visibility), null, culture));
            Assert.Throws<ArgumentNullException>(() => visibility.Convert(null, typeof(Visibility), null, culture));
            Assert.Throws<ArgumentException>(() => visibility.Convert("yes", typeof(Visibility), null, culture));
            Assert.Throws<NotSupportedException>(() => visibility.ConvertBack(Visibility.Visible, typeof(bool), null, culture));

            var time = new TimeIntervalConverter();
            var second = TimeSpan.FromSeconds(1);
            // TimeIntervalConverter scales a TimeSpan by a double parameter and returns a KeyTime,
            // a Duration or a plain TimeSpan, depending on the target type: 1 s × 1.5 = 1.5 s. A
            // non-double parameter leaves the span unchanged, and a non-TimeSpan value is refused.
            Assert.Equal(TimeSpan.FromSeconds(1.5), ((KeyTime)time.Convert(second, typeof(KeyTime), 1.5, culture)).TimeSpan);
            Assert.Equal(second, ((Duration)time.Convert(second, typeof(Duration), "not a double", culture)).TimeSpan);
            Assert.Equal(TimeSpan.FromSeconds(2), time.Convert(second, typeof(object), 2.0, culture));
            Assert.Throws<ArgumentException>(() => time.Convert(1000, typeof(Duration), null, culture));

            var visual = new DataVisualStructureConverter();
            var book = new Book { Title = "Dune" };
            // With a path and false, the converter returns a TextBlock bound to that property; the
            // binding follows PropertyChanged, so the retitled book shows at once.
            var text = (TextBlock)visual.Convert(book, typeof(object), new DataVisualInfo("Title", false), culture);
            Assert.Equal("Dune", text.Text);
            book.Title = "Emma";
            Assert.Equal("Emma", text.Text);
            // With no path and true, the object itself is returned; a path together with true, or
            // a parameter that is not a DataVisualInfo, throws.
            Assert.Same(book, visual.Convert(book, typeof(object), new DataVisualInfo(null, true), culture));
            Assert.Throws<InvalidOperationException>(() => visual.Convert(book, typeof(object), new DataVisualInfo("Title", true), culture));
            Assert.Throws<ArgumentException>(() => visual.Convert(book, typeof(object), "Title", culture));
        }

        /// <summary>
        /// Raises PropertyChanged on every set, even for an unchanged value, which lets the bound
        /// TextBlock pick up the new title.
        /// </summary>
        class Book : INotifyPropertyChanged
        {
            string title;
            public event PropertyChangedEventHandler PropertyChanged;

            public string Title
            {
                get { return title; }
                set { title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title")); }
            }
        }
    }
}
