using System;
using System.IO;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// ViewModel for a single buy link of a book.
    /// </summary>
    public class BuyLinkViewModel : ViewModelBase
    {
        /// <summary>
        /// The <see cref="UseLocalUri" /> property's name.
        /// </summary>
        public const string UseLocalUriPropertyName = "UseLocalUri";

        /// <summary>
        /// The <see cref="ImageRemoteUri" /> property's name.
        /// </summary>
        public const string ImageRemoteUriPropertyName = "ImageRemoteUri";

        /// <summary>
        /// The <see cref="ImageLocalUri" /> property's name.
        /// </summary>
        public const string ImageLocalUriPropertyName = "ImageLocalUri";

        /// <summary>
        /// The <see cref="LocalImageFileName" /> property's name.
        /// </summary>
        public const string LocalImageFileNamePropertyName = "LocalImageFileName";

        private bool useLocalUri;
        private string imageRemoteUri;
        private string imageLocalUri;

        /// <summary>
        /// Initializes a new instance of the BuyLinkViewModel class.
        /// </summary>
        public BuyLinkViewModel(BuyLink buyLinkModel)
        {
            BuyLinkModel = buyLinkModel;
            // Any change to the model, including those made by the setters below, marks this link
            // as modified.
            this.BuyLinkModel.PropertyChanged +=
                delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    this.IsModified = true;
                };

            if (this.BuyLinkModel.ImageUri != null)
            {
                // An image path starting with "~/" counts as local, anything else as remote. A
                // null ImageUri leaves both fields empty and the link in remote mode.
                this.useLocalUri = this.BuyLinkModel.ImageUri.StartsWith("~/");
                if (this.useLocalUri)
                {
                    this.imageLocalUri = this.BuyLinkModel.ImageUri;
                }
                else
                {
                    this.imageRemoteUri = this.BuyLinkModel.ImageUri;
                }
            }

            UploadImageCommand = new RelayCommand(UploadImage);
        }

        /// <summary>
        /// Gets or sets the UseLocalUri property.  
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public bool UseLocalUri
        {
            get
            {
                return this.useLocalUri;
            }

            set
            {
                if (this.useLocalUri == value)
                {
                    return;
                }

                // Switching mode writes the stored URI for the new mode into the model, so the
                // model always holds the URI of the active mode.
                if (value)
                {
                    BuyLinkModel.ImageUri = this.ImageLocalUri;
                }
                else
                {
                    BuyLinkModel.ImageUri = this.ImageRemoteUri;
                }

                this.useLocalUri = value;
                RaisePropertyChanged(UseLocalUriPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the ImageLocalUri property.  
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string ImageLocalUri
        {
            get
            {
                return this.imageLocalUri;
            }

            set
            {
                if (this.imageLocalUri == value)
                {
                    return;
                }

                if (this.UseLocalUri)
                {
                    BuyLinkModel.ImageUri = value;
                }

                this.imageLocalUri = value;
                RaisePropertyChanged(ImageLocalUriPropertyName);
                RaisePropertyChanged(LocalImageFileNamePropertyName);
            }
        }

        public string LocalImageFileName
        {
            get
            {
                // Gives only the file name, for example "~/images/cover.png" gives "cover.png".
                return string.IsNullOrWhiteSpace(ImageLocalUri) ? string.Empty : Path.GetFileName(ImageLocalUri);
            }
        }

        /// <summary>
        /// Gets or sets the ImageRemoteUri property.  
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string ImageRemoteUri
        {
            get
            {
                return this.imageRemoteUri;
            }

            set
            {
                if (this.imageRemoteUri == value)
                {
                    return;
                }

                if (!this.UseLocalUri)
                {
                    BuyLinkModel.ImageUri = value;
                }

                this.imageRemoteUri = value;
                RaisePropertyChanged(ImageRemoteUriPropertyName);
            }
        }

        public ICommand UploadImageCommand { get; private set; }

        public BuyLink BuyLinkModel { get; private set; }

        public bool IsModified { get; set; }

        private void UploadImage()
        {
            // Request an image via the image file dialog
            Action<bool, FileInfo> callback = (result, file) =>
                {
                    if (result)
                    {
                        // Upload selected file
                        var upload = new FileUpload(App.BookshelfUploadImageHandler, file);
                        upload.BeginUploadFile();
                        // The handler is attached after the upload has started, so a completion
                        // raised during BeginUploadFile itself would not reach it.
                        upload.UploadCompleted += BookCoverUploadCompleted;
                    }
                };

            OpenImageMessage msg = new OpenImageMessage(callback);
            // The "UploadBuyLinkImage" token must match the one the receiver registers with, or no
            // dialog opens and the callback never runs.
            Messenger.Default.Send(msg, "UploadBuyLinkImage");
        }

        private void BookCoverUploadCompleted(object sender, FileUploadEventArgs e)
        {
            if (e.Success)
            {
                // Assign the newly uploaded image to the buy link.
                UseLocalUri = true;
                ImageLocalUri = e.FileName;
            }
            else
            {
                ShowMessageBoxMessage message =
                    new ShowMessageBoxMessage("Error uploading image: " + e.ErrorMessage);
                // The "ShowMessageBoxBehavior" token must match the receiver's registration for
                // the error to be shown.
                Messenger.Default.Send(message, "ShowMessageBoxBehavior");
            }
        }
    }
}
