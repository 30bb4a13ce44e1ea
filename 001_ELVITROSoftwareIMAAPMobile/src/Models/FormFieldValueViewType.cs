namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    using ELVITRO.Software.Data.Shared;

    /// <summary>
    /// Model to hold details of FormField setting.
    /// </summary>
    public class FormFieldValueViewType
    {
        /// <summary>
        /// Validation starts hidden, and fields start valid and visible through the property
        /// initialisers below.
        /// </summary>
        public FormFieldValueViewType()
        {
            // Already false by default for bool. The assignment states the starting state
            // explicitly.
            IsValidationVisible = false;
        }

        /// <summary>
        /// Gets or sets the form ro which field belongs.
        /// </summary>
        public long FormId { get; set; }

        /// <summary>
        /// Gets or sets form field Id.
        /// </summary>
        public long FormFieldId { get; set; }

        /// <summary>
        /// Gets or sets tyhe field type identifier
        /// </summary>
        public long FieldTypeId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether field is valid.
        /// </summary>
        public bool IsValid { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating the internal name of the field to hold lookups
        /// </summary>
        public long FieldLookupId { get; set; }

        /// <summary>
        /// Gets or sets the order in which field has to be arranged.
        /// </summary>
        public long Order { get; set; }

        /// <summary>
        /// Gets or sets the lookup details
        /// </summary>
        public List<LookupDetail> LookupDetails { get; set; }

        /// <summary>
        /// Gets or sets the form field description
        /// </summary>
        public string FieldDescription { get; set; }

        /// <summary>
        /// Gets or sets index for form field.
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// Gets or sets the form field names from all the languages.
        /// </summary>
        public List<FormFieldName> FieldNames { get; set; }

        /// <summary>
        /// Gets or sets the field value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is mandatory.
        /// </summary>
        public bool IsMandatory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the validation is visible.
        /// </summary>
        public bool IsValidationVisible { get; set; }

        /// <summary>
        /// Gets or sets the API route.
        /// </summary>
        public string ApiRoute { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is visible.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Gets or sets the validation message.
        /// </summary>
        public string ValidationMessage { get; set; }

        /// <summary>
        /// Gets or sets the child form field id.
        /// </summary>
        public long ChildFormFieldId { get; set; }

        /// <summary>
        /// Gets or sets the child lookup master id.
        /// </summary>
        public long ChildLookupMasterId { get; set; }

        /// <summary>
        /// Flag for whether this field drives a child form field, alongside ChildFormFieldId.
        /// </summary>
        public bool HasChildFormField { get; set; }

        /// <summary>
        /// Flag for whether a dependent child form field is currently visible.
        /// </summary>
        public bool HasVisibleDependentChildFormField { get; set; }
    }
}
