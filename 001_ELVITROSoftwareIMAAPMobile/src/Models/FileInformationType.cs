namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Runtime.CompilerServices;


    using ELVITRO.Software.Data.Shared;

    /// <summary>
    /// Describes an attachment file. Data holds the bytes, FileUrl where it lives, and
    /// MaxAttachmentCount the permitted attachment limit.
    /// </summary>
    public class FileInformationType
    {
        /// <summary>
        /// Gets or sets the image file byte array.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the image file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the image file url.
        /// </summary>
        public string FileUrl { get; set; }

        /// <summary>
        /// Gets or sets the id of the file.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of attachment permitted for service/service
        /// </summary>
        public int MaxAttachmentCount { get; set; }
    }
}
