/*
 * Display summary of one crash in which every value is a string, including counts, coordinates,
 * date and time; three separate flags control whether validation is shown for the crash itself,
 * its vehicles and its casualties, so each section can be flagged on its own.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class CrashDetailsViewType
    {
        public string CrashRefNumber { get; set; }
        public string CrashDescription { get; set; }
        public string NumberOfCasualties { get; set; }
        public string NumberOfVehicles { get; set; }
        public string NumberOfAttachments { get; set; }
        public string TestBedArea { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string CrashTime { get; set; }
        public string CrashDate { get; set; }
        public string CrashSeverity { get; set; }
        public bool IsValidationVisible { get; set; }
        public bool IsValidationVisibleForVehicles { get; set; }
        public bool IsValidationVisibleForCasualties { get; set; }
    }
}
