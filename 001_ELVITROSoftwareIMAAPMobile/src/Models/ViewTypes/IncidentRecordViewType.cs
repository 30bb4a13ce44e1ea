/*
 * Holds the display values of one incident: its ids, vehicle count, reference number, date and
 * time as text, severity as both text and id, image URL, testbed, status, row version and an
 * investigation-complete flag.
 */
namespace ELVITRO.Software.IMAAPMobile.Models.ViewTypes
{
    public class IncidentRecordViewType
    {
        public long Id { get; set; }
        public long CrashRecordId { get; set; }

        public int NumberOfVehicles { get; set; }
        public string ReferenceNumber { get; set; }
        public string CrashDate { get; set; }
        public string CrashTime { get; set; }

        public string Severity { get; set; }
        public long CrashSeverityId { get; set; }

        public string ImageUrl { get; set; }
        public string Testbed { get; set; }

        public CrashRecordStatus Status { get; set; }

        public long RowVersion { get; set; }
        public bool IsInvestigationComplete { get; set; }
    }
}
