using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Shows items classified into categories: a shelf per category in a zoomable cabinet, a list
	/// of the categories to navigate by, a filter that narrows every shelf, and a details window
	/// for the clicked item.
	/// </summary>
	[TemplatePart(Name = CabinetTemplatePartName, Type = typeof(Cabinet))]
	[TemplatePart(Name = CategoriesListTemplatePartName, Type = typeof(CategoriesList))]
	[TemplatePart(Name = ItemsFilterTemplatePartName, Type = typeof(IItemsFilter))]
	[TemplatePart(Name = ZoomableBoxTemplatePartName, Type = typeof(IZoomableBox))]
	[TemplatePart(Name = DetailsWindowTemplatePartName, Type = typeof(IDetailsWindow))]
	public class ClassifiedCabinet : Control
	{
		/// <summary>
		/// Identifies <c>CategoriesSource</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategoriesSourceProperty = DependencyProperty.Register("CategoriesSource", typeof(IEnumerable), typeof(ClassifiedCabinet), new PropertyMetadata(OnSourceChanged));
		/// <summary>
		/// Identifies <c>ItemsSource</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ClassifiedCabinet), new PropertyMetadata(OnSourceChanged));
		/// <summary>
		/// Identifies <c>ClassifierFunc</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty ClassifierFuncProperty = DependencyProperty.Register("ClassifierFunc", typeof(Func<object, IEnumerable, IEnumerable>), typeof(ClassifiedCabinet), new PropertyMetadata(OnSourceChanged));
		/// <summary>
		/// Identifies <c>FilterFunc</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty FilterFuncProperty = DependencyProperty.Register("FilterFunc", typeof(Func<string, IEnumerable, IEnumerable>), typeof(ClassifiedCabinet), new PropertyMetadata(OnFilterFuncChanged));
		/// <summary>
		/// Identifies <c>CategoryDisplayMemberPath</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategoryDisplayMemberPathProperty = DependencyProperty.Register("CategoryDisplayMemberPath", typeof(string), typeof(ClassifiedCabinet), null);
		/// <summary>
		/// Identifies <c>ItemTemplate</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ClassifiedCabinet), null);
		/// <summary>
		/// Identifies <c>DetailsTemplate</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty DetailsTemplateProperty = DependencyProperty.Register("DetailsTemplate", typeof(DataTemplate), typeof(ClassifiedCabinet), null);
		/// <summary>
		/// Identifies <c>EmptyContent</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty EmptyContentProperty = DependencyProperty.Register("EmptyContent", typeof(object), typeof(ClassifiedCabinet), null);

		private const string CabinetTemplatePartName = "Cabinet";
		private const string CategoriesListTemplatePartName = "CategoriesList";
		private const string ItemsFilterTemplatePartName = "ItemsFilter";
		private const string ZoomableBoxTemplatePartName = "ZoomableBox";
		private const string DetailsWindowTemplatePartName = "DetailsWindow";

		private Cabinet cabinet;
		private CategoriesList categoriesList;
		private IItemsFilter itemsFilter;
		private IZoomableBox zoomableBox;
		private IDetailsWindow detailsWindow;
		private CategoryCollection categories;
		private bool isChildSizeFixed;

		/// <summary>
		/// Initializes a new instance of <see cref="ClassifiedCabinet"/> class.
		/// </summary>
		public ClassifiedCabinet()
		{
			DefaultStyleKey = typeof(ClassifiedCabinet);
		}

		/// <summary>
		/// Occurs when an item is clicked, before the details window opens; setting Cancel keeps it closed.
		/// </summary>
		public event EventHandler<CancelDetailsWindowEventArgs> CancelDetailsWindow;

		/// <summary>
		/// Occurs when another category is chosen in the categories list.
		/// </summary>
		public event EventHandler<SelectedCategoryChangedEventArgs> SelectedCategoryChanged;

		/// <summary>
		/// Gets or sets the categories, one shelf each.
		/// </summary>
		public IEnumerable CategoriesSource
		{
			get { return (IEnumerable)GetValue(CategoriesSourceProperty); }
			set { SetValue(CategoriesSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets all items; the classifier function puts them on the shelves.
		/// </summary>
		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the function that gives the items of a category from all items.
		/// </summary>
		public Func<object, IEnumerable, IEnumerable> ClassifierFunc
		{
			get { return (Func<object, IEnumerable, IEnumerable>)GetValue(ClassifierFuncProperty); }
			set { SetValue(ClassifierFuncProperty, value); }
		}

		/// <summary>
		/// Gets or sets the function that narrows a category's items by the filter text.
		/// </summary>
		public Func<string, IEnumerable, IEnumerable> FilterFunc
		{
			get { return (Func<string, IEnumerable, IEnumerable>)GetValue(FilterFuncProperty); }
			set { SetValue(FilterFuncProperty, value); }
		}

		/// <summary>
		/// Gets or sets the path to the member of a category that labels its shelf and list entry.
		/// </summary>
		public string CategoryDisplayMemberPath
		{
			get { return (string)GetValue(CategoryDisplayMemberPathProperty); }
			set { SetValue(CategoryDisplayMemberPathProperty, value); }
		}

		/// <summary>
		/// Gets or sets the template of an item on a shelf.
		/// </summary>
		public DataTemplate ItemTemplate
		{
			get { return (DataTemplate)GetValue(ItemTemplateProperty); }
			set { SetValue(ItemTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the template of the item in the details window.
		/// </summary>
		public DataTemplate DetailsTemplate
		{
			get { return (DataTemplate)GetValue(DetailsTemplateProperty); }
			set { SetValue(DetailsTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets what the cabinet shows when no shelf holds an item.
		/// </summary>
		public object EmptyContent
		{
			get { return GetValue(EmptyContentProperty); }
			set { SetValue(EmptyContentProperty, value); }
		}

		/// <summary>
		/// Takes the template's parts and fills them.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (cabinet != null)
			{
				cabinet.ShelfItemClicked -= OnShelfItemClicked;
				cabinet.SizeChanged -= OnCabinetSizeChanged;
			}
			if (categoriesList != null)
			{
				categoriesList.SelectionChanged -= OnCategoriesListSelectionChanged;
			}
			if (itemsFilter != null)
			{
				itemsFilter.FilterTextChanged -= OnFilterTextChanged;
			}

			cabinet = GetTemplateChild(CabinetTemplatePartName) as Cabinet;
			categoriesList = GetTemplateChild(CategoriesListTemplatePartName) as CategoriesList;
			itemsFilter = GetTemplateChild(ItemsFilterTemplatePartName) as IItemsFilter;
			zoomableBox = GetTemplateChild(ZoomableBoxTemplatePartName) as IZoomableBox;
			detailsWindow = GetTemplateChild(DetailsWindowTemplatePartName) as IDetailsWindow;

			if (cabinet != null)
			{
				cabinet.ShelfItemClicked += OnShelfItemClicked;
				cabinet.SizeChanged += OnCabinetSizeChanged;
			}
			if (categoriesList != null)
			{
				categoriesList.SelectionChanged += OnCategoriesListSelectionChanged;
			}
			if (itemsFilter != null)
			{
				itemsFilter.FilterTextChanged += OnFilterTextChanged;
			}

			ShowCategories();
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ClassifiedCabinet)d).CreateCategories();
		}

		private static void OnFilterFuncChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((ClassifiedCabinet)d).Refilter();
		}

		/// <summary>
		/// Wraps the categories anew, following the source collection when it announces changes.
		/// </summary>
		private void CreateCategories()
		{
			if (categories != null)
			{
				categories.DetachFromSourceCollection();
				categories.CollectionChanged -= OnCategoriesChanged;
			}

			categories = CategoriesSource == null ? null : new CategoryCollection(CategoriesSource);
			if (categories != null)
			{
				if (CategoriesSource is INotifyCollectionChanged)
				{
					categories.AttachToSourceCollection(new WeakCollectionChangedListener());
				}
				categories.CollectionChanged += OnCategoriesChanged;
				ClassifyItems();
			}

			ShowCategories();
		}

		private void OnCategoriesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ClassifyItems();
		}

		/// <summary>
		/// Gives each category that has no items yet the items of the classifier function.
		/// </summary>
		private void ClassifyItems()
		{
			foreach (IVisitableCategoryWrapper category in categories.Where(category => category.CategoryItems == null))
			{
				IEnumerable categoryItems = ClassifierFunc == null || ItemsSource == null
					? Enumerable.Empty<object>()
					: ClassifierFunc(category.SourceCategoryObject, ItemsSource);
				category.CategoryItems = new SelfFilteringObservableCollection(categoryItems ?? Enumerable.Empty<object>());
			}

			Refilter();
		}

		private void ShowCategories()
		{
			if (cabinet != null)
			{
				cabinet.ItemsSource = categories;
			}
			if (categoriesList != null)
			{
				categoriesList.ItemsSource = categories;
			}
		}

		/// <summary>
		/// Filters every shelf by the current text, then marks the emptied categories.
		/// </summary>
		private void Refilter()
		{
			if (categories == null)
			{
				return;
			}

			string filterText = itemsFilter == null ? null : itemsFilter.FilterText;
			categories.Accept(new FilterItemsVisitor(filterText, FilterFunc));
			categories.Accept(new UpdateIsEmptyVisitor());
			categories.Accept(new UpdateIsEnabledVisitor(filterText, FilterFunc));
		}

		private void OnFilterTextChanged(object sender, FilterTextChangedEventArgs e)
		{
			Refilter();
		}

		/// <summary>
		/// Raises SelectedCategoryChanged and brings the chosen category's shelf into view.
		/// </summary>
		private void OnCategoriesListSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var newCategory = e.AddedItems.Cast<ICategoryWrapper>().FirstOrDefault();
			var oldCategory = e.RemovedItems.Cast<ICategoryWrapper>().FirstOrDefault();

			if (SelectedCategoryChanged != null)
			{
				SelectedCategoryChanged(this, new SelectedCategoryChangedEventArgs(
					newCategory == null ? null : newCategory.SourceCategoryObject,
					oldCategory == null ? null : oldCategory.SourceCategoryObject));
			}

			var shelf = newCategory == null || cabinet == null ? null : cabinet.ItemContainerGenerator.ContainerFromItem(newCategory) as Shelf;
			if (shelf != null && zoomableBox != null)
			{
				Point shelfPosition = shelf.TransformToVisual(cabinet).Transform(new Point());
				zoomableBox.NavigateToPoint(shelfPosition, zoomableBox.CurrentZoomLevel);
			}
		}

		/// <summary>
		/// Moves step by one item and one shelf, and fixes the box's child size once the cabinet has one.
		/// </summary>
		private void OnCabinetSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (zoomableBox == null)
			{
				return;
			}

			if (cabinet.ItemActualWidth > 0)
			{
				zoomableBox.DeltaX = cabinet.ItemActualWidth;
			}
			if (cabinet.ShelfActualHeight > 0)
			{
				zoomableBox.DeltaY = cabinet.ShelfActualHeight;
			}
			if (!isChildSizeFixed)
			{
				isChildSizeFixed = true;
				zoomableBox.FixChildSize();
			}
		}

		/// <summary>
		/// Raises CancelDetailsWindow and, unless cancelled, shows the item in the details window,
		/// which closes back towards the click.
		/// </summary>
		private void OnShelfItemClicked(object sender, ShelfItemClickedEventArgs e)
		{
			object item = e.ShelfItem.Content;
			var args = new CancelDetailsWindowEventArgs(item);
			if (CancelDetailsWindow != null)
			{
				CancelDetailsWindow(this, args);
			}

			if (args.Cancel || detailsWindow == null)
			{
				return;
			}

			Point position = e.GetPosition(this);
			detailsWindow.ClosedLocationX = position.X;
			detailsWindow.ClosedLocationY = position.Y;
			detailsWindow.Content = item;
			detailsWindow.ShowDialog();
		}
	}
}
