using GalaSoft.MvvmLight;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// View model of the Books page; the page's search and edit views have view models of their own.
    /// </summary>
    public class BooksViewModel : ViewModelBase
    {
        public BooksViewModel(IDataContext dataContext)
        {
        }
    }
}
