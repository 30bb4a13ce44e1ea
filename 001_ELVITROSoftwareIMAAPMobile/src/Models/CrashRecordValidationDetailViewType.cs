/*
 * Holds a crash record's validation results, deserialized by CrashRecord.ValidationDetails from
 * its stored JSON: one crash result, vehicle and casualty result lists, and an overall flag.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using System.Collections.Generic;

    public class CrashRecordValidationDetailViewType
    {
        public RecordValidationResultViewType CrashValidationResult { get; set; }

        public List<RecordValidationResultViewType> VehicleValidationResults { get; set; }

        public List<RecordValidationResultViewType> CasualtyValidationResults { get; set; }

        public bool IsValid { get; set; }
    }
}
