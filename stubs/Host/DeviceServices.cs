// The platform's own services for this project's app, as a phone's platform project registers them with
// DependencyService: the location permission (granted) and the attachment viewer (records what it opens).
using System.Collections.Generic;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Interfaces;

namespace Host
{
    public class PermissionService : IPermissionService
    {
        public bool IsPermissionGranted => true;

        public void RequestLocationPermission()
        {
        }
    }

    public class AttachmentViewer : IAttachmentLoader
    {
        /// <summary>Every file the app opened in the platform's viewer, as "mime path".</summary>
        public static List<string> Opened { get; } = new List<string>();

        public Task LoadAttachmentAsync(string path, string mimeType)
        {
            Opened.Add($"{mimeType} {path}");
            return Task.CompletedTask;
        }
    }
}
