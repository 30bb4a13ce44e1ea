/*
 * SQLite-mapped attachment row for a crash record, with an auto-incremented key, file location,
 * reference URL, type code, and sync, deletion and saved flags.
 */
using SQLite;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class Attachment
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long CrashRecordId { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long CrashId { get; set; }
        public int? IsSynced { get; set; }
        public bool IsDeleted { get; set; }
        public string AttachmentReferenceURL { get; set; }
        /// <summary>
        /// [Ignore] keeps Base64String and ByteArray out of the SQLite table, so content held there
        /// is lost when the row is reloaded.
        /// </summary>
        [Ignore]
        public string Base64String { get; set; }
        [Ignore]
        public byte[] ByteArray { get; set; }
        public int AttachmentType { get; set; }
        public bool IsSaved { get; set; }
    }
}
