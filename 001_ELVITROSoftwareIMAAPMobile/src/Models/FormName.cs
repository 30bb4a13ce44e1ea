namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Name and description of a form in one language.
    /// </summary>
    public class FormName
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: FormId.
        /// </summary>
        [ForeignKey(typeof(Form))]
        public long FormId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }
    }
}
