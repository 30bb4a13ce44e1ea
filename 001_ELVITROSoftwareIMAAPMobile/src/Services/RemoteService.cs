/*
 * Builds server addresses and hands each request to IRestImaapService, mostly returning its task
 * as is. Common routes go to CommonApiUrl plus api/mobile, crash and route-risk routes go to
 * CrashApiUrl plus /api, the discovery check goes to IDServerUrl, and tenant calls go to the
 * TenantServiceUrl setting, with headerKey and apiHeader passed through. Base addresses are read
 * from Store.Config on every call, so a change there applies to the next request.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;
using Newtonsoft.Json.Linq;
using ApplicationSetting = ELVITRO.Software.IMAAPMobile.Models.ApplicationSetting;
using AutoPopulateArfValues = ELVITRO.Software.IMAAPMobile.Models.AutoPopulateArfValues;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// The organisation's server: its identity, common and crash services at the addresses
    /// registration stored, and the tenant service at the address of the app's settings.
    /// </summary>
    public class RemoteService : IRemoteService
    {
        private readonly IRestImaapService _client;

        public RemoteService(IRestImaapService client)
        {
            _client = client;
        }

        /// <summary>
        /// The tenant service's address, from the app's settings.
        /// </summary>
        public static string TenantServiceUrl => Setting("TenantServiceUrl");

        /// <summary>
        /// A value of appsettings.json, shipped with the app.
        /// </summary>
        public static string Setting(string key)
        {
            // Opens the embedded appsettings.json and parses all of it on every call;
            // TenantServiceUrl and MapBoxService's address each repeat this read.
            using (var stream = typeof(RemoteService).Assembly.GetManifestResourceStream("ELVITRO.Software.IMAAPMobile.appsettings.json"))
            using (var reader = new StreamReader(stream))
            {
                // A key absent from the JSON yields null.
                return (string)JObject.Parse(reader.ReadToEnd())[key];
            }
        }

        /// <summary>
        /// CommonApiUrl is joined with no separator, so it must end with a slash: a base ending in
        /// a slash plus settings gives {base}api/mobile/settings.
        /// </summary>
        private static string Common(string path) => $"{Store.Config.CommonApiUrl}api/mobile/{path}";

        /// <summary>
        /// Unlike Common, this inserts a slash, so CrashApiUrl is expected without a trailing one.
        /// </summary>
        private static string Crash(string path) => $"{Store.Config.CrashApiUrl}/api/{path}";

        /// <summary>
        /// Requests the OpenID Connect discovery document under IDServerUrl, which must end with a
        /// slash, and returns the raw body.
        /// </summary>
        public Task<string> IsIDServiceAvailable() => _client.ProcessGetRequest($"{Store.Config.IDServerUrl}.well-known/openid-configuration");

        public void ForceStopRestService(bool renew = false) => _client.ForceStopRestService(renew);

        /// <summary>
        /// Uses the same privileges route as GetUserPrivilege and returns only its Data.
        /// </summary>
        public async Task<MobileMasterData> GetMobileMasterDataAsync() => (await GetUserPrivilege()).Data;

        /// <summary>
        /// Blocks on the POST task's Result and returns only Data, so the caller waits
        /// synchronously and a failure surfaces wrapped in an AggregateException.
        /// </summary>
        public List<Crash> GetCrashRecords(SearchCrashRequestType searchCrashParams) =>
            _client.ProcessPostRequest<ResponseDto<List<Crash>>>(Crash("crashes/mobilesearch"), searchCrashParams).Result.Data;

        /// <summary>
        /// The same privileges route with a timestamp query, e.g. timestamp 42 gives
        /// privileges?timestamp=42; the lookup, form field and refresh calls pass theirs the same
        /// way.
        /// </summary>
        public Task<ResponseDto<MobileMasterData>> GetMasterData(long timestamp) => _client.ProcessGetRequest<ResponseDto<MobileMasterData>>(Common($"privileges?timestamp={timestamp}"));

        public Task<ResponseDto<List<ApplicationSetting>>> GetAllApplicationSettings() => _client.ProcessGetRequest<ResponseDto<List<ApplicationSetting>>>(Common("settings"));

        public Task<ResponseDto<User>> GetAllUserInformation() => _client.ProcessGetRequest<ResponseDto<User>>(Common("user"));

        public Task<ResponseDto<UserDataSecuritySettingType>> GetUserDataSecuritySettingType() => _client.ProcessGetRequest<ResponseDto<UserDataSecuritySettingType>>(Common("datasecurity"));

        public Task<ResponseDto<List<LookupDetail>>> GetAllLookupDetails(long timestamp) => _client.ProcessGetRequest<ResponseDto<List<LookupDetail>>>(Common($"lookupdetails?timestamp={timestamp}"));

        public Task<ResponseDto<List<LookupMaster>>> GetAllLookupMasters(long timestamp) => _client.ProcessGetRequest<ResponseDto<List<LookupMaster>>>(Common($"lookupmasters?timestamp={timestamp}"));

        public Task<ResponseDto<List<FieldTypeDetail>>> GetAllFieldTypeDetails() => _client.ProcessGetRequest<ResponseDto<List<FieldTypeDetail>>>(Common("fieldtypes"));

        public Task<ResponseDto<List<Form>>> GetAllForms() => _client.ProcessGetRequest<ResponseDto<List<Form>>>(Common("forms"));

        public Task<ResponseDto<List<AutoPopulateArfValues>>> GetAllAutoPopulateFormFieldDetails() => _client.ProcessGetRequest<ResponseDto<List<AutoPopulateArfValues>>>(Common("autopopulate"));

        public Task<ResponseDto<List<FormField>>> GetAllFormFields(long timestamp) => _client.ProcessGetRequest<ResponseDto<List<FormField>>>(Common($"formfields?timestamp={timestamp}"));

        public Task<ResponseDto<MobileMasterData>> GetUserPrivilege() => _client.ProcessGetRequest<ResponseDto<MobileMasterData>>(Common("privileges"));

        /// <summary>
        /// Posts the id list as the request body rather than in the address.
        /// </summary>
        public Task<ResponseDto<List<ArfType>>> GetCrashDetails(List<long> crashIds) => _client.ProcessPostRequest<ResponseDto<List<ArfType>>>(Crash("crashdetails/byids"), crashIds);

        /// <summary>
        /// The signed-in user's name, read from the access token.
        /// </summary>
        public string GetUserProfileName()
        {
            var token = App.AuthSvc?.AuthResponse?.AccessToken;
            // Returns empty when no access token is held and null when the token has no name
            // claim; the null-conditional chain also covers a missing AuthSvc or AuthResponse.
            return string.IsNullOrEmpty(token) ? string.Empty : new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == "name")?.Value;
        }

        /// <summary>
        /// The route comes from the field's own ApiRoute, set by SetAutoPopulateAPIRoute, and is
        /// joined to CrashApiUrl with a slash but without the /api prefix; the whole field is sent
        /// as the body.
        /// </summary>
        public Task<ResponseDto<AutoPopulateFieldValueViewType>> AutoPopulateFormFields(FormFieldValueViewType formFieldValueViewType) =>
            _client.ProcessPostRequest<ResponseDto<AutoPopulateFieldValueViewType>>($"{Store.Config.CrashApiUrl}/{formFieldValueViewType.ApiRoute}", formFieldValueViewType);

        public Task<ResponseDto<RefreshMobileMasterData>> UpdateMasterSettings(long timeStamp) => _client.ProcessGetRequest<ResponseDto<RefreshMobileMasterData>>(Common($"refresh?timestamp={timeStamp}"));

        public Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails) => _client.ProcessPostRequest<ResponseDto<bool>>(Crash("crashes/notify"), crashDetails);

        /// <summary>
        /// Both tenant calls post to TenantServiceUrl, which must end with a slash, and differ only
        /// in the final register or latest segment.
        /// </summary>
        public Task<ResponseDto<RegisterationResponseType>> RegisterTenantDetails(object tenantRegistrationData, string headerKey, string apiHeader) =>
            _client.ProcessPostTenantRequest<ResponseDto<RegisterationResponseType>>($"{TenantServiceUrl}api/tenant/register", tenantRegistrationData, headerKey, apiHeader);

        public Task<ResponseDto<RegisterationResponseType>> GetLatestTenantDetails(object tenantRegistrationData, string headerKey, string apiHeader) =>
            _client.ProcessPostTenantRequest<ResponseDto<RegisterationResponseType>>($"{TenantServiceUrl}api/tenant/latest", tenantRegistrationData, headerKey, apiHeader);

        /// <summary>
        /// Route-risk calls use the crash API base, as the crash calls do.
        /// </summary>
        public Task<ResponseDto<List<RouteRiskMaster>>> GetRouteRiskMasters() => _client.ProcessGetRequest<ResponseDto<List<RouteRiskMaster>>>(Crash("routerisk/masters"));

        public Task<ResponseDto<List<RouteRiskData>>> GetRouteRiskDataByIds(List<long> routeRiskIds) => _client.ProcessPostRequest<ResponseDto<List<RouteRiskData>>>(Crash("routerisk/data/byids"), routeRiskIds);

        public Task<ResponseDto<List<RouteRiskData>>> GetRouteRiskDataByFeatureAndVisibleBounds(RouteRiskDataSearchViewType searchParam) =>
            _client.ProcessPostRequest<ResponseDto<List<RouteRiskData>>>(Crash("routerisk/data/search"), searchParam);
    }
}
