namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// This model is used to store/save the search criteria.
    /// </summary>
    public class SearchCrashParameter
    {
        /// <summary>
        /// Gets or sets the primary key value of the search critera table. As we wont be 
        /// storing multiple search crieterias, this is hard-coded always to 1
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; } = 1;

        /// <summary>
        /// Gets or sets the reference number of the crash used as a search criteria.
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the crash severities used as a search criteria.  Crash can
        /// have multiple severity so this SeverityType has one item for one type of severity
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public SeverityType SeverityType { get; set; }

        /// <summary>
        /// Gets or sets the startdate used as a search criteria.
        /// </summary>
        public string StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end dates used as a search criteria.
        /// </summary>
        public string EndDate { get; set; }
    }
}
