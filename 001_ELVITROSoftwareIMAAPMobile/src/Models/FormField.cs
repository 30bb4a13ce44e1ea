namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// Model to hold form field details.
    /// </summary>
    public class FormField
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is mandatory.
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gets or sets the child form field id.
        /// This field will be set null if not used
        /// </summary>
        public long ChildFormFieldId { get; set; }

        /// <summary>
        /// Gets or sets the child lookup id.
        /// This field will be set to null if not used
        /// </summary>
        public long ChildLookupMasterId { get; set; }

        /// <summary>
        /// Gets or sets FK: FormId.
        /// </summary>
        public long FormId { get; set; }

        /// <summary>
        /// Gets or sets Order.
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets FK: PropertyTypeId.
        /// </summary>
        public short PropertyTypeId { get; set; }

        /// <summary>
        /// Gets or sets Length.
        /// This field is optional.
        /// </summary>
        public long? Length { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it's IsActive.
        /// This field is optional.
        /// </summary>
        public bool? IsActive { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's mandatory in user role.
        /// This flag will be used when arrange the fields in the user group maintenance screen.
        /// This field is optional.
        /// </summary>
        public bool? IsMandatoryInUserRole { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's visible field in arf.
        /// This field is optional.
        /// </summary>
        public bool? IsVisibleInARF { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's visible field in UDR.
        /// This field is optional.
        /// </summary>
        public bool? IsVisibleInUDR { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's visible field in Query builder.
        /// This field is optional.
        /// </summary>
        public bool? IsVisibleInQB { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's visible field in Collision diagram.
        /// This field is optional.
        /// </summary>
        public bool? IsVisibleInCT { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's visible field in StickAnalayse.
        /// This field is optional.
        /// </summary>
        public bool? IsVisibleInStickAnalysis { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether it's dynamic report field.
        /// This field is optional.
        /// </summary>
        public bool? IsDynamic { get; set; }

        /// <summary>
        /// Gets or sets FK: LookupId.
        /// This field is optional.
        /// </summary>
        public long? LookupId { get; set; }

        /// <summary>
        /// Gets or sets .
        /// This field is optional.
        /// </summary>
        public long? MaxLimit { get; set; }

        /// <summary>
        /// Gets or sets .
        /// This field is optional.
        /// </summary>
        public long? MinLimit { get; set; }

        /// <summary>
        /// Gets or sets GroupId.
        /// This field is optional.
        /// </summary>
        public short? GroupId { get; set; }

        /// <summary>
        ///  Gets or sets index.
        /// This field is optional.
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// Gets or sets Icon.
        /// This field is optional.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the form field names.
        /// </summary>
        [OneToMany]
        public List<FormFieldName> FormFieldName { get; set; }

        /// <summary>
        /// Gets or sets the form field descriptions.
        /// </summary>
        [OneToMany]
        public List<FormFieldDescription> FormFieldDescription { get; set; }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// File extension for Icon, kept separately from the icon content.
        /// </summary>
        public string IconExtension { get; set; }

        /// <summary>
        /// Gets or sets the access type
        /// </summary>
        public short AccessType { get; set; }

        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the API route.
        /// </summary>
        public string ApiRoute { get; set; }
    }
}
