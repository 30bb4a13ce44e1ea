namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    /// <summary>
    /// A mobile feature the user may access. MobileComponentId is its key in the local table.
    /// </summary>
    public class MobileComponentViewType
    {
        /// <summary>
        /// Gets or sets primary key - Mobile component id.
        /// </summary>
        [PrimaryKey]
        public short MobileComponentId { get; set; }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        public string MobileComponentKey { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string MobileComponentName { get; set; }
    }
}
