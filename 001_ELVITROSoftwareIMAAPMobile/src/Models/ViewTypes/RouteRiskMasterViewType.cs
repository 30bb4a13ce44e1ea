/*
 * Holds a record id, a route-risk feature id and name, and a Xamarin.Forms ImageSource icon, with
 * no behavior of its own.
 */
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Models.ViewTypes
{
    public class RouteRiskMasterViewType
    {
        public long Id { get; set; }
        public long RouteRiskFeatureId { get; set; }
        public ImageSource Icon { get; set; }
        public string RouteRiskFeatureName { get; set; }
    }
}
