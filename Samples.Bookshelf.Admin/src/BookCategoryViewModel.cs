/*
 * Pairs a Category, fixed at construction, with an IsEnabled flag for binding, reporting changes
 * to the flag through the IsEnabledPropertyName constant.
 */
using GalaSoft.MvvmLight;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// A shelf in the book editor, ticked when the book stands on it.
    /// </summary>
    public class BookCategoryViewModel : ViewModelBase
    {
        public const string IsEnabledPropertyName = "IsEnabled";

        private bool isEnabled;

        public BookCategoryViewModel(Category category)
        {
            this.Category = category;
        }

        public Category Category { get; private set; }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                // Setting the current value again raises no notification, so bindings hear only
                // real changes.
                if (this.isEnabled == value)
                    return;

                this.isEnabled = value;
                this.RaisePropertyChanged(IsEnabledPropertyName);
            }
        }
    }
}
