/*
 * Identifies a child record to delete by its parent record and index.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class RecordDeleteRequest
    {
        public long ParentRecordId { get; set; }

        public int ChildIndex { get; set; }
    }
}
