/*
 * Carries one record by Id as a list of field values, with a removal flag.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    public class DataViewType
    {
        public long Id { get; set; }

        public bool IsRemoved { get; set; }

        public List<FormFieldValueViewType> FieldValues { get; set; }
    }
}
