/*
 * Converts between DateTime values, Unix seconds and minutes after midnight, and formats them as
 * display strings. Date and time formats come from stored application settings, and the formatters
 * pass them on to ToDateStringFormat and ToMinuteString. HightlightSelectedItems and
 * ConvertBackLookupsToIds are a pair: one reads a comma-separated id string into a lookup
 * selection, the other writes selected lookups back into that form. Other helpers estimate a map
 * zoom level from an extent, read dictionaries without throwing on a missing key, and clone
 * objects through JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.MultiSelectListView;

namespace ELVITRO.Software.IMAAPMobile.Helpers
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Counts seconds from the 1970-01-01 epoch and ignores the input's Kind. Convert.ToInt64
        /// rounds fractional seconds to the nearest whole number, with ties going to even, so 90.5
        /// s becomes 90.
        /// </summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            return Convert.ToInt64((dateTime - dtDateTime).TotalSeconds);

        }
        /// <summary>
        /// Reverses ToUnixTimeStamp. The result always has a value, and its Kind is Unspecified.
        /// </summary>
        public static DateTime? UnixTimeStampToDateTime(this long unixTimeStamp)
        {
            DateTime  dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime;
        }

        public static string ToDateStringFormat(this DateTime? dateTime , string outputFormat)
        {
            if (!dateTime.HasValue)
                return string.Empty;
            return dateTime.Value.ToString(outputFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Treats value as minutes after today's midnight: 570 gives 09:30, or 09:30 with an AM/PM
        /// marker when timeFormat is "12". value must not be null, and 1440 or more runs past
        /// midnight into the next day's time.
        /// </summary>
        public static string ToMinuteString(this long? value, string  timeFormat)
        {
            DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            if(timeFormat == "12")
                return date.AddMinutes(value.Value).ToString("hh:mm tt", CultureInfo.CurrentCulture);

            return date.AddMinutes(value.Value).ToString("HH:mm");
        }

        public static string FormatDateForApplication(this DateTime? date)
        {
            // Blocks on the async settings read. A missing setting falls back to dd-MMM-yyyy.
            string format = App.Database.GetApplicationSettingByKey("APP_DATE_FORMAT").GetAwaiter().GetResult();
            
            if (format == null)
                format = "dd-MMM-yyyy";

            if (!date.HasValue)
                return string.Empty;
            return date.ToDateStringFormat(format);
        }
        public static string FormatTimeForApplication(this long? time)
        {
            // There is no fallback here: a null format, or any format other than "12", gives
            // 24-hour output.
            string format = App.Database.GetApplicationSettingByKey("APP_TIME_FORMAT").GetAwaiter().GetResult();

            if (!time.HasValue)
                return string.Empty;
            return time.ToMinuteString(format);
        }

        /// <summary>
        /// Ids are matched as strings against a comma-separated list. Items are only ever selected
        /// here, never deselected. An empty field (null) selects nothing.
        /// </summary>
        public static void HightlightSelectedItems(this MultiSelectObservableCollection<LookupDetail> itemSource, string value)
        {
            string[] ids = (value ?? string.Empty).Split(',');
            if (ids.Length > 0)
            {
                itemSource.ForEach(x => {
                    // Splits on commas only and does not trim, so the value "1, 2" does not match
                    // id 2.
                    if (ids.Contains(x.Data.Id.ToString())) x.IsSelected = true;
                });
            }
        }
        /// <summary>
        /// Ids 3 and 7 build "3,7,", and the trailing comma is then removed to give "3,7". No items
        /// give an empty string.
        /// </summary>
        public static string ConvertBackLookupsToIds(this IEnumerable<LookupDetail> selectedItems)
        {
            var builder = new StringBuilder();

            foreach (var item in selectedItems)
            {
                builder.Append(item.Id.ToString() + ",");
            }

            var length = builder.Length;

            if (length > 0)
                builder.Remove(length - 1, 1);

            return builder.ToString();
        }

        public static long? Get(this IDictionary<string, long> dictionary, string key)
        {
            // Returns null instead of throwing when the key is absent.
            return dictionary.ContainsKey(key) ? dictionary[key] : (long?)null;
        }

        /// <summary>
        /// Puts XMin and XMax in the latitude slots and the Y span in the longitude slot of the
        /// spherical law of cosines, using a radius of 6371 km and 57.2958 degrees per radian. The
        /// zoom then drops by one level each time the distance doubles. With mapdisplay 330 the
        /// divisor is about 466.7, so a span near 283.8 km gives zoom 8.
        /// </summary>
        public static double ZoomToBounds(this MapExtent mapExtentData, int mapdisplay = 330)
        {
            double kms = 6371 * Math.Acos(Math.Sin(mapExtentData.XMin / 57.2958) * Math.Sin(mapExtentData.XMax / 57.2958)
                       + Math.Cos(mapExtentData.XMin / 57.2958) * Math.Cos(mapExtentData.XMax / 57.2958) * Math.Cos(mapExtentData.YMax / 57.2958 - mapExtentData.YMin / 57.2958));

            return Math.Floor(8.0 - Math.Log(1.6446 * kms / Math.Sqrt(2 * (mapdisplay * mapdisplay))) / Math.Log(2.0));
            
        }

        /// <summary>
        /// Serializes to JSON and reads it back, so only members the serializer writes are copied.
        /// T may be a different type that has matching properties.
        /// </summary>
        public static T DeepClone<T>(this object obj)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }

        /// <summary>
        /// A missing key and a stored default value both return default(U), so callers cannot tell
        /// them apart.
        /// </summary>
        public static U Get<T,U>(this IDictionary<T, U> dictionary, T key)
        {
            if (dictionary.ContainsKey(key))
                return dictionary[key];

            return default(U);
        }
    }


}
