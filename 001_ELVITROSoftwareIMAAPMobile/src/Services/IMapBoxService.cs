using Naxam.Controls.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// Contract for the map style and place search calls used by the map screens. The Feature
    /// objects in search results come from the Naxam Mapbox Forms types. The owner parameter of
    /// GetStyleDetails defaults to null, so a caller that omits it leaves the choice of owner to
    /// the implementation.
    /// </summary>
    public interface IMapBoxService
    {
        /// <summary>
        /// this functions gets all the styles available in the library.
        /// </summary>
        /// <returns>Returns the list of all styles available for the library.</returns>
        Task<MapStyle[]> GetAllStyles();

        /// <summary>
        /// this function gets the style details on the basis of the style name passed.
        /// </summary>
        /// <param name="id">style id for which the details should be retrieved.</param>
        /// <param name="owner">owner for which the style belong.</param>
        /// <returns></returns>
        Task<MapStyle> GetStyleDetails(string id, string owner = default);

        /// <summary>
        /// this function searches for a particular location for the search text entered.
        /// </summary>
        /// <returns>Returns the list of location that matches the given text.</returns>
        /// <param name="searchLocation">Current search location text.</param>
        Task<List<Feature>> SearchLocation(string searchLocation);
    }
}
