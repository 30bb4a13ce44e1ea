namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Language-specific description of a lookup value, linked through LookupDetailId.
    /// </summary>
    public class LookupDescription
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the lookup detail id
        /// </summary>
        [ForeignKey(typeof(LookupDetail))]
        public long LookupDetailId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the language of the description
        /// </summary>
        public short? LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        public string Description { get; set; }
    }
}
