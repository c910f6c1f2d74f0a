/*
 * Lazily builds and caches one shared instance of each of four view models, all constructed with
 * DataContext.Instance. Static getters create the instance on first access, and the instance
 * properties only forward to them. The shelves, search and book-edit view models are loaded right
 * after construction, while the books view model is not. Clear methods call Cleanup and drop the
 * reference, so the next access creates and loads a fresh instance.
 */
using System.Windows;
using Samples.Bookshelf.Admin.DataServices;

namespace Samples.Bookshelf.Admin
{
	public class ViewModelLocator
	{
		/// <summary>
		/// These fields are static, so every ViewModelLocator object hands out the same four view
		/// models until they are cleared.
		/// </summary>
		private static ShelvesViewModel shelvesViewModel;
		private static BooksViewModel booksViewModel;
		private static SearchViewModel searchViewModel;
		private static BookEditViewModel bookEditViewModel;

		public static ShelvesViewModel ShelvesViewModelStatic
		{
			get
			{
				if (shelvesViewModel == null)
					CreateShelvesViewModel();

				return shelvesViewModel;
			}
		}

		public static BooksViewModel BooksViewModelStatic
		{
			get
			{
				if (booksViewModel == null)
					CreateBooksViewModel();

				return booksViewModel;
			}
		}

		public static SearchViewModel SearchViewModelStatic
		{
			get
			{
				if (searchViewModel == null)
					CreateSearchViewModel();

				return searchViewModel;
			}
		}

		public static BookEditViewModel BookEditViewModelStatic
		{
			get
			{
				if (bookEditViewModel == null)
					CreateBookEditViewModel();

				return bookEditViewModel;
			}
		}

		/// <summary>
		/// Forwards to the static getter so that bindings against a locator object reach the shared
		/// cached instance.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This non-static member is needed for data binding purposes.")]
		public ShelvesViewModel ShelvesViewModel
		{
			get
			{
				return ViewModelLocator.ShelvesViewModelStatic;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This non-static member is needed for data binding purposes.")]
		public BooksViewModel BooksViewModel
		{
			get
			{
				return ViewModelLocator.BooksViewModelStatic;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This non-static member is needed for data binding purposes.")]
		public SearchViewModel SearchViewModel
		{
			get
			{
				return ViewModelLocator.SearchViewModelStatic;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This non-static member is needed for data binding purposes.")]
		public BookEditViewModel BookEditViewModel
		{
			get
			{
				return ViewModelLocator.BookEditViewModelStatic;
			}
		}

		/// <summary>
		/// Cleanup runs before the reference is dropped; afterwards ShelvesViewModelStatic builds a
		/// new instance and loads it again.
		/// </summary>
		public static void ClearShelvesViewModel()
		{
			if (shelvesViewModel != null)
				shelvesViewModel.Cleanup();
			shelvesViewModel = null;
		}

		public static void ClearBooksViewModel()
		{
			if (booksViewModel != null)
				booksViewModel.Cleanup();
			booksViewModel = null;
		}

		public static void ClearSearchViewModel()
		{
			if (searchViewModel != null)
				searchViewModel.Cleanup();
			searchViewModel = null;
		}

		public static void ClearBookEditViewModel()
		{
			if (bookEditViewModel != null)
				bookEditViewModel.Cleanup();
			bookEditViewModel = null;
		}

		/// <summary>
		/// The null guard makes repeated calls no-ops, so Load runs once for each instance created.
		/// </summary>
		public static void CreateShelvesViewModel()
		{
			if (shelvesViewModel == null)
			{
				shelvesViewModel = new ShelvesViewModel(DataContext.Instance);
				shelvesViewModel.Load();
			}
		}

		/// <summary>
		/// Unlike the other three creators, this one never calls Load after construction.
		/// </summary>
		public static void CreateBooksViewModel()
		{
			if (booksViewModel == null)
				booksViewModel = new BooksViewModel(DataContext.Instance);
		}

		public static void CreateSearchViewModel()
		{
			if (searchViewModel == null)
			{
				searchViewModel = new SearchViewModel(DataContext.Instance);
				searchViewModel.Load();
			}
		}

		public static void CreateBookEditViewModel()
		{
			if (bookEditViewModel == null)
			{
				bookEditViewModel = new BookEditViewModel(DataContext.Instance);
				bookEditViewModel.Load();
			}
		}

		/// <summary>
		/// Clears all four view models; each clear method tolerates an instance that was never
		/// created.
		/// </summary>
		public static void Cleanup()
		{
			ViewModelLocator.ClearShelvesViewModel();
			ViewModelLocator.ClearBooksViewModel();
			ViewModelLocator.ClearSearchViewModel();
			ViewModelLocator.ClearBookEditViewModel();			
		}
	}
}
