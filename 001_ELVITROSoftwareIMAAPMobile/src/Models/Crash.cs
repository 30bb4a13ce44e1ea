/*
 * SQLite row for a crash that inherits the CrashViewType fields, adds an auto-incremented local
 * key and crash record id, and defaults Status to Completed.
 */
using SQLite;
using ELVITRO.Software.Data.Shared;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class Crash : CrashViewType
    {
        [PrimaryKey, AutoIncrement]
        public long PrimaryKeyId { get; set; }

        public long CrashRecordId { get; set; }
        public short Status { get; set; } = (short)CrashRecordStatus.Completed;
    }
}
