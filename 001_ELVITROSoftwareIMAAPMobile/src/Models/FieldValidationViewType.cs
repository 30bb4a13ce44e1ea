namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Model to hold details of a form field validation.
    /// </summary>
    public class FieldValidationViewType
    {
        /// <summary>
        /// Gets or sets the ID of the form field for which validation is performed.
        /// </summary>
        public long FormFieldId { get; set; }

        /// <summary>
        ///  Gets or sets list of all rules violated.
        /// </summary>
        public List<RuleInformationViewType> ViolatedRules { get; set; }
    }
}
