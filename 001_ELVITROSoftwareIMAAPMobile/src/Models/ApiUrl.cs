namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System;

    /// <summary>
    /// Model to Hold URLs of APIs.
    /// </summary>
    public class ApiUrl
    {
        /// <summary>
        /// Gets or sets common API url.
        /// </summary>
        public string CommonApiUrl { get; set; }

        /// <summary>
        /// Gets or sets crash API url.
        /// </summary>
        public string CrashApiUrl { get; set; }

        /// <summary>
        /// Gets or sets ID server url.
        /// </summary>
        public string IdServerUrl { get; set; }

        /// <summary>
        /// Gets or sets collision sketch url.
        /// </summary>
        public string CollisionSketchUrl { get; set; }

        /// <summary>
        /// Gets or sets IMAAP web application url.
        /// </summary>
        public string ImaapWebApplicationUrl { get; set; }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        public DateTime ModifiedOn { get; set; }
    }
}
