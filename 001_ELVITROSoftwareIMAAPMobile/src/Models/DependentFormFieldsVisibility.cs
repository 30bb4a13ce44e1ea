namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    /// <summary>
    /// Rule: when the parent field has LookupDetailId selected, the child field's visibility is
    /// IsVisible.
    /// </summary>
    public class DependentFormFieldsVisibility
    {
        /// <summary>
        /// The primary key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// The Parent Form field Id
        /// </summary>
        public long ParentFormFieldId { get; set; }

        /// <summary>
        /// The Child Form field Id
        /// </summary>
        public long ChildFormFieldId { get; set; }

        /// <summary>
        /// The lookup detail id
        /// </summary>
        public long LookupDetailId { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the child 
        /// form fields when the lookup detail id alone is the condition
        /// </summary>
        public bool IsVisible { get; set; }
    }
}
