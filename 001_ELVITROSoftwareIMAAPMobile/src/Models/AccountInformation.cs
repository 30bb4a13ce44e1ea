namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    /// <summary>
    /// Single-row table: Id defaults to 1, so saving again replaces the same row.
    /// </summary>
    public class AccountInformation
    {
        /// <summary>
        /// Gets or sets the primary key of Account Information database.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; } = 1;

        /// <summary>
        /// Gets or sets the FullName.
        /// </summary>
        public string FullName { get; set; }
    }
}
