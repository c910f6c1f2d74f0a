/*
 * Exposes editable filter text and an event reporting its changes.
 */
using System;

namespace EvvaTo.Windows.Controls {
    public interface IItemsFilter {
        event EventHandler<FilterTextChangedEventArgs> FilterTextChanged;
        String FilterText { get; set; }
    }
}
