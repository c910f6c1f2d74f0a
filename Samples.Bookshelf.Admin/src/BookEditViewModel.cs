/*
 * Edits one book at a time and writes the differences back through IDataContext. Selecting a book
 * snapshots its fields, starts loading its buy links and category links, and hooks change events
 * from the book, tags, links and categories; each event sets canSave through UpdateCanSave.
 * Leaving a book with unsaved edits waits for a ConfirmActionMessage answer sent through the MVVM
 * Light Messenger, and cover picking and message boxes also go out as messages with string tokens.
 * SaveBook diffs the edited links and categories against the loaded baselines, makes the matching
 * add, update and remove calls, then calls SaveToServer with a completion action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Samples.Bookshelf.Admin.DataServices;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Samples.Bookshelf.Admin
{
    /// <summary>
    /// View model behind the book edit screen: holds the selected book, its tags, buy links and
    /// categories, tracks unsaved changes through canSave, and writes everything to the server in
    /// one SaveToServer batch (a new book first goes alone, to get its ID).
    /// </summary>
    public class BookEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Loads on this context report back through callbacks or the LoadCategoriesCompleted
        /// event, and the add, update and remove calls in SaveBook are followed by SaveToServer
        /// with a completion action.
        /// </summary>
        private readonly IDataContext dataContext;

        /// <summary>
        /// Names passed to RaisePropertyChanged by the matching setters below, so listeners know
        /// which property changed.
        /// </summary>
        public const string CurrentBookPropertyName = "CurrentBook";
        public const string CurrentBookTagsPropertyName = "CurrentBookTags";
        public const string IsUploadingBookCoverPropertyName = "IsUploadingBookCover";
        public const string IsSavingPropertyName = "IsSaving";
        public const string IsLoadingBuySectionPropertyName = "IsLoadingBuySection";
        public const string IsLoadingCategoriesPropertyName = "IsLoadingCategories";
        public const string CurrentBookBuyLinksPropertyName = "CurrentBookBuyLinks";
        public const string BookCategoriesPropertyName = "BookCategories";

        #region Data Model Properties

        private Book currentBook;
        /// <summary>
        /// Setting a different book goes through SetCurrentBook, either at once or, with unsaved
        /// edits, only once the user confirms; until then the getter still returns the old book.
        /// Setting the same reference does nothing.
        /// </summary>
        public Book CurrentBook
        {
            get
            {
                return currentBook;
            }
            set
            {
                if (currentBook == value)
                    return;

                if (canSave)
                {
                    // Ask the user to confirm abandoning his changes before proceeding..
                    //
                    Action<bool> onConfirm =
                        delegate(bool result)
                        {
                            if(result)
                            {
                                // User confirmed abandoning his changes, go ahead
                                // and abandon them and select the new book..
                                //
                                CancelChanges();
                                SetCurrentBook(value);
                            }
                        };

                    string message = "You have made changes to this book and haven't saved them. Are you sure you want to select another?";
                    var confirmMessage = new ConfirmActionMessage(message, onConfirm);
                    // Only onConfirm calls SetCurrentBook here, so the selection changes only if
                    // the receiver registered for this token calls it with true.
                    Messenger.Default.Send(confirmMessage, "ConfirmCancelBookEdit");
                }
                else
                {
                    SetCurrentBook(value);
                }
            }
        }

        private TagsViewModel currentBookTags;
        public TagsViewModel CurrentBookTags
        {
            get
            {
                return currentBookTags;
            }
            set
            {
                if (currentBookTags == value)
                    return;

                currentBookTags = value;
                RaisePropertyChanged(CurrentBookTagsPropertyName);
            }
        }

        private bool isUploadingBookCover;
        /// <summary>
        /// True from the start of a cover upload until BookCoverUploadCompleted runs, whatever the
        /// outcome.
        /// </summary>
        public bool IsUploadingBookCover
        {
            get
            {
                return isUploadingBookCover;
            }
            set
            {
                if (isUploadingBookCover == value)
                    return;

                isUploadingBookCover = value;
                RaisePropertyChanged(IsUploadingBookCoverPropertyName);
            }
        }

        /// <summary>
        /// True only while a current, valid book has an edit since it was selected, loaded or
        /// saved; SaveBookCommand and SaveBook both check it.
        /// </summary>
        private bool canSave;

        /// <summary>
        /// SaveBookCommand can run only while canSave is true; UpdateCanSave refreshes that state
        /// on each change.
        /// </summary>
        public ICommand SaveBookCommand { get; private set; }
        public ICommand AddBookCommand { get; private set; }
        public ICommand UploadBookCoverCommand { get; private set; }
        public ICommand AddBuyLinkCommand { get; private set; }
        public ICommand RemoveBuyLinkCommand { get; private set; }

        /// <summary>
        /// True while the current book is the one AddBook made and has not yet been sent; SaveBook
        /// clears it before the first SaveToServer.
        /// </summary>
        private bool isNew = false;
        // The book that AddBook made, until it becomes the current book or is declined.
        private Book addedBook;

        private bool isSaving;
        /// <summary>
        /// Set by SaveBook once both checks pass and cleared in the save completion, not after a
        /// new book's first round trip.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return isSaving;
            }
            set
            {
                if (isSaving == value)
                    return;

                isSaving = value;
                RaisePropertyChanged(IsSavingPropertyName);
            }
        }

        private bool isLoadingBuySection;
        /// <summary>
        /// True from SetCurrentBook until OnBuyLinksLoaded receives the links.
        /// </summary>
        public bool IsLoadingBuySection
        {
            get
            {
                return isLoadingBuySection;
            }
            set
            {
                if (isLoadingBuySection == value)
                    return;

                isLoadingBuySection = value;
                RaisePropertyChanged(IsLoadingBuySectionPropertyName);
            }
        }

        private bool isLoadingCategories;
        /// <summary>
        /// True from SetCurrentBook until OnBookCategoriesLoaded receives the book's category
        /// links.
        /// </summary>
        public bool IsLoadingCategories
        {
            get
            {
                return isLoadingCategories;
            }
            set
            {
                if (isLoadingCategories == value)
                    return;

                isLoadingCategories = value;
                RaisePropertyChanged(IsLoadingCategoriesPropertyName);
            }
        }

        /// <summary>
        /// Buy links as last loaded or saved; UpdateBuyLinks diffs the edited collection against
        /// this to decide adds and removals.
        /// </summary>
        private IEnumerable<BuyLink> currentBookOriginalBuyLinks;
        private ObservableCollection<BuyLinkViewModel> currentBookBuyLinks;
        public ObservableCollection<BuyLinkViewModel> CurrentBookBuyLinks
        {
            get
            {
                return currentBookBuyLinks;
            }
            private set
            {
                if (currentBookBuyLinks == value)
                    return;

                currentBookBuyLinks = value;
                RaisePropertyChanged(CurrentBookBuyLinksPropertyName);
            }
        }


        private ObservableCollection<BookCategoryViewModel> bookCategories;
        /// <summary>
        /// One entry per category in the data context, not per book; IsEnabled on each says whether
        /// the current book belongs to it.
        /// </summary>
        public ObservableCollection<BookCategoryViewModel> BookCategories
        {
            get
            {
                return bookCategories;
            }
            private set
            {
                if (bookCategories == value)
                    return;

                bookCategories = value;
                RaisePropertyChanged(BookCategoriesPropertyName);
            }
        }

        /// <summary>
        /// The current book's category links as last loaded; UpdateBookCategories diffs against
        /// these, and the save completion reloads them.
        /// </summary>
        private IEnumerable<BookCategory> currentBookOriginalCategories;

        #endregion

        /// <summary>
        /// Wires each command to its handler; only SaveBookCommand has a CanExecute check. The tag
        /// view model is created once here and kept for every book.
        /// </summary>
        public BookEditViewModel(IDataContext dataContext)
        {
            this.dataContext = dataContext;

            SaveBookCommand = new RelayCommand(SaveBook, CanSaveBook);
            AddBookCommand = new RelayCommand(AddBook);
            UploadBookCoverCommand = new RelayCommand(UploadBookCover);
            AddBuyLinkCommand = new RelayCommand(AddBuyLink);
            RemoveBuyLinkCommand = new RelayCommand<BuyLinkViewModel>(RemoveBuyLink);

            // Initialize the tags
            currentBookTags = new TagsViewModel(dataContext);
            currentBookTags.EnableCustomTags = true;
            // Any add or remove among the selected tags marks the book edited; this handler stays
            // for the view model's lifetime.
            currentBookTags.SelectedTags.CollectionChanged += (s, e) => UpdateCanSave(true);
        }

        /// <summary>
        /// Loads the tag list and rebuilds the category list, first waiting for the data context to
        /// fetch categories if it hasn't yet. Handlers on the old category view models come off
        /// first, so replaced entries stop marking edits.
        /// </summary>
        public void Load()
        {
            CurrentBookTags.Load();

            if (BookCategories != null)
                foreach (var viewModel in BookCategories)
                    viewModel.PropertyChanged -= OnCategoryViewModelPropertyChanged;

            if (dataContext.CategoriesLoaded)
            {
                LoadBookCategories();
            }
            else
            {
                // Declared null first so the lambda can refer to itself and unhook after its first
                // call, so a later LoadCategoriesCompleted doesn't rebuild the list again.
                EventHandler loadCategoriesCompleted = null;
                loadCategoriesCompleted =
                    (s, e) =>
                    {
                        dataContext.LoadCategoriesCompleted -= loadCategoriesCompleted;
                        LoadBookCategories();
                    };

                // Hooked before LoadCategoriesAsync starts, so a completion raised during that
                // call is still caught.
                dataContext.LoadCategoriesCompleted += loadCategoriesCompleted;
                dataContext.LoadCategoriesAsync();
            }
        }

        /// <summary>
        /// Snapshot of the current book's fields, filled by SetState and written back by
        /// CancelChanges; the same instance is reused for every book.
        /// </summary>
        private readonly Book currentBookOriginalState = new Book();

        /// <summary>
        /// Builds a view model per category and hooks each, so toggling one marks the book edited;
        /// which ones are ticked is set later by OnBookCategoriesLoaded.
        /// </summary>
        private void LoadBookCategories()
        {
            BookCategories = new ObservableCollection<BookCategoryViewModel>(dataContext.Categories.Select(category => new BookCategoryViewModel(category)));
            foreach (var viewModel in BookCategories)
                viewModel.PropertyChanged += OnCategoryViewModelPropertyChanged;
        }

        private void OnCategoryViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCanSave(true);
        }

        private bool CanSaveBook()
        {
            return canSave;
        }

        /// <summary>
        /// For an existing book, calls the book update and the tag, buy link and category changes,
        /// then SaveToServer; the completion marks the book clean, reloads the category baseline
        /// and refreshes the search tags. For a new book it takes a first round trip that only adds
        /// the book.
        /// </summary>
        private void SaveBook()
        {
            // Guard for direct calls; the command can't run while canSave is false.
            if (!canSave)
                return;

            // A missing or blank cover path stops the save with a message; nothing is written and
            // IsSaving stays off.
            if (string.IsNullOrWhiteSpace(currentBook.CoverPath))
            {
                var showMessage = new ShowMessageBoxMessage("You haven't uploaded a book cover.");
                Messenger.Default.Send(showMessage, "ShowMessageBoxBehavior");
                return;
            }

            // Don't save while any buy link is invalid..
            //
            if (currentBookBuyLinks.Any(buyLink => !buyLink.BuyLinkModel.IsValid))
            {
                var showMessage = new ShowMessageBoxMessage("Some of the buy links are not valid or don't have an associated image.");
                Messenger.Default.Send(showMessage, "ShowMessageBoxBehavior");
                return;
            }

            // Set only after both checks pass, so a rejected save leaves no busy flag to clear.
            IsSaving = true;
            // Tags are stored as one comma-joined string; e.g. selected tags a and b become "a,b".
            currentBook.Tags = string.Join(",", CurrentBookTags.SelectedTags);

            if (isNew)
            {
                dataContext.AddBook(currentBook);
                // Cleared before sending, so the second SaveBook pass takes the update branch
                // instead of adding the book again.
                isNew = false;
                // The new book goes to the service first; when it is back with its ID, the usual
                // save of an existing book stores its buy links and categories under that ID.
                dataContext.SaveToServer(SaveBook);
                return;
            }
            else
            {
                dataContext.UpdateBook(currentBook);
            }

            // Reached for a new book only on its second pass, so its tags, links and categories
            // are handled once, after it has an ID.
            CurrentBookTags.AddNewTagsToDataContext();

            UpdateBuyLinks();
            UpdateBookCategories();
            
            Action saveCompleted =
                delegate
                {
                    // Marks the book clean, which also disables SaveBookCommand.
                    UpdateCanSave(false);

                    // Reloads the stored links once the save is done, so the next save compares
                    // against the server state, including links just added.
                    dataContext.LoadBookCategories(currentBook, bookCategories => currentBookOriginalCategories = bookCategories.ToArray());
                    
                    // Doesn't provide information that the add/update occured succesfully, which is OK for now..
                    ViewModelLocator.SearchViewModelStatic.SearchTags.Refresh();
                    IsSaving = false;
                };

            dataContext.SaveToServer(saveCompleted);
        }

        /// <summary>
        /// Recomputes canSave: always false when isModified is false, and true only for a current,
        /// valid book with an edit; e.g. an edit to an invalid book leaves it false. Callers pass
        /// false after selection, loads and saves, and true from every change handler.
        /// </summary>
        private void UpdateCanSave(bool isModified)
        {
            canSave = 
                CurrentBook != null &&
                currentBook.IsValid &&
                isModified;

            ((RelayCommand)SaveBookCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds a book with placeholder text and the current time as both dates, then selects it
        /// through CurrentBook, so unsaved edits on the old book still prompt first.
        /// </summary>
        private void AddBook()
        {
            addedBook = new Book
                              {
                                  Title = "New Book",
                                  Author = "Author Name",
                                  Description = "Description..",
                                  TitleUrl = string.Empty,
                                  CreationDate = DateTime.Now,
                                  PublishDate = DateTime.Now
                              };

            // SetCurrentBook marks it new once it is current, also when the confirm prompt holds
            // the assignment back until the user answers; a declined one leaves the old book as it is.
            CurrentBook = addedBook;
        }

        /// <summary>
        /// Adding to the collection marks the book edited through its CollectionChanged handler,
        /// and the model handler makes later field edits count too. The link is stored on save,
        /// when UpdateBuyLinks finds it missing from the baseline.
        /// </summary>
        private void AddBuyLink()
        {
            var buyLink = new BuyLink();
            // The link takes the book's ID when it is saved, as a new book has none before that.
            var buyLinkViewModel = new BuyLinkViewModel(buyLink);
            currentBookBuyLinks.Add(buyLinkViewModel);
            buyLink.PropertyChanged += OnBuyLinkModelPropertyChanged;
        }

        /// <summary>
        /// Unhooks the model so edits to a removed link no longer count; the stored link is deleted
        /// on save, when UpdateBuyLinks finds it in the baseline but not in the collection.
        /// </summary>
        private void RemoveBuyLink(BuyLinkViewModel buyLink)
        {
            buyLink.BuyLinkModel.PropertyChanged -= OnBuyLinkModelPropertyChanged;
            currentBookBuyLinks.Remove(buyLink);
        }

        /// <summary>
        /// Asks the view to pick an image through an OpenImageMessage; if the callback reports
        /// true, uploads the chosen file to App.BookshelfUploadImageHandler with the busy flag set
        /// until BookCoverUploadCompleted.
        /// </summary>
        private void UploadBookCover()
        {
            Action<bool, System.IO.FileInfo> uploadImageCallback =
                delegate(bool result, System.IO.FileInfo file)
                {
                    if(result)
                    {
                        // Upload the image..
                        //
                        IsUploadingBookCover = true;

                        var fu = new FileUpload(App.BookshelfUploadImageHandler, file);
                        fu.BeginUploadFile();

                        fu.UploadCompleted += BookCoverUploadCompleted;
                    }
                };

            var openMessage = new OpenImageMessage(uploadImageCallback);
            Messenger.Default.Send(openMessage, "UploadBookCover");
        }

        /// <summary>
        /// On success the returned file name becomes the cover path, which SaveBook requires; on
        /// failure the error is shown and the cover path is left as it was.
        /// </summary>
        private void BookCoverUploadCompleted(object sender, FileUploadEventArgs e)
        {
            IsUploadingBookCover = false;

            if (e.Success)
            {
                CurrentBook.CoverPath = e.FileName;
            }
            else
            {
                ShowMessageBoxMessage showMessage = new ShowMessageBoxMessage("Error uploading image: " + e.ErrorMessage);
                Messenger.Default.Send(showMessage, "ShowMessageBoxBehavior");
            }
        }

        private void OnCurrentBookPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCanSave(true);
        }

        /// <summary>
        /// Makes book current with no prompt: moves the change handler from the old book to the new
        /// one, loads its tags, starts the buy link and category loads, and snapshots its fields. A
        /// null book only clears the selection.
        /// </summary>
        private void SetCurrentBook(Book book)
        {
            // Unregister from old notifications..
            //
            if (currentBook != null)
            {
                currentBook.PropertyChanged -= OnCurrentBookPropertyChanged;
            }

            currentBook = book;

            if (currentBook != null)
            {
                // Register for change notifications of the current book..
                //
                currentBook.PropertyChanged += OnCurrentBookPropertyChanged;

                // Fills the tag picker from the book's Tags string, the same field SaveBook writes
                // as a comma-joined list.
                CurrentBookTags.LoadSelectedTags(currentBook.Tags);

                // Both flags stay on until their own callbacks run; the two loads may finish in
                // either order.
                IsLoadingBuySection = true;
                IsLoadingCategories = true;
                dataContext.LoadBuyLinks(currentBook, OnBuyLinksLoaded);
                dataContext.LoadBookCategories(currentBook, OnBookCategoriesLoaded);

                SetState();
            }

            // A book counts as new only if it is the one AddBook just made; addedBook is cleared
            // either way, so selecting any other book forgets it.
            isNew = book != null && book == addedBook;
            addedBook = null;
            // Every newly selected book starts clean, so saving is off until the first edit, for a
            // new book too.
            UpdateCanSave(false);
            RaisePropertyChanged(CurrentBookPropertyName);
        }

        /// <summary>
        /// Stores the loaded links as the baseline and rebuilds the collection with one view model
        /// each. Handlers move from the old collection and models to the new ones, and are hooked
        /// only after the collection is filled, so filling it does not mark the book edited.
        /// </summary>
        private void OnBuyLinksLoaded(IEnumerable<BuyLink> buyLinks)
        {
            IsLoadingBuySection = false;

            currentBookOriginalBuyLinks = buyLinks.ToArray();

            if (CurrentBookBuyLinks != null)
            {
                CurrentBookBuyLinks.CollectionChanged -= OnCurrentBookBuyLinksCollectionChanged;

                foreach (var buyLink in CurrentBookBuyLinks)
                    buyLink.BuyLinkModel.PropertyChanged -= OnBuyLinkModelPropertyChanged;
            }

            CurrentBookBuyLinks = new ObservableCollection<BuyLinkViewModel>(currentBookOriginalBuyLinks.Select(buyLink => new BuyLinkViewModel(buyLink)));

            CurrentBookBuyLinks.CollectionChanged += OnCurrentBookBuyLinksCollectionChanged;

            foreach (var buyLink in CurrentBookBuyLinks)
                buyLink.BuyLinkModel.PropertyChanged += OnBuyLinkModelPropertyChanged;
        }

        /// <summary>
        /// Keeps the book's category links as the baseline and ticks each category whose ID appears
        /// among them; e.g. links with CategoryID 2 and 5 tick just those two. The closing
        /// UpdateCanSave(false) leaves the book clean, so this ticking doesn't count as an edit.
        /// </summary>
        private void OnBookCategoriesLoaded(IEnumerable<BookCategory> bookCategories)
        {
            IsLoadingCategories = false;
            currentBookOriginalCategories = bookCategories.ToArray();

            foreach (BookCategoryViewModel bookCategoryViewModel in this.bookCategories)
            {
                bookCategoryViewModel.IsEnabled = currentBookOriginalCategories.Any(bookCategory => bookCategory.CategoryID == bookCategoryViewModel.Category.ID);
            }

            UpdateCanSave(false);
        }

        private void OnBuyLinkModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCanSave(true);
        }

        private void OnCurrentBookBuyLinksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateCanSave(true);
        }

        /// <summary>
        /// Removes each baseline link no longer in the collection, adds each collection link not in
        /// the baseline, and updates each remaining link flagged IsModified, matching by the model
        /// object itself. E.g. baseline {A, B} and collection {B, C} removes A, adds C with the
        /// book's ID, and updates B only if edited.
        /// </summary>
        private void UpdateBuyLinks()
        {
            // Remove the deleted buy links..
            //
            foreach (var buyLink in currentBookOriginalBuyLinks)
            {
                if (!currentBookBuyLinks.Any(buyLinkViewModel => buyLinkViewModel.BuyLinkModel == buyLink))
                {
                    dataContext.RemoveBuyLink(buyLink);
                }
            }

            // Add/Update the buy links..
            //
            foreach(var buyLinkViewModel in currentBookBuyLinks)
            {
                if (!currentBookOriginalBuyLinks.Contains(buyLinkViewModel.BuyLinkModel))
                {
                    buyLinkViewModel.BuyLinkModel.BookID = currentBook.ID;
                    dataContext.AddBuyLink(buyLinkViewModel.BuyLinkModel);
                }
                else if (buyLinkViewModel.IsModified)
                {
                    dataContext.UpdateBuyLink(buyLinkViewModel.BuyLinkModel);
                }

                // Cleared for every link, so the next save updates only links edited after this
                // one.
                buyLinkViewModel.IsModified = false;
            }

            // The collection's models become the new baseline, so a second save doesn't add or
            // remove the same links again.
            currentBookOriginalBuyLinks = new ObservableCollection<BuyLink>(currentBookBuyLinks.Select(bvm => bvm.BuyLinkModel));
        }

        /// <summary>
        /// Compares each category's ticked state with the baseline: a newly ticked one gets a new
        /// book-category link, an unticked one has its stored link removed. E.g. baseline {2} with
        /// categories 2 and 3 ticked adds only 3.
        /// </summary>
        private void UpdateBookCategories()
        {
            foreach (BookCategoryViewModel categoryViewModel in bookCategories)
            {
                var wasSelected = currentBookOriginalCategories.Any(bookCategory => bookCategory.CategoryID == categoryViewModel.Category.ID);

                if (wasSelected != categoryViewModel.IsEnabled)
                {
                    if (categoryViewModel.IsEnabled)
                    {
                        var newBookCategory = new BookCategory { BookID = currentBook.ID, CategoryID = categoryViewModel.Category.ID };
                        dataContext.AddBookCategory(newBookCategory);
                    }
                    else
                    {
                        // Single throws unless exactly one baseline link matches this book and
                        // category.
                        var bookCategory = currentBookOriginalCategories.Where(bc => (bc.BookID == currentBook.ID) && (bc.CategoryID == categoryViewModel.Category.ID)).Single();
                        dataContext.RemoveBookCategory(bookCategory);
                    }
                }
            }
        }

        /// <summary>
        /// Copies Title, Author, CoverPath, Description, IsPublished and PublishDate into the
        /// snapshot; other book fields, tags, links and categories are not part of it.
        /// </summary>
        private void SetState()
        {
            // Set additional state..
            currentBookOriginalState.Title = currentBook.Title;
            currentBookOriginalState.Author = currentBook.Author;
            currentBookOriginalState.CoverPath = currentBook.CoverPath;
            currentBookOriginalState.Description = currentBook.Description;
            currentBookOriginalState.IsPublished = currentBook.IsPublished;
            currentBookOriginalState.PublishDate = currentBook.PublishDate;
        }

        /// <summary>
        /// Writes those six snapshot fields back into the current book object, so abandoned edits
        /// to them don't stay on it after another book is selected.
        /// </summary>
        private void CancelChanges()
        {
            // Return the book to its original state..
            currentBook.Title = currentBookOriginalState.Title;
            currentBook.Author = currentBookOriginalState.Author;
            currentBook.CoverPath = currentBookOriginalState.CoverPath;
            currentBook.Description = currentBookOriginalState.Description;
            currentBook.IsPublished = currentBookOriginalState.IsPublished;
            currentBook.PublishDate = currentBookOriginalState.PublishDate;
        }
    }
}
