/*
 * Holds the book search criteria (free text, one category and the selected tags), runs searches
 * through IDataContext and exposes the results for binding. Load fills the tags and then the
 * categories, either at once or after the data context's asynchronous load; ClearFilter then
 * resets every criterion and runs a first search. Each search sets IsSearching until its callback
 * replaces FoundBooks. Removing a book asks for confirmation through a ConfirmActionMessage and
 * acts only on a yes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
    public class SearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Name of the placeholder at index 0 of the category list; Search recognises the
        /// placeholder by reference, not by this name.
        /// </summary>
        private const string AnyCategoryName = "Any Category";

        public const string SearchTextPropertyName = "SearchText";
        public const string AvailableCategoriesPropertyName = "AvailableCategories";
        public const string SelectedCategoryPropertyName = "SelectedCategory";
        public const string FoundBooksPropertyName = "FoundBooks";
        public const string IsSearchingPropertyName = "IsSearching";

        #region Fields

        private readonly IDataContext dataContext;
        private string searchText;
        /// <summary>
        /// Null until SetCategories runs, which is why Search and ClearFilter check it.
        /// </summary>
        private List<Category> availableCategories;
        private Category selectedCategory;        
        private ObservableCollection<Book> foundBooks;
        private bool isSearching;

        #endregion

        public SearchViewModel(IDataContext dataContext)
        {
            this.dataContext = dataContext;

            this.SearchCommand = new RelayCommand(this.Search);
            this.ClearFilterCommand = new RelayCommand(this.ClearFilter);
            this.RemoveBookCommand = new RelayCommand<Book>(this.RemoveBook);
            this.SearchTags = new TagsViewModel(dataContext);
        }

        #region Properties

        public string SearchText
        {
            get
            {
                return this.searchText;
            }
            set
            {
                if (this.searchText == value)
                    return;

                this.searchText = value;
                this.RaisePropertyChanged(SearchTextPropertyName);
            }
        }

        public IEnumerable<Category> AvailableCategories
        {
            get
            {
                return this.availableCategories;
            }
        }

        public Category SelectedCategory
        {
            get
            {
                return this.selectedCategory;
            }
            set
            {
                if (this.selectedCategory == value)
                    return;

                this.selectedCategory = value;
                this.RaisePropertyChanged(SelectedCategoryPropertyName);
            }
        }

        public ObservableCollection<Book> FoundBooks
        {
            get
            {
                return this.foundBooks;
            }
            set
            {
                if (this.foundBooks == value)
                    return;

                this.foundBooks = value;
                this.RaisePropertyChanged(FoundBooksPropertyName);
            }
        }

        public bool IsSearching
        {
            get
            {
                return this.isSearching;
            }
            set
            {
                if (this.isSearching == value)
                    return;

                this.isSearching = value;
                this.RaisePropertyChanged(IsSearchingPropertyName);
            }
        }

        public TagsViewModel SearchTags { get; private set; }

        public ICommand SearchCommand { get; private set; }

        public ICommand ClearFilterCommand { get; private set; }

        public ICommand RemoveBookCommand { get; private set; }

        #endregion

        public void Load()
        {
            this.SearchTags.Load();
            
            // Categories already in the data context are used directly; otherwise the same two
            // steps run once the asynchronous load reports completion.
            if (this.dataContext.CategoriesLoaded)
            {
                this.SetCategories();
                this.ClearFilter();
            }
            else
            {
                EventHandler loadCategoriesCompleted = null;

                loadCategoriesCompleted = (s, e) =>
                {
                    // Unsubscribing first keeps this handler from running on any later completion
                    // event.
                    this.dataContext.LoadCategoriesCompleted -= loadCategoriesCompleted;
                    this.SetCategories();
                    this.ClearFilter();
                };

                this.dataContext.LoadCategoriesCompleted += loadCategoriesCompleted;
                this.dataContext.LoadCategoriesAsync();
            }
        }

        private void SetCategories()
        {
            // A fresh list copies the data context's categories as they are now; later changes
            // there show up only when this runs again.
            this.availableCategories = new List<Category>();
            this.availableCategories.Add(new Category { Name = AnyCategoryName });
            this.availableCategories.AddRange(this.dataContext.Categories);

            this.RaisePropertyChanged(AvailableCategoriesPropertyName);
            // Selecting index 0, the placeholder, means no category filter.
            this.SelectedCategory = this.availableCategories[0];
        }

        private void Search()
        {
            this.IsSearching = true;

            Category category = null;
            // The category filter stays null when categories aren't loaded or when the placeholder
            // is selected; any other choice is passed on.
            if (this.availableCategories != null && this.SelectedCategory != this.availableCategories[0])
            {
                category = this.SelectedCategory;
            }            

            // Every result set gets a new collection, so the view learns of it through FoundBooks
            // rather than through collection changes.
            Action<IEnumerable<Book>> callback=books => 
            {
                this.FoundBooks = new ObservableCollection<Book>(books);
                this.IsSearching = false;
            };

            this.dataContext.SearchBooksAsync
                (this.SearchText, category, this.SearchTags.SelectedTags, callback);
        }

        private void ClearFilter()
        {
            // The criteria are reset first and the search runs last, so the results match the
            // cleared filter: empty text, the placeholder category and no tags.
            this.SearchText = string.Empty;

            if (this.availableCategories != null)
            {
                this.SelectedCategory = this.availableCategories[0];
            }

            this.SearchTags.ClearSelectedTags();
            this.Search();
        }

        private void RemoveBook(Book book)
        {
            Action<bool> callback = userIsSure =>
            {
                // A no from the user leaves the book in place; a yes removes it from the shown
                // results, then from the data context, and then saves to the server.
                if (userIsSure)
                {
                    this.foundBooks.Remove(book);
                    this.dataContext.RemoveBook(book);
                    this.dataContext.SaveToServer();
                }
            };

            string message = string.Format("Are you sure you want to remove the book \"{0}\"? " +
                                           "You cannot undo this action.", book.Title);

            ConfirmActionMessage confirmActionMessage = new ConfirmActionMessage(message, callback);
            // Only a behavior registered under the token ConfirmRemoveBook receives this; if none
            // is registered, the callback never runs.
            Messenger.Default.Send<ConfirmActionMessage>(confirmActionMessage, "ConfirmRemoveBook");
        }
    }
}
