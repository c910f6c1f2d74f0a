/*
 * Code-behind for a buy section: Clean detaches two named behaviors and, unlike the Clear methods
 * elsewhere, leaves DataContext set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin {
    public partial class BuySectionView : UserControl {
        public BuySectionView() {
            InitializeComponent();
        }

        public void Clean() {
            UploadBuyLinkImage.Detach();
            ShowMessageBoxBehavior.Detach();
        }
    }
}
