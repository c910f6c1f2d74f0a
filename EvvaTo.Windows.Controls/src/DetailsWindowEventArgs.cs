using System;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Event arguments when adding a new window.
    /// </summary>
    public class DetailsWindowEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the DetailsWindowEventArgs class.
        /// </summary>
        /// <param name="item">The item the DetailsWindow needs to handle</param>
        public DetailsWindowEventArgs(object item)
        {
            // Null is accepted and stored as is; handlers must allow for a null Item.
            Item = item;
        }

        /// <summary>
        /// Gets the item the DetailsWindow needs to handle.
        /// </summary>
        public object Item { get; private set; }
    }
}
