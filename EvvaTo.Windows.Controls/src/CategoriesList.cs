/*
 * A ListBox of category wrappers that shows each category's source object in a CategoriesListItem.
 * The item's enabled state is bound to its wrapper's IsEnabled. The Header and HeaderTemplate
 * properties are only stored here, for the control template to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Tells designers and tools that ItemContainerStyle styles CategoriesListItem containers.
    /// </summary>
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(CategoriesListItem))]
    public class CategoriesList : ListBox
    {
        /// <summary>
        /// Registered with null metadata: the value defaults to null, and no callback runs when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
                "Header",
                typeof(object),
                typeof(CategoriesList),
                null);

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(
                "HeaderTemplate",
                typeof(DataTemplate),
                typeof(CategoriesList),
                null);

        public CategoriesList()
        {
            // Makes the control look up its default style and template under the CategoriesList
            // type key.
            DefaultStyleKey = typeof(CategoriesList);
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CategoriesListItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The as-casts do not throw. A container or item of another type is left with only the
            // base ListBox preparation.
            CategoriesListItem categoriesListItem = element as CategoriesListItem;
            ICategoryWrapper categoryWrapper = item as ICategoryWrapper;

            if (categoriesListItem != null && categoryWrapper != null)
            {
                // A disabled category disables its list item, and the binding follows later
                // changes to the wrapper's IsEnabled.
                var binding = new Binding("IsEnabled");
                binding.Source = categoryWrapper;
                categoriesListItem.SetBinding(IsEnabledProperty, binding);
                // Content and DataContext both get the source category object, so item templates
                // bind to the category itself and not to the wrapper.
                categoriesListItem.Content = categoryWrapper.SourceCategoryObject;
                categoriesListItem.DataContext = categoryWrapper.SourceCategoryObject;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a CategoriesListItem is shown as it is, and no new container
            // is made for it.
            return item is CategoriesListItem;
        }
    }
}
