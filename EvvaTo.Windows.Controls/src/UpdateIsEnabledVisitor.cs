/*
 * Enables or disables a category wrapper based on whether it is empty and on the current filter
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvvaTo.Windows.Controls
{
    internal class UpdateIsEnabledVisitor : ICategoryWrapperVisitor
    {
        private string filterText;
        private Func<string, IEnumerable, IEnumerable> filterFunc;

        public UpdateIsEnabledVisitor(string filterText, Func<string, IEnumerable, IEnumerable> filterFunc)
        {
            this.filterText = filterText;
            this.filterFunc = filterFunc;
        }

        public void Visit(IVisitableCategoryWrapper categoryWrapper)
        {
            if (categoryWrapper == null)
                throw new ArgumentNullException("categoryWrapper");

            // Only an empty category under an active filter is disabled. For example, IsEmpty true
            // with text "x" and a function set gives false, while empty text keeps it true.
            categoryWrapper.IsEnabled = !categoryWrapper.IsEmpty || filterFunc == null || String.IsNullOrEmpty(filterText);
        }
    }
}
