namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// One lookup value. Display text per language lives in LookupDetailValues, and descriptions
    /// per language in LookupDescription.
    /// </summary>
    public class LookupDetail
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the lookup master type
        /// </summary>
        public long LookupMasterId { get; set; }

        /// <summary>
        /// Gets or sets the lookup master name
        /// </summary>
        public string LookupMasterName { get; set; }

        /// <summary>
        /// Gets or sets the Lookup value code
        /// </summary>
        public string LookupKey { get; set; }

        /// <summary>
        /// Gets or sets the value short code.
        /// This field is optional.
        /// </summary>
        public string ValueShortCode { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// This field is optional.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the icon extension.
        /// This field is optional.
        /// </summary>
        public string IconExtension { get; set; }

        /// <summary>
        /// Gets or sets the value color code.
        /// This field is optional.
        /// </summary>
        public string ValueColorCode { get; set; }

        /// <summary>
        /// Gets or sets the sort Order.
        /// This field is optional.
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Gets or sets the dependent lookup detail id.
        /// This can be used to store the parent lookup id of a dependent values.
        /// </summary>
        public long? DependentLookupDetailId { get; set; }

        /// <summary>
        /// Gets or sets the lookup group id.
        /// Some of the lookup values are put together to get a new lookup value, 
        /// this field will be holding that group id.
        /// Lookup Group id is mapped to lookup_masters known as LookupGroup.
        /// </summary>
        public short? LookupGroupId { get; set; }

        /// <summary>
        /// Gets or sets the internal value to be stored, for verious reason, lookup key should not be changed 
        /// and lookup key is not even translated to all languages, so this value can be used to store internal 
        /// values like user acceptance tested words to eb translated in the same screen.
        /// </summary>
        public string InternalValue { get; set; }

        /// <summary>
        /// Gets or sets the lookup detail values
        /// </summary>
        [OneToMany]
        public List<LookupDetailValue> LookupDetailValues { get; set; }

        /// <summary>
        /// Gets or sets the lookup descriptions
        /// </summary>
        [OneToMany]
        public List<LookupDescription> LookupDescription { get; set; }
    }
}
