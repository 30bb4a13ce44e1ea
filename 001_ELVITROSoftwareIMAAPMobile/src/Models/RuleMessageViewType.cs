namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Model to hold message details to be identified when a rule is violated.
    /// </summary>
    public class RuleMessageViewType
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets FK: RuleId.
        /// </summary>
        public long RuleId { get; set; }

        /// <summary>
        /// Gets or sets FK: LanguageId.
        /// </summary>
        public short LanguageId { get; set; }

        /// <summary>
        /// Gets or sets message returned when a validation fails.
        /// </summary>
        public string Message { get; set; }
    }
}
