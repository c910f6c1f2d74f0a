/*
 * Builds a small ClassifiedCabinet demo in code: three Category objects, nine Item objects, a
 * classifier that puts each item on its category's shelf, and a filter on item names. The two
 * handlers write the opened item or the chosen shelf into the Status text.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvvaTo.Windows.Controls;

namespace ClassifiedCabinetExample
{
    public class Category
    {
        public string Name { get; set; }
    }

    public class Item
    {
        public string Name { get; set; }
        public Category Category { get; set; }
    }

    /// <summary>
    /// A ClassifiedCabinet over three categories: each item goes on its category's shelf, and the
    /// filter keeps the items whose name holds the text.
    /// </summary>
    public partial class MainPage : UserControl
    {
        internal ClassifiedCabinet Cabinet;
        internal TextBlock Status;

        public MainPage()
        {
            InitializeComponent();

            var fruit = new Category { Name = "Fruit" };
            var vegetables = new Category { Name = "Vegetables" };
            var grains = new Category { Name = "Grains" };
            // Category does not override Equals, so items are matched to a shelf by reference and
            // must hold the same instances as CategoriesSource. With the data below, Fruit gets 6
            // items, Vegetables 2 and Grains 1.
            Cabinet.ClassifierFunc = (category, items) => items.Cast<Item>().Where(item => item.Category == category);
            // This is a case-insensitive substring match. "e" keeps 7 of the 9 items (not Plum or
            // Carrot), "AR" keeps Pear, Carrot and Barley, and empty text keeps all of them, since
            // IndexOf returns 0 for it.
            Cabinet.FilterFunc = (text, items) => items.Cast<Item>().Where(item => item.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            Cabinet.ItemsSource = new[]
            {
                new Item { Name = "Apple", Category = fruit },
                new Item { Name = "Pear", Category = fruit },
                new Item { Name = "Plum", Category = fruit },
                new Item { Name = "Cherry", Category = fruit },
                new Item { Name = "Grape", Category = fruit },
                new Item { Name = "Melon", Category = fruit },
                new Item { Name = "Carrot", Category = vegetables },
                new Item { Name = "Leek", Category = vegetables },
                new Item { Name = "Barley", Category = grains },
            };
            Cabinet.CategoriesSource = new ObservableCollection<Category> { fruit, vegetables, grains };
        }

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ClassifiedCabinetExample;component/MainPage.xaml", UriKind.Relative));
        }

        private void OnCancelDetailsWindow(object sender, CancelDetailsWindowEventArgs e)
        {
            // The cast assumes every item in the cabinet is an Item, as set up in the constructor.
            Status.Text = "Details of " + ((Item)e.Item).Name;
        }

        private void OnSelectedCategoryChanged(object sender, SelectedCategoryChangedEventArgs e)
        {
            Status.Text = "Shelf " + ((Category)e.NewCategory).Name;
        }
    }
}
