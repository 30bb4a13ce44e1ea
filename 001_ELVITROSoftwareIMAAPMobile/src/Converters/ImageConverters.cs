/*
 * Turns bound values into images and severity colours. Base64ToImageConverter accepts an image
 * source, raw bytes or a string, trying the string as base64 first and otherwise as a file name or
 * URL. CrashSeverityIdToColorConverter reads a severity id's colour code through
 * App.GetSeverityColor and falls back to gray. Both are one-way, so ConvertBack throws.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// A base64 image, or an image file name or URL, as an image source; an image source passes
    /// as it is.
    /// </summary>
    public class Base64ToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case ImageSource source:
                    return source;
                case byte[] bytes:
                    // The factory builds a new stream on each call, so the image can be loaded
                    // more than once.
                    return ImageSource.FromStream(() => new MemoryStream(bytes));
                case string text when !string.IsNullOrWhiteSpace(text):
                    try
                    {
                        // With no comma IndexOf gives -1, so the whole text is decoded; for
                        // "data:image/png;base64,AAAA" only "AAAA" is.
                        var data = System.Convert.FromBase64String(text.Substring(text.IndexOf(',') + 1));
                        return ImageSource.FromStream(() => new MemoryStream(data));
                    }
                    catch (FormatException)
                    {
                        // Text that is not base64 goes through the implicit string conversion, as
                        // a file name or URI.
                        return (ImageSource)text;
                    }
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The colour of a crash severity, from the severity lookup's colour code.
    /// </summary>
    public class CrashSeverityIdToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null id skips the lookup, and an empty colour code gives gray.
            var color = value == null ? string.Empty : App.GetSeverityColor(System.Convert.ToInt64(value));
            return string.IsNullOrEmpty(color) ? Color.Gray : Color.FromHex(color);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
