/*
 * Defines a route risk point and a SQLite-storable record of it. RouteRiskDataRecord inherits the
 * point's fields and adds its own auto-increment primary key, a separate RouteRiskDataId and a
 * save status. Its copy constructor fills every inherited field from a plain RouteRiskData.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using SQLite;

    public class RouteRiskDataRecord : RouteRiskData
    {
        /// <summary>
        /// This key is separate from the inherited Id, which carries no key attribute, and SQLite
        /// assigns it on insert.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public long PrimaryKeyId { get; set; }

        public long RouteRiskDataId { get; set; }

        public RouteRiskDataSaveStatus Status { get; set; }

        public RouteRiskDataRecord()
        {
        }

        public RouteRiskDataRecord(RouteRiskData routeRiskData)
        {
            Id = routeRiskData.Id;
            Lat = routeRiskData.Lat;
            Long = routeRiskData.Long;
            MasterId = routeRiskData.MasterId;
            Description = routeRiskData.Description;
            IsRemoved = routeRiskData.IsRemoved;
            RowVersion = routeRiskData.RowVersion;
        }
    }

    public class RouteRiskData
    {
        public long Id { get; set; }

        public string Lat { get; set; }

        public string Long { get; set; }

        public long? MasterId { get; set; }

        public string Description { get; set; }

        public bool IsRemoved { get; set; }

        public long RowVersion { get; set; }
    }
}
