/*
 * Display summary of one casualty: record id, reference and casualty numbers, list index, vehicle
 * plate, severity and class as text, and a flag for whether all data is present.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    public class CasualtiesViewType
    {
        public long RecordId { get; set; }
        public string CasualtyReferenceNumber { get; set; }
        public int Index { get; set; }
        public string CasualtyNumber { get; set; }
        public string VehiclePlateNumber { get; set; }
        public string CasualtySeverity { get; set; }
        public string CasualtyClass { get; set; }
        public bool IsAllCasualtyDataAvailable { get; set; }
    }
}
