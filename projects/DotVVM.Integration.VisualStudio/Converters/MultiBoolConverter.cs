/*
 * Combines several bound values into one flag for a WPF multi-binding. The result is false as soon
 * as any value is a boolean true, and true otherwise, including when there are no values or only
 * non-boolean ones.
 */
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using System;
using System.Windows.Data;

namespace DotVVM.Integration.VisualStudio.Converters
{
    public class MultiBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length > 0) 
            {
                foreach (var value in values)
                {
                    if (value is bool b && b) 
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported; converting back throws.
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
