namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// A video attached to a crash, linked through CrashRecordId. It can carry bytes, Base64 text
    /// or a file path.
    /// </summary>
    public class IncidentVideo
    {
        /// <summary>
        /// Refers to the crash record this video belongs to.
        /// </summary>
        public long CrashRecordId
        {
            get;
            set;
        }

        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Raw content; VideoBase64 can carry the same content as text.
        /// </summary>
        public byte[] VideoBytes
        {
            get;
            set;
        }

        public string VideoBase64
        {
            get;
            set;
        }

        /// <summary>
        /// Local file location of the video.
        /// </summary>
        public string VideoPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the video format or the file type of the video
        /// <example>.mp4, .mov etc</example>
        /// </summary>
        public string VideoFormat
        {
            get;
            set;
        }
    }
}
