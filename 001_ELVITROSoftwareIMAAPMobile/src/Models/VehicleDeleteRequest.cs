/*
 * Adds a vehicle reference number to the parent-and-index delete request.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class VehicleDeleteRequest : RecordDeleteRequest
    {
        public string VehicleReferenceNumber { get; set; }
    }
}
