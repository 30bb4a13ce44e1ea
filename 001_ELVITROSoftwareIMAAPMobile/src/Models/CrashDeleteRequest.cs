/*
 * SQLite row for a crash deletion, keyed by crash id, carrying the row version and an optional
 * failure reason.
 */
using SQLite;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class CrashDeleteRequest
    {
        [PrimaryKey]
        public long CrashId { get; set; }
        public long RowVersion { get; set; }
        public int? FailureReason { get; set; }
    }
}
