/*
 * Runs the public Bookshelf app in the host against the service replacement. Each instance starts
 * its own replacement on a free port, points the app at it through the host's start string and
 * waits for the first load to finish, so every test begins with the shelves filled. The tests then
 * read the view model and the screen dump to check loading, details, filtering, classifying and a
 * failing batch.
 */
using System.Collections;
using System.Linq;
using Samples.Bookshelf;
using Samples.Bookshelf.DataServices;
using SilverlightHost;
using Xunit;

namespace Bookshelf.Tests
{
    /// <summary>The public app's jobs: the app in the host, against the service replacement's seed data.</summary>
    public class PublicAppJobTests
    {
        readonly string web = ServiceReplacement.Start();
        readonly Host host = new Host(new App());
        readonly MainViewModel viewModel;

        public PublicAppJobTests()
        {
            // Comma-separated key=value pairs: the service endpoint is the web prefix plus
            // BookshelfService.svc/, and the web root is the prefix itself.
            host.Start("BookshelfService=" + web + "BookshelfService.svc/,BookshelfWeb=" + web);
            viewModel = (MainViewModel)((MainPage)host.Application.RootVisual).DataContext;
            // PumpUntil reports whether the condition came true, so a load that never ends fails
            // here; the extra Pump lets the screen catch up.
            Assert.True(host.PumpUntil(() => !viewModel.IsLoading));
            host.Pump();
        }

        [Fact]
        public void OneBatchLoadsShelvesOfPublishedBooksWithCovers()
        {
            viewModel.LoadData();
            // The loading text is on screen as soon as LoadData starts, before any pumping.
            Assert.Contains("\"Loading books...\"", host.Screen());

            Assert.True(host.PumpUntil(() => !viewModel.IsLoading));
            host.Pump();
            var screen = host.Screen();
            Assert.DoesNotContain("Loading books...", screen);
            Assert.Equal(new[] { "Novels", "Science", "Travel" }, viewModel.Categories.Select(c => c.Name));
            Assert.Equal(new[] { 1, 2, 3, 4 }, viewModel.Books.Select(b => b.ID));
            Assert.Contains("Image " + App.BookshelfWebUri + "Images/cover2.png", screen);
            Assert.DoesNotContain("Draft Chapters", screen);
        }

        [Fact]
        public void ClickingABookOpensItsDetailsAndLoadsWhatTheShelvesLeftOut()
        {
            var book = viewModel.Books.Single(b => b.Title == "Stars Over Glass");
            Assert.Null(book.Description);

            // A click that opens details makes Run return an empty string; the description arrives
            // later, hence the wait on it.
            Assert.Equal(string.Empty, host.Run("click 'Stars Over Glass'"));
            Assert.True(host.PumpUntil(() => book.Description != null));
            host.Pump();
            Assert.Contains("\"How telescopes changed what we see.\"", host.Screen());
        }
    
        [Fact]
        public void FilterFindsBooksByTitleOrAuthorInAnyCase()
        {
            // "BERG" matches in upper case and "glass" in lower case, so the filter ignores case,
            // and it matches titles as well as authors.
            host.Run("type FilterTextBox BERG");
            var screen = host.Screen();
            Assert.Contains("\"The Quiet Harbour\"", screen);
            Assert.Contains("\"Roads of the North\"", screen);
            Assert.DoesNotContain("\"Stars Over Glass\"", screen);

            host.Run("type FilterTextBox glass");
            Assert.Contains("\"Stars Over Glass\"", host.Screen());
            Assert.DoesNotContain("\"Roads of the North\"", host.Screen());
        }

        [Fact]
        public void BeforeTheLinksArriveNoShelfHoldsABook()
        {
            // A new view model has no category-book links yet, so the classifier places no book on
            // the shelf.
            var books = new MainViewModel().ClassifierFunc(new Category { ID = 1 }, new[] { new Book { ID = 1 } });
            Assert.Empty(books.Cast<object>());
        }

        [Fact]
        public void AFailedBatchIsReportedAndEndsTheLoading()
        {
            var failing = new Host(new App());
            // A separate host pointed at a missing service; the error text must appear and the
            // loading text must go.
            failing.Start("BookshelfService=" + web + "Missing.svc/,BookshelfWeb=" + web);
            Assert.True(failing.PumpUntil(() => failing.Screen().Contains("error: DataServiceRequestException")));
            Assert.DoesNotContain("Loading books...", failing.Screen());
        }
    }
}
