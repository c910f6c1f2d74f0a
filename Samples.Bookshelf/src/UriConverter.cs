using System;
using System.Globalization;
using System.Windows.Data;

namespace Samples.Bookshelf
{
	/// <summary>
	/// Converts relative uri to absolute one
	/// </summary>
	public class UriConverter : IValueConverter
	{
		/// <summary>
		/// Converts relative uri to absolute one
		/// </summary>
		/// <param name="value">
		/// Relative uri consisting of a leading '~/' and then the relative part of an uri
		/// </param>
		/// <param name="targetType">
		/// Ignored
		/// </param>
		/// <param name="parameter">
		/// Ignored
		/// </param>
		/// <param name="culture">
		/// Ignored
		/// </param>
		/// <returns>
		/// If the value is a string starting with '~/', it converts it into an Uri.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var uriAsString = value as string;

			// Null or non-string values give an empty string, not null.
			if (uriAsString == null)
			{
				return string.Empty;
			}

			if (uriAsString.StartsWith("~/"))
			{
				// Strips the two-character prefix. For example, "~/covers/a.jpg" becomes
				// BookshelfWebUri + "covers/a.jpg", so BookshelfWebUri must end with a slash. The
				// result is a string.
				return App.BookshelfWebUri + uriAsString.Substring(2);
			}
			
			// Other strings, including absolute addresses, pass through unchanged.
			return uriAsString;
		}

		/// <summary>
		/// Ignored
		/// </summary>
		/// <param name="value">
		/// Ignored
		/// </param>
		/// <param name="targetType">
		/// Ignored
		/// </param>
		/// <param name="parameter">
		/// Ignored
		/// </param>
		/// <param name="culture">
		/// Ignored
		/// </param>
		/// <returns>
		/// Unsupported NotSupportedException
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The converter supports one-way bindings only.
			throw new NotSupportedException();
		}
	}
}
