/*
 * Runs the Bookshelf admin app inside the in-process host against a fresh service for each test,
 * then checks both the printed screen and what the service stores. Tests send UI commands through
 * host.Run and wait on PumpUntil for asynchronous loads and saves. They read state through
 * ViewModelLocator's static view models, or query the service over HTTP through Service. The
 * constructor starts the app and waits until a shelf is selected, so each test begins on the
 * shelves page with the seed data loaded. The data context, messenger and view models are
 * process-wide, so StartApp rebuilds them before every app start.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Browser;
using GalaSoft.MvvmLight.Messaging;
using Samples.Bookshelf.Admin;
using Samples.Bookshelf.Admin.DataServices;
using SilverlightHost;
using Xunit;
using AdminApp = Samples.Bookshelf.Admin.App;

namespace Bookshelf.Tests
{
    /// <summary>The admin app's jobs and the rules they rest on: the app in the host, against fresh seed data.</summary>
    public class AdminAppJobTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this address is ready when
        /// StartApp uses it. Every address below is built by appending a path to it, so the
        /// concatenations assume it ends with a slash.
        /// </summary>
        readonly string web = ServiceReplacement.Start();
        readonly Host host;

        public AdminAppJobTests()
        {
            // Init params are comma-separated name=value pairs naming the service, the web root
            // and the upload handler; a test below checks how an empty or absent entry is
            // reported.
            host = StartApp("BookshelfService=" + web + "BookshelfService.svc/,BookshelfWeb=" + web + ",BookshelfUploadImageHandler=" + web + "UploadImage.ashx");
            // PumpUntil is asserted true, so the test fails here if the first shelf never becomes
            // selected, for example when the categories never load.
            Assert.True(host.PumpUntil(() => Shelves.SelectedCategory != null));
            host.Pump();
        }

        /// <summary>
        /// Read from ViewModelLocator on every access rather than cached, so a test sees the
        /// instances StartApp recreates, not those of an earlier app.
        /// </summary>
        static ShelvesViewModel Shelves
        {
            get { return ViewModelLocator.ShelvesViewModelStatic; }
        }

        static BookEditViewModel Editor
        {
            get { return ViewModelLocator.BookEditViewModelStatic; }
        }

        /// <summary>A new app, with the process-wide data context and view models made anew against this test's service.</summary>
        Host StartApp(string initParams)
        {
            // MvvmLight's Messenger.Reset drops the default messenger and its registrations, so
            // view models from an earlier app no longer receive messages.
            Messenger.Reset();
            ViewModelLocator.Cleanup();
            // The setter of BookshelfServiceUri is not public; GetSetMethod(true) includes
            // non-public setters, which lets the app aim at this test's service before it starts.
            typeof(AdminApp).GetProperty("BookshelfServiceUri").GetSetMethod(true).Invoke(null, new object[] { new Uri(web + "BookshelfService.svc/") });
            // The DataContext constructor is non-public, so a new instance is built by reflection
            // and written into the static field instance, replacing whatever earlier tests left
            // there.
            var create = typeof(DataContext).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            typeof(DataContext).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, create.Invoke(null));
            var started = new Host(new AdminApp());
            // Start is not followed by pumping here; callers wait for loading themselves.
            started.Start(initParams);
            return started;
        }

        string Service(string query)
        {
            // A plain GET of the service with the query appended; the Atom XML comes back as text,
            // so assertions match element text such as <d:Name>.
            using (var client = new WebClient())
                return client.DownloadString(web + "BookshelfService.svc/" + query);
        }

        void ShowBooks()
        {
            host.Run("click Books");
            // Waits for both the found books and the editor's shelf list, since tests read both
            // right after navigating.
            Assert.True(host.PumpUntil(() => ViewModelLocator.SearchViewModelStatic.FoundBooks != null && Editor.BookCategories != null));
            host.Pump();
        }

        void SelectBook(string title)
        {
            // The title is quoted because titles contain spaces; the wait covers the editor's buy
            // links and shelves loading for the chosen book.
            host.Run("select FoundBooksListBox '" + title + "'");
            Assert.True(host.PumpUntil(() => !Editor.IsLoadingBuySection && !Editor.IsLoadingCategories));
            host.Pump();
        }

        [Fact]
        public void StartsOnTheShelvesPageAndNavigates()
        {
            // Carriage returns are removed so the expected "\n" text matches whatever line ending
            // the screen uses.
            Assert.Contains("ListBoxItem (selected)\n        \"Novels\"", host.Screen().Replace("\r", ""));

            ShowBooks();
            // An empty search lists all six seed books.
            Assert.Equal(6, ViewModelLocator.SearchViewModelStatic.FoundBooks.Count);
            Assert.Contains("SearchView #SearchView", host.Screen());

            // The books view is reached as the grandparent of its editor and kept, so after
            // leaving the page the test can check that its editor's DataContext was cleared.
            var books = (BooksView)host.Find("BookEditView").VisualParent.VisualParent;
            host.Run("click Shelves");
            Assert.Null(books.BookEditView.DataContext);
            Assert.Contains("CategoriesListBox", host.Screen());
        }

        [Fact]
        public void AMissingOrEmptyParameterIsReportedToTheBrowser()
        {
            // BookshelfWeb is present but empty; the failure surfaces as a "browser: throw new
            // Error" line in HtmlPage.Log.
            StartApp("BookshelfService=" + web + "BookshelfService.svc/,BookshelfWeb=");
            Assert.Contains(HtmlPage.Log, line => line.StartsWith("browser: throw new Error(\"Unhandled Error in Silverlight Application The 'BookshelfWeb' parameter is empty."));
            // Here BookshelfWeb is given and the upload handler is left out, so the
            // absent-parameter message is checked separately from the empty one.
            StartApp("BookshelfService=" + web + "BookshelfService.svc/,BookshelfWeb=" + web);
            Assert.Contains(HtmlPage.Log, line => line.Contains("The 'BookshelfUploadImageHandler' parameter was not found."));
        }

        [Fact]
        public void ShelvesAreRenamedDeletedAndReorderedOnTheService()
        {
            // The selected shelf is Novels, stored as Categories(1); the save is asynchronous, so
            // the service is polled until the new name appears.
            host.Run("type CategoryNameTextBox Poetry");
            host.Run("click Save");
            Assert.True(host.PumpUntil(() => Service("Categories(1)").Contains("<d:Name>Poetry</d:Name>")));

            host.Run("select CategoriesListBox Science");
            host.Run("click Delete");
            Assert.Contains("Are you sure you want to delete the \"Science\" shelf?", host.Screen());
            host.Run("click OK");
            Assert.True(host.PumpUntil(() => !Service("Categories()").Contains("Science")));

            // Dragging Travel onto Poetry reorders the list; the selection then equals the first
            // item, and the service is polled with $orderby=OrderPosition until Travel comes
            // before Poetry.
            host.Run("drag ListBoxDragDropTarget Travel Poetry");
            Assert.Same(Shelves.Categories[0], Shelves.SelectedCategory);
            Assert.True(host.PumpUntil(() => Service("Categories()?$orderby=OrderPosition").IndexOf("Travel") < Service("Categories()?$orderby=OrderPosition").IndexOf("Poetry")));
        }

        [Fact]
        public void NewShelvesGetFreeDefaultNamesAndNamesAreValidated()
        {
            // The first new shelf is saved as "New Shelf", so the next free default name is "New
            // Shelf 1" and the one after that is "New Shelf 2".
            host.Run("click Add");
            host.Run("click Save");
            host.Run("click Add");
            Assert.Equal("New Shelf 1", Shelves.SelectedCategory.Name);

            // A second new shelf over an unsaved one asks once and drops the unsaved one.
            host.Run("click Add");
            host.Run("click OK");
            Assert.DoesNotContain("ConfirmActionWindow", host.Screen());
            Assert.Equal("New Shelf 2", Shelves.SelectedCategory.Name);
            Assert.DoesNotContain(Shelves.Categories, c => c.Name == "New Shelf 1");

            // An empty name shows as "[]" with its error after "!", and Run answers "disabled"
            // because the Save button cannot be clicked.
            host.Run("type CategoryNameTextBox ''");
            Assert.Contains("[] !The category name cannot be empty.", host.Screen());
            Assert.Equal("disabled", host.Run("click Save"));
            host.Run("type CategoryNameTextBox Travel");
            Assert.Contains("[Travel] !There is already a category with this name.", host.Screen());
            // "New Shelf 1" is accepted again because that unsaved shelf was dropped.
            host.Run("type CategoryNameTextBox 'New Shelf 1'");
            Assert.DoesNotContain("!", host.Screen());
        }

        [Fact]
        public void DeletingMovesTheSelectionToThePreviousShelfOrFromTheFirstToTheNext()
        {
            // The seed order is Novels, Science, Travel. Deleting Science selects the previous
            // shelf, Novels; deleting Novels, which is first, selects the next one, Travel.
            host.Run("select CategoriesListBox Science");
            host.Run("click Delete");
            host.Run("click OK");
            Assert.Equal("Novels", Shelves.SelectedCategory.Name);

            host.Run("click Delete");
            host.Run("click OK");
            Assert.Equal("Travel", Shelves.SelectedCategory.Name);
        }

        [Fact]
        public void LeavingAShelfWithUnsavedChangesAsksFirst()
        {
            // The typed name is not saved, so choosing another shelf raises the unsaved-changes
            // prompt.
            host.Run("type CategoryNameTextBox Poetry");
            host.Run("select CategoriesListBox Travel");
            Assert.Contains("haven't saved them", host.Screen());
            host.Run("click Cancel");
            // After Cancel, Novels stays selected and keeps the typed name, both in the view model
            // and on screen.
            Assert.Equal("Novels", Shelves.SelectedCategory.Name);
            Assert.Equal("Poetry", Shelves.SelectedCategoryName);
            Assert.Contains("ListBoxItem (selected)\n        \"Novels\"", host.Screen().Replace("\r", ""));

            host.Run("select CategoriesListBox Travel");
            host.Run("click OK");
            Assert.Equal("Travel", Shelves.SelectedCategory.Name);
            // After OK, the edit is discarded: the first shelf is named Novels again.
            Assert.Equal("Novels", Shelves.Categories[0].Name);

            // Adding a shelf asks the same; declined, no new shelf stays; confirmed, the new one is selected and the edited one kept.
            host.Run("type CategoryNameTextBox Journeys");
            host.Run("click Add");
            host.Run("click Cancel");
            Assert.Equal(new[] { "Novels", "Science", "Travel" }, Shelves.Categories.Select(c => c.Name));
            host.Run("click Add");
            host.Run("click OK");
            Assert.Equal("New Shelf", Shelves.SelectedCategory.Name);
            Assert.Equal(new[] { "Novels", "Science", "Travel", "New Shelf" }, Shelves.Categories.Select(c => c.Name));
            // An empty answer from Run means the Save button was enabled and clicked, unlike the
            // "disabled" answer when the name is empty.
            Assert.Equal(string.Empty, host.Run("click Save"));
            Assert.True(host.PumpUntil(() => Service("Categories()").Contains("New Shelf")));
            Assert.Contains("Travel", Service("Categories()"));
        }

        [Fact]
        public void SearchesByTextShelfAndTagsClearsAndRemovesAFoundBook()
        {
            ShowBooks();
            var search = ViewModelLocator.SearchViewModelStatic;
            // The text, shelf and tag filters together narrow the seed books to one.
            host.Run("type SearchTextBox REED");
            host.Run("select CategoryComboBox Science");
            host.Run("select SearchTagsView/AvailableTagsList history");
            host.Run("click SearchTagsView/AddTagButton");
            host.Run("click SearchButton");
            Assert.True(host.PumpUntil(() => !search.IsSearching));
            Assert.Equal(new[] { "Stars Over Glass" }, search.FoundBooks.Select(b => b.Title));

            host.Run("click ClearFilterButton");
            // Clearing the filter brings back all six books and empties the selected tags.
            Assert.True(host.PumpUntil(() => search.FoundBooks.Count == 6));
            Assert.Empty(search.SearchTags.SelectedTags);

            // The unindexed button is the first found book's. The list shrinks at once after OK,
            // while the service is polled for the deletion.
            host.Run("click RemoveBookButton");
            Assert.Contains("Are you sure you want to remove the book \"Cells and Seasons\"?", host.Screen());
            host.Run("click OK");
            Assert.Equal(5, search.FoundBooks.Count);
            Assert.True(host.PumpUntil(() => !Service("Books()").Contains("Cells and Seasons")));
        }

        [Fact]
        public void SearchTextWithAQuoteIsSentEscaped()
        {
            ShowBooks();
            var search = ViewModelLocator.SearchViewModelStatic;
            // The apostrophe must reach the service escaped within the query; success here means
            // no result and no browser error logged.
            host.Run("type SearchTextBox it's");
            host.Run("click SearchButton");
            Assert.True(host.PumpUntil(() => !search.IsSearching));
            Assert.Empty(search.FoundBooks);
            Assert.DoesNotContain(HtmlPage.Log, line => line.StartsWith("browser:"));
        }

        [Fact]
        public void EditsABookWithItsTagsShelvesAndBuyLinksInOneBatch()
        {
            ShowBooks();
            SelectBook("Stars Over Glass");
            // Stars Over Glass is Books(2) in the seed data, with two tags, one shelf and two buy
            // links.
            Assert.Equal(new[] { "science", "history" }, Editor.CurrentBookTags.SelectedTags);
            Assert.Equal(new[] { "Science" }, Editor.BookCategories.Where(c => c.IsEnabled).Select(c => c.Category.Name));
            Assert.Equal(2, Editor.CurrentBookBuyLinks.Count);

            host.Run("type TitleTextBox 'Stars Over Glass, 2nd ed.'");
            host.Run("type PublishDateTextBox 2015-07-08");
            host.Run("type BookTagsView/TagTextBox optics");
            host.Run("click BookTagsView/AddTagButton");
            host.Run("check ShelvesList/Travel");
            // The index picks the second row's remove button; the service check below expects no
            // "other-shop" link afterwards.
            host.Run("click RemoveBuyLinkButton[2]");
            host.Run("click SaveBookButton");
            Assert.True(host.PumpUntil(() => !Editor.IsSaving));

            Assert.Contains("<d:Title>Stars Over Glass, 2nd ed.</d:Title>", Service("Books(2)"));
            Assert.Contains("<d:Tags>science,history,optics</d:Tags>", Service("Books(2)"));
            Assert.Contains("<d:PublishDate m:type=\"Edm.DateTime\">2015-07-08T00:00:00</d:PublishDate>", Service("Books(2)"));
            Assert.Contains("optics", Service("Tags()"));
            // Travel is category 3, so the added shelf shows up as a BooksCategories row for book
            // 2.
            Assert.Contains("<d:CategoryID m:type=\"Edm.Int32\">3</d:CategoryID>", Service("BooksCategories()?$filter=BookID eq 2"));
            Assert.DoesNotContain("other-shop", Service("BuyLinks()?$filter=BookID eq 2"));

            // A second save compares the shelves with what the first one stored.
            host.Pump();
            host.Run("type TitleTextBox 'Stars Over Glass, 3rd ed.'");
            // Clicking another box takes focus from the title box; a Silverlight TextBox binding
            // pushes its text to the source on lost focus by default.
            host.Run("click AuthorTextBox");
            host.Run("click SaveBookButton");
            Assert.True(host.PumpUntil(() => !Editor.IsSaving));
            // Exactly one Travel row: the second save must not add the shelf link again.
            Assert.Single(Regex.Matches(Service("BooksCategories()?$filter=BookID eq 2"), "CategoryID m:type=\"Edm.Int32\">3<"));

            // A new book's shelf and buy link, saved with it once, are stored under the ID the service gives it.
            host.Run("click AddBookButton");
            // The cover path is set directly on the model because a save is refused without a
            // cover.
            Editor.CurrentBook.CoverPath = "~/Images/cover1.png";
            host.Run("check ShelvesList/Travel");
            host.Run("click AddBuyLinkButton");
            host.Run("type LinkTextBox http://shop.example/tide");
            host.Run("type ImageAddressTextBox http://shop.example/logo.png");
            host.Run("click SaveBookButton");
            Assert.True(host.PumpUntil(() => !Editor.IsSaving));
            // The service gives the new book ID 7, after the six seed books, and its shelf and buy
            // link must be stored under that ID.
            Assert.Equal(7, Editor.CurrentBook.ID);
            Assert.Contains("<d:CategoryID m:type=\"Edm.Int32\">3</d:CategoryID>", Service("BooksCategories()?$filter=BookID eq 7"));
            Assert.Contains("http://shop.example/tide", Service("BuyLinks()?$filter=BookID eq 7"));
        }

        [Fact]
        public void SwitchingBooksWithUnsavedChangesAsksAndRevertsOnYes()
        {
            ShowBooks();
            SelectBook("Stars Over Glass");
            // The first book object is kept to check afterwards that OK reverted its unsaved
            // title.
            var first = Editor.CurrentBook;
            host.Run("type TitleTextBox Changed");
            host.Run("click AuthorTextBox");
            host.Run("select FoundBooksListBox 'Roads of the North'");
            Assert.Contains("You have made changes to this book", host.Screen());
            host.Run("click OK");
            Assert.Equal("Stars Over Glass", first.Title);
            Assert.Equal("Roads of the North", Editor.CurrentBook.Title);

            // Adding a book asks the same: declined, the edited book is saved as itself; confirmed, the new one is added.
            host.Run("type TitleTextBox 'Roads of the South'");
            host.Run("click AuthorTextBox");
            host.Run("click AddBookButton");
            host.Run("click Cancel");
            host.Run("click SaveBookButton");
            Assert.True(host.PumpUntil(() => !Editor.IsSaving));
            // Roads of the North is Books(3), so the declined add left the edit to be saved under
            // the same ID.
            Assert.Contains("<d:Title>Roads of the South</d:Title>", Service("Books(3)"));
            host.Run("type TitleTextBox 'Roads of the West'");
            host.Run("click AuthorTextBox");
            host.Run("click AddBookButton");
            host.Run("click OK");
            Editor.CurrentBook.CoverPath = "~/Images/cover1.png";
            host.Run("click SaveBookButton");
            Assert.True(host.PumpUntil(() => !Editor.IsSaving));
            // The titles are collected in the service's order. Only the saved edit and the new
            // book appear, so the edit made before the confirmed add was not stored.
            Assert.Equal(new[] { "Roads of the South", "New Book" }, Regex.Matches(Service("Books()"), "<d:Title>(Roads[^<]*|New Book)<").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void ABookIsNotSavedWithoutACoverOrWithAnInvalidBuyLink()
        {
            ShowBooks();
            host.Run("click AddBookButton");
            host.Run("type TitleTextBox 'Winter Birds'");
            host.Run("click AuthorTextBox");
            host.Run("click SaveBookButton");
            // Message boxes are shown as "message box:" lines on the screen.
            Assert.Contains("message box: You haven't uploaded a book cover.", host.Screen());

            Editor.CurrentBook.CoverPath = "~/Images/cover1.png";
            host.Run("click AddBuyLinkButton");
            host.Run("type LinkTextBox 'not an address'");
            host.Run("type ImageAddressTextBox http://shop.example/logo.png");
            host.Run("click SaveBookButton");
            Assert.Contains("message box: Some of the buy links are not valid or don't have an associated image.", host.Screen());
            // Neither attempt stored the book.
            Assert.DoesNotContain("Winter Birds", Service("Books()"));
        }

        [Fact]
        public void UploadsTheCoverAndABuyLinkImageAndShowsAFailure()
        {
            ShowBooks();
            SelectBook("Stars Over Glass");
            var cover = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Site", "Images", "cover1.png");
            host.Run("file " + cover);
            host.Run("click UploadCoverButton");
            // The selected book starts with cover2.png, so a changed path means the upload
            // finished.
            Assert.True(host.PumpUntil(() => Editor.CurrentBook.CoverPath != "~/Images/cover2.png"));
            using (var client = new WebClient())
                Assert.Equal(File.ReadAllBytes(cover), client.DownloadData(web + Editor.CurrentBook.CoverPath.Substring(2)));

            host.Run("file " + cover);
            // Indexed buttons count rows from one, while the buy link list below is read from
            // zero, so both refer to the second link.
            host.Run("click UploadImageButton[2]");
            var link = Editor.CurrentBookBuyLinks[1];
            Assert.True(host.PumpUntil(() => link.UseLocalUri));
            Assert.StartsWith("~/Images/", link.BuyLinkModel.ImageUri);

            // GetTempFileName creates an empty file, which makes the upload fail with a message
            // box.
            var empty = Path.GetTempFileName();
            host.Run("file " + empty);
            host.Run("click UploadCoverButton");
            Assert.True(host.PumpUntil(() => HtmlPage.Log.Contains("message box: Error uploading image: The request holds no file.")));
        }

        [Fact]
        public void TagsMoveBetweenTheListsAndOnlyTypedOnesBecomeNewTags()
        {
            // The tag view model is used directly on the shared data context, without the UI; the
            // five seed tags load asynchronously.
            var tags = new TagsViewModel(DataContext.Instance);
            tags.Load();
            Assert.True(host.PumpUntil(() => tags.AvailableTags.Count == 5));
            tags.LoadSelectedTags("travel, sea");
            Assert.Equal(new[] { "travel", "sea" }, tags.SelectedTags);
            tags.ClearSelectedTags();

            // With custom tags off, a typed tag that is not among the available ones is not added.
            tags.CurrentTag = "poetry";
            tags.AddTagCommand.Execute(null);
            Assert.Empty(tags.SelectedTags);

            // With custom tags on, "poetry" is accepted as typed and "sea" moves out of the
            // available list; CurrentTag is cleared after each add.
            tags.EnableCustomTags = true;
            tags.CurrentTag = "poetry";
            tags.AddTagCommand.Execute(null);
            tags.CurrentTag = "sea";
            tags.AddTagCommand.Execute(null);
            Assert.Equal(new[] { "poetry", "sea" }, tags.SelectedTags);
            Assert.Equal(string.Empty, tags.CurrentTag);
            Assert.DoesNotContain("sea", tags.AvailableTags);

            // Removing a selected tag returns it to the available list.
            tags.RemoveTagCommand.Execute("sea");
            Assert.Contains("sea", tags.AvailableTags);
            tags.AddNewTagsToDataContext();
            // Taking the five seed tag names away from the data context's tags leaves only
            // "poetry", since removing "sea" kept it from becoming a new tag.
            Assert.Equal(new[] { "poetry" }, DataContext.Instance.Tags.Select(t => t.TagName).Except(new[] { "novel", "science", "history", "travel", "sea" }));
        }

        [Fact]
        public void FileUploadReportsAnUnexpectedAnswerAndAFailedRequest()
        {
            var cover = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Site", "Images", "cover1.png"));
            FileUploadEventArgs answer = null;
            // The target is a plain image rather than the upload handler; a second BeginUploadFile
            // while one is pending throws, and the finished upload reports an unexpected response.
            var upload = new FileUpload(web + "Images/cover1.png", cover);
            upload.UploadCompleted += (sender, e) => answer = e;
            upload.BeginUploadFile();
            Assert.Throws<InvalidOperationException>(() => upload.BeginUploadFile());
            Assert.True(host.PumpUntil(() => answer != null));
            Assert.False(answer.Success);
            Assert.Equal("Unexpected response from server.", answer.ErrorMessage);

            answer = null;
            // A missing handler makes the request itself fail, so the error is reported as a
            // WebException instead of a message.
            upload = new FileUpload(web + "Missing.ashx", cover);
            upload.UploadCompleted += (sender, e) => answer = e;
            upload.BeginUploadFile();
            Assert.True(host.PumpUntil(() => answer != null));
            Assert.IsType<WebException>(answer.Error);
        }
    }
}
