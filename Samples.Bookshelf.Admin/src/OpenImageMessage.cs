using System;
using System.IO;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Message requesting an image file; the callback receives whether a
    /// file was chosen and the chosen file.
    /// </summary>
    internal class OpenImageMessage : MessageBase
    {
        /// <summary>
        /// Initializes a new instance of the OpenImageMessage class.
        /// </summary>
        public OpenImageMessage(Action<bool, FileInfo> callback)
        {
            // A null callback is rejected here, so receivers can invoke Callback without checking
            // it for null.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            Callback = callback;
        }

        public Action<bool, FileInfo> Callback { get; set; }
    }
}
