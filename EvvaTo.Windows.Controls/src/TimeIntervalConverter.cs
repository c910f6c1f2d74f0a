using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Globalization;

namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Converts instances of <see cref="TimeSpan" /> to <see cref="KeyTime" /> and <see cref="Duration" />.
	/// </summary>
	public class TimeIntervalConverter : IValueConverter {
		#region IValueConverter Members

		/// <summary>
		/// Modifies the source data before passing it to the target for display in the UI.
		/// </summary>
		/// <param name="value">The source data being passed to the target.</param>
		/// <param name="targetType">The <see cref="Type" /> of data expected by the target dependency property.</param>
		/// <param name="parameter">An optional parameter to be used in the converter logic. To multiply the result time by a specific value use a <see cref="double" /> value as parameter.</param>
		/// <param name="culture">The culture of the conversion.</param>
		/// <returns>
		/// The value to be passed to the target dependency property.
		/// </returns>
		/// <exception cref="ArgumentNullException">The value is null.</exception>
		/// <exception cref="ArgumentException">The value is no <see cref="TimeSpan"/>.</exception>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null)
				throw new ArgumentNullException("value");

			if (!(value is TimeSpan))
				throw new ArgumentException("Expected an object of type System.TimeSpan", "value");

			TimeSpan val = (TimeSpan)value;

			// If parameter given, multiply by it.
			if (parameter != null && parameter is double)
				val = TimeSpan.FromMilliseconds(val.TotalMilliseconds * (double)parameter);

			// Convert TimeSpan to KeyTime.
			if (targetType == typeof(KeyTime)) {
				// The implicit conversion makes a time-based KeyTime, not a Uniform or Paced one.
				KeyTime keyTime = val;
				return keyTime;
			}

			// Convert TimeSpan to Duration.
			if (targetType == typeof(Duration)) {
				Duration duration = val;
				return duration;
			}

			// Any other target type gets the possibly scaled TimeSpan unchanged.
			return val;
		}

		/// <summary>
		/// Modifies the target data before passing it to the source object.
		/// </summary>
		/// <param name="value">The target data being passed to the source.</param>
		/// <param name="targetType">The <see cref="Type" /> of data expected by the source dependency property.</param>
		/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
		/// <param name="culture">The culture of the conversion.</param>
		/// <returns>
		/// The value to be passed to the source dependency property.
		/// </returns>
		/// <exception cref="NotSupportedException">Is not implemented.</exception>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The converter works in one direction only; two-way bindings throw here.
			throw new NotSupportedException();
		}

		#endregion
	}
}
