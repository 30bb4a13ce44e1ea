namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Name of a field type in one language.
    /// </summary>
    public class FieldTypeName
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public short Id { get; set; }

        /// <summary>
        /// Gets or sets FK: FieldTypeId.
        /// </summary>
        [ForeignKey(typeof(FieldTypeDetail))]
        public long FieldTypeId { get; set; }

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
