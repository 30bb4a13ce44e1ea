/*
 * Pairs an associated vehicle's name with its vehicle reference number.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class AssociatedVehicleViewType
    {
        public string AssociatedVehicleName { get; set; }
        public string VehicleReferenceNumber { get; set; }
    }
}
