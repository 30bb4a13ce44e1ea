/*
 * Image button shown only when stored components grant route risk data listing.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Components
{
    public class RouteRiskMapButton : ImageButton, IConditionalView
    {
        /// <summary>
        /// Matches by the enum member's name, so entries must equal it exactly.
        /// </summary>
        public bool Show => Store.Components.Contains(ComponentPrivilege.ListRouteRiskData.ToString());
    }
}
