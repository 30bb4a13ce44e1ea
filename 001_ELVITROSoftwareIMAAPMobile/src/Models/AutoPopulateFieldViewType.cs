/*
 * Holds one auto-populated field as an id, a string value and a property name.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class AutoPopulateFieldViewType
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public string PropertyName { get; set; }
    }
}
