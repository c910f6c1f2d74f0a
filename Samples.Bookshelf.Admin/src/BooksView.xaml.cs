using System.Windows.Controls;
using System.Windows.Navigation;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// The Books page: book search beside the editor of the chosen book.
    /// </summary>
    public partial class BooksView : Page
    {
        public BooksView()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // As ShelvesView does: the views' behaviors leave the messenger and the view models go.
            this.SearchView.Clear();
            this.BookEditView.Clear();
            this.DataContext = null;
        }
    }
}
