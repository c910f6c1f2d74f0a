using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Linq;
using System.Windows;
using EvvaTo.Windows.Controls;
using Samples.Bookshelf.DataServices;

namespace Samples.Bookshelf
{
	/// <summary>
	/// Main page view model - it connects data to user interface
	/// </summary>
	public class MainViewModel : BaseViewModel
	{
		// Use it to handle categories relation to books
        private IEnumerable<BookCategory> booksCategories;

		/// <summary>
		/// True if data are still loading, false otherwise
		/// </summary>
		private bool isLoading;

		/// <summary>
		/// List of categories
		/// </summary>
		public IEnumerable<Category> Categories { get; private set; }

		/// <summary>
		/// List of books
		/// </summary>
		public IEnumerable<Book> Books { get; private set; }

		/// <summary>
		/// Classifier function for grouping books by category
		/// </summary>
		public Func<object, IEnumerable, IEnumerable> ClassifierFunc { get { return this.ClassifyBooks; } }

		/// <summary>
		/// Filter function for filtering books by categories and user input
		/// </summary>
		public Func<string, IEnumerable, IEnumerable> FilterFunc { get { return this.FilterBooks; } }

		/// <summary>
		/// True if data are still loading, false otherwise
		/// </summary>
		public bool IsLoading
		{
			get
			{
				return this.isLoading;
			}

			private set
			{
				if (this.isLoading != value)
				{
					this.isLoading = value;
					this.OnPropertyChanged("IsLoading");
				}
			}
		}

		/// <summary>
		/// Loads categories and books from bookshelf
		/// </summary>
		/// <remarks>
		/// The BookshelfDataService has BookCategory method defined, so we will use
		/// batch request to obtain Categories and Books lists, because they are
		/// not related to each other through database foreign key. This request
		/// will be processed asynchronously.
		/// </remarks>
        public void LoadData()
        {
            // Set before the request starts. It is cleared only at the end of the completion
            // callback, so views can show progress for the whole round trip.
            this.IsLoading = true;

            // get entities set
            var bookshelfEntities = new BookshelfEntities(App.BookshelfServiceUri);

            // create query to get catories
            var getCategories = (DataServiceQuery<Category>)(from category in bookshelfEntities.Categories
                                orderby category.OrderPosition
                                select new Category
                                {
                                    // The projection requests only ID and Name. Other Category
                                    // members keep their default values on the client.
                                    ID = category.ID,
                                    Name = category.Name
                                });

            // create query to get books
            var getBooks = (DataServiceQuery<Book>)(from book in bookshelfEntities.Books
                           where book.IsPublished
                           orderby book.CreationDate
                           select new Book
                           {
                               // Only published books are fetched, oldest first. Members not
                               // listed here keep their default values.
                               ID = book.ID,
                               Title = book.Title,
                               Author = book.Author,
                               PublishDate = book.PublishDate,
                               CoverPath = book.CoverPath
                           });

            // create query to get books/categories relation
            var getBooksCategories = bookshelfEntities.BooksCategories;

            // All three queries travel in one batch request. The context is passed as the async
            // state so the callback can call EndExecuteBatch on the same instance.
            bookshelfEntities.BeginExecuteBatch(this.OnLoadDataCompleted, bookshelfEntities, getCategories, getBooks, getBooksCategories);
        }

		/// <summary>
		/// Loads details for a book (i.e. publisher)
		/// </summary>
		/// <param name="book">
		/// Book to load details for
		/// </param>
        public void LoadBookDetails(Book book)
        {
            book.LoadDetails();
        }
		/// <summary>
		/// Called when details window is about to show up - loads
		/// publisher details
		/// </summary>
		/// <param name="sender">
		/// Sender object
		/// </param>
		/// <param name="e">
		/// Event arguments used to get selected object
		/// </param>
		public void OnDetailsWindowOpening(object sender, CancelDetailsWindowEventArgs e)
		{
			// The cabinet's item must be a Book; any other type makes the cast throw.
			this.LoadBookDetails((Book)e.Item);
		}

