namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    using System;

    /// <summary>
    /// Model to store config details in database.
    /// </summary>
    public class ConfigurationData
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the common API url.
        /// </summary>
        public string CommonApiUrl { get; set; }

        /// <summary>
        /// Gets or sets the crash API url
        /// </summary>
        public string CrashApiUrl { get; set; }

        /// <summary>
        /// Gets or sets the Id server url.
        /// </summary>
        public string IdServerUrl { get; set; }

        /// <summary>
        /// Gets or sets the collision sketch url.
        /// </summary>
        public string CollisionSketchUrl { get; set; }

        /// <summary>
        /// Gets or sets the IMAAP web application url.
        /// </summary>
        public string ImaapWebApplicationUrl { get; set; }

        /// <summary>
        /// Gets or sets the mobile redirect url.
        /// </summary>
        public string MobileRedirectUrl { get; set; }

        /// <summary>
        /// Gets or sets the app centre key for iOS.
        /// </summary>
        public string AppCenterKeyForIos { get; set; }

        /// <summary>
        /// Gets or sets the app centre key for android.
        /// </summary>
        public string AppCenterKeyForAndroid { get; set; }

        /// <summary>
        /// Gets or sets the email id.
        /// </summary>
        public string EmailId { get; set; }

        /// <summary>
        /// Gets or sets the tenant code.
        /// </summary>
        public string TenantCode { get; set; }

        /// <summary>
        /// Timestamp saved with this configuration row.
        /// </summary>
        public DateTime DateTime { get; set; }
    }
}
