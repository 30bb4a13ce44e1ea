using System;
using System.Globalization;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// The status badge of a listed incident: shown while it is not yet accepted by the server,
    /// with the status's name and colour.
    /// </summary>
    public class CrashRecordStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = (value as IncidentRecordViewType)?.Status ?? CrashRecordStatus.Completed;
            if (targetType == typeof(bool))
            {
                return status != CrashRecordStatus.Completed;
            }

            if (targetType == typeof(Color))
            {
                return status == CrashRecordStatus.Rejected ? Color.FromHex("d9534f") : status == CrashRecordStatus.Incomplete ? Color.FromHex("f0ad4e") : Color.FromHex("ea5b18");
            }

            return status.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The status badge of a listed route risk: shown while it waits to be sent.
    /// </summary>
    public class RouteRiskRecordStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = (value as RouteRiskViewType)?.Status ?? RouteRiskDataSaveStatus.None;
            if (targetType == typeof(bool))
            {
                return status == RouteRiskDataSaveStatus.Pending;
            }

            if (targetType == typeof(Color))
            {
                return Color.FromHex("ea5b18");
            }

            return status.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
