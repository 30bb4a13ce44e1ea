/*
 * Holds a rectangular extent as minimum and maximum X and Y coordinates.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class MapExtent
    {
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
    }
}
