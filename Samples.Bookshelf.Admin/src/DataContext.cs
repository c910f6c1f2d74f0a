/*
 * Wraps one shared data-service client context and exposes category, tag, book, buy-link and
 * book-category operations on it. Load and search methods start asynchronous queries and return
 * the results on the UI dispatcher, either by filling Categories or Tags and raising an event, or
 * by calling a callback. Add, remove and update calls only record changes in the context, and
 * nothing reaches the server until SaveToServer sends all pending changes as one batch.
 */
namespace Samples.Bookshelf.Admin
{
	using System;
	using System.Collections.ObjectModel;
	using System.Collections.Generic;
	using System.Data.Services.Client;
	using System.Linq;
	using System.Windows;
	using Samples.Bookshelf.Admin.DataServices;

	/// <summary>
	/// Contains methods to work with database.
	/// </summary>
	public sealed class DataContext : IDataContext
	{
		#region Static and instance members

		/// <summary>
		/// Created eagerly when the type initializes, and the private constructor keeps it the only
		/// instance.
		/// </summary>
		private static readonly DataContext instance = new DataContext();

		/// <summary>
		/// The single instance of the <see cref="DataContext"/>.
		/// </summary>
		public static DataContext Instance
		{
			get { return instance; }
		}

		#endregion // Static and instance members

		public event EventHandler LoadCategoriesCompleted;

		public event EventHandler LoadTagsCompleted;

		/// <summary>
		/// All methods share this one context, so tracked changes build up across calls until
		/// SaveToServer sends them.
		/// </summary>
		private readonly BookshelfEntities bookshelfEntities = new BookshelfEntities(App.BookshelfServiceUri);

		/// <summary>
		/// Both collections stay null until their load completes, so AddCategory and AddTag must
		/// wait for LoadCategoriesAsync and LoadTagsAsync.
		/// </summary>
		private ObservableCollection<Category> categories;
		private ObservableCollection<Tag> tags;
		private bool categoriesLoaded;
		private bool tagsLoaded;

		public ObservableCollection<Category> Categories
		{
			get { return this.categories; }
			private set { this.categories = value; }
		}

		public ObservableCollection<Tag> Tags
		{
			get { return this.tags; }
			private set { this.tags = value; }
		}

		public bool CategoriesLoaded
		{
			get { return this.categoriesLoaded; }
			private set { this.categoriesLoaded = value; }
		}

		public bool TagsLoaded
		{
			get { return this.tagsLoaded; }
			private set { this.tagsLoaded = value; }
		}

		// Prevents a default instance of the <see cref="DataContext"/> class from being created.
		private DataContext()
		{
		}

		public void LoadCategoriesAsync()
		{
			// The cast gives access to BeginExecute, and the ordering by OrderPosition runs on the
			// server.
			var query = (DataServiceQuery<Category>)
				(from category in this.bookshelfEntities.Categories
				orderby category.OrderPosition
				select category);

			// The query is passed as the async state so OnLoadCategoriesCompleted can call
			// EndExecute on the same object.
			query.BeginExecute(OnLoadCategoriesCompleted, query);
		}

		public void AddCategory(Category category)
		{
			// Keeps the bound collection and the context's change tracking in step; the insert is
			// only queued until saved.
			this.Categories.Add(category);
			this.bookshelfEntities.AddToCategories(category);
		}

		public void RemoveCategory(Category category)
		{
			this.Categories.Remove(category);
			this.bookshelfEntities.DeleteObject(category);
		}

		public void UpdateCategory(Category category)
		{
			// Only marks the entity as modified for the next save and leaves the local collection
			// unchanged.
			this.bookshelfEntities.UpdateObject(category);
		}

		/// <summary>
		/// Loads tags from the database asynchronously.
		/// </summary>
		public void LoadTagsAsync()
		{
			// Loads the whole tag set with no ordering.
			var query = this.bookshelfEntities.Tags;
			query.BeginExecute(OnLoadTagsCompleted, query);
		}

		public void AddTag(Tag tag)
		{
			this.Tags.Add(tag);
			this.bookshelfEntities.AddToTags(tag);
		}

		/// <summary>
		/// Searhes books in database.
		/// </summary>
		/// <param name="searchText">Text to search books by.</param>
		/// <param name="callback">Found Books.</param>
		public void SearchBooksAsync(string searchText, Category category, IEnumerable<string> tags, Action<IEnumerable<Book>> callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			// Whitespace-only text is sent as an empty search.
			searchText = string.IsNullOrWhiteSpace(searchText) ? string.Empty : searchText;

			// -1 is sent when no category is given.
			int categoryID = category == null ? -1 : category.ID;
			// For example, tags "a" and "b" become "a,b".
			string tagsString = tags == null ? string.Empty : string.Join(",", tags);

			// The trailing slash keeps SearchBooks appended as a new path segment instead of
			// replacing the last one.
			string baseUri = this.bookshelfEntities.BaseUri.AbsoluteUri.EndsWith("/")
								? this.bookshelfEntities.BaseUri.AbsoluteUri
								: this.bookshelfEntities.BaseUri.AbsoluteUri + "/";

			// Single quotes are doubled because the values sit inside quoted literals, so O'Brien
			// becomes O''Brien before escaping.
			string requestString = string.Format(
				"{0}SearchBooks?searchText='{1}'&categoryID={2}&tags='{3}'",
				baseUri,
				Uri.EscapeDataString(searchText.Replace("'", "''")),
				categoryID,
				Uri.EscapeDataString(tagsString.Replace("'", "''")));

			var uri = new Uri(requestString, UriKind.RelativeOrAbsolute);
			// EndExecute runs on the dispatcher, so both the results and any service error reach
			// the UI thread.
			var asyncCallback = new AsyncCallback(
				asyncResult => Deployment.Current.Dispatcher.BeginInvoke(
					() =>
						{
							IEnumerable<Book> request = this.bookshelfEntities.EndExecute<Book>(asyncResult);
							callback(request);
						}));

			this.bookshelfEntities.BeginExecute<Book>(uri, asyncCallback, null);
		}

