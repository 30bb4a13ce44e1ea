/*
 * Extends RecordDeleteRequest with the reference number of the casualty to delete.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class CasualtyDeleteRequest : RecordDeleteRequest
    {
        public string CasualtyReferenceNumber { get; set; }
    }
}
