// What the XAML build step generates for each view: InitializeComponent, which loads the view's
// .xaml, and the fields of its named elements.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Samples.Bookshelf.Admin
{
    public partial class App
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/App.xaml", UriKind.Relative));
        }
    }

    public partial class MainPage
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/MainPage.xaml", UriKind.Relative));
        }
    }

    public partial class ShelvesView
    {
        internal ConfirmActionBehavior ConfirmLeaveCategory;
        internal ConfirmActionBehavior ConfirmDeleteCategory;
        internal ListBoxDragDropTarget ListBoxDragDropTarget;
        internal ListBox CategoriesListBox;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/ShelvesView.xaml", UriKind.Relative));
        }
    }

    public partial class BooksView
    {
        internal SearchView SearchView;
        internal BookEditView BookEditView;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/BooksView.xaml", UriKind.Relative));
        }
    }

    public partial class SearchView
    {
        internal ConfirmActionBehavior ConfirmRemoveBook;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/SearchView.xaml", UriKind.Relative));
        }
    }

    public partial class BookEditView
    {
        internal BuySectionView BuySectionView;
        internal BookImageUpload BookImageUpload;
        internal ShowMessageBoxBehavior ShowMessageBoxBehavior;
        internal ConfirmActionBehavior ConfirmCancelBookEdit;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/BookEditView.xaml", UriKind.Relative));
        }
    }

    public partial class TagsView
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/TagsView.xaml", UriKind.Relative));
        }
    }

    public partial class BuySectionView
    {
        internal OpenImageBehavior UploadBuyLinkImage;
        internal ShowMessageBoxBehavior ShowMessageBoxBehavior;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/BuySectionView.xaml", UriKind.Relative));
        }
    }

    public partial class BookImageUpload
    {
        internal OpenImageBehavior OpenImageBehavior;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/BookImageUpload.xaml", UriKind.Relative));
        }
    }

    public partial class ConfirmActionWindow
    {
        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/Samples.Bookshelf.Admin;component/ConfirmActionWindow.xaml", UriKind.Relative));
        }
    }
}
