namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// Lookup category. Its translated names are in LookupMasterNameModel.
    /// </summary>
    public class LookupMaster
    {
        /// <summary>
        /// Gets or sets a value indicating whether it can be grouped.
        /// </summary>
        public bool? IsGroupable { get; set; }

        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Nullable reference to another lookup master. Null when there is none.
        /// </summary>
        public long? DependentLookupId { get; set; }

        /// <summary>
        /// Gets or sets internal lookup master name.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets Lookup names from all the languages.
        /// </summary>
        [OneToMany]
        public List<LookupMasterName> LookupMasterNameModel { get; set; }
    }
}
