/*
 * Answers OpenImageMessage sent on the default messenger under the Identity token. It shows a
 * single-selection open-file dialog filtered to .jpg and .png files, then passes the outcome to
 * the message's callback. It registers on attach and unregisters on detach, so Identity must be
 * set before the behavior attaches.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    public class OpenImageBehavior : Behavior<FrameworkElement>
    {
        private Messenger messenger = (Messenger)Messenger.Default;
        private string identity;
        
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
            this.messenger.Register<OpenImageMessage>(this, this.Identity, this.OpenImage);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.messenger.Unregister<OpenImageMessage>(this, this.OpenImage);
        }

        private void OpenImage(OpenImageMessage message)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Images (*.jpg;*.png) | *.jpg ; *.png";
            openFileDialog.Multiselect = false;

            // A null result from ShowDialog counts as not selected; the callback then gets false
            // and a null file.
            bool selected = openFileDialog.ShowDialog() ?? false;
            FileInfo selectedFile = null;

            if (selected)
            {
                selectedFile = openFileDialog.Files.FirstOrDefault();
            }

            message.Callback(selected, selectedFile);
        }
    }
}
