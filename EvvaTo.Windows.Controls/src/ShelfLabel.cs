/*
 * Content control that only sets its default style key to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvvaTo.Windows.Controls
{
    public class ShelfLabel : ContentControl
    {
        public ShelfLabel()
        {
            DefaultStyleKey = typeof(ShelfLabel);
        }
    }
}
