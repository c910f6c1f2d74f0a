/*
 * Code-behind for the book edit control: Clear calls teardown on its BuySectionView and
 * BookImageUpload children, detaches two behaviors, then sets DataContext to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin {
    public partial class BookEditView : UserControl {
        public BookEditView() {
            InitializeComponent();
        }

        public void Clear() {
            BuySectionView.Clean();
            BookImageUpload.Clear();
            ShowMessageBoxBehavior.Detach();
            ConfirmCancelBookEdit.Detach();
            DataContext = null;
        }
    }
}
