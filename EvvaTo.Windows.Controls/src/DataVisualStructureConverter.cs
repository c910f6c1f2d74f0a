using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;


namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Converts an object that represents a data item
    /// into an object that represents a visual element.
    /// </summary>
    internal class DataVisualStructureConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            var dataVisualInfo = parameter as DataVisualInfo;
            if (dataVisualInfo == null)
            {
                throw new ArgumentException(
                    "The converter parameter must be of type '" +
                    typeof(DataVisualInfo).FullName + "'.",
                    "parameter");
            }

            // The two ways of showing data conflict, so setting both is rejected at conversion
            // time instead of picking one.
            if (dataVisualInfo.IsDataTemplateSet && dataVisualInfo.DisplayMemberPath != null)
            {
                throw new InvalidOperationException(
                    "Cannot use '" +
                    typeof(DataVisualInfo).FullName + "." +
                    "DisplayMemberPath' if '" +
                    typeof(DataVisualInfo).FullName + "." + 
                    "IsDataTemplateSet' is true.");
            }

            // Display member path present, the display member is shown by a bound TextBlock.
            if (dataVisualInfo.DisplayMemberPath != null)
            {
                // The binding source is the item itself, so the path is resolved against each item
                // and not against the DataContext.
                var binding = new Binding(dataVisualInfo.DisplayMemberPath) { Source = value };
                var contentPresenter = new TextBlock();
                contentPresenter.SetBinding(TextBlock.TextProperty, binding);
                return contentPresenter;
            }

            // With no display member path the item is passed on as is, so a data template, if one
            // is set, renders it.
            return value;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <exception cref="NotSupportedException">Is not implemented.</exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
