/*
 * Crash record attachment holding Base64 or byte content, a file path and a Xamarin.Forms
 * ImageSource for display.
 */
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class Attachments
    {
        public int Id { get; set; }
        public long CrashRecordId { get; set; }
        public string Base64String { get; set; }
        public byte[] ByteArray { get; set; }
        public string FilePath { get; set; }
        public ImageSource ImageSource { get; set; }
    }
}
