/*
 * Groups a vehicle type id with its image bytes and a map-area coordinate string.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class ArfGlobalData
    {
        public string VehicleTypeId { get; set; }
        public byte[] VehicleImage { get; set; }
        public string MapAreaCoords { get; set; }

    }
}
