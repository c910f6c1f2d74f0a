using System.Windows.Controls;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// A list box item that can display a category header and its sub-items.
    /// </summary>
    public class CategoriesListItem : ListBoxItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CategoriesListItem"/> class.
        /// </summary>
        public CategoriesListItem()
        {
            // The default style is looked up by this type, so the theme needs a style keyed to
            // CategoriesListItem.
            this.DefaultStyleKey = typeof(CategoriesListItem);
        }
    }
}
