namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Model class to store the type of severity for crash.
    /// </summary>
    public class SeverityType
    {
        /// <summary>
        /// Gets or sets the primary key of for severity type.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the severity name.
        /// </summary>
        public string Severity { get; set; }

        /// <summary>
        /// Gets or sets the FK- reference to the search criteria
        /// </summary>
        [ForeignKey(typeof(SearchCrashParameter))]
        public long SearchCrashParameterId { get; set; }
    }
}
