/*
 * Shape of a geocoding response: the query terms and a list of matched features, each with an id,
 * type, text, place name, a bounding box and center as lists of numbers.
 */
using System.Collections.Generic;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class MapboxGeoCoordinates
    {
        public List<string> Query { get; set; }
        public List<Feature> Features { get; set; }

    }
    public class Feature
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Text { get; set; }
        public string Place_Name { get; set; }
        public List<double> Bbox { get; set; }
        public List<double> Center { get; set; }
    }

}
