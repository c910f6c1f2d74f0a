using System.Windows;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Shows each ShowMessageBoxMessage sent with the "ShowMessageBoxBehavior" token in a message box.
    /// </summary>
    public class ShowMessageBoxBehavior : Behavior<FrameworkElement>
    {
        private const string Token = "ShowMessageBoxBehavior";

        /// <summary>
        /// Nested views each hold a behavior; the first one that gets a message shows it.
        /// </summary>
        private static ShowMessageBoxMessage lastShown;

        protected override void OnAttached()
        {
            base.OnAttached();
            Messenger.Default.Register<ShowMessageBoxMessage>(this, Token, this.ShowMessageBox);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            Messenger.Default.Unregister<ShowMessageBoxMessage>(this, this.ShowMessageBox);
        }

        private void ShowMessageBox(ShowMessageBoxMessage message)
        {
            if (message == lastShown)
            {
                return;
            }

            lastShown = message;
            MessageBox.Show(message.Content);
        }
    }
}
