/*
 * Bundles application setting rows and lookup detail rows into one payload of two lists.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    public class RefreshMobileMasterData
    {
        public List<ApplicationSetting> ApplicationSettings { get; set; }

        public List<LookupDetail> LookupDetails { get; set; }
    }
}
