using System.IO;
using System.Threading.Tasks;

namespace ELVITRO.Software.IMAAPMobile.Interfaces
{
    /// <summary>
    /// Keeps files in the app's data folder; resolved through DependencyService.
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Saves the stream as name in folder and returns the file's path; remove replaces a file
        /// of the same name.
        /// </summary>
        string SavePicture(string name, Stream data, string location, bool remove);
    }

    /// <summary>
    /// The platform's location permission; resolved through DependencyService.
    /// </summary>
    public interface IPermissionService
    {
        bool IsPermissionGranted { get; }

        void RequestLocationPermission();
    }

    /// <summary>
    /// Opens an attachment in the platform's viewer; resolved through DependencyService.
    /// </summary>
    public interface IAttachmentLoader
    {
        Task LoadAttachmentAsync(string path, string mimeType);
    }
}
