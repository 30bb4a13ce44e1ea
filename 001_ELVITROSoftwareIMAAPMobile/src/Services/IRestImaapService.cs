using IdentityModel.Client;
using System.Threading.Tasks;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// This interface defines the various available methods to communicate with the remote service for data transfer.
    /// </summary>
    public interface IRestImaapService
    {
        /// <summary>
        /// Returns the raw response body as a string, without mapping it to a type. This is used
        /// where the caller parses the content itself, or only needs to know whether the call
        /// reached the service.
        /// </summary>
        Task<string> ProcessGetRequest(string url);

        /// <summary>
        /// this function processes a get request
        /// </summary>
        /// <typeparam name="TInstance"></typeparam>
        /// <param name="url">this parameter contains the url of the api along with parameters that needs to be processed</param>
        /// <returns></returns>
        Task<TInstance> ProcessGetRequest<TInstance>(string url);

        /// <summary>
        /// this function processes the post request
        /// </summary>
        /// <typeparam name="TInstance"></typeparam>
        /// <param name="url">the parameter contains the url of the api that needs to be sent</param>
        /// <param name="data">the paramter contains the data contents that needs to be sent in the api</param>
        /// <returns></returns>
        Task<TInstance> ProcessPostRequest<TInstance>(string url, object data);

        /// <summary>
        /// this function processes the post attachment request with the api gateway and gets the response from the remote service
        /// </summary>
        /// <typeparam name="TInstance"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        Task<TInstance> ProcessPostAttachmentRequest<TInstance>(string url, object data);

        /// <summary>
        /// this function processes the Delete request and gets the response from the remote service through the api gateway service
        /// </summary>
        /// <typeparam name="TInstance"></typeparam>
        /// <param name="url">the parameter contains the url and it's parameter settings in which the request must be sent</param>
        /// <returns></returns>
        Task<TInstance> ProcessDeleteRequest<TInstance>(string url);

        /// <summary>
        /// This function processes the tenant post request
        /// </summary>
        /// <typeparam name="TInstance"></typeparam>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="headerKey"></param>
        /// <param name="apiHeader"></param>
        /// <returns></returns>
        Task<TInstance> ProcessPostTenantRequest<TInstance>(string url, object data, string headerKey,
            string apiHeader);

        /// <summary>
        /// Forcefully stops the currently running leakybucket service monitoring the restful backend. Useful to be called when the user needs to login again. This will avoid spamming of restservice.
        /// Also renew the leaky bucket service if the need arises to resume the service immediately
        /// </summary>
        /// <param name="renew">If set to <c>true</c> renew the leaky bucket service.</param>
        void ForceStopRestService(bool renew = false);
    }
}
