namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// Model to hold field type details.
    /// </summary>
    public class FieldTypeDetail
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public short Id { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets field type names.
        /// </summary>
        [OneToMany]
        public List<FieldTypeName> FieldTypeName { get; set; }
    }
}
