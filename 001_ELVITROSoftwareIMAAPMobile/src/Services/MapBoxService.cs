/*
 * Fetches JSON from the map service at the MapServiceUrl setting and deserializes it into the
 * requested type; the three public methods differ only in path and result type.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;
using Naxam.Controls.Forms;
using Newtonsoft.Json;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// The map service: map styles and place search by name, at the address of the app's
    /// settings.
    /// </summary>
    public class MapBoxService : IMapBoxService
    {
        private static string MapServiceUrl => RemoteService.Setting("MapServiceUrl");

        private static async Task<T> Get<T>(string path)
        {
            using (var client = new HttpClient())
            {
                // The path is appended with no separator, so the setting must end with a slash;
                // the setting is read again on each call.
                return JsonConvert.DeserializeObject<T>(await client.GetStringAsync(MapServiceUrl + path));
            }
        }

        public Task<MapStyle[]> GetAllStyles() => Get<MapStyle[]>("styles/v1");

        public Task<MapStyle> GetStyleDetails(string id, string owner = default) => Get<MapStyle>($"styles/v1/{owner}/{id}");

        /// <summary>
        /// EscapeDataString keeps the name one path segment, e.g. New York becomes New%20York.json.
        /// </summary>
        public async Task<List<Feature>> SearchLocation(string searchLocation) =>
            (await Get<MapboxGeoCoordinates>($"geocoding/v5/mapbox.places/{Uri.EscapeDataString(searchLocation)}.json")).Features;
    }
}
