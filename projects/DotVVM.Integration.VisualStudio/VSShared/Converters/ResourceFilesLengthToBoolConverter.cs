/*
 * WPF converter that yields true only for an array holding more than one ResourceFileViewModel,
 * and false for null or any non-array value.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DotVVM.Integration.VisualStudio.MoveToResources;

namespace DotVVM.Integration.VisualStudio.VSShared.Converters
{
	public class ResourceFilesLengthToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
		    // The cast treats every array as ResourceFileViewModel[]; for example, two files give
		    // true and one gives false.
		    return value?.GetType().IsArray == true && ((ResourceFileViewModel[])value).Length > 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way only.
			throw new NotSupportedException("Two-way binding not supported by IsNotNullToBoolConverter");
		}
	}
}
