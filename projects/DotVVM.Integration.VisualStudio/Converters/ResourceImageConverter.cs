/*
 * Turns a System.Drawing bitmap into a WPF BitmapImage for binding by encoding it as PNG into a
 * memory stream and loading the image from that stream.
 */
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace DotVVM.Integration.VisualStudio.Converters
{
    public class ResourceImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stream = new MemoryStream();
            ((System.Drawing.Bitmap)value).Save(stream, ImageFormat.Png);
            var bi = new BitmapImage();
            bi.BeginInit();
            // The stream has to be rewound after Save, otherwise the image would be read starting
            // from the end of the stream.
            stream.Seek(0, SeekOrigin.Begin);
            bi.StreamSource = stream;
            bi.EndInit();
            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
