namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Profile and preferences for the signed-in user. Most preference values are nullable and are
    /// absent when not set.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets a value indicating whether the account is active
        /// </summary>
        public short AccountStatus { get; set; }

        /// <summary>
        /// Gets or sets the number of applications the user is added to.
        /// </summary>
        public long ApplicationCount { get; set; }

        /// <summary>
        /// Gets or sets the Login type.
        /// <example> 1 = windows authentication, 2 = sql authentication, 3 = active directory</example>
        /// </summary>
        public int? AuthenticationType { get; set; }

        /// <summary>
        /// Gets or sets the email address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user has administrator privilege.
        /// </summary>
        public bool IsSysAdmin { get; set; }

        /// <summary>
        /// Gets or sets the last logged in time of the user.
        /// </summary>
        public long? LastLoggedInTime { get; set; }

        /// <summary>
        /// Gets or sets the user language
        /// </summary>
        public short? LanguageId { get; set; }

        /// <summary>
        /// Gets or sets profile picture url.
        /// </summary>
        public string ProfilePicUrl { get; set; }

        /// <summary>
        /// Gets or sets user's preferred map state
        /// </summary>
        public string PreferredMapLayerId { get; set; }

        /// <summary>
        /// Gets or sets user's preferred map zoom level
        /// </summary>
        public double? PreferredMapZoomLevel { get; set; }

        /// <summary>
        /// Gets or sets user's preferred map center coordinate latitude
        /// </summary>
        public double? PreferredMapCentreLat { get; set; }

        /// <summary>
        /// Gets or sets user's preferred map center coordinate longitude
        /// </summary>
        public double? PreferredMapCentreLon { get; set; }

        /// <summary>
        /// Gets or sets user's preferred theme identifier
        /// </summary>
        public short? PreferredThemeId { get; set; }

        /// <summary>
        /// Gets or sets thumbnail url.
        /// </summary>
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// Gets or sets User extent
        /// </summary>
        public string UserExtent { get; set; }

        /// <summary>
        /// Gets or sets user id.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the First name of the user.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the Last name of the user.
        /// </summary>
        public string LastName { get; set; }
    }
}
