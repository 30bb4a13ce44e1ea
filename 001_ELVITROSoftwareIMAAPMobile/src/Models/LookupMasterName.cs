namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Name of a lookup master in one language.
    /// </summary>
    public class LookupMasterName
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: LookupMasterId.
        /// </summary>
        [ForeignKey(typeof(LookupMaster))]
        public long LookupMasterId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }
    }
}
