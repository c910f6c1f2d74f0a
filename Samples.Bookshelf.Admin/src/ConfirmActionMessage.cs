using System;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Asks the user to confirm an action; a ConfirmActionBehavior whose Identity is the message's
    /// token shows it and calls Callback with the answer (true for yes).
    /// </summary>
    public class ConfirmActionMessage : MessageBase
    {
        public ConfirmActionMessage(string content, Action<bool> callback)
        {
            this.Content = content;
            this.Callback = callback;
        }

        public string Content { get; set; }

        /// <summary>
        /// The confirmation window's title; null keeps the window's own.
        /// </summary>
        public string Caption { get; set; }

        public Action<bool> Callback { get; set; }
    }
}
