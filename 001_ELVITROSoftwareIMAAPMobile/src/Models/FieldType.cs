namespace ELVITRO.Software.IMAAPMobile.Models
{
    /// <summary>
    /// Kind of a form field (FormFieldValueViewType.FieldTypeId, the FieldTypeDetail id); decides
    /// which control DynamicControl renders.
    /// </summary>
    public enum FieldType
    {
        Number = 1,
        String,
        Text,
        DateTime,
        Lookup,
        CascadingLookup,
        Double,
        MultiSelect,
        Time,
        Duration,
        MultiSelectImage,
        ImageLookup
    }
}
