/*
 * Event data carrying the new filter text, fixed at construction and readable only.
 */
using System;

namespace EvvaTo.Windows.Controls
{
    public class FilterTextChangedEventArgs : EventArgs
    {
        public FilterTextChangedEventArgs(string newFilterText)
        {
            NewFilterText = newFilterText;
        }

        public string NewFilterText { get; private set; }
    }
}
