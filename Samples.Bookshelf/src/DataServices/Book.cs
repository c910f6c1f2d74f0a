using System.Data.Services.Client;
using System.Linq;
using System.Windows;

namespace Samples.Bookshelf.DataServices
{
	public partial class Book
	{
		/// <summary>
		/// Loads from the service what the shelves' query left out (description, tags, title
		/// address, creation date) into this book
		/// </summary>
		public void LoadDetails()
		{
			var bookshelfEntities = new BookshelfEntities(App.BookshelfServiceUri);
			var query = (DataServiceQuery<Book>)(from book in bookshelfEntities.Books
												 where book.ID == this.ID
												 select book);

			// The answer comes off the UI thread; the book is bound to views, so it is filled on
			// the dispatcher.
			query.BeginExecute(asyncResult => Deployment.Current.Dispatcher.BeginInvoke(delegate
			{
				var details = query.EndExecute(asyncResult).Single();
				this.Description = details.Description;
				this.TitleUrl = details.TitleUrl;
				this.Tags = details.Tags;
				this.IsPublished = details.IsPublished;
				this.CreationDate = details.CreationDate;
			}), null);
		}
	}
}
