using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

namespace EvvaTo.Windows.Controls {
	/// <summary>
	/// Converts Boolean or nullable Boolean values to <see cref="Visibility" />.
	/// </summary>
	public class BooleanToVisibilityConverter : IValueConverter {
		#region Properties

		/// <summary>
		/// Gets or sets a value which indicates whether the returned <see cref="Visibility" /> is normal (false) or inverted (true).
		/// </summary>
		/// <value>
		/// <c>true</c> if the returned visibility is inverted; otherwise <c>false</c>.
		/// </value>
		public bool Inverted { get; set; }

		#endregion

		#region IValueConverter Members

		/// <summary>
		/// Modifies the source data before passing it to the target for display in the UI.
		/// </summary>
		/// <param name="value">The source data being passed to the target.</param>
		/// <param name="targetType">The <see cref="Type" /> of data expected by the target dependency property.</param>
		/// <param name="parameter">An optional parameter to be used in the converter logic.</param>
		/// <param name="culture">The culture of the conversion.</param>
		/// <returns>
		/// The value to be passed to the target dependency property.
		/// </returns>
		/// <exception cref="ArgumentNullException">The value is null.</exception>
		/// <exception cref="ArgumentException">The value is no Boolean or nullable Boolean value.</exception>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null)
				throw new ArgumentNullException("value");

			bool isVisible = false;
			// A boxed bool? with a value boxes as a plain bool, so this branch catches every bool
			// and the value == null check has already ruled out the no-value case.
			var convertValue = value as bool?;
			if (convertValue != null) {
				if (convertValue.HasValue == false)
					throw new ArgumentException("Nullable bool doesn't have a value.", "value");
				isVisible = convertValue.Value;
			} else if (value is bool) {
				isVisible = (bool)value;
			} else {
				throw new ArgumentException("This converter can only convert Boolean or nullable Boolean values.", "value");
			}

			// XOR applies Inverted: true with Inverted gives Collapsed, false with Inverted gives
			// Visible. Hidden is never returned, because the platform only has Visible and
			// Collapsed.
			return (isVisible ^ Inverted) ? Visibility.Visible : Visibility.Collapsed;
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
			// Visibility cannot be turned back into a Boolean here; two-way bindings throw.
			throw new NotSupportedException();
		}

		#endregion
	}
}
