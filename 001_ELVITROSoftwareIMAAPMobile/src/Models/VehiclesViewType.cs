/*
 * Summarizes one vehicle of a record: record Id, index within it, reference and plate numbers,
 * type, details text and a data-completeness flag.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Runtime.CompilerServices;

    public class VehiclesViewType
    {
        public long RecordId { get; set; }

        public string VehicleReferenceNumber { get; set; }

        public int VehicleIndex { get; set; }

        public string VehicleNumber { get; set; }

        public string VehicleDetails { get; set; }

        public string VehiclePlateNumber { get; set; }

        public string VehicleType { get; set; }

        public bool IsAllVehicleDataAvailable { get; set; }
    }
}
