using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// The APP_TIME_FORMAT setting as a TimePicker format: "12" gives the 12-hour clock.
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

    /// <summary>
    /// A time field's value (minutes after midnight, e.g. "545") to the picker's time and back.
    /// </summary>
    public class TimeFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return long.TryParse(value as string, out long minutes) ? TimeSpan.FromMinutes(minutes) : TimeSpan.Zero;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TimeSpan time ? ((long)time.TotalMinutes).ToString() : null;
        }
    }

    /// <summary>
    /// A lookup field's value (the lookup detail id) to the matching item of the field's list and
    /// back.
    /// </summary>
    public class LookupsFieldConverter : IValueConverter
    {
        private readonly List<LookupDetail> lookupDetails;

        public LookupsFieldConverter(List<LookupDetail> lookupDetails)
        {
            this.lookupDetails = lookupDetails ?? new List<LookupDetail>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return lookupDetails.FirstOrDefault(l => l.Id.ToString() == value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as LookupDetail)?.Id.ToString();
        }
    }

    /// <summary>
    /// A multi-select field's value ("3,7") to the chosen items of the field's list and back.
    /// </summary>
    public class MultiSelectFieldConverter : IValueConverter
    {
        private readonly List<LookupDetail> lookupDetails;

        public MultiSelectFieldConverter(List<LookupDetail> lookupDetails)
        {
            this.lookupDetails = lookupDetails ?? new List<LookupDetail>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ids = (value as string ?? string.Empty).Split(',');
            return lookupDetails.Where(l => ids.Contains(l.Id.ToString())).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IEnumerable<LookupDetail>)?.ConvertBackLookupsToIds();
        }
    }

    /// <summary>
    /// A duration field's value (minutes, e.g. "90") to the text typed as hours:minutes ("1:30")
    /// and back; text without a colon is taken as minutes.
    /// </summary>
    public class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return long.TryParse(value as string, out long minutes) ? $"{minutes / 60}:{minutes % 60:00}" : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parts = (value as string ?? string.Empty).Split(':');
            if (parts.Length == 2 && long.TryParse(parts[0] == string.Empty ? "0" : parts[0], out long hours)
                && long.TryParse(parts[1] == string.Empty ? "0" : parts[1], out long minutes))
            {
                return (hours * 60 + minutes).ToString();
            }
            return parts.Length == 1 && long.TryParse(parts[0], out long total) ? total.ToString() : null;
        }
    }
}
