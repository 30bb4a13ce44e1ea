namespace ELVITRO.Software.IMAAPMobile.Models
{
    using Newtonsoft.Json;
    using SQLite;

    /// <summary>
    /// Crash touch is introduced to store the crsh to be stored
    /// So that the next time dhe user goes to create new crash
    /// the tgemplated crash fiedls ca be used
    /// </summary>
    public class CrashTemplate
    {

        /// <summary>
        /// Gets or sets the Primary Key
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the crash details to be used as template
        /// </summary>
        public string CrashDetailsJsonString { get; set; }

        /// <summary>
        /// Parsed on every read, so callers get an independent copy. Blank JSON gives null.
        /// </summary>
        [Ignore]
        public ArfType CrashDetails
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(CrashDetailsJsonString))
                {
                    return JsonConvert.DeserializeObject<ArfType>(CrashDetailsJsonString);
                }

                return null;
            }
        }

    }
}
