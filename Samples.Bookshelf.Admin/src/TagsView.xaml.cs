/*
 * Code-behind for a tags view that only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin {
    public partial class TagsView : UserControl {
        public TagsView() {
            InitializeComponent();
        }
    }
}
