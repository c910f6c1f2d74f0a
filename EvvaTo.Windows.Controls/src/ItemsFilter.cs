using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvvaTo.Windows.Controls
{
	/// <summary>
	/// Default implementation of filter control that allows to filter items list by text.
	/// </summary>
	[TemplatePart(Name = FilterTextBoxTemplatePartName, Type = typeof(TextBox))]
	[TemplatePart(Name = ClearFilterButtonTemplatePartName, Type = typeof(ButtonBase))]
	public class ItemsFilter : Control, IItemsFilter
	{
		/// <summary>
		/// Identifies <c>Header</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ItemsFilter), null);
		/// <summary>
		/// Identifies <c>HeaderTemplate</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(ItemsFilter), null);
		/// <summary>
		/// Identifies <c>FilterText</c> dependency property.
		/// </summary>
		public static readonly DependencyProperty FilterTextProperty = DependencyProperty.Register("FilterText", typeof(string), typeof(ItemsFilter), new PropertyMetadata(string.Empty));

		private const string ClearFilterButtonTemplatePartName = "ClearFilterButton";
		private const string FilterTextBoxTemplatePartName = "FilterTextBox";

		private ButtonBase clearFilterButton;
		private TextBox filterTextBox;

		/// <summary>
		/// Occurs when <see cref="FilterText"/> property value changes.
		/// </summary>
		public event EventHandler<FilterTextChangedEventArgs> FilterTextChanged;

		/// <summary>
		/// Initializes a new instance of <see cref="ItemsFilter"/> class.
		/// </summary>
		public ItemsFilter()
		{
			// Derived controls also use the ItemsFilter default style unless they set their own
			// key.
			DefaultStyleKey = typeof(ItemsFilter);
		}

		/// <summary>
		/// Gets or sets filter header.
		/// </summary>
		/// <value>
		/// Filter header. Default value is <c>null</c>.
		/// </value>
		public object Header
		{
			get { return GetValue(HeaderProperty); }
			set { SetValue(HeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets filter header template.
		/// </summary>
		/// <value>
		/// Filter header template. Default value is <c>null</c>.
		/// </value>
		public DataTemplate HeaderTemplate
		{
			get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
			set { SetValue(HeaderTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the filter text.
		/// </summary>
		/// <value>
		/// The filter text. Default value is empty string.
		/// </value>
		public string FilterText
		{
			get { return (string)GetValue(FilterTextProperty); }
			set { SetValue(FilterTextProperty, value); }
		}

		private ButtonBase ClearFilterButton
		{
			get { return clearFilterButton; }
			set
			{
				// Unhooks the old part before hooking the new one, so reapplying a template leaves
				// no stale or duplicate Click handler.
				if (clearFilterButton != null)
				{
					clearFilterButton.Click -= OnClearFilterButtonClick;
				}

				clearFilterButton = value;

				if (clearFilterButton != null)
				{
					clearFilterButton.Click += OnClearFilterButtonClick;
				}
			}
		}

		private TextBox FilterTextBox
		{
			get { return filterTextBox; }
			set
			{
				// Same swap as the button, for TextChanged.
				if (filterTextBox != null)
				{
					filterTextBox.TextChanged -= OnFilterTextBoxTextChanged;
				}

				filterTextBox = value;

				if (filterTextBox != null)
				{
					filterTextBox.TextChanged += OnFilterTextBoxTextChanged;
				}
			}
		}

		/// <summary>
		/// Builds the visual tree for the <see cref="ItemsFilter"/> control when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			ClearFilterButton = GetTemplateChild(ClearFilterButtonTemplatePartName) as ButtonBase;
			FilterTextBox = GetTemplateChild(FilterTextBoxTemplatePartName) as TextBox;

			// Update filter text after template applied
			string filterText = FilterTextBox == null ? string.Empty : FilterTextBox.Text;

			// The text box wins: a FilterText set before the template applies is replaced by its
			// text. A template without a text box resets the value to empty. The event fires only
			// on a real difference.
			if (FilterText != filterText)
			{
				FilterText = filterText;

				OnFilterTextChanged();
			}
		}

		/// <summary>
		/// Clears filter text.
		/// </summary>
		protected virtual void OnClearFilterButtonClick()
		{
			if (FilterTextBox != null)
			{
				// Clears through the text box so its TextChanged handler updates FilterText and
				// raises the event. Without a text box the click does nothing.
				FilterTextBox.Text = string.Empty;
			}
		}

		/// <summary>
		/// Called when the value of the <see cref="FilterText"/> property has changed.
		/// </summary>
		protected virtual void OnFilterTextChanged()
		{
			if (FilterTextChanged != null)
			{
				FilterTextChanged(this, new FilterTextChangedEventArgs(FilterText));
			}
		}

		private void OnClearFilterButtonClick(object sender, RoutedEventArgs e)
		{
			OnClearFilterButtonClick();
		}

		private void OnFilterTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			// FilterTextProperty has no change callback, so setting FilterText in code raises no
			// event. The handler is attached only while FilterTextBox holds the box, so it is not
			// null here.
			FilterText = FilterTextBox.Text;

			OnFilterTextChanged();
		}
	}
}
