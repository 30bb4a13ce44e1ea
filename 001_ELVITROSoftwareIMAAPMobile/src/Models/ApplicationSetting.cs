namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    /// <summary>
    /// One server-configured setting. The lookup name is SettingsKey; Value holds the setting value
    /// despite its summary.
    /// </summary>
    public class ApplicationSetting
    {
        /// <summary>
        /// Gets or sets primary key.
        /// </summary>
        [PrimaryKey]
        public short Id { get; set; }

        /// <summary>
        /// Gets or sets the key in the application setting
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets settings key.
        /// </summary>
        public string SettingsKey { get; set; }

        /// <summary>
        /// Gets or sets FK: ApplicationId.
        /// </summary>
        public short? ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the expression to be validated with the configuration value
        /// </summary>
        public string ValueValidationExpression { get; set; }

        /// <summary>
        /// Gets or sets the default Value
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets a value denoting whether it is visible to the user.
        /// </summary>
        public bool? IsVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the setting is a value of another form field.
        /// </summary>
        public bool? IsValueFormField { get; set; }
    }
}
