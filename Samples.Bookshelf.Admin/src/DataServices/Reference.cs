/*
 * Maps the bookshelf data service's five entity sets onto client types. Each query property of
 * BookshelfEntities builds a query against one set name, and each AddTo method queues a new entity
 * for that set. Every entity property setter goes through Entity.Set, which stores the value and
 * raises PropertyChanged only when it differs from the old one, so bound views follow edits. Book
 * and BuyLink add an IsValid check computed from their current fields. The set-name strings must
 * match the service's, because both the queries and AddObject address sets by name.
 */
namespace Samples.Bookshelf.Admin.DataServices
{
	using System;
	using System.ComponentModel;
	using System.Data.Services.Client;
	using System.Data.Services.Common;

	/// <summary>
	/// Client of the bookshelf data service: the entity sets the admin reads and writes.
	/// </summary>
	public partial class BookshelfEntities : DataServiceContext
	{
		/// <summary>
		/// All set names used below are resolved against this root address.
		/// </summary>
		public BookshelfEntities(Uri serviceRoot)
			: base(serviceRoot)
		{
		}

		public DataServiceQuery<Category> Categories
		{
			// Each read builds a new query object and sends no request until the query is executed
			// or enumerated, so callers can add LINQ operators first.
			get { return this.CreateQuery<Category>("Categories"); }
		}

		public DataServiceQuery<Tag> Tags
		{
			get { return this.CreateQuery<Tag>("Tags"); }
		}

		public DataServiceQuery<Book> Books
		{
			get { return this.CreateQuery<Book>("Books"); }
		}

		public DataServiceQuery<BuyLink> BuyLinks
		{
			get { return this.CreateQuery<BuyLink>("BuyLinks"); }
		}

		public DataServiceQuery<BookCategory> BooksCategories
		{
			get { return this.CreateQuery<BookCategory>("BooksCategories"); }
		}

		public void AddToCategories(Category category)
		{
			// AddObject only marks the entity as added in this context; it reaches the service on
			// the context's next save.
			this.AddObject("Categories", category);
		}

		public void AddToTags(Tag tag)
		{
			this.AddObject("Tags", tag);
		}

		public void AddToBooks(Book book)
		{
			this.AddObject("Books", book);
		}

		public void AddToBuyLinks(BuyLink buyLink)
		{
			this.AddObject("BuyLinks", buyLink);
		}

		public void AddToBooksCategories(BookCategory bookCategory)
		{
			this.AddObject("BooksCategories", bookCategory);
		}
	}

	/// <summary>
	/// Base of the entities: raises PropertyChanged when a property is set to a new value.
	/// </summary>
	public abstract class Entity : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Equals here is object.Equals, so two nulls count as equal and value types compare by
		/// value. Setting Title from "Dune" to "Dune" raises nothing, while "Dune" to "dune" raises
		/// PropertyChanged("Title"). propertyName must be the exact property name, or bound views
		/// miss the change.
		/// </summary>
		protected void Set<T>(ref T field, T value, string propertyName)
		{
			if (Equals(field, value))
			{
				return;
			}

			// The field is written before the event, so handlers that read the property already
			// see the new value.
			field = value;
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

	[DataServiceKey("ID")]
	public partial class Category : Entity
	{
		private int id;
		private string name;
		private int orderPosition;

		public int ID { get { return this.id; } set { this.Set(ref this.id, value, "ID"); } }

		public string Name { get { return this.name; } set { this.Set(ref this.name, value, "Name"); } }

		public int OrderPosition { get { return this.orderPosition; } set { this.Set(ref this.orderPosition, value, "OrderPosition"); } }
	}

	[DataServiceKey("ID")]
	public partial class Tag : Entity
	{
		private int id;
		private string tagName;

		public int ID { get { return this.id; } set { this.Set(ref this.id, value, "ID"); } }

		public string TagName { get { return this.tagName; } set { this.Set(ref this.tagName, value, "TagName"); } }
	}

	[DataServiceKey("ID")]
	public partial class Book : Entity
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

		public int ID { get { return this.id; } set { this.Set(ref this.id, value, "ID"); } }

		public string Title { get { return this.title; } set { this.Set(ref this.title, value, "Title"); } }

		public string Author { get { return this.author; } set { this.Set(ref this.author, value, "Author"); } }

		public string Description { get { return this.description; } set { this.Set(ref this.description, value, "Description"); } }

		public string TitleUrl { get { return this.titleUrl; } set { this.Set(ref this.titleUrl, value, "TitleUrl"); } }

		public string CoverPath { get { return this.coverPath; } set { this.Set(ref this.coverPath, value, "CoverPath"); } }

		public bool IsPublished { get { return this.isPublished; } set { this.Set(ref this.isPublished, value, "IsPublished"); } }

		public DateTime PublishDate { get { return this.publishDate; } set { this.Set(ref this.publishDate, value, "PublishDate"); } }

		public DateTime CreationDate { get { return this.creationDate; } set { this.Set(ref this.creationDate, value, "CreationDate"); } }

		public string Tags { get { return this.tags; } set { this.Set(ref this.tags, value, "Tags"); } }

		/// <summary>
		/// A book can be saved once it has a title and an author.
		/// </summary>
		public bool IsValid
		{
			// Whitespace counts as empty: Title "Dune" with Author "  " gives false, and a null in
			// either field also gives false.
			get { return !string.IsNullOrWhiteSpace(this.Title) && !string.IsNullOrWhiteSpace(this.Author); }
		}
	}

	[DataServiceKey("ID")]
	public partial class BuyLink : Entity
	{
		private int id;
		private int bookID;
		private string link;
		private string imageUri;

		public int ID { get { return this.id; } set { this.Set(ref this.id, value, "ID"); } }

		public int BookID { get { return this.bookID; } set { this.Set(ref this.bookID, value, "BookID"); } }

		/// <summary>
		/// The address of the shop's page for the book.
		/// </summary>
		public string Link { get { return this.link; } set { this.Set(ref this.link, value, "Link"); } }

		public string ImageUri { get { return this.imageUri; } set { this.Set(ref this.imageUri, value, "ImageUri"); } }

		/// <summary>
		/// A buy link is valid with an absolute address and an associated image.
		/// </summary>
		public bool IsValid
		{
			// Link must parse as an absolute URI, so a relative path such as "/shop/1" or a null
			// Link fails. ImageUri is only checked for being non-blank, not for its form.
			get { return Uri.IsWellFormedUriString(this.Link, UriKind.Absolute) && !string.IsNullOrWhiteSpace(this.ImageUri); }
		}
	}

	[DataServiceKey("ID")]
	public partial class BookCategory : Entity
	{
		private int id;
		private int bookID;
		private int categoryID;

		public int ID { get { return this.id; } set { this.Set(ref this.id, value, "ID"); } }

		public int BookID { get { return this.bookID; } set { this.Set(ref this.bookID, value, "BookID"); } }

		public int CategoryID { get { return this.categoryID; } set { this.Set(ref this.categoryID, value, "CategoryID"); } }
	}
}