		public void AddBook(Book book)
		{
			this.bookshelfEntities.AddToBooks(book);
		}

		public void RemoveBook(Book book)
		{
			this.bookshelfEntities.DeleteObject(book);
		}

		public void UpdateBook(Book book)
		{
			this.bookshelfEntities.UpdateObject(book);
		}

		public void LoadBuyLinks(Book book, Action<IEnumerable<BuyLink>> callback)
		{
			if (book == null)
			{
				throw new ArgumentNullException("book");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			// Selects only the buy links whose BookID matches the given book.
			var query = (DataServiceQuery<BuyLink>)
				(from buyLink in bookshelfEntities.BuyLinks
				where buyLink.BookID == book.ID
				select buyLink);

			var asyncCallback = new AsyncCallback(
				asyncResult => Deployment.Current.Dispatcher.BeginInvoke(
					() =>
					{
						var buyLinks = query.EndExecute(asyncResult);
						callback(buyLinks);
					}));

			query.BeginExecute(asyncCallback, null);
		}

		public void AddBuyLink(BuyLink buyLink)
		{
			this.bookshelfEntities.AddToBuyLinks(buyLink);
		}

		public void RemoveBuyLink(BuyLink buyLink)
		{
			this.bookshelfEntities.DeleteObject(buyLink);
		}

		public void UpdateBuyLink(BuyLink buyLink)
		{
			this.bookshelfEntities.UpdateObject(buyLink);
		}

		public void LoadBookCategories(Book book, Action<IEnumerable<BookCategory>> callback)
		{
			if (book == null)
			{
				throw new ArgumentNullException("book");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			var query = (DataServiceQuery<BookCategory>)
				(from bookCategory in this.bookshelfEntities.BooksCategories
				where bookCategory.BookID == book.ID
				select bookCategory);

			// This callback calls EndExecute and the caller's callback directly, without going
			// through the dispatcher.
			var asyncCallback = new AsyncCallback(result =>
			{
				IEnumerable<BookCategory> currentCategories = query.EndExecute(result);
				callback(currentCategories);
			});

			query.BeginExecute(asyncCallback, null);
		}

		public void AddBookCategory(BookCategory bookCategory)
		{
			this.bookshelfEntities.AddToBooksCategories(bookCategory);
		}

		public void RemoveBookCategory(BookCategory bookCategory)
		{
			this.bookshelfEntities.DeleteObject(bookCategory);
		}

		public void SaveToServer()
		{
			this.SaveToServer(null);
		}

		public void SaveToServer(Action onSaved)
		{
			AsyncCallback asyncCallback = null;

			asyncCallback = new AsyncCallback(
				result => Deployment.Current.Dispatcher.BeginInvoke(
					() =>
						{
							// EndSaveChanges throws if the save fails, so onSaved runs only after
							// a successful save.
							DataServiceResponse response = this.bookshelfEntities.EndSaveChanges(result);

							if (onSaved != null)
							{
								onSaved();
							}
						}));

			// Batch sends every pending add, delete and update in a single request.
			bookshelfEntities.BeginSaveChanges(SaveChangesOptions.Batch, asyncCallback, null);
		}

		private void OnLoadCategoriesCompleted(IAsyncResult asyncResult)
		{
			Deployment.Current.Dispatcher.BeginInvoke(
				() =>
				{
					var query = (DataServiceQuery<Category>)asyncResult.AsyncState;
					// The collection is replaced rather than refilled, so listeners should read
					// Categories again when LoadCategoriesCompleted fires.
					this.Categories = new ObservableCollection<Category>(query.EndExecute(asyncResult));
					this.CategoriesLoaded = true;
					if (this.LoadCategoriesCompleted != null)
					{
						this.LoadCategoriesCompleted(this, new EventArgs());
					}
				});
		}

		private void OnLoadTagsCompleted(IAsyncResult asyncResult)
		{
			Deployment.Current.Dispatcher.BeginInvoke(
				() =>
				{
					var query = (DataServiceQuery<Tag>)asyncResult.AsyncState;
					// Tags is likewise replaced, and TagsLoaded is set before the event fires.
					this.Tags = new ObservableCollection<Tag>(query.EndExecute(asyncResult));
					this.TagsLoaded = true;
					if (this.LoadTagsCompleted != null)
					{
						this.LoadTagsCompleted(this, new EventArgs());
					}
				});
		}
	}
}
