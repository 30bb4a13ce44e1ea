namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Model to hold details of a rule that are required in the current application.
    /// </summary>
    public class RuleViewType
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the form field id.
        /// </summary>
        public long FormFieldId { get; set; }

        /// <summary>
        /// Gets or sets the reference number of the rule.
        /// </summary>
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rule should be validated when a record is saved.
        /// </summary>
        public bool ValidateWhileSave { get; set; }
    }
}
