using System.Collections.Generic;

namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// A whole crash form: the crash, its vehicles, casualties and attachments.
    /// </summary>
    public class ArfType
    {
        public long Id { get; set; }
        /// <summary>
        /// Version of the record, sent along with it.
        /// </summary>
        public long RowVersion { get; set; }
        /// <summary>
        /// Nullable, so a form can be neither confirmed nor rejected.
        /// </summary>
        public bool? IsConfirmed { get; set; }

        /// <summary>
        /// NOTE: REMEMBER TO UPDATE DataViewType PROPERTIES, IF ANY PROPERTY BELOW HAVE BEEN CHANGED OR ADDED TO PROPERTY LIST!!!
        /// </summary>
        public DataViewType Crash { get; set; }
        /// <summary>
        /// Vehicles and casualties use the same DataViewType as the crash.
        /// </summary>
        public List<DataViewType> Vehicles { get; set; }
        public List<DataViewType> Casualties { get; set; }
        public List<FileInformationType> Attachments { get; set; }
    }
}
