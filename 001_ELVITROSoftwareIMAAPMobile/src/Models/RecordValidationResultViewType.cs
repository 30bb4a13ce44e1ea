/*
 * Pairs a record Id with per-field validation results, each listing the rules that field violated.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    using ELVITRO.Software.Data.Shared;

    public class RecordValidationResultViewType
    {
        public long Id { get; set; }

        public List<FieldValidationViewType> ValidationDetails { get; set; }
    }
}
