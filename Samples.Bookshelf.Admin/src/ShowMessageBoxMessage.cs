using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// A message for the user, shown in a message box by a ShowMessageBoxBehavior.
    /// </summary>
    public class ShowMessageBoxMessage : MessageBase
    {
        public ShowMessageBoxMessage(string content)
        {
            this.Content = content;
        }

        public string Content { get; set; }
    }
}
