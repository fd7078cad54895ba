/*
 * One-way binding converter that gives true only when a value's text parses as a double equal to
 * zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DotVVM.Integration.VisualStudio.Installer.Converters
{
    public class IsZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be non-null. Parsing uses the current culture, so "0" and "0.0" give
            // true, "5" gives false, and unparsable text such as "abc" gives false.
            if (double.TryParse(value.ToString(), out double result))
            {
                return result == 0;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
