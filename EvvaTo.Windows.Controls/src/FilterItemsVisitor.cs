/*
 * Applies one filter text and filter function to a category's item collection. It either installs
 * a closure on a SelfFilteringObservableCollection or clears that collection's filter when either
 * setting is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvvaTo.Windows.Controls
{
    internal class FilterItemsVisitor : ICategoryWrapperVisitor
    {
        private readonly string filterText;
        private readonly Func<string, IEnumerable, IEnumerable> filterFunc;

        public FilterItemsVisitor(string filterText, Func<string, IEnumerable, IEnumerable> filterFunc)
        {
            this.filterText = filterText;
            this.filterFunc = filterFunc;
        }

        public void Visit(IVisitableCategoryWrapper categoryWrapper)
        {
            if (categoryWrapper == null)
                throw new ArgumentNullException("categoryWrapper");

            if (categoryWrapper.CategoryItems == null)
                return;

            // Any non-null item collection of another type is rejected with an exception instead
            // of being skipped.
            var collection = categoryWrapper.CategoryItems as SelfFilteringObservableCollection;
            if (collection == null)
                    throw new ArgumentException("Can only refilter the items if the collection is of type SelfFilteringObservableCollection.");

            // A null function or empty text sets FilterFunc to null; otherwise the closure fixes
            // the text, so text "ab" makes each call filterFunc("ab", items).
            if (filterFunc == null || String.IsNullOrEmpty(filterText))
                collection.FilterFunc = null;
            else
                collection.FilterFunc = (collectionItems) => filterFunc(filterText, collectionItems);
        }
    }
}
