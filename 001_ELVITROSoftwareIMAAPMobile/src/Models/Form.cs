namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    using System.Collections.Generic;

    /// <summary>
    /// Model to hold a forms.
    /// </summary>
    public class Form
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets internal name of the form.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets a falg indicating whether it's active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        public short? Order { get; set; }

        /// <summary>
        /// Gets or sets the min limit.
        /// </summary>
        public short? MinLimit { get; set; }

        /// <summary>
        /// Gets or sets the max limit.
        /// </summary>
        public short? MaxLimit { get; set; }

        /// <summary>
        /// Gets or sets the name and description from all the languages.
        /// </summary>
        [OneToMany]
        public List<FormName> FormNameModel { get; set; }
    }
}
