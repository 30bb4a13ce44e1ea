using System.Collections.Generic;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Result of saving a crash form, with the ids of the saved vehicles and casualties.
    /// </summary>
    public class ArfSaveResultType
    {
        // the crash object must not be an observable otherwise navigation fails
        public ArfType CrashDetails { get; set; }
        public long CrashId { get; set; }
        public List<long> Vehicles { get; set; }
        public List<long> Casualties { get; set; }
        /// <summary>
        /// Validation details returned with the save.
        /// </summary>
        public CrashRecordValidationDetailViewType CrashRecordValidationDetails { get; set; }


    }
}
