/*
 * Maps a null value to ConvertNullTo and any non-null value to the opposite visibility, for
 * one-way bindings only.
 */
namespace Samples.Bookshelf.Admin
{
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	public class IsObjectNullToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Defaults to Visible, so by default null shows the element and non-null collapses it.
		/// </summary>
		private Visibility convertNullTo;

		public Visibility ConvertNullTo
		{
			get { return this.convertNullTo; }
			set { this.convertNullTo = value; }
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return this.ConvertNullTo;
			}

			return this.ConvertNullTo == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
