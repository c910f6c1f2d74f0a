/*
 * Pushes a TextBox's Text into its binding source on every text change, instead of waiting for the
 * binding's usual update point.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Performs data binding updates on every key stroke
    /// </summary>
    public class UpdateOnEveryKeyStrokeBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += OnAssociatedObjectTextChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unhooks the handler so a detached TextBox no longer updates its source.
            AssociatedObject.TextChanged -= OnAssociatedObjectTextChanged;
        }

        private void OnAssociatedObjectTextChanged(object sender, TextChangedEventArgs e)
        {
            // Expects Text to carry a binding, as the expression is used directly.
            AssociatedObject.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }
    }
}
