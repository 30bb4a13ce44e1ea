using System;
using System.Collections;
using System.Globalization;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// Puts the organisation's own wording into a label: each word of Store.StringConstants is
    /// replaced by the organisation's text for it.
    /// </summary>
    public class InstanceSpecificLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString() ?? string.Empty;
            var constants = Store.StringConstants;
            if (constants != null)
            {
                foreach (var constant in constants)
                {
                    text = text.Replace(constant.Key, constant.Value);
                }
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The noun for a count, singular or plural; parameter 0 counts casualties, 1 vehicles.
    /// </summary>
    public class CountToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = System.Convert.ToInt32(value ?? 0);
            var isVehicle = parameter?.ToString() == "1";
            return isVehicle ? (count == 1 ? ImaapMobile.VehicleLabel : ImaapMobile.Label_Vehicles)
                             : (count == 1 ? ImaapMobile.Label_Casualty : ImaapMobile.Label_Casualties);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A reference number, or the parameter's text (by default "unassigned") when there is none.
    /// </summary>
    public class NullReferenceNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value?.ToString();
            return string.IsNullOrWhiteSpace(text) ? parameter?.ToString() ?? ImaapMobile.ReferenceNumberUnassigned : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True when a list is missing or empty, to show its empty-state text.
    /// </summary>
    public class CheckEmptyListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is IEnumerable list) || !list.GetEnumerator().MoveNext();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
