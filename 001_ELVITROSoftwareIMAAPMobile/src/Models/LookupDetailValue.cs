namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Language-specific text of a lookup value. A null LanguageId means no language is specified.
    /// </summary>
    public class LookupDetailValue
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
        /// Gets or sets the lookup value
        /// </summary>
        public string LookupValue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the language of the value
        /// </summary>
        public short? LanguageId { get; set; }
    }
}
