/*
 * Manages the shelves, which are Category objects in IDataContext: selecting, renaming, adding,
 * deleting and reordering them, with each confirmed change sent to the server through
 * SaveToServer. A rename goes into a separate name buffer and reaches the Category only when Save
 * runs. Two flags track whether that buffer has unsaved edits and whether the selected shelf was
 * just added. A change of selection while edits are unsaved waits for a confirmation dialog
 * reached through the messenger, and deletion asks the same way. Command availability is refreshed
 * by hand whenever the selection or the flags change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
    public class ShelvesViewModel : ViewModelBase
    {
        public const string CategoriesPropertyName = "Categories";
        public const string SelectedCategoryPropertyName = "SelectedCategory";
        public const string SelectedCategoryNamePropertyName = "SelectedCategoryName";
        public const string IsLoadingPropertyName = "IsLoading";

        #region Fields

        private readonly IDataContext dataContext;
        private Category selectedCategory;
        /// <summary>
        /// Edit buffer for the selected shelf's name; it can differ from SelectedCategory.Name
        /// until SaveCategory copies it over.
        /// </summary>
        private string selectedCategoryName;
        /// <summary>
        /// Set by renaming a selected shelf and cleared by saving or by switching shelves; it
        /// enables Save and makes a change of selection ask first.
        /// </summary>
        private bool isSelectedCategoryModified;
        /// <summary>
        /// True only for a shelf that AddCategory made, until it is saved; leaving such a shelf
        /// with a yes removes it from the data context.
        /// </summary>
        private bool isSelectedCategoryNew;
        private bool isLoading;
        // A shelf that AddCategory made, until it is selected or, with unsaved edits, declined.
        private Category addedCategory;

        #endregion

        public ShelvesViewModel(IDataContext dataContext)
        {
            this.dataContext = dataContext;

            this.AddCategoryCommand = new RelayCommand(this.AddCategory);
            // Button state follows these predicates only when CanExecuteChanged is raised, which
            // this class does through RaiseCommandCanExecuteChanged.
            this.DeleteCategoryCommand = new RelayCommand(this.DeleteCategory, this.CanDeleteCategory);
            this.SaveCommand = new RelayCommand(this.SaveCategory, this.CanSaveCategory);
        }

        #region Properties

        public ICommand AddCategoryCommand { get; private set; }

        public ICommand DeleteCategoryCommand { get; private set; }

        public ICommand SaveCommand { get; private set; }

        public ObservableCollection<Category> Categories 
        {
            // This is the data context's own collection, so shelves it adds or removes appear here
            // without a separate copy.
            get { return this.dataContext.Categories; }
        }

        public Category SelectedCategory  
        {
            get 
            {
                return this.selectedCategory;
            }

            set
            {
                // Reassigning the current shelf does nothing and does not ask.
                if (this.selectedCategory == value)
                    return;

                // With unsaved edits the field keeps the old shelf; the change, if any, happens
                // later in the confirmation callback.
                if (this.isSelectedCategoryModified)
                {
                    SetSelectedCategoryIfUserIsSure(value);
                }
                else
                {
                    SetSelectedCategory(value);
                }
            }
        }

        public string SelectedCategoryName
        {
            get
            {
                return this.selectedCategoryName;  
            }

            set
            {
                if (this.selectedCategoryName == value)
                    return;

                this.selectedCategoryName = value;
                this.RaisePropertyChanged(SelectedCategoryNamePropertyName);

                // Typing a name while no shelf is selected does not count as an edit.
                if (this.SelectedCategory != null)
                {
                    this.isSelectedCategoryModified = true;
                    this.RaiseCommandCanExecuteChanged(this.SaveCommand);
                }

                string message;

                // Validation runs after the value is stored and Save is refreshed (an invalid name
                // keeps it disabled), so the exception only reports the error to the binding and
                // does not reject the value.
                if (!this.IsCategoryNameValid(this.selectedCategoryName, out message))
                {
                    throw new Exception(message);
                }
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }

            private set
            {
                if (this.isLoading == value)
                    return;

                this.isLoading = value;
                this.RaisePropertyChanged(IsLoadingPropertyName);
            }
        }

        #endregion

        public void Load()
        {
            if (this.dataContext.CategoriesLoaded)
            {
                //Nothing to load.
                //We can select the first category in the list now.
                if (this.Categories.Count > 0)
                {
                    this.SetSelectedCategory(this.Categories[0]);
                }
            }
            else
            {
                // IsLoading is set only when loading has to wait for the data context.
                this.IsLoading = true;

                EventHandler loadCategoriesCompleted = null;
                loadCategoriesCompleted = (s, e) =>
                {
                    this.dataContext.LoadCategoriesCompleted -= loadCategoriesCompleted;
                    // Announcing Categories again makes bindings reread the collection once it is
                    // filled.
                    this.RaisePropertyChanged(CategoriesPropertyName);
                    this.IsLoading = false;

                    //We can select the first category in the list now.
                    if (this.Categories.Count > 0)
                    {
                        // Going through SetSelectedCategory skips the unsaved-edits prompt and
                        // starts with clean flags.
                        this.SetSelectedCategory(this.Categories[0]);
                    }
                };

                this.dataContext.LoadCategoriesCompleted += loadCategoriesCompleted;
                this.dataContext.LoadCategoriesAsync();
            }
        }

        /// <summary>
        /// Makes each shelf's OrderPosition equal its index in Categories, updates only the shelves
        /// whose number changed, then saves. For example, a drag that leaves [C, A, B] with
        /// positions 2, 0, 1 sets C to 0, A to 1 and B to 2, and all three are updated; the save is
        /// requested even when nothing changed.
        /// </summary>
        public void UpdateOrder()
        {
            for (int i=0; i<this.Categories.Count; i++)
            {
                if (this.Categories[i].OrderPosition != i)
                {
                    this.Categories[i].OrderPosition = i;
                    this.dataContext.UpdateCategory(this.Categories[i]);
                }
            }

            this.dataContext.SaveToServer();
        }

        #region DeleteCategory

        private void DeleteCategory()
        {
            if (this.SelectedCategory == null)
                return;

            // The callback runs once the confirmation window closes and reads SelectedCategory at
            // that moment.
            Action<bool> callback = userIsSure =>
            {
                if (userIsSure)
                {
                    Category category = this.SelectedCategory;

                    // A neighbour is selected before removal: the next shelf when the first is
                    // deleted, otherwise the previous one. Deleting index 3 selects index 2, and
                    // deleting index 0 selects index 1. With a single shelf the selection is not
                    // changed.
                    if (this.Categories.Count > 1)
                    {
                        int categoryIndex = this.Categories.IndexOf(category);
                        if (categoryIndex == 0)
                        {
                            // SetSelectedCategory bypasses the leave prompt, so unsaved name edits
                            // on the deleted shelf are discarded.
                            this.SetSelectedCategory(this.Categories[1]);
                        }
                        else
                        {
                            this.SetSelectedCategory(this.Categories[categoryIndex - 1]);
                        }
                    }

                    this.dataContext.RemoveCategory(category);
                    this.dataContext.SaveToServer();
                }
            };

            // The message quotes the stored name, not the edit buffer.
            string message = string.Format("Are you sure you want to delete the \"{0}\" shelf? " +
                                           "You cannot undo this action.", this.SelectedCategory.Name);

            ConfirmActionMessage confirmActionMessage = new ConfirmActionMessage(message, callback);
            Messenger.Default.Send<ConfirmActionMessage>(confirmActionMessage, "ConfirmDeleteCategory");
        }

        private bool CanDeleteCategory()
        {
            return this.SelectedCategory != null;
        }

        #endregion
 
        #region AddCategory

        /// <summary>
        /// OrderPosition = Count puts the new shelf last. It goes into the data context at once and
        /// is marked new when it is selected, so leaving it unsaved removes it again.
        /// </summary>
        private void AddCategory()
        {
            Category category = new Category();
            category.Name = this.GenerateDefaultNameForCategory();
            category.OrderPosition = this.Categories.Count;

            this.dataContext.AddCategory(category);

            // With unsaved edits the selection waits for the user's answer; SetSelectedCategory
            // then marks the new shelf, not the current one.
            this.addedCategory = category;
            this.SelectedCategory = category;
        }

        private string GenerateDefaultNameForCategory()
        {
            const string format = "New Shelf";
            string name = format;
            int index = 1;

            // The bare name is tried first, then numbers from 1: with "New Shelf" and "New Shelf
            // 1" taken, it returns "New Shelf 2". The comparison is case-sensitive.
            while (this.Categories.Any(shelf => shelf.Name == name))
            {
                name = string.Format("{0} {1}", format, index++);
            }

            return name;
        }

        #endregion

        #region SaveCategory

        private void SaveCategory()
        {
            if (!this.isSelectedCategoryModified)
                return;

            // Only here does the edited name reach the Category object; until then the shelf keeps
            // its old name.
            this.SelectedCategory.Name = this.SelectedCategoryName;
            this.dataContext.UpdateCategory(this.SelectedCategory);

            this.dataContext.SaveToServer();

            // Clearing both flags makes a saved new shelf an ordinary one, so leaving it later
            // does not remove it.
            this.isSelectedCategoryModified = false;
            this.isSelectedCategoryNew = false;

            this.RaiseCommandCanExecuteChanged(this.SaveCommand);
        }

        private bool CanSaveCategory()
        {
            string message;
            // Save is enabled only for an edited, valid name; renaming a shelf to another shelf's
            // name keeps it disabled.
            return this.isSelectedCategoryModified && this.IsCategoryNameValid(this.selectedCategoryName, out message);
        }

        #endregion

        #region SetSelectedCategory

        private void SetSelectedCategoryIfUserIsSure(Category value)
        {
            // Runs when the confirmation window closes; userIsSure is false for Cancel.
            Action<bool> callback = userIsSure =>
            {
                if (userIsSure)
                {
                    // An unsaved new shelf exists only in the data context, so discarding it
                    // removes it rather than leaving a default-named shelf behind. It is removed
                    // after the new selection, so a bound list losing it selects nothing new.
                    Category unsavedCategory = this.isSelectedCategoryNew ? this.selectedCategory : null;

                    this.SetSelectedCategory(value);

                    if (unsavedCategory != null)
                    {
                        //remove an unsaved new category if the user does not want to save it
                        this.dataContext.RemoveCategory(unsavedCategory);
                    }
                }
                else
                {
                    // A declined new shelf is dropped again.
                    if (value == this.addedCategory)
                    {
                        this.addedCategory = null;
                        this.dataContext.RemoveCategory(value);
                    }

                    // The field still holds the current shelf; raising the change tells a bound
                    // list that moved ahead to show that shelf again.
                    this.RaisePropertyChanged(SelectedCategoryPropertyName);
                }
            };

            string message = "You have made changes to the current category, but haven't saved them. " +
                             "If you select a different category your changes will be lost. Do you still want " +
                             "to select another category?";
            ConfirmActionMessage confirmActionMessage = new ConfirmActionMessage(message, callback);
            // Only a behavior registered under the token ConfirmLeaveCategory answers; without
            // one, the selection never changes.
            Messenger.Default.Send<ConfirmActionMessage>(confirmActionMessage, "ConfirmLeaveCategory");
        }

        /// <summary>
        /// Clears the flags before switching, so Save starts disabled for the newly selected
        /// category, unless it is the shelf that AddCategory just made: that one is new and modified.
        /// </summary>
        private void SetSelectedCategory(Category value)
        {
            // addedCategory is cleared on every call, so its mark applies to one selection only;
            // any shelf other than the one just added starts with both flags false.
            this.isSelectedCategoryNew = value != null && value == this.addedCategory;
            this.isSelectedCategoryModified = this.isSelectedCategoryNew;
            this.addedCategory = null;
            this.RaiseCommandCanExecuteChanged(this.SaveCommand);

            this.selectedCategory = value;
            this.RaisePropertyChanged(SelectedCategoryPropertyName);

            //Force Save and DeleteCategory commands recalculate availability
            this.RaiseCommandCanExecuteChanged(this.SaveCommand);
            this.RaiseCommandCanExecuteChanged(this.DeleteCategoryCommand);

            // The field is written directly because the property setter would mark the shelf
            // modified and could throw on an invalid stored name.
            this.selectedCategoryName = this.selectedCategory == null ?
                string.Empty : this.selectedCategory.Name;
            this.RaisePropertyChanged(SelectedCategoryNamePropertyName);

            // Save's availability checks this name, so it is recalculated once more.
            this.RaiseCommandCanExecuteChanged(this.SaveCommand);
        }

        #endregion

        #region IsNameValid

        private bool IsCategoryNameValid(string name, out string errorMessage)
        {
            errorMessage = null;

            // Null, empty and whitespace-only names are rejected.
            if (string.IsNullOrWhiteSpace(name))
            {
                errorMessage = "The category name cannot be empty.";
                return false;
            }

            // The selected shelf is left out, so keeping its own name is valid; the comparison is
            // case-sensitive, so "Fiction" and "fiction" can both exist.
            bool nameIsUnique = this.Categories
                .All(category => !(category.Name == name && category != this.SelectedCategory));

            if (!nameIsUnique)
            {
                errorMessage = "There is already a category with this name.";
                return false;
            }

            return true;
        }

        #endregion

        #region helper methods

        private void RaiseCommandCanExecuteChanged(ICommand command)
        {
            // Debug.Assert checks only in debug builds; otherwise a command that isn't a
            // RelayCommand is skipped by the null check below.
            Debug.Assert(command != null, "The command object shouldn't be null.");
            Debug.Assert(command is RelayCommand, "This method only supports commands of type RelayCommand.");

            RelayCommand relayCommand = command as RelayCommand;
            if (relayCommand != null)
            {
                relayCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion
    }
}
