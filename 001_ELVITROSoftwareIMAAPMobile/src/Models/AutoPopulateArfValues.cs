namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    /// <summary>
    /// Model class to store mapping between form field with lookup and 
    /// other formfield with lookup master
    /// </summary>
    public class AutoPopulateArfValues
    {
        /// <summary>
        /// The primary key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets Form field
        /// mapping table to form fields
        /// </summary>
        [ForeignKey(typeof(FormField))]
        public long ParentFormFieldId { get; set; }

        /// <summary>
        /// Gets or sets form field
        /// mapping table to form field
        /// </summary>
        [ForeignKey(typeof(FormField))]
        public long ChildFormFieldId { get; set; }

        /// <summary>
        /// Gets or sets lookup id
        /// </summary>
        public string ParentValue { get; set; }

        /// <summary>
        /// Gets or sets lookup master id
        /// </summary>
        public string ChildValue { get; set; }
    }
}
