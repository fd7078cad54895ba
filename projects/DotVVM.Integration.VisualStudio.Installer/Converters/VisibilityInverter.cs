/*
 * One-way converter that maps a boolean to the inverse visibility. true becomes Collapsed and
 * false becomes Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DotVVM.Integration.VisualStudio.Installer.Converters
{
    public class VisibilityInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visibility;
            // A boxed bool is used directly. Anything else is parsed from its text, so the string
            // "True" gives Collapsed.
            if (value is bool)
            {
                visibility = (bool) value;
            }
            else if (!bool.TryParse(value.ToString(), out visibility))
            {
                // Text that is not a boolean, such as "yes", throws instead of returning a
                // default.
                throw new ArgumentException();
            }

            return visibility ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
