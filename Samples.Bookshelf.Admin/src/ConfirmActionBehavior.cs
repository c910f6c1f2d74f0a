/*
 * Shows a ConfirmActionWindow in answer to a ConfirmActionMessage sent on the default MVVM Light
 * messenger under the token held in Identity. It passes the user's yes or no back to the message's
 * callback. It registers when the behavior attaches and unregisters when it detaches. Each message
 * sets the window's title and text, shows the window and waits for its Closed event.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    public class ConfirmActionBehavior : Behavior<FrameworkElement>
    {
        private Messenger messenger = (Messenger)Messenger.Default;
        private ConfirmActionWindow childWindow;
        private string identity;

        public ConfirmActionWindow ChildWindow
        {
            get
            {
                return this.childWindow;
            }

            set
            {
                this.childWindow = value;
            }
        }

        public string Identity
        {
            get
            {
                return this.identity;
            }

            set
            {
                this.identity = value;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Identity is read only here, so it must be set before the behavior attaches; a
            // message sent under any other token never reaches this behavior.
            this.messenger.Register<ConfirmActionMessage>(this, this.Identity, this.ConfirmAction);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.messenger.Unregister<ConfirmActionMessage>(this, this.ConfirmAction);
        }

        private void ConfirmAction(ConfirmActionMessage message)
        {
            // Without a window the message is dropped and its callback never runs.
            if (this.ChildWindow == null)
                return;

            if (message.Caption != null)
            {
                this.ChildWindow.Title = message.Caption;
            }

            this.ChildWindow.Text = message.Content;

            EventHandler childWindowClosedHandler = null;

            // The handler removes itself, so each showing reports only once; a null DialogResult,
            // as when the window closes without a button, counts as no.
            childWindowClosedHandler = (s, e) =>
            {
                this.ChildWindow.Closed -= childWindowClosedHandler;

                if (message.Callback != null)
                {
                    message.Callback(this.ChildWindow.DialogResult ?? false);                        
                }
            };

            this.ChildWindow.Closed += childWindowClosedHandler;
            this.ChildWindow.Show();
        }
    }
}
