/*
 * Probes the identity server by synchronously fetching its OpenID Connect discovery document; a
 * response returns true, while any exception, including a timeout or an error status, returns
 * false.
 */
using IdentityModel.Client;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;
using System.Net;

namespace ELVITRO.Software.IMAAPMobile.Shared
{
    public class IDAuthenticationService
    {
        public bool IsIDServiceAvailable()
        {
            try
            {
                // The discovery path is appended directly, so IDServerUrl needs a trailing slash.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create($"{Store.Config.IDServerUrl}.well-known/openid-configuration");
                httpWebRequest.Timeout = 5000; //ms
                var httpResponse = httpWebRequest.GetResponse();
                httpResponse.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
