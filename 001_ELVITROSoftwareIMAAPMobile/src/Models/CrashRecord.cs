namespace ELVITRO.Software.IMAAPMobile.Models
{
    using Newtonsoft.Json;
    using SQLite;

    using ELVITRO.Software.Data.Shared;

    /// <summary>
    /// One locally stored crash. Id is the local SQLite key assigned on insert, separate from
    /// CrashId. Status starts at 4 for new instances.
    /// </summary>
    public class CrashRecord
    {
        /// <summary>
        /// Gets or sets the Primary Key
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the CrashId.
        /// </summary>
        public long CrashId { get; set; }

        /// <summary>
        /// Gets or sets CreatedBy
        /// </summary>
        public string CreatedBy { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether data has been modified.
        /// </summary>
        public bool IsModified { get; set; }

        /// <summary>
        /// Gets or sets the status of the crash.
        /// </summary>
        public short Status { get; set; } = (short)CrashRecordStatus.Completed;

        /// <summary>
        /// The raw JSON is the only crash-detail state that SQLite stores. crashDetails is an
        /// in-memory cache of its parsed form.
        /// </summary>
        private string crashDetailsJsonString = string.Empty;
        /// <summary>
        /// Null means "not parsed yet", so it is indistinguishable from "nothing to parse". An
        /// empty string re-checks on every read.
        /// </summary>
        private ArfType crashDetails = null;

        /// <summary>
        /// Gets or sets the crash details as json.
        /// </summary>
        public string CrashDetailsJsonString
        {
            get
            {
                return crashDetailsJsonString;
            }

            set
            {
                // Replacing the JSON invalidates the cache so the next CrashDetails read parses
                // the new text instead of returning stale details.
                crashDetailsJsonString = value;
                // Edits made to a previously returned ArfType are lost here unless they were
                // serialised back into CrashDetailsJsonString first.
                crashDetails = null;
            }
        }

        /// <summary>
        /// Gets or sets the crash validation results as json.
        /// </summary>
        public string ValidationAsJsonString { get; set; }

        /// <summary>
        /// Ignored by SQLite: only the JSON column persists. Changes to this object are not saved
        /// unless the JSON string is reassigned.
        /// </summary>
        [Ignore]
        public ArfType CrashDetails
        {
            get
            {
                // The JSON is parsed once and the same instance is returned until the string is
                // replaced.
                if (crashDetails == null)
                {
                    if (!string.IsNullOrWhiteSpace(CrashDetailsJsonString))
                    {
                        crashDetails = JsonConvert.DeserializeObject<ArfType>(CrashDetailsJsonString);
                        return crashDetails;
                    }

                    // Blank or whitespace JSON yields null and is not cached.
                    return null;
                }
                else
                {
                    return crashDetails;
                }
            }
        }

        /// <summary>
        /// Not persisted, and parsed afresh on every read, so each access returns a new object and
        /// edits to it are discarded.
        /// </summary>
        [Ignore]
        public CrashRecordValidationDetailViewType ValidationDetails
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ValidationAsJsonString))
                {
                    return JsonConvert.DeserializeObject<CrashRecordValidationDetailViewType>(ValidationAsJsonString);
                }

                return null;
            }
        }
    }
}
