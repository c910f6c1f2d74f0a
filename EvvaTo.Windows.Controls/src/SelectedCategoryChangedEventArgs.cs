/*
 * Event data holding the newly and previously selected category objects, both set in the
 * constructor and read-only afterwards.
 */
using System;

namespace EvvaTo.Windows.Controls
{
    public class SelectedCategoryChangedEventArgs : EventArgs
    {
        public SelectedCategoryChangedEventArgs(object newCategory, object oldCategory)
        {
            NewCategory = newCategory;
            OldCategory = oldCategory;
        }

        public object NewCategory { get; private set; }

        public object OldCategory { get; private set; }
    }
}
