namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;
    /// <summary>
    /// Placeholder text of a form field in one language.
    /// </summary>
    public class FormFieldDescription
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: FormFieldId.
        /// </summary>
        [ForeignKey(typeof(FormField))]
        public long FormFieldId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets the placeholder description.
        /// </summary>
        public string Description { get; set; }
    }
}
