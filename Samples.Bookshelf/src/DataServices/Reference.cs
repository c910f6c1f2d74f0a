/*
 * Client side of the bookshelf data service for reading. BookshelfEntities exposes query
 * properties for three entity sets and has no way to add entities. Category and BookCategory only
 * hold values, while Book raises PropertyChanged from every setter, even when the value is
 * unchanged. Book.LoadDetails relies on this: it assigns the fetched details onto a book that
 * views are already bound to, and those assignments are what update the views.
 */
using System;
using System.ComponentModel;
using System.Data.Services.Client;
using System.Data.Services.Common;

namespace Samples.Bookshelf.DataServices
{
	/// <summary>
	/// Client of the bookshelf data service: the entity sets that the app reads
	/// </summary>
	public partial class BookshelfEntities : DataServiceContext
	{
		public BookshelfEntities(Uri serviceRoot)
			: base(serviceRoot)
		{
		}

		public DataServiceQuery<Category> Categories
		{
			get { return this.CreateQuery<Category>("Categories"); }
		}

		public DataServiceQuery<Book> Books
		{
			// Each read starts a new query. LoadDetails narrows it with a where on ID and casts
			// the result back to DataServiceQuery to run it asynchronously.
			get { return this.CreateQuery<Book>("Books"); }
		}

		public DataServiceQuery<BookCategory> BooksCategories
		{
			get { return this.CreateQuery<BookCategory>("BooksCategories"); }
		}
	}

	/// <summary>
	/// A shelf
	/// </summary>
	[DataServiceKey("ID")]
	public partial class Category
	{
		/// <summary>
		/// These are plain auto-properties, so changes made after loading are not reported to bound
		/// views.
		/// </summary>
		public int ID { get; set; }

		public string Name { get; set; }

		public int OrderPosition { get; set; }
	}

	/// <summary>
	/// A book; raises PropertyChanged so that details loaded later show in open views
	/// </summary>
	[DataServiceKey("ID")]
	public partial class Book : INotifyPropertyChanged
	{
		private int id;
		private string title;
		private string author;
		private string description;
		private string titleUrl;
		private string coverPath;
		private bool isPublished;
		private DateTime publishDate;
		private DateTime creationDate;
		private string tags;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Unlike the admin app's entities, these setters raise the event on every assignment, so
		/// writing an unchanged value still makes bindings refresh.
		/// </summary>
		public int ID { get { return this.id; } set { this.id = value; this.OnPropertyChanged("ID"); } }

		public string Title { get { return this.title; } set { this.title = value; this.OnPropertyChanged("Title"); } }

		public string Author { get { return this.author; } set { this.author = value; this.OnPropertyChanged("Author"); } }

		public string Description { get { return this.description; } set { this.description = value; this.OnPropertyChanged("Description"); } }

		public string TitleUrl { get { return this.titleUrl; } set { this.titleUrl = value; this.OnPropertyChanged("TitleUrl"); } }

		public string CoverPath { get { return this.coverPath; } set { this.coverPath = value; this.OnPropertyChanged("CoverPath"); } }

		public bool IsPublished { get { return this.isPublished; } set { this.isPublished = value; this.OnPropertyChanged("IsPublished"); } }

		public DateTime PublishDate { get { return this.publishDate; } set { this.publishDate = value; this.OnPropertyChanged("PublishDate"); } }

		public DateTime CreationDate { get { return this.creationDate; } set { this.creationDate = value; this.OnPropertyChanged("CreationDate"); } }

		public string Tags { get { return this.tags; } set { this.tags = value; this.OnPropertyChanged("Tags"); } }

		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	/// <summary>
	/// A book's place on a shelf
	/// </summary>
	[DataServiceKey("ID")]
	public partial class BookCategory
	{
		public int ID { get; set; }

		public int BookID { get; set; }

		public int CategoryID { get; set; }
	}
}
