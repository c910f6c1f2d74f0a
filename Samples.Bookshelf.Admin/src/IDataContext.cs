/*
 * Declares the data operations the admin views work against. Categories and tags are exposed as
 * observable collections with loaded flags and completion events. Books, buy links and book
 * categories are fetched through callbacks. Add, remove and update calls stand apart from
 * SaveToServer, which has an overload that takes a completion action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
	public interface IDataContext
	{
		ObservableCollection<Category> Categories { get; }

		ObservableCollection<Tag> Tags { get; }

		bool CategoriesLoaded { get; }

		bool TagsLoaded { get; }

		event EventHandler LoadCategoriesCompleted;

		event EventHandler LoadTagsCompleted;

		void LoadCategoriesAsync();

		void AddCategory(Category category);

		void RemoveCategory(Category category);

		void UpdateCategory(Category category);

		void LoadTagsAsync();		

		void AddTag(Tag tag);

		/// <summary>
		/// Results come back through the callback rather than a return value, so callers must
		/// handle them there.
		/// </summary>
		void SearchBooksAsync(string searchText, Category category, IEnumerable<string> tags, Action<IEnumerable<Book>> callback);

		void AddBook(Book book);

		void RemoveBook(Book book);

		void UpdateBook(Book book);

		void LoadBuyLinks(Book book, Action<IEnumerable<BuyLink>> callback);

		void AddBuyLink(BuyLink buyLink);

		void RemoveBuyLink(BuyLink buyLink);

		void UpdateBuyLink(BuyLink buyLink);

		void LoadBookCategories(Book book, Action<IEnumerable<BookCategory>> callback);

		void AddBookCategory(BookCategory bookCategory);

		void RemoveBookCategory(BookCategory bookCategory);

		/// <summary>
		/// onSaved is the hook for reacting once saving finishes; the parameterless overload offers
		/// none.
		/// </summary>
		void SaveToServer(Action onSaved);

		void SaveToServer();
	}
}
