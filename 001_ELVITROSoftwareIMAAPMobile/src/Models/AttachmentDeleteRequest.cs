/*
 * Extends RecordDeleteRequest with the reference URL and id of the attachment to delete.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class AttachmentDeleteRequest : RecordDeleteRequest
    {
        public string AttachmentReferenceUrl { get; set; }
        public long AttachmentId { get; set; }
    }
}
