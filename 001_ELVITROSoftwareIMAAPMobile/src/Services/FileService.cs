/*
 * Writes a stream to a file called name inside the location folder under the local application
 * data folder, creating the folder when absent, and returns the full path; with remove set, an
 * existing file of that name is deleted first.
 */
using System;
using System.IO;
using ELVITRO.Software.IMAAPMobile.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ELVITRO.Software.IMAAPMobile.Services.FileService))]

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// Keeps files in folders under the app's data folder.
    /// </summary>
    public class FileService : IFileService
    {
        public string SavePicture(string name, Stream data, string location, bool remove)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), location);
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            if (remove && File.Exists(path))
            {
                File.Delete(path);
            }

            using (var file = File.Create(path))
            {
                // Copies from the stream's current position; the caller keeps and disposes data.
                data.CopyTo(file);
            }

            return path;
        }
    }
}
