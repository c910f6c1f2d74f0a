/*
 * Code-behind for an image upload control: Clear detaches OpenImageBehavior, then sets DataContext
 * to null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin {
    public partial class BookImageUpload : UserControl {
        public BookImageUpload() {
            InitializeComponent();
        }

        public void Clear() {
            OpenImageBehavior.Detach();
            DataContext = null;
        }
    }
}
