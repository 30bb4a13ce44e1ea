/*
 * Chooses a status icon image for a listed crash from its numeric status, for display only. The
 * incomplete, rejected and pending statuses each get an image, and every other value gets none.
 */
using System;
using System.Globalization;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Converters
{
    /// <summary>
    /// The status badge of a listed crash (Crash.Status): incomplete, rejected or pending; a
    /// synced crash (4) has none.
    /// </summary>
    public class CrashRecordStatusToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status counts as 0 and gets no icon; text that is not a number in short's
            // range makes Convert.ToInt16 throw.
            switch (System.Convert.ToInt16(value ?? 0))
            {
                case (short)CrashRecordStatus.Incomplete:
                    return ImageSource.FromFile("status_incomplete.png");
                case (short)CrashRecordStatus.Rejected:
                    return ImageSource.FromFile("status_rejected.png");
                // InProgress has the same value 3 as Pending, so it shows the pending icon too.
                case (short)CrashRecordStatus.Pending:
                    return ImageSource.FromFile("status_pending.png");
                default:
                    // Completed (4), 0 and any other value give no image.
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only.
            throw new NotSupportedException();
        }
    }
}
