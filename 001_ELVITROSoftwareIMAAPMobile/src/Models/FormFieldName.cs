namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Label of a form field in one language. Pick the row whose LanguageId matches the user.
    /// </summary>
    public class FormFieldName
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
        /// Gets or sets the name (lable).
        /// </summary>
        public string Name { get; set; }
    }
}
