using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// Represents a page for managing the shelves.
    /// This is a Silverlight page (http://msdn.microsoft.com/en-us/library/ee556493.aspx).
    /// 
    /// Silverlight apps consist of two parts: markup and "code behind".
    /// The markup resides in a XAML file and is responsible for the layout of the UI.
    /// The XAML file for this page is "Views/ShelvesView.xaml".
    /// 
    /// The second part, called "code behind", is normal C# code, and lives in this file.
    /// 
    /// Usually, in the code behind you will find UI logic (such as event handlers). In this 
    /// application we use the Model-View-ViewModel (MVVM) pattern for the UI logic, so there is
    /// next to nothing in this file. The MVVM pattern take advantage of the XAML's data binding 
    /// feature.
    /// </summary>
    public partial class ShelvesView : Page
    {
        #region Methods

        public ShelvesView()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            //XamlBehaviors apparently don't do cleanup when they are removed from the visual tree.
            //We have to unregister the behaviors manually from the messenger.
            this.ConfirmLeaveCategory.Detach();
            this.ConfirmDeleteCategory.Detach();

            //Force destruction of the ViewModel
            this.DataContext = null;
        }

        #endregion

        #region Event Handlers

        private void ConfirmActionWindowMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click in the confirmation window cancels any drag still in progress on the shelf
            // list.
            this.ListBoxDragDropTarget.Cancel();
        }

        private void ListBoxDragDropTargetItemDragCompleted(object sender, ItemDragEventArgs e)
        {
            // After a drag within the list, the dragged shelf is reselected. Only the first
            // dragged item is used, and an empty selection changes nothing.
            var selection = e.Data as System.Collections.ObjectModel.SelectionCollection;
            if (selection != null && selection.Count > 0)
            {
                this.CategoriesListBox.SelectedItem = selection[0].Item;
            }

            ((ShelvesViewModel)this.DataContext).UpdateOrder();
        }

        #endregion
    }
}
