/*
 * Event data pairing the clicked ShelfItem with the mouse event that caused the click. Both are
 * required, and position queries are passed on to the stored mouse arguments.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace EvvaTo.Windows.Controls
{
    public class ShelfItemClickedEventArgs : EventArgs
    {
        private readonly MouseEventArgs sourceEventArgs;

        public ShelfItemClickedEventArgs(ShelfItem shelfItem, MouseEventArgs originalEventArgs)
        {
            if (shelfItem == null)
                throw new ArgumentNullException("shelfItem");
            if (originalEventArgs == null)
                throw new ArgumentNullException("originalEventArgs");

            this.ShelfItem = shelfItem;
            this.sourceEventArgs = originalEventArgs;
        }

        public ShelfItem ShelfItem { get; private set; }

        /// <summary>
        /// Returns the pointer position from the original mouse event, measured relative to the
        /// given element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return sourceEventArgs.GetPosition(relativeTo);
        }
    }
}
