/*
 * Search entry with a master id and description, bounded by a rectangle given by its northeast and
 * southwest latitude and longitude corners.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class RouteRiskDataSearchViewType
    {
        public long MasterId { get; set; }
        public string Description { get; set; }
        public double NortheastLat { get; set; }
        public double NortheastLong { get; set; }
        public double SouthWestLat { get; set; }
        public double SouthWestLong { get; set; }

    }
}
