/*
 * Plain holder of five settable properties with no logic; strings and TargetType start null.
 */
using System;

namespace ELVITRO.Software.IMAAPMobile
{
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public string Selected_IconSource { get; set; }
        /// <summary>
        /// Defaults to false and is not tied to which icon property is used.
        /// </summary>
        public bool IsSelected { get; set; }
        public Type TargetType { get; set; }
    }
}
