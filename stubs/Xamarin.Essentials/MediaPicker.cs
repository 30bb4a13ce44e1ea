// Device stand-in for this project: the camera and the gallery, answering with the file the host names
// (StandInDevice.NextMediaFile, taken once), or null when none is named (the user cancelled).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public static class MediaPicker
    {
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Answer();

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Answer();

        public static Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Answer();

        public static Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Answer();

        /// <summary>
        /// Options are ignored and all four calls answer alike, photo or video; Xamarin.Essentials
        /// opens the platform camera or gallery and needs the user's permission.
        /// </summary>
        static Task<FileResult> Answer()
        {
            var path = StandInDevice.NextMediaFile;
            StandInDevice.NextMediaFile = null;
            return Task.FromResult(path == null ? null : new FileResult(Path.GetFullPath(path)));
        }
    }

    public abstract class FileBase
    {
        internal FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = ContentTypeOf(fullPath);
        }

        public string FullPath { get; }

        public string ContentType { get; set; }

        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

        static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".mov": return "video/quicktime";
                case ".3gp": return "video/3gpp";
                default: return "application/octet-stream";
            }
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }
}
