namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Model to hold details of a rule and the violation messages.
    /// </summary>
    public class RuleInformationViewType
    {
        /// <summary>
        /// Gets or sets the rule details.
        /// </summary>
        public RuleViewType Rule { get; set; }

        /// <summary>
        /// Gets or sets list of message to be used for the rule violation.
        /// </summary>
        public List<RuleMessageViewType> Messages { get; set; }
    }
}
