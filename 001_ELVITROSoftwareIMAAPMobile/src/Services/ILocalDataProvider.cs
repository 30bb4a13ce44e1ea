using IdentityModel.Client;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public interface ILocalDataProvider
    {
        /// <summary>
        /// This function closes the current database connection
        /// </summary>
        /// <returns></returns>
        bool CloseConnection();

        /// <summary>
        /// This functio sets the Auth Response of the logged in user.
        /// </summary>
        /// <param name="response"></param>
        void SetAuthResponse(AuthorizeResponse response);

        /// <summary>
        /// This function gets the Authorization Response data from the database
        /// </summary>
        /// <returns></returns>
        AuthorizeResponse GetAuthResponse();

        /// <summary>
        /// This function gets the list of recently searched crashes from the local database.
        /// </summary>
        /// <returns></returns>
        List<CrashViewType> GetRecentCrashes();

        /// <summary>
        /// This function gets the person crash role type
        /// </summary>
        /// <param name="id">id is the value from the look up detail table</param>
        /// <returns the lookup detail></returns>
        LookupDetail GetLookupDetailById(long id);

        /// <summary>
        /// This function gets the previous searched crash parameter for the logged in user.
        /// </summary>
        /// <param name="isNullAllowed">Consumers should set this to 'true', if wanted to send null if nothing is found in the local db. Else, by default, this method will always creates an instance of SearchCrashParameter and returns the same.</param>
        /// <returns></returns>
        SearchCrashParameter GetSearchCrashParameterAsync(bool isNullAllowed = false);

        /// <summary>
        /// This function saves the given crash record.
        /// </summary>
        /// <param name="crashData"></param>
        /// <returns></returns>
        Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData);

        /// <summary>
        /// This function gets the list of deleted CrashRecords based on the crashIds from the request
        /// </summary>
        /// <param name="crashIds">Crash IDs that are to be checked for their validity</param>
        /// <returns>List of CrashDeleteRequest</returns>
        List<CrashDeleteRequest> GetDeletedCrashes(List<long> crashIds);

        /// <summary>
        /// This function gets the userPrivilege object by reading the userPrivilege details which is serialized in the local database
        /// </summary>
        /// <returns></returns>
        MobileMasterData GetUserPrivilege();

        /// <summary>
        /// This Function sends all the crash records to the local data base
        /// </summary>
        /// <param name="crashes"></param>
        List<Crash> SaveAllCrashRecordsAsync(List<Crash> crashes);

        /// <summary>
        /// This function gets the setting value of the given <paramref name="key"/>
        /// </summary>
        /// <param name="key">Key for which to get the setting value.</param>
        /// <returns></returns>
        Task<string> GetApplicationSettingByKey(string key);

        /// <summary>
        /// This function gets the default map extent from the local database on the basis of the application setting key from the database.
        /// </summary>
        /// <returns></returns>
        string GetDefaultMapExtent();

        /// <summary>
        /// gets the main user information
        /// </summary>
        /// <returns></returns>
        Task<User> GetAllUserInformation();

        /// <summary>
        /// This function gets the list of component privileges for the logged in user and the state of each privilege from the database.
        /// </summary>
        /// <returns></returns>
        Task GetUserDataSecuritySetting();

        /// <summary>
        /// Gets all user security details.
        /// </summary>
        /// <returns>The all user security details.</returns>
        UserDataSecuritySettingType GetAllUserSecurityDetails();

        /// <summary>
        /// This function fetches the user information for the logged in user from the local database in offline mode.
        /// </summary>
        /// <returns></returns>
        Task GetUserInformation();

        /// <summary>
        /// gets the all user details.
        /// </summary>
        /// <returns>The all user details.</returns>
        User GetAllUserDetails();

        /// <summary>
        /// This function deletes the search crash parameter from the local database.
        /// </summary>
        void DeleteSearchCrashParameterAsync();

        /// <summary>
        /// This function gets the lookup master by internal name
        /// </summary>
        /// <param name="internalName">the master name</param>
        /// <returns>the LookupMaster</returns>
        LookupMaster GetLookupMasterByInternalName(string internalName);

        /// <summary>
        /// This function gets the LookupMaster details from the table on the basis of master id.
        /// </summary>
        /// <param name="lookupMasterId"></param>
        /// <returns></returns>
        List<LookupDetail> GetLookupDetailByMasterId(long lookupMasterId);

        /// <summary>
        /// This function deletes the old crash records from the local database that are offline
        /// </summary>
        /// <param name="deleteRequestParams">Parameter that contains crash ids that are to be deleted</param>
        void DeleteOfflineCrashRecords(List<CrashDeleteRequest> deleteRequestParams);

        /// <summary>
        /// This function gets the lookup detail values from the table on the basis of master id.
        /// </summary>
        /// <param name="lookupMasterId">lookupMasterId.</param>
        /// <returns></returns>
        List<LookupDetail> GetLookupDetailValueByMasterId(long lookupMasterId);

        /// <summary>
        /// This function sends all the search results to the local data base
        /// </summary>
        /// <param name="crashes"></param>
        void SaveCrashDashBoardAsync(List<CrashViewType> crashes);

        /// <summary>
        /// This function will save the parameters for the search crashes results page for enabling the back functionality for the user.
        /// </summary>
        /// <param name="searchCrashParameter"></param>
        /// <returns></returns>
        void SaveSearchCrashParameterAsync(SearchCrashParameter searchCrashParameter);

        /// <summary>
        /// Clears the user privileges.
        /// </summary>
        void ClearUserPrivileges();

        /// <summary>
        /// Deletes the given crash records.
        /// </summary>
        /// <param name="deletedCrashes">Crash records that are to be deleted.</param>
        /// <param name="offline">Identifies whether the crash records are offline records.</param>
        void DeleteCrashRecords(List<CrashDeleteRequest> deletedCrashes, bool offline);

        /// <summary>
        /// This function fetches the master data from the remote service and stores in the database
        /// </summary>
        /// <returns></returns>
        void LoadMasterDataAsync();

        /// <summary>
        /// This Function loads the user Privilege details of the person in application from the remote service and stores in the database
        /// </summary>
        /// <returns></returns>
        (Task formFieldTask, Task crashTemplateTask) LoadPrivilegesAsync();

        /// <summary>
        /// This function gets all the lookup details in the system with their child records along with it
        /// </summary>
        /// <returns>Returns the list of Lookup detail which has the details with the child values.</returns>
        List<LookupDetail> GetAllLookupDetailsWithChildren();

        /// <summary>
        /// this function searches the local database for the given search paramter of the crashes and returns the list of crashes for the same
        /// </summary>
        /// <param name="query">Here the parameter is an instance of the search paramter entered by the user.</param>
        /// <returns>this method returns the list of crashes that matches the given criteria</returns>
        List<Crash> SearchForCrashes(SearchCrashRequestType query);

        /// <summary>
        /// this function returns all the records that are yet to be uploaded to the server
        /// </summary>
        /// <returns>returns the list of all the crash records that are yet to be uploaded to the remote service</returns>
        List<CrashRecord> GetPendingCrashRecords();

        /// <summary>
        /// this funciton deletes the old crash records from the local database
        /// </summary>
        void DeleteOldCrashRecords();

        /// <summary>
        /// this function returns the list of crash records that has been synced with the remote service
        /// </summary>
        /// <returns></returns>
        List<CrashRecord> GetCrashRecords();

        /// <summary>
        /// this function saves the existing crash record with changed updated values
        /// </summary>
        /// <param name="existingCrashRecord">this parameter contains the existing values of the crash record that has been changed</param>
        /// <param name="crashRecord">this parameter contains the new updated values of the existing crash record</param>
        void SaveCrashRecord(CrashRecord existingCrashRecord, CrashRecord crashRecord);

        /// <summary>
        /// this function gets the user profile name of the logged in user.
        /// </summary>
        /// <returns>The user profile name of the logged in user.</returns>
        string GetUserProfileName();

        /// <summary>
        /// Gets the deleted crashes along with the crash details such as crash reference number and crash details id.
        /// </summary>
        /// <returns>deleted crash details along with crash reference number and crash details id.</returns>
        List<CrashDeleteRequest> GetDeletedCrashRecords();

        /// <summary>
        /// Updates the and remove deleted crashes using the deleted crash record ids that are passed.
        /// </summary>
        /// <param name="deletedCrashRecordsFromOfflineDB">Deleted crash records id which must be updated and removed from deleted crash records table.</param>
        void UpdateAndRemoveDeletedCrashes(List<CrashDeleteRequest> deletedCrashRecordsFromOfflineDB);

        /// <summary>
        /// this function saves the new crash data in the local database
        /// </summary>
        /// <param name="crashRecord">a parameter that contains the new crash data that has been offline created</param>
        void SaveCrashRecord(CrashRecord crashRecord);

        /// <summary>
        /// this function gets the crash record from the local database
        /// </summary>
        /// <param name="id">id of the crash record to be fetched</param>
        /// <returns>returns the CrashRecord</returns>
        CrashRecord GetCrashRecordById(long id);

        /// <summary>
        /// this function gets the crash basic details field ids along with its Storage field value from the local database
        /// </summary>
        /// <returns> a dictionary that contains the field name and it's respective id</returns>
        IDictionary<string, long> GetPrimaryFieldIds();

        /// <summary>
        /// Dynamically returns the Field IDs for NumberOfVehicles and NumberOfCasualties
        /// </summary>
        /// <returns>The Field ID for Crash-Number-Of-Vehicle, Crash-Number-of-Casualties</returns>
        IDictionary<string, long> GetNumberOfVehiclesCasualtiesFieldIds();

        /// <summary>
        /// Returns a dictionary of all the form fields and their corresponding descriptions.
        /// This is needed for rendering different components in search results screen.
        /// </summary>
        /// <returns>a dictionary in the format Map[field_id, field_description]</returns>
        IDictionary<long, string> GetAllFormFieldDescription();

        /// <summary>
        /// this function returns a list of form field values based on the field name passed as parameters
        /// </summary>
        /// <param name="formFieldNames">
        /// a parameter that contains the list of new field names
        /// </param>
        /// <returns>
        /// returns a dictionary that contains the form field names along with its respective ids
        /// </returns>
        IDictionary<string, long> GetFieldIds(List<string> formFieldNames, FormIds formId = FormIds.All);

        /// <summary>
        /// this function gets all the field ids of the vehicle casualty reference number screen form stored locally
        /// </summary>
        /// <returns>returns a list of field ids of the defined field names</returns>
        List<FormField> GetVehicleCasualtyReferenceNumberFieldIds();

        /// <summary>
        /// Gets all the user privilege sent from the data service and stores it in the local database for the establishment
        /// </summary>
        /// <returns></returns>
        Task<MobileMasterData> GetMobilePrivileges();

        /// <summary>
        /// this function gets all the field ids in the system which the search result screen requires to populate its fields
        /// </summary>
        /// <returns>returns a dictionary of field ids which the search results page requires as field names as key and it's respective id's as it's value</returns>
        IDictionary<string, long> GetSearchResultFieldIds();

        /// <summary>
        /// this function gets the crash based on the crash record id passed as an parameter.
        /// </summary>
        /// <param name="crashRecordId">id of the crash record id to be fetched</param>
        /// <returns>returns the crash for the Id</returns>
        Crash GetCrashByCrashRecordId(long crashRecordId);

        /// <summary>
        /// this function saves the basic crash details
        /// </summary>
        /// <param name="crash">parameter that contains the basic crash details</param>
        /// <returns>returns the crash reference number of the value saved</returns>
        int SaveCrash(Crash crash);

        /// <summary>
        /// this function sends the crash record id, so that the form can be loaded
        /// </summary>
        /// <param name="id">parameter contains the existing crash record id</param>
        /// <returns>this method return the instance the crash details</returns>
        Task<long> SetCrashRecordId(long id, bool isRowVersionChanged = false);

        /// <summary>
        /// this function fetches the look up details data from the remote service and stores it in the database
        /// but if the data already exists means, then it loads the data from the local database
        /// </summary>
        /// <returns></returns>
        Task CheckAndLoadLookupDetails();

        /// <summary>
        /// this function fetches the look up master data from the remote service and stores it in the database
        /// but if the data already exists means, then it loads the data from the local database
        /// </summary>
        /// <returns></returns>
        Task CheckAndLoadLookupMasters();

        /// <summary>
        /// this function fetches the arf master data from the remote service and stores it in the database
        /// but if the data already exists means, then it loads the data from the local database
        /// </summary>
        /// <returns></returns>
        Task CheckAndLoadArfMasterData();

        /// <summary>
        /// this function gets the crash basic details field ids along with its Storage field value from the local database
        /// </summary>
        /// <returns> a dictionary that contains the field name and it's respective id</returns>
        IDictionary<string, long> GetCrashDetailsFieldIds();

        /// <summary>
        /// this function returns all the values associated with the lookupId
        /// </summary>
        /// <param name="lookupdetailId">parameter that contains the lookup id</param>
        /// <returns></returns>
        LookupDetailValue GetLookupDetailValuesByLookupId(long lookupdetailId);

        /// <summary>
        /// Counts the no of crash records that are pending to be uploaded
        /// </summary>
        int GetPendingCrashRecordCount();

        /// <summary>
        /// Sets the row version for a new inserted crash record and also the status
        /// </summary>
        /// <param name="crashRecordId">ID of the local crash record entry that is being uploaded</param>
        /// <param name="status">Status that denotes the in progress and completed status</param>
        void SetCrashRecordStatus(long crashRecordId, short status);

        /// <summary>
        /// this function saves the attachments to the local database
        /// </summary>
        /// <param name="attachments">parameter contains all the attachments</param>
        void SaveAttachment(Attachment attachments);

        /// <summary>
        /// this function deletes the attachments from the database
        /// </summary>
        /// <param name="attachmentId">this parameter is the attachment id which you want to delete</param>
        void DeleteAttachment(long attachmentId);

        /// <summary>
        /// this function return list of attachments related to a particular attachment
        /// </summary>
        /// <param name="crashId">refers to the crash id, whose attachments are being searched for</param>
        /// <returns>All the attachments involved with the crash</returns>
        List<Attachment> GetAttachmentsOfCrash(long crashId);

        /// <summary>
        /// This function gets the attachments of a crash for the given crash id.
        /// </summary>
        /// <param name="crashId">Crash id whose attachments must be fetched.</param>
        /// <returns>Attachment details pertaining to the crash.</returns>
        List<Attachment> GetAttachmentsOfCrashById(long crashId);

        /// <summary>
        /// this function returns all the master configuration details about the auto populate field values
        /// </summary>
        /// <returns>returns the </returns>
        List<FormField> GetAutoPopulateFormFieldDetails();

        /// <summary>
        /// this function returns the all the field value ides in which there are some child values associated
        /// </summary>
        /// <returns>returns the list of form fields containing the field ids</returns>
        List<FormField> GetChildFormFieldAndLookupMasterDetails();

        /// <summary>
        /// Replaces the stored copy of one attachment with the given values. The attachment is
        /// identified by the data it carries, so that data must already match an existing row.
        /// </summary>
        void UpdateAttachmentsOfCrash(Attachment updatedAttachment);

        /// <summary>
        /// Returns the attachments of one crash, filtered by an integer type code. The code is
        /// compared as given, so a caller has to pass the same value that was stored when the
        /// attachment was saved.
        /// </summary>
        List<Attachment> GetAllAttachmentsType(long crashId, int attachmentType);

        /// <summary>
        /// Gets the dependent form field visibilty.
        /// </summary>
        /// <returns>The dependent form field visibilty.</returns>
        List<DependentFormFieldsVisibility> GetDependentFormFieldVisibilty();

        /// <summary>
        /// Updates the master data .
        /// </summary>
        Task UpdateMasterData();

        /// <summary>
        /// get all the list of attachments in the table
        /// </summary>
        /// <returns></returns>
        List<Attachment> GetAttachments();

        /// <summary>
        /// get pending crashes attachments
        /// </summary>
        /// <param name="crashId"></param>
        /// <returns></returns>
        List<Attachment> GetPendingCrashAttachmentRecords(long crashId);

        /// <summary>
        /// Deletes the old attachments for a particular crash
        /// </summary>
        /// <param name="crashId"></param>
        void DeleteAttachments(long crashId);

        /// <summary>
        /// Deletes the not saved attachments.
        /// </summary>
        /// <param name="crashId">Crash identifier.</param>
        void DeleteNotSavedAttachments(long crashId);

        /// <summary>
        /// Gets all auto populate form field details.
        /// </summary>
        /// <returns>The all auto populate form field details.</returns>
        List<AutoPopulateArfValues> GetAllAutoPopulateFormFieldDetails();

        /// <summary>
        /// Gets the ARF master data.
        /// </summary>
        /// <returns></returns>
        Task GetArfAutoPopulateFormFieldDetails();

        /// <summary>
        /// Gets the last auth response stored in the app.
        /// </summary>
        /// <returns>The last auth response.</returns>
        string GetLastAuthResponse();

        /// <summary>
        /// Gets the component privileges.
        /// </summary>
        /// <returns>The component privileges.</returns>
        List<string> GetComponentPrivileges();

        /// <summary>
        /// This functions saves tenant details using the registration service
        /// </summary>
        /// <param name="configurationData">new tenant data to be saved in the system</param>
        void SaveTenantData(ConfigurationData configurationData);

        /// <summary>
        /// This function gets the registered tenant data from the service.
        /// </summary>
        /// <returns>registered tenant data that is saved in the service.</returns>
        ConfigurationData GetTenantRegistrationData();

        /*
         * 
         * FEATURE: ROUTE RISK ASSESSMENT
         */
        /// <summary>
        /// Checks the and load route risk metas.
        /// </summary>
        Task CheckAndLoadRouteRiskMetas();

        /// <summary>
        /// Adds the route risk.
        /// </summary>
        /// <param name="routeRisk">Route risk.</param>
        void AddRouteRisk(RouteRiskMaster routeRisk);

        /// <summary>
        /// Gets the route risk masters.
        /// </summary>
        /// <returns>The route risk masters.</returns>
        List<RouteRiskMaster> GetRouteRiskMasters();

        /// <summary>
        /// Saves the route risk feature record.
        /// </summary>
        /// <returns>The route risk feature record.</returns>
        /// <param name="routeRiskDataRecord">Route risk data record.</param>
        int SaveRouteRiskFeatureRecord(RouteRiskDataRecord routeRiskDataRecord);

        /// <summary>
        /// Gets the route risk data records.
        /// </summary>
        /// <returns>The route risk data records.</returns>
        List<RouteRiskDataRecord> GetRouteRiskDataRecords();

        /// <summary>
        /// Gets the route risk data record by identifier.
        /// </summary>
        /// <returns>The route risk data record by identifier.</returns>
        /// <param name="id">Identifier.</param>
        RouteRiskDataRecord GetRouteRiskDataRecordById(long id);

        /// <summary>
        /// Saves the route risk data across the web.
        /// </summary>
        /// <returns>The route risk data.</returns>
        /// <param name="routeRiskData">Route risk data.</param>
        Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData);

        /// <summary>
        /// Deletes the route risk data.
        /// </summary>
        /// <param name="id">Identifier.</param>
        void DeleteRouteRiskData(long id);

        /// <summary>
        /// Saves all route risk records.
        /// </summary>
        /// <param name="routeRiskDatas">Route risk datas.</param>
        List<RouteRiskDataRecord> SaveAllRouteRiskRecords(List<RouteRiskData> routeRiskDatas);

        /// <summary>
        /// Saves the string constants.
        /// </summary>
        /// <param name="keyValPairs"></param>
        void SaveStringConstants(Dictionary<string, string> keyValPairs);

        /// <summary>
        /// Gets all the string constants.
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetAllStringConstants();
    }
}
