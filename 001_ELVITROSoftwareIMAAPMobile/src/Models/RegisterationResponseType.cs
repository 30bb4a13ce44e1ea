namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Model to get the rsponse from the API.
    /// </summary>
    public class RegisterationResponseType
    {
        /// <summary>
        /// Gets or sets APIs URLs.
        /// </summary>
        public ApiUrl ApiUrls { get; set; }

        /// <summary>
        /// Gets or sets the resources.
        /// </summary>
        public Dictionary<string, string> Resources { get; set; }
    }
}
