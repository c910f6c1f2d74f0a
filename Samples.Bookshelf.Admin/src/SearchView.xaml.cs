/*
 * Code-behind for a search view: Clear detaches ConfirmRemoveBook, then sets DataContext to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin {
    public partial class SearchView : UserControl {
        public SearchView() {
            InitializeComponent();
        }

        public void Clear() {
            ConfirmRemoveBook.Detach();
            DataContext = null;
        }
    }
}
