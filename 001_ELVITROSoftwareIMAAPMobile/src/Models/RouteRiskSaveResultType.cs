/*
 * Save outcome for one route risk point.
 */
namespace ELVITRO.Software.IMAAPMobile.Models
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class RouteRiskSaveResultType
    {
        public long Id { get; set; }

        public long RowVersion { get; set; }

        /// <summary>
        /// Status comes from the JSON "status" key as the enum member's name, not its number.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public RouteRiskDataSaveStatus Status { get; set; }
    }
}
