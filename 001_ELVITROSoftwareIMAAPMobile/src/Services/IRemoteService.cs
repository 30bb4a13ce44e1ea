using IdentityModel.Client;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Essentials;
using ApplicationSetting = ELVITRO.Software.IMAAPMobile.Models.ApplicationSetting;
using AutoPopulateArfValues = ELVITRO.Software.IMAAPMobile.Models.AutoPopulateArfValues;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// This interface defines the various available methods to communicate with the remote service for data transfer.
    /// </summary>
    public interface IRemoteService
    {
        /// <summary>
        /// Checks whether the identity service is available.
        /// </summary>
        Task<string> IsIDServiceAvailable();

        /// <summary>
        /// Forcefully stops the currently running leakybucket service monitoring the restful backend. Useful to be called when the user needs to login again. This will avoid spamming of restservice.
        /// Also renew the leaky bucket service if the need arises to resume the service immediately
        /// </summary>
        /// <param name="renew">If set to <c>true</c> renew the leaky bucket service.</param>
        void ForceStopRestService(bool renew = false);

        /// <summary>
        /// this function fetches the application setting from the remote database and updates the existing application setting
        /// </summary>
        /// <returns></returns>
        Task<MobileMasterData> GetMobileMasterDataAsync();

        /// <summary>
        /// Returns the list of all the crashes as required as per the search parameter entered.
        /// </summary>
        /// <param name="searchCrashParams"></param>
        List<Crash> GetCrashRecords(SearchCrashRequestType searchCrashParams);

        /// <summary>
        /// this function gets the master data for all the forms.
        /// </summary>
        /// <returns>parameter contains the data object with all the master details</returns>
        Task<ResponseDto<MobileMasterData>> GetMasterData(long timestamp);

        /// <summary>
        /// this function gets the all the application settings from the database and returns the same
        /// </summary>
        /// <returns>
        /// returns all the application setting is returned from the api
        /// </returns>
        Task<ResponseDto<List<ApplicationSetting>>> GetAllApplicationSettings ();

        /// <summary>
        /// This function gets the information of the current user for the logged in user.
        /// </summary>
        /// <returns>returns the information of user in a mapped data object</returns>
        Task<ResponseDto<User>> GetAllUserInformation();

        /// <summary>
        /// This function gets all the user details including the privilege application settings.
        /// </summary>
        /// <returns>returns an mapped dto with the user data object along with privilege application settings.</returns>
        Task<ResponseDto<UserDataSecuritySettingType>> GetUserDataSecuritySettingType();

        /// <summary>
        /// this function gets all the master lookup details
        /// </summary>
        /// <returns>returns the mapped data object</returns>
        Task<ResponseDto<List<LookupDetail>>> GetAllLookupDetails(long timestamp);

        /// <summary>
        /// This function gets all the master lookup master details
        /// </summary>
        /// <returns>returns the mapped data object</returns>
        Task<ResponseDto<List<LookupMaster>>> GetAllLookupMasters(long timestamp);
        /// <summary>
        /// this function gets the entire field type handler section from the remote service and creates a mapping for it and send it to the consumer for manipulation.
        /// </summary>
        /// <returns></returns>
        Task<ResponseDto<List<FieldTypeDetail>>> GetAllFieldTypeDetails();

        /// <summary>
        /// Gets all forms.
        /// </summary>
        /// <returns>The all forms.</returns>
        Task<ResponseDto<List<Form>>> GetAllForms();

        /// <summary>
        /// Gets all auto populate form field details.
        /// </summary>
        /// <returns>The all auto populate form field details.</returns>
        Task<ResponseDto<List<AutoPopulateArfValues>>> GetAllAutoPopulateFormFieldDetails();

        /// <summary>
        /// Gets the all form fields.
        /// </summary>
        /// <returns>The all form fields.</returns>
        Task<ResponseDto<List<FormField>>> GetAllFormFields(long timestamp);

        /// <summary>
        /// This function gets the user privilege and the master data in which the Arf is aligned to.
        /// </summary>
        /// <returns>
        /// the mapped data object that contains the application settings along with the master data and user privileges.
        /// </returns>
        Task<ResponseDto<MobileMasterData>> GetUserPrivilege();

        /// <summary>
        /// This function sends all the crash ids and gets the list of the crash details of the given crash ids
        /// </summary>
        /// <param name="crashIds"></param>
        /// <returns></returns>
        Task<ResponseDto<List<ArfType>>> GetCrashDetails(List<long> crashIds);

        /// <summary>
        /// Returns the profile name synchronously. Unlike the other members here, it does not wrap
        /// its result in a ResponseDto, so a caller gets no response status or error detail along
        /// with the name.
        /// </summary>
        string GetUserProfileName();

        /// <summary>
        /// This function attempts to auto populates all the form fields that are passed int he parameter
        /// </summary>
        /// <param name="formFieldValueViewType"></param>
        /// <returns></returns>
        Task<ResponseDto<AutoPopulateFieldValueViewType>> AutoPopulateFormFields(FormFieldValueViewType formFieldValueViewType);

        /// <summary>
        /// this function takes in the timestamp as it's parameter which denotes the time after which the master settings were updated last time in the system
        /// it looks up in the master setting table and verifies if there is anything that has updated the table. And if there is something that has been updated. 
        /// this function returns the refresh master data object which contains the details about the details that have changed.
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        Task<ResponseDto<RefreshMobileMasterData>> UpdateMasterSettings(long timeStamp);

        /// <summary>
        /// this function sends a notification to all the stakeholders that are defined by the person
        /// </summary>
        /// <param name="crashDetails">Parameter that contains the crash details for which the notification should be made</param>
        /// <returns>returns true if notification is sent</returns>
        Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails);

        /// <summary>
        /// This a rest service implementation that creates a tenant in the remote g database under the system tenant. This function is authorized by the
        /// AUthorized.RegisterTenant implementation which means this api can be accessed only if this authorization is passed as part of the header request.
        /// </summary>
        /// <param name="tenantRegistrationData">parameter that contains the tenant registration data that needs to be created in the system</param>
        /// <returns></returns>
        Task<ResponseDto<RegisterationResponseType>> RegisterTenantDetails(object tenantRegistrationData, string headerKey, string apiHeader);

        /// <summary>
        /// This function gets the latest tenant details remotely using the tenant registration service.
        /// </summary>
        /// <param name="tenantRegistrationData"></param>
        /// <param name="headerKey"></param>
        /// <param name="apiHeader"></param>
        /// <returns></returns>
        Task<ResponseDto<RegisterationResponseType>> GetLatestTenantDetails(object tenantRegistrationData,
            string headerKey, string apiHeader);

        /*
         * 
         * FEATURE: ROUTE RISK ASSESSMENT
         * 
         */

        /// <summary>
        /// this function gets all the route risk masters from the remote service and returns the mapped data transfer object
        /// </summary>
        /// <returns>returns the mapped data transfer object</returns>
        Task<ResponseDto<List<RouteRiskMaster>>> GetRouteRiskMasters();

        /// <summary>
        /// Gets the route risk data by ids.
        /// </summary>
        /// <returns>The route risk data by ids.</returns>
        /// <param name="routeRiskIds">Route risk identifiers.</param>
        Task<ResponseDto<List<RouteRiskData>>> GetRouteRiskDataByIds(List<long> routeRiskIds);

        /// <summary>
        /// Gets the route risk data by feature and visible bounds.
        /// </summary>
        /// <returns>The route risk data by feature and visible bounds.</returns>
        /// <param name="searchParam">Search parameter.</param>
        Task<ResponseDto<List<RouteRiskData>>> GetRouteRiskDataByFeatureAndVisibleBounds(RouteRiskDataSearchViewType searchParam);
    }
}
