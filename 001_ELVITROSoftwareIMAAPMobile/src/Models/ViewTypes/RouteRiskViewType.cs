/*
 * Carries one route-risk data entry's id, reference number, feature name, assigned road,
 * Xamarin.Forms icon and its RouteRiskDataSaveStatus, with no behavior of its own.
 */
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Models.ViewTypes
{
    public class RouteRiskViewType
    {
        public long RouteRiskDataId { get; set; }
        public string ReferenceNumber { get; set; }
        public string RouteRiskFeatureName { get; set; }
        public string AssignedRoad { get; set; }
        public ImageSource Icon { get; set; }
        public RouteRiskDataSaveStatus Status { get; set; }
    }
}