		/// <summary>
		/// Called when load data request has completed
		/// </summary>
		/// <param name="asyncResult">
		/// State of an aysynchronous operation
		/// </param>
		/// <remarks>
		/// This method gets data returned by all queries that have been in batch processing.
		/// The third of these queries obtains BookCategories. This BookCategory list
		/// will be used to perform client-side filtering of books by categories.
		/// </remarks>
		private void OnLoadDataCompleted(IAsyncResult asyncResult)
		{
			// The callback can arrive off the UI thread. Marshalling to the dispatcher keeps
			// property-change notifications and bindings on the UI thread, and any exception below
			// is thrown there too.
			Deployment.Current.Dispatcher.BeginInvoke(delegate
			{
				try
				{
					// back end service that contains data
					var dataService = (BookshelfEntities)asyncResult.AsyncState;

					// BatchServiceResponse contains response to batch request
					var batchServiceResponse = dataService.EndExecuteBatch(asyncResult);

					// Any batch status other than 202 Accepted aborts the load, with the whole
					// response attached to the exception.
					if (batchServiceResponse.BatchStatusCode != (int)System.Net.HttpStatusCode.Accepted)
					{
						throw new DataServiceRequestException("Failed to process batch request.", null, batchServiceResponse);
					}

					// for each query operation response inside
					foreach (OperationResponse operationResponse in batchServiceResponse)
					{
						// One failed operation aborts everything. Properties assigned from earlier
						// responses stay set, but no change notification is raised for them.
						if (operationResponse.Error != null)
						{
							throw new DataServiceRequestException("Failed to process batch request.", operationResponse.Error);
						}

						// check response's type to set appropriate property
						if (operationResponse is QueryOperationResponse<Category>)
						{
							// Responses are matched by type, not position, so the order of queries in
							// the batch does not matter. ToList materializes the results once, so
							// views and filters can enumerate them repeatedly.
							this.Categories = ((QueryOperationResponse<Category>)operationResponse).ToList();
						}

						if (operationResponse is QueryOperationResponse<Book>)
						{
							this.Books = ((QueryOperationResponse<Book>)operationResponse).ToList();
						}

						// since we have received BooksCategories, we need to store them somewhere
						// to use them when filtering products by category
						if (operationResponse is QueryOperationResponse<BookCategory>)
						{
							this.booksCategories = ((QueryOperationResponse<BookCategory>)operationResponse).ToList();
						}
					}

					// notify views them to update
					this.OnPropertyChanged("Categories");
					this.OnPropertyChanged("Books");
					// Classification depends on booksCategories, so views must reclassify now that the
					// links have arrived.
					this.OnPropertyChanged("ClassifierFunc");
				}
				finally
				{
					// Cleared after the notifications, so views see the new data before loading ends;
					// a failed load ends it too, and its exception still goes on.
					this.IsLoading = false;
				}
			});
		}

		/// <summary>
		/// Default classifier function. Classifies books according to provided categories.
		/// </summary>
		/// <param name="categoryObject">
		/// Category that will be used to filter books list
		/// </param>
		/// <param name="booksToClassify">
		/// Books list that should be classified
		/// </param>
		/// <returns>
		/// Books list classified according to selected categories
		/// </returns>
		private IEnumerable ClassifyBooks(object categoryObject, IEnumerable booksToClassify)
		{
			// Before the batch completes there are no links, so every category shows no books.
			if (this.booksCategories == null)
			{
				// just in case
				return Enumerable.Empty<Category>();
			}

			// The cabinet must pass a Category here; any other object makes the cast throw.
			var category = (Category)categoryObject;
			// The query is lazy, so booksCategories is read when the result is enumerated, not
			// now.
			var booksInCategory = booksToClassify.Cast<Book>().Where(book => 
				this.IsBookInCategory(book.ID, category.ID));

			return booksInCategory;
		}

		/// <summary>
		/// Checks if given book belongs to given category
		/// </summary>
		/// <param name="bookID">
		/// ID of a book to check
		/// </param>
		/// <param name="categoryID">
		/// ID of a category to check
		/// </param>
		/// <returns>
		/// True if book belongs to a given category, false
		/// otherwise
		/// </returns>
		private bool IsBookInCategory(int bookID, int categoryID)
		{
			// This is a linear scan of all links for each book, so classifying costs books × links
			// per category.
			return this.booksCategories.Any(bookCategory =>
				bookCategory.BookID == bookID && bookCategory.CategoryID == categoryID);
		}

		/// <summary>
		/// Default filter function. Filters books according to
		/// the user's input
		/// </summary>
		/// <param name="userInput">
		/// User's input to filter books by
		/// </param>
		/// <param name="booksToFilter">
		/// Books list that should be filtered
		/// </param>
		/// <returns>
		/// Filtered books list
		/// </returns>
		private IEnumerable FilterBooks(string userInput, IEnumerable booksToFilter)
		{
			// Matching is case-insensitive. Empty input matches every book. Title and Author must
			// be non-null.
			var userInputUpper = userInput.ToUpperInvariant();
			var filteredBooks = booksToFilter.Cast<Book>().Where(book =>
				book.Title.ToUpperInvariant().Contains(userInputUpper) ||
				book.Author.ToUpperInvariant().Contains(userInputUpper));
			return filteredBooks;
		}
	}
}
