namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    /// <summary>
    /// A single-row table holding serialised login responses, always written under the same Id.
    /// </summary>
    public class UserLogin
    {
        /// <summary>
        /// Gets or sets Auto genrated Id, we will have only one row
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Current login response as stored text, kept next to the previous one in
        /// LastLoginResponse.
        /// </summary>
        public string LoginResponse { get; set; }

        /// <summary>
        /// Gets or sets the last login response.
        /// </summary>
        public string LastLoginResponse { get; set; }
    }
}
