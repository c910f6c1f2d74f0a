/*
 * Trigger action that focuses its target TextBox and selects all of its text, and does nothing
 * when no target is set.
 */
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Samples.Bookshelf.Admin
{
    public class FocusTextBoxAction  : TargetedTriggerAction<TextBox>
    {
        protected override void Invoke(object parameter)
        {
            if (this.Target != null)
            {
                this.Target.Focus();
                this.Target.SelectAll();
            }
        }
    }
}
