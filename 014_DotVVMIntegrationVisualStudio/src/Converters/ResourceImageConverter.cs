/*
 * Turns a System.Drawing bitmap into a WPF BitmapImage. It encodes the bitmap as PNG into memory
 * and decodes that stream. Converting back is not supported.
 */
using System;
using System.IO;
using System.Windows.Data;
using DotVVM.Integration.VisualStudio.Common.Exceptions;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace DotVVM.Integration.VisualStudio.Converters
{
    /// <summary>
    /// Converts <see cref="System.Drawing.Bitmap"/> from resources to <see cref="BitmapImage"/> for ImageSource in WPF Image.
    /// </summary>
    public class ResourceImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a System.Drawing.Bitmap; any other type makes this cast throw.
            var stream = new MemoryStream();
            ((System.Drawing.Bitmap)value).Save(stream, ImageFormat.Png);

            var image = new BitmapImage();
            image.BeginInit();
            // Rewinds the stream, because Save leaves the position at the end and BitmapImage
            // would read no data from there.
            stream.Seek(0, SeekOrigin.Begin);
            image.StreamSource = stream;
            image.EndInit();

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only; a binding that writes back gets this exception.
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
