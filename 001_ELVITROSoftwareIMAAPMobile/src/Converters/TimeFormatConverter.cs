using System;
using System.Globalization;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// The APP_TIME_FORMAT setting as a time picker format: "12" gives the 12-hour clock, any
    /// other value the 24-hour one (the rule of ExtensionMethods.ToMinuteString).
    /// </summary>
    public class TimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == "12" ? "hh:mm tt" : "HH:mm";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
