/*
 * Stores key–value string pairs in SQLite, keyed by the string Key.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    public class StringConstants
    {
        [PrimaryKey]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
