namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Privilege entry for one component key.
    /// </summary>
    public class ComponentPrivileges
    {
        /// <summary>
        /// Gets or sets the component key.
        /// </summary>
        public string ComponentKey { get; set; }

        /// <summary>
        /// A parameterless constructor for serialisers; its key is empty, never null.
        /// </summary>
        public ComponentPrivileges()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// A null key is stored as given.
        /// </summary>
        public ComponentPrivileges(string key)
        {
            ComponentKey = key;
        }
    }
}
