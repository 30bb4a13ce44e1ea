/*
 * Groups a list of auto-populated field values with an integer auto-population type code.
 */
using System.Collections.Generic;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class AutoPopulateFieldValueViewType
    {
        public List<AutoPopulateFieldViewType> AutoPopulatedFields { get; set; }
        public int AutoPopulationType { get; set; }

    }
}
