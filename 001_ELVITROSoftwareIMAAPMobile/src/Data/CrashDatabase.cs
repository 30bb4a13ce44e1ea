/*
 * Keeps a local SQLite store for an offline-capable mobile crash-reporting client. It holds crash
 * records and their dashboard rows, queued delete requests, attachments, route risk data, login
 * responses, and master data such as settings, lookups, forms and form fields. Master data is
 * cached lazily: most Get and CheckAndLoad methods call IRemoteService only when the matching
 * table is empty, so clearing a table (ClearOfflineData, ClearUserPrivileges) makes the next load
 * refetch it. The two sync methods, SaveAllCrashRecordsAsync and SaveAllRouteRiskRecords, truncate
 * their table, put the locally pending rows back, and then add only the server rows those pending
 * rows do not already cover. Multi-step writes take _thisLock, while most reads run directly on
 * the one shared connection. Most loaders log exceptions with Serilog and swallow them, returning
 * null or empty results.
 */
using IdentityModel.Client;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Essentials;
using ELVITRO.Software.Data.Shared;
using Serilog;
using System.IO;

namespace ELVITRO.Software.IMAAPMobile.Data
{
    /// <summary>
    /// Implements ILocalDataProvider on one synchronous sqlite-net connection opened in the
    /// constructor. _thisLock is an instance field, so it only orders calls made through the same
    /// CrashDatabase object.
    /// </summary>
    public class CrashDatabase : ILocalDataProvider
    {
        /// <summary>
        /// The single connection used by every method. It is opened with SharedCache, and the third
        /// constructor argument (true) makes sqlite-net store DateTime values as ticks.
        /// </summary>
        readonly SQLiteConnection database;
        /// <summary>
        /// Set and started only by LoadMasterDataAsync, and only when the lookup master table is
        /// empty; otherwise it stays null.
        /// </summary>
        private Task LookupMastersTask;
        /// <summary>
        /// Set and started only by LoadMasterDataAsync when the field type table is empty.
        /// </summary>
        private Task FieldTypeDetailTask;
        /// <summary>
        /// Set and started only by LoadMasterDataAsync when the form table is empty.
        /// </summary>
        private Task FormTask;
        /// <summary>
        /// Source for the data used to fill empty tables: settings, user details, privileges,
        /// master data and route risk metadata. FetchCrashRecordById uses App.RemoteService
        /// instead.
        /// </summary>
        private readonly IRemoteService _remoteService;

        /// <summary>
        /// Orders the multi-step writes made through this instance: truncate and reinsert, master
        /// rows inserted together with their name rows, and inserts or updates of records. Most
        /// reads and several single-statement deletes run without it.
        /// </summary>
        readonly object _thisLock = new object();

        /// <summary>
        /// Opens or creates the database file and calls CreateTable for every model. sqlite-net's
        /// CreateTable creates missing tables and adds new columns to existing ones, so running it
        /// on every start carries schema additions to databases already on the device.
        /// </summary>
        public CrashDatabase(string dbPath, IRemoteService remoteService)
        {
            database = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);
            database.CreateTable<CrashViewType>();
            database.CreateTable<Crash>();
            database.CreateTable<SearchCrashParameter>();
            database.CreateTable<SeverityType>();
            database.CreateTable<MobileMasterData>();
            database.CreateTable<ApplicationSetting>();
            database.CreateTable<LookupDetail>();
            database.CreateTable<LookupDetailValue>();
            database.CreateTable<LookupDescription>();
            database.CreateTable<LookupMaster>();
            database.CreateTable<LookupMasterName>();
            database.CreateTable<FormField>();
            database.CreateTable<FormFieldName>();
            database.CreateTable<FormFieldDescription>();
            database.CreateTable<FieldTypeDetail>();
            database.CreateTable<FieldTypeName>();
            database.CreateTable<Form>();
            database.CreateTable<FormName>();
            database.CreateTable<CrashDeleteRequest>();
            database.CreateTable<CrashTemplate>();
            database.CreateTable<CrashRecord>();
            database.CreateTable<AccountInformation>();
            database.CreateTable<UserLogin>();
            database.CreateTable<Attachment>();
            database.CreateTable<DependentFormFieldsVisibility>();
            database.CreateTable<User>();
            database.CreateTable<AutoPopulateArfValues>();
            database.CreateTable<UserDataSecuritySettingType>();
            database.CreateTable<ComponentPrivileges>();
            database.CreateTable<StringConstants>();
            database.CreateTable<ConfigurationData>();
            database.CreateTable<RouteRiskMaster>();
            database.CreateTable<RouteRiskFeatureViewType>();
            database.CreateTable<RouteRiskFeatureNameViewType>();
            database.CreateTable<RouteRiskFeatureCategoryViewType>();
            database.CreateTable<RouteRiskFeatureCategoryNameViewType>();
            database.CreateTable<RouteRiskFeatureRagViewType>();
            database.CreateTable<RouteRiskFeatureRagNameViewType>();
            database.CreateTable<RouteRiskDataRecord>();
            // Only stored here; the constructor makes no remote call.
            _remoteService = remoteService;
        }

        /// <summary>
        /// Closes the shared connection. The result is always true.
        /// </summary>
        public bool CloseConnection()
        {
            database.Close();
            return true;
        }
        /// <summary>
        /// Keeps a single UserLogin row. The first non-null response is inserted with Id 1. Each
        /// later call moves the current LoginResponse into LastLoginResponse and stores the new
        /// JSON, so the row always holds the current and the previous response. With an existing
        /// row, a null response is stored as the JSON text null and still shifts the old value into
        /// LastLoginResponse.
        /// </summary>
        public void SetAuthResponse(AuthorizeResponse response)
        {
            var js = JsonConvert.SerializeObject(response);
            var existingLogin = database.Table<UserLogin>().FirstOrDefault();
            if (existingLogin != null)
            {
                existingLogin.LastLoginResponse = existingLogin.LoginResponse;
                existingLogin.LoginResponse = js;
                database.Update(existingLogin);
            }
            else {
                // With no row yet, a null response writes nothing.
                if (response != null)
                {
                    database.Insert(new UserLogin()
                    {
                        Id = 1,
                        LoginResponse = js
                    });
                }
            }
        }

        /// <summary>
        /// Deserializes the current login JSON. When there is no row, Newtonsoft is handed a null
        /// string and throws; that case and any parse failure both end as a null result.
        /// </summary>
        public AuthorizeResponse GetAuthResponse()
        {
            try
            {
                var auth = database.Table<UserLogin>().FirstOrDefault();
                return JsonConvert.DeserializeObject<AuthorizeResponse>(auth?.LoginResponse);              
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the given crashes from the dashboard, crash and record tables. Existing
        /// CrashDeleteRequest rows for the same crash ids are deleted first. When offline, the
        /// incoming requests are then inserted in one transaction, so GetDeletedCrashRecords can
        /// return them later. Online, the queue entries for these ids are simply cleared.
        /// </summary>
        public void DeleteCrashRecords(List<CrashDeleteRequest> deletedCrashes, bool offline)
        {
            try
            {
                // These ids are matched against CrashViewType.Id and Crash.Id, but against
                // CrashRecord.CrashId, because a CrashRecord has its own local Id.
                var deletedRecordIds = deletedCrashes.Select(x => x.CrashId).ToList();
                // Despite its name, this call is synchronous and returns the whole queue table.
                var crashDeleteRequests = GetAllCrashDeleteRequestAsync();

                foreach (var crashDeleteRequest in crashDeleteRequests)
                {
                    if (deletedRecordIds.Contains(crashDeleteRequest.CrashId))
                    {
                        database.Delete(crashDeleteRequest);
                    }
                }

                if (offline)
                {
                    database.InsertAll(deletedCrashes, true);
                }

                database.Table<CrashViewType>().Delete(x => deletedRecordIds.Contains(x.Id));
                database.Table<Crash>().Delete(x => deletedRecordIds.Contains(x.Id));
                database.Table<CrashRecord>().Delete(x => deletedRecordIds.Contains(x.CrashId));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. Deletes that already ran are not undone,
                // because no transaction spans these steps.
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Here a request's CrashId is treated as a local record id: it is matched against
        /// Crash.CrashRecordId and CrashRecord.Id, unlike DeleteCrashRecords. A null list does
        /// nothing.
        /// </summary>
        public void DeleteOfflineCrashRecords(List<CrashDeleteRequest> deleteRequestParams)
        {
            try
            {
                var deletedRecordIds = deleteRequestParams?.Select(x => x.CrashId).ToList();
                if (deletedRecordIds != null)
                {
                    database.Table<Crash>().Delete(x => deletedRecordIds.Contains(x.CrashRecordId));
                    database.Table<CrashRecord>().Delete(x => deletedRecordIds.Contains(x.Id));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns only queued deletions that have no FailureReason. Entries whose failure has been
        /// recorded stay in the table but are no longer returned.
        /// </summary>
        public List<CrashDeleteRequest> GetDeletedCrashRecords()
        {
            return database.Table<CrashDeleteRequest>().Where(x => x.FailureReason == null).ToList();
        }

        /// <summary>
        /// Reads one cached setting and returns null when the key is absent. Unlike
        /// GetApplicationSettingByKey, it never falls back to the server.
        /// </summary>
        public string GetDefaultMapExtent()
        {
            return database.Table<ApplicationSetting>().FirstOrDefault(a => a.SettingsKey.Equals("MAP_DEFAULT_EXTENT"))?.Value;
        }

        /// <summary>
        /// Applies the server's answer to queued deletions. Entries without a FailureReason count
        /// as done and are removed by CrashId. Entries carrying a FailureReason are written back
        /// with UpdateAll, which stores the reason; from then on GetDeletedCrashRecords skips them.
        /// </summary>
        public void UpdateAndRemoveDeletedCrashes(List<CrashDeleteRequest> deletedCrashRecordsFromOfflineDB)
        {
            var deletedCrashes = deletedCrashRecordsFromOfflineDB?.Where(x => x.FailureReason == null).Select(x => x.CrashId).ToList();
            database.Table<CrashDeleteRequest>().Delete(x => deletedCrashes.Contains(x.CrashId));
            var failedtoDeleteCrashes = deletedCrashRecordsFromOfflineDB != null ? deletedCrashRecordsFromOfflineDB.Where(x => x.FailureReason != null).ToList() : null;
            database.UpdateAll(failedtoDeleteCrashes, true);
        }

        /// <summary>
        /// Returns queued delete requests whose CrashId is in crashIds, whether or not they carry a
        /// FailureReason.
        /// </summary>
        public List<CrashDeleteRequest> GetDeletedCrashes(List<long> crashIds)
        {
            return database.Table<CrashDeleteRequest>().Where(x => crashIds.Contains(x.CrashId)).ToList();
        }
        /// <summary>
        /// Returns the whole dashboard table with no ordering or filtering;
        /// GetAllCrashDashboardAsync returns the same rows.
        /// </summary>
        public List<CrashViewType> GetRecentCrashes()
        {
            return database.Table<CrashViewType>().ToList();
        }

        /// <summary>
        /// Replaces the dashboard cache. Every existing CrashViewType row is deleted one at a time
        /// by Id, then the new list is inserted in a single transaction. The method is synchronous
        /// despite its name, and errors are logged and swallowed.
        /// </summary>
        public void SaveCrashDashBoardAsync(List<CrashViewType> crashes)
        {
            try
            {
                foreach (var crash in GetAllCrashDashboardAsync())
                {
                    database.Table<CrashViewType>().Delete(x => x.Id == crash.Id);
                }
                database.InsertAll(crashes, true);
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the privileges row cached by GetMobilePrivileges, or null if that method has not
        /// stored one yet.
        /// </summary>
        public MobileMasterData GetUserPrivilege()
        {
            return database.Table<MobileMasterData>().FirstOrDefault();
        }
        public List<CrashViewType> GetAllCrashDashboardAsync()
        {
            return database.Table<CrashViewType>().ToList();
        }

        public List<CrashDeleteRequest> GetAllCrashDeleteRequestAsync()
        {
            return database.Table<CrashDeleteRequest>().ToList();
        }

        /// <summary>
        /// Merges a server list of crashes into the local Crash table. A crash whose CrashRecord is
        /// not Completed counts as unsynced local work: it is kept, and takes only ReferenceNumber
        /// (when its own is empty), severity and RowVersion from the matching server crash. The
        /// table is then truncated, the unsynced rows are reinserted, and server crashes whose ids
        /// are not among them are inserted. Example: unsynced local id 5, server ids 5, 6 and 7 →
        /// the local 5 (refreshed), plus server 6 and 7. A local crash 4 whose record is Completed
        /// and which the server no longer sends is dropped.
        /// </summary>
        public List<Crash> SaveAllCrashRecordsAsync(List<Crash> crashes)
        {
            lock (_thisLock)
            {
                try
                {
                    // Holds the Completed status; a record with any other status counts as not yet
                    // synced.
                    short noneStatus = (short)CrashRecordStatus.Completed;
                    // Retrieve unsynced crash records
                    var unsyncedCrashIds = database.Table<CrashRecord>().Where(c => c.Status != noneStatus).AsEnumerable().Select(c => c.Id).ToList();                
                    // Crashes are matched through Crash.CrashRecordId, so a crash that is not
                    // linked to a local record is never kept as unsynced.
                    var unsyncedRecords = database.Table<Crash>().Where(c => unsyncedCrashIds.Contains(c.CrashRecordId)).ToList();

                    if (crashes != null)
                    {
                        foreach (var unsyncedRecord in unsyncedRecords)
                        {
                            // Server and local crashes are paired by Crash.Id; an unsynced row
                            // with no server counterpart keeps its values unchanged.
                            var crash = crashes.FirstOrDefault(f => f.Id == unsyncedRecord.Id);
                            if (crash != null)
                            {
                                if (string.IsNullOrEmpty(unsyncedRecord.ReferenceNumber)) unsyncedRecord.ReferenceNumber = crash?.ReferenceNumber;
                                unsyncedRecord.CrashSeverityId = crash.CrashSeverityId;
                                // Fills CreatedBy only when it is empty; see SetCreatedBy.
                                unsyncedRecord.CreatedBy = SetCreatedBy(unsyncedRecord.CreatedBy);
                                unsyncedRecord.RowVersion = crash.RowVersion;
                            }
                        }
                    }
                    // Truncate table
                    database.DeleteAll<Crash>();

                    // Save remaining unsynced crash records
                    database.InsertAll(unsyncedRecords, true);

                    // Server crashes get CreatedBy filled the same way. They are then inserted
                    // unless their Id already belongs to a kept unsynced row, so the local copy
                    // wins over the server copy.
                    if (crashes != null)
                    {
                        crashes.ForEach(x => x.CreatedBy = SetCreatedBy(x.CreatedBy));
                        // Save latest crash records
                        database.InsertAll(crashes.Where(c => !unsyncedRecords.Select(cr => cr.Id).Contains(c.Id)).ToList(), true);
                    }

                    // Return all crash records
                    return database.Table<Crash>().ToList();
                }
                catch (Exception ex)
                {
                    // The error is logged, and the caller gets an empty list instead of an
                    // exception.
                    Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
                    // This result looks the same as an empty table. After a failure the table may
                    // hold any mix of the old and new rows.
                    return new List<Crash>();
                }
            }
        }

        /// <summary>
        /// Returns the first crash linked to the given local record id, or null.
        /// </summary>
        public Crash GetCrashByCrashRecordId(long crashRecordId)
        {
            return database.Table<Crash>().FirstOrDefault(c => c.CrashRecordId == crashRecordId);
        }

        /// <summary>
        /// Fills CreatedBy, then updates when PrimaryKeyId is positive and inserts otherwise. It
        /// returns sqlite-net's count of affected rows. Example: PrimaryKeyId 0 inserts a new row;
        /// 12 updates the row with key 12.
        /// </summary>
        public int SaveCrash(Crash crash)
        {
            lock (_thisLock)
            {
                crash.CreatedBy = SetCreatedBy(crash.CreatedBy);

                // Insert or update depending on primary key
                if (crash.PrimaryKeyId > 0)
                {
                    return database.Update(crash);
                }
                return database.Insert(crash);
            }
        }

        /// <summary>
        /// Keeps a non-empty userId. Otherwise it returns App.UserId when Store.MasterData marks
        /// the user as private, and an empty string when master data is missing or the user is not
        /// private. Example: null with IsPrivateUser true gives App.UserId; null with
        /// Store.MasterData null gives an empty string.
        /// </summary>
        private string SetCreatedBy(string userId)
        {
            var createdByAnonymousUser = string.Empty;
            if (!string.IsNullOrEmpty(userId)) 
            {
                createdByAnonymousUser = userId;
            }
            else if (Store.MasterData != null)
            {
                createdByAnonymousUser = Store.MasterData.IsPrivateUser ? App.UserId : createdByAnonymousUser;
            }
            return createdByAnonymousUser;
        }

        /// <summary>
        /// Returns the lookup detail with this Id, or null; no child values are loaded.
        /// </summary>
        public LookupDetail GetLookupDetailById(long id)
        {
            return database.Table<LookupDetail>().FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// clear all saved user records stored in offline DB
        /// </summary>
        public void ClearUserPrivileges()
        {
            // Empties the form field tables and the crash template. LoadPrivilegesAsync calls this
            // first, so it finds these tables empty and starts fresh loads for them.
            database.DeleteAll<FormField>();
            database.DeleteAll<FormFieldName>();
            database.DeleteAll<FormFieldDescription>();
            database.DeleteAll<CrashTemplate>();
        }
        /// <summary>
        /// clear all saved user records stored in offline DB
        /// </summary>
        public void ClearOfflineData()
        {
            // Clears settings, lookups, form fields, field types and forms. It leaves crashes,
            // records, attachments, login, user and route risk tables alone. The loaders that
            // check for an empty table then refetch the cleared data on their next call.
            database.DeleteAll<ApplicationSetting>();
            database.DeleteAll<LookupDetail>();
            database.DeleteAll<LookupDetailValue>();
            database.DeleteAll<LookupDescription>();
            database.DeleteAll<LookupMaster>();
            database.DeleteAll<LookupMasterName>();
            database.DeleteAll<FormField>();
            database.DeleteAll<FormFieldName>();
            database.DeleteAll<FormFieldDescription>();
            database.DeleteAll<FieldTypeDetail>();
            database.DeleteAll<FieldTypeName>();
            database.DeleteAll<Form>();
            database.DeleteAll<FormName>();
        }

        /// <summary>
        /// Deletes and reinserts every setting under the lock. InsertAll with true wraps the insert
        /// in a transaction. The method is synchronous despite its name.
        /// </summary>
        public void SaveApplicationSettingsAsync(List<ApplicationSetting> applicationSettings)
        {
            lock (_thisLock)
            {
                database.DeleteAll<ApplicationSetting>();
                database.InsertAll(applicationSettings, true);
            }
        }

        /// <summary>
        /// Fetches and caches every setting from the server when the table is empty, then looks up
        /// the key and returns null if it is absent. The network is used only when the table is
        /// empty, so a key added on the server appears here only after the table is cleared or
        /// refreshed (see UpdateMasterData).
        /// </summary>
        public async Task<string> GetApplicationSettingByKey(string key)
        {
            if (database.Table<ApplicationSetting>().Count() <= 0)
            {
                SaveApplicationSettingsAsync((await _remoteService.GetAllApplicationSettings()).Data);
            }
            return database.Table<ApplicationSetting>().FirstOrDefault(a => a.SettingsKey.Equals(key))?.Value;
        }

        /// <summary>
        /// Calls the server only when no User row is cached, then returns the first cached row.
        /// </summary>
        public async Task<User> GetAllUserInformation()
        {
            if (database.Table<User>().Count() <= 0)
            {
                var result = await this._remoteService.GetAllUserInformation();
                database.Insert(result.Data);
            }
            return database.Table<User>().FirstOrDefault();
        }

        /// <summary>
        /// Reads only the cached user; it never calls the server.
        /// </summary>
        public User GetAllUserDetails()
        {
            return database.Table<User>().FirstOrDefault();
        }
        /// <summary>
        /// Returns the row stored by GetUserDataSecuritySetting, or null.
        /// </summary>
        public UserDataSecuritySettingType GetAllUserSecurityDetails()
        {
            return database.Table<UserDataSecuritySettingType>().FirstOrDefault();
        }
        /// <summary>
        /// Always clears the cached security setting before calling the server. It then stores the
        /// new setting with PrivilegedValues flattened into the comma-joined PrivilegedValue
        /// column, so values x and y become "x,y". When the server returns no data or no values,
        /// the table stays empty.
        /// </summary>
        public async Task GetUserDataSecuritySetting()
        {
            database.DeleteAll<UserDataSecuritySettingType>();
            var result = await this._remoteService.GetUserDataSecuritySettingType();
            if (result.Data != null && result.Data.PrivilegedValues != null )
            {
                    result.Data.PrivilegedValue = string.Join(",", result.Data.PrivilegedValues);
                   database.Insert(result.Data);
             }
          }
        //Call to get All user Info
        public async Task GetUserInformation()
        {
            database.DeleteAll<User>();
            var result = await this._remoteService.GetAllUserInformation();
            database.Insert(result.Data);
        }


        /// <summary>
        /// Keeps at most one saved search. Both tables are cleared, and the parameter is inserted
        /// before its Id is copied into SeverityType.SearchCrashParameterId; the Id is read only
        /// after that insert. That foreign key is what GetSearchCrashParameterAsync uses to rebuild
        /// the pair.
        /// </summary>
        public void SaveSearchCrashParameterAsync(SearchCrashParameter searchCrashParameter)
        {
            database.DeleteAll<SearchCrashParameter>();
            database.DeleteAll<SeverityType>();
            database.Insert(searchCrashParameter);
            searchCrashParameter.SeverityType.SearchCrashParameterId = searchCrashParameter.Id; 
            database.Insert(searchCrashParameter.SeverityType);
        }

        /// <summary>
        /// Clears the saved search and its severity together, so no orphan child row is left.
        /// </summary>
        public void DeleteSearchCrashParameterAsync()
        {
            database.DeleteAll<SearchCrashParameter>();
            database.DeleteAll<SeverityType>();
        }

        /// <summary>
        /// Loads the saved search with its SeverityType child through a recursive
        /// GetAllWithChildren. When nothing is saved, it returns a blank parameter with Id 0 and
        /// empty strings. If isNullAllowed is true it returns null instead, so the caller can tell
        /// that no search was saved.
        /// </summary>
        public SearchCrashParameter GetSearchCrashParameterAsync(bool isNullAllowed = false)
        {
            var searchCrashParameter = database.GetAllWithChildren<SearchCrashParameter>(null, true)?.FirstOrDefault();
            if (searchCrashParameter == null && !isNullAllowed)
            {
                searchCrashParameter = new SearchCrashParameter
                {
                    Id = 0,
                    ReferenceNumber = string.Empty,
                    StartDate = string.Empty,
                    EndDate = string.Empty,
                    SeverityType = new SeverityType
                    {
                        Id = 0,
                        Severity = string.Empty
                    },
                };
            }
            return searchCrashParameter;
        }

        /// <summary>
        /// Loads every master with its children, then filters by exact, case-sensitive InternalName
        /// in memory; returns null when none matches.
        /// </summary>
        public LookupMaster GetLookupMasterByInternalName(string internalName)
        {
            return database.GetAllWithChildren<LookupMaster>(null).FirstOrDefault(x => x.InternalName == internalName);
        }

        /// <summary>
        /// Returns plain rows without child relations; GetLookupDetailValueByMasterId gives the
        /// same rows with children.
        /// </summary>
        public List<LookupDetail> GetLookupDetailByMasterId(long lookupMasterId)
        {
            return database.Table<LookupDetail>().Where(x => x.LookupMasterId == lookupMasterId).ToList();
        }

        /// <summary>
        /// Applies the same filter as GetLookupDetailByMasterId, but SQLiteNetExtensions also fills
        /// the child relations, such as LookupDetailValues.
        /// </summary>
        public List<LookupDetail> GetLookupDetailValueByMasterId(long lookupMasterId)
        {
            return database.GetAllWithChildren<LookupDetail>(x => x.LookupMasterId == lookupMasterId).ToList();
        }

        /// <summary>
        /// Starts background loads for lookup masters, field type details and forms when their
        /// tables are empty, and returns without waiting for them. Each loader checks again for an
        /// empty table before it inserts, and logs its own errors.
        /// </summary>
        public void LoadMasterDataAsync()
        {            
            try
            {
                if (database.Table<LookupMaster>().Count() <= 0)
                {
                    this.LookupMastersTask = new Task(async () =>  await this.GetAllLookupMasters());
                    this.LookupMastersTask.Start();
                }

                if (database.Table<FieldTypeDetail>().Count() <= 0)
                {
                    this.FieldTypeDetailTask = new Task(async () =>  await this.GetAllFieldTypeDetails());
                    this.FieldTypeDetailTask.Start();
                }

                if (database.Table<Form>().Count() <= 0)
                {
                    this.FormTask = new Task(async () => await this.GetAllForms());
                    this.FormTask.Start();
                }
            }
            catch (Exception ex) 
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears form fields and the crash template, then starts their reloads and returns both
        /// tasks for the caller to await. Because the clear runs first, both tables are normally
        /// empty and both tasks start. A task is null when its table still had rows, or when the
        /// clear threw and the exception was logged.
        /// </summary>
        public (Task, Task) LoadPrivilegesAsync()
        {
            Task formFieldTask = null;
            Task crashTask = null;
            try
            {
                this.ClearUserPrivileges();

                if (database.Table<FormField>().Count() <= 0)
                {
                    formFieldTask = this.GetAllFormFields();
                }              

                if (database.Table<CrashTemplate>().Count() <= 0)
                {
                    crashTask = this.LoadCrashTemplate();
                }
                
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
            return (formFieldTask, crashTask);
        }

        /// <summary>
        /// Saves the record locally on a thread-pool thread and builds a
        /// ResponseDto&lt;ArfSaveResultType&gt; from it. CrashDetails is echoed back, and CrashId
        /// comes from CrashDetails.Crash.Id, or is 0 when any link on that path is null.
        /// </summary>
        public async Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData)
        {
            return await Task.Run(() =>
            {                
                this.SaveCrashRecord(crashData);
                ResponseDto<ArfSaveResultType> responseDto = new ResponseDto<ArfSaveResultType>();

                responseDto.Data = new ArfSaveResultType();
                responseDto.Data.CrashDetails = crashData.CrashDetails;
                responseDto.Data.CrashId = crashData.CrashDetails?.Crash?.Id ?? 0;
                return responseDto;
            });            
        }
        /// <summary>
        /// Returns a response with exactly one result entry. A Removed record is deleted, which
        /// happens only if its stored row has IsRemoved set (see DeleteRouteRiskData), and the
        /// entry keeps its default values. Any other status is inserted or updated, and the entry
        /// echoes the record's Status and Id.
        /// </summary>
        public async Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData)
        {
            return await Task.Run(() =>
            {
                ResponseDto<List<RouteRiskSaveResultType>> responseDto = new ResponseDto<List<RouteRiskSaveResultType>>()
                {
                    Data = new List<RouteRiskSaveResultType>()
                    {
                        new RouteRiskSaveResultType()
                    }
                };
                if (routeRiskData.Status == RouteRiskDataSaveStatus.Removed)
                {
                    this.DeleteRouteRiskData(routeRiskData.PrimaryKeyId);
                }
                else
                {
                    this.SaveRouteRiskFeatureRecord(routeRiskData);

                    responseDto.Data[0].Status = routeRiskData.Status;
                    responseDto.Data[0].Id = routeRiskData.Id;
                }
                return responseDto;
            });
        }

        /// <summary>
        /// Returns only records in Pending or Incomplete state; records in other states, such as
        /// InProgress or Completed, are left out.
        /// </summary>
        public List<CrashRecord> GetPendingCrashRecords()
        {
            return database.Table<CrashRecord>().Where(c => c.Status == (short)CrashRecordStatus.Pending || c.Status == (short)CrashRecordStatus.Incomplete).ToList();
        }

        /// <summary>
        /// Loads every crash into memory and sorts by Status, then CrashDate, then CrashTime, all
        /// descending. It then applies the optional filters. FromDate and ToDate are Unix timestamp
        /// strings converted with UnixTimeStampToDateTime, and both bounds include their endpoint.
        /// The reference number matches as a case-sensitive substring, and CrashSeverity 0 means
        /// any severity. A null query returns the whole sorted table.
        /// </summary>
        public List<Crash> SearchForCrashes(SearchCrashRequestType query)
        {
            var crashes = database.Table<Crash>().ToList();
            crashes = crashes.OrderByDescending(c => c.Status).ThenByDescending(c => c.CrashDate).ThenByDescending(c => c.CrashTime).ToList();

            if (query != null)
            {
                DateTime? fromdate = null;
                DateTime? todate = null;
                if (!string.IsNullOrEmpty(query.FromDate))
                    fromdate = (Convert.ToInt64(query.FromDate)).UnixTimeStampToDateTime();

                if (!string.IsNullOrEmpty(query.ToDate))
                    todate = (Convert.ToInt64(query.ToDate)).UnixTimeStampToDateTime();

                // Each condition passes when its filter is unset, and CrashDate.Value is read only
                // when the matching bound is present. Filtering after the sort keeps the sort
                // order.
                crashes = crashes.Where(c => (fromdate == null || (c.CrashDate.Value >= fromdate)) &&
                                        (todate == null || (c.CrashDate.Value <= todate))
                                        && (string.IsNullOrEmpty(query.CrashReferenceNumber) || (c.ReferenceNumber != null && c.ReferenceNumber.Contains(query.CrashReferenceNumber)))
                                        && (query.CrashSeverity == 0 || c.CrashSeverityId == query.CrashSeverity)
                                 ).ToList();
            }

            return crashes;
        }

        /// <summary>
        /// Delete all CrashRecord marked as Synced.
        /// </summary>
        public void DeleteOldCrashRecords()
        {
            // Loads every record, then deletes the Completed ones by Id under the lock. Pending,
            // Incomplete and InProgress records are kept.
            lock (_thisLock)
            {
                foreach (var s in database.Table<CrashRecord>().ToList())
                {
                    if (s.Status == (short)CrashRecordStatus.Completed)
                        database.Delete<CrashRecord>(s.Id);
                }
            }
        }

        /// <summary>
        /// Retrieve all CrashRecord.
        /// </summary>
        public List<CrashRecord> GetCrashRecords()
        {
            // Reads under the same lock that record writers use, so it does not run during one of
            // their writes.
            lock (_thisLock)
            {
                return database.Table<CrashRecord>().ToList();
            }
        }

        /// <summary>
        /// Retrieve CrashRecord by id.
        /// </summary>
        public CrashRecord GetCrashRecordById(long id)
        {
            // A positive id loads the stored record, or null. Zero or a negative id returns a new,
            // unsaved InProgress record seeded with the crash template's JSON. LoadCrashTemplate
            // stores that template, so it has to have run first.
            if (id > 0)
            {
                return database.Table<CrashRecord>().FirstOrDefault(c => c.Id == id);
            }
            else
            {
                CrashRecord defaultTemplate = new CrashRecord();
                var template = database.Table<CrashTemplate>().FirstOrDefault();
                defaultTemplate.Status = (short)CrashRecordStatus.InProgress;
                defaultTemplate.CrashDetailsJsonString = template.CrashDetailsJsonString;
                return defaultTemplate;
            }
        }

        /// <summary>
        /// Maps PropertyName to FormField Id for the four primary fields. Each of these names must
        /// appear only once in the table, because ToDictionary rejects duplicate keys.
        /// </summary>
        public IDictionary<string, long> GetPrimaryFieldIds()
        {
            return database.Table<FormField>().Where(f => f.PropertyName.Equals("CrashDate") || f.PropertyName.Equals("CrashTime") ||
                    f.PropertyName.Equals("LocationEasting") || f.PropertyName.Equals("LocationNorthing")).ToDictionary(f => f.PropertyName, f => f.Id);
        }

        /// <summary>
        /// Same mapping as GetPrimaryFieldIds, for the vehicle and casualty count fields.
        /// </summary>
        public IDictionary<string, long> GetNumberOfVehiclesCasualtiesFieldIds()
        {
            return database.Table<FormField>().Where(f => f.PropertyName.Equals("NumberOfVehicles") || f.PropertyName.Equals("NumberOfCasualties")).ToDictionary(f => f.PropertyName, f => f.Id);
        }

        /// <summary>
        /// For FormIds.All, the first field found with a name is keyed by its PropertyName, and a
        /// later field with the same name is keyed by its FormId followed by the name. Example:
        /// CrashDate on forms 1 and 3, in that order, gives the keys "CrashDate" and "3CrashDate".
        /// For one specific form, only that form's fields are used, keyed by name alone.
        /// </summary>
        public IDictionary<string, long> GetFieldIds(List<string> formFieldNames, FormIds formId = FormIds.All)
        {
            var query = database.Table<FormField>().Where(f => formFieldNames.Contains(f.PropertyName));
            if (formId == FormIds.All)
            {
                IDictionary<string, long> pairs = new Dictionary<string, long>();
                    query.ToList().ForEach(x => 
                    {
                        if (pairs.ContainsKey(x.PropertyName))
                        {
                            pairs.Add(x.FormId + x.PropertyName, x.Id);
                        }
                        else
                        {
                            pairs.Add(x.PropertyName, x.Id);
                        }                        
                    });                
                return pairs;
            }
            return query.Where(x => x.FormId == (long)formId).ToDictionary(f => f.PropertyName, f => f.Id);
        }

        /// <summary>
        /// Returns the full FormField rows for the two reference number fields, not just their ids.
        /// </summary>
        public List<FormField> GetVehicleCasualtyReferenceNumberFieldIds()
        {
            return database.Table<FormField>().Where(f => f.PropertyName.Equals("VehicleReferenceNumber") || f.PropertyName.Equals("CasualtyReferenceNumber")).ToList();
        }

        /// <summary>
        /// AsEnumerable moves the ApiRoute test into memory, so string.IsNullOrEmpty is not
        /// translated to SQL.
        /// </summary>
        public List<FormField> GetAutoPopulateFormFieldDetails()
        {
            return database.Table<FormField>().AsEnumerable().Where(f => !string.IsNullOrEmpty(f.ApiRoute)).ToList();
        }

        /// <summary>
        /// Keeps only fields that set both a child form field and that child's lookup master; the
        /// filter runs in memory.
        /// </summary>
        public List<FormField> GetChildFormFieldAndLookupMasterDetails()
        {
            return database.Table<FormField>().AsEnumerable().Where(f => f.ChildFormFieldId > 0 && f.ChildLookupMasterId > 0).ToList();
        }

        /// <summary>
        /// FetchCrashRecordById uses this map to find the NumberOfCasualties field. Names must be
        /// unique here as well.
        /// </summary>
        public IDictionary<string, long> GetSearchResultFieldIds()
        {
            return database.Table<FormField>().Where(f => f.PropertyName.Equals("CrashDate") || f.PropertyName.Equals("CrashTime") ||
                    f.PropertyName.Equals("NumberOfCasualties") || f.PropertyName.Equals("NumberOfVehicles") || f.PropertyName.Equals("CrashSeverityId")).ToDictionary(f => f.PropertyName, f => f.Id);
        }

        /// <summary>
        /// Maps the nine fields shown in crash details. As with the other maps, a duplicate
        /// PropertyName makes ToDictionary throw.
        /// </summary>
        public IDictionary<string, long> GetCrashDetailsFieldIds()
        {
            return database.Table<FormField>().Where(f => f.PropertyName.Equals("CrashDate") || f.PropertyName.Equals("CrashTime") ||
                    f.PropertyName.Equals("LocationEasting") || f.PropertyName.Equals("LocationNorthing") ||
                    f.PropertyName.Equals("NumberOfCasualties") || f.PropertyName.Equals("NumberOfVehicles") ||
                    f.PropertyName.Equals("CrashDescription") || f.PropertyName.Equals("CrashSeverityId") ||
                    f.PropertyName.Equals("ReferenceNumber")).ToDictionary(f => f.PropertyName, f => f.Id);
        }

        /// <summary>
        /// The caller chooses between insert and update: any non-null existingCrashRecord means
        /// crashRecord itself is updated. existingCrashRecord is only tested and never written.
        /// </summary>
        public void SaveCrashRecord(CrashRecord existingCrashRecord, CrashRecord crashRecord)
        {
            lock (_thisLock)
            {              
                crashRecord.CreatedBy = SetCreatedBy(crashRecord.CreatedBy);
                if (existingCrashRecord != null)
                {
                    database.Update(crashRecord);
                }
                else
                {                    
                    database.Insert(crashRecord);
                }
            }
        }

        /// <summary>
        /// Save a new/edited/deleted CrashRecord in local DB.
        /// </summary>
        public void SaveCrashRecord(CrashRecord crashRecord)
        {
            // An Id above zero updates the record and also copies its Status and CreatedBy onto
            // the linked Crash row, so crash lists show the same state. Any other Id inserts a new
            // record.
            lock (_thisLock)
            {
                crashRecord.CreatedBy = SetCreatedBy(crashRecord.CreatedBy);

                if (crashRecord.Id > 0)
                {
                    var existingCrashRecord = database.Table<Crash>().FirstOrDefault(c => c.CrashRecordId == crashRecord.Id);
                    if (existingCrashRecord != null)
                    {
                        existingCrashRecord.CreatedBy = SetCreatedBy(existingCrashRecord.CreatedBy);
                        existingCrashRecord.Status = crashRecord.Status;
                        database.Update(existingCrashRecord);
                    }
                    database.Update(crashRecord);
                }
                else
                {
                    database.Insert(crashRecord);
                }
            }
        }

        /// <summary>
        /// Refreshes privileges from the server. The cached row is deleted, and the component keys
        /// replace both Store.Components and the ComponentPrivileges table. Dependent-field
        /// visibility is stored if that table is empty, and the new privileges row is inserted.
        /// When the user holds the AddRouteRiskData component, route risk metadata is rebuilt as
        /// well. Any failure is logged and returns null; by that point the cached row has already
        /// been deleted.
        /// </summary>
        public async Task<MobileMasterData> GetMobilePrivileges()
        {
            MobileMasterData privilege;
            try
            {
                database.DeleteAll<MobileMasterData>();
                var result = await this._remoteService.GetUserPrivilege();
                privilege = result.Data;
                AddComponentPrivileges(result.Data.MobileComponents);
                SetDependentFormFieldVisibiltyDetails(result.Data.DependentFormFieldDetails);

                // The table was emptied above, so this check fails only when another call inserted
                // a row during the awaits.
                if (database.Table<MobileMasterData>().Count() <= 0 && privilege != null)
                    lock (_thisLock)
                    {
                        database.Insert(privilege);
                    }

                // Store.Components was just refilled by AddComponentPrivileges, so this test uses
                // the fresh server privileges.
                if (Store.Components.Contains(ComponentPrivilege.AddRouteRiskData.ToString()))
                {
                    await CheckAndLoadRouteRiskMetas();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
                return null;

            }
            return privilege;
        }

        /// <summary>
        /// Replaces the in-memory component list and its stored copy together, so
        /// GetComponentPrivileges returns the same keys after a restart.
        /// </summary>
        private void AddComponentPrivileges(List<MobileComponentViewType> mobileComponents)
        {
            Store.Components.Clear();
            Store.Components.AddRange(mobileComponents.Select(x => x.MobileComponentKey));
            database.DeleteAll<ComponentPrivileges>();
            database.InsertAll(Store.Components.Select(x => new ComponentPrivileges(x)), true);
        }

        /// <summary>
        /// Copies only the parent field, child field, lookup detail and visibility flag into new
        /// objects before inserting them. Nothing is written if the table already has rows, so
        /// existing rules are never refreshed here.
        /// </summary>
        private void SetDependentFormFieldVisibiltyDetails(List<DependentFormFieldsVisibility> dependentFieldDetails)
        {
            var dependentFieldDetailsList = new List<DependentFormFieldsVisibility>();
            foreach (var dependentField in dependentFieldDetails)
            {
                dependentFieldDetailsList.Add(new DependentFormFieldsVisibility()
                {
                    ParentFormFieldId = dependentField.ParentFormFieldId,
                    ChildFormFieldId = dependentField.ChildFormFieldId,
                    LookupDetailId = dependentField.LookupDetailId,
                    IsVisible = dependentField.IsVisible
                });
            }

            if (database.Table<DependentFormFieldsVisibility>().Count() <= 0)
                database.InsertAll(dependentFieldDetailsList, true);
        }

        /// <summary>
        /// Fetches lookup details and their values only when the table is empty; the loader catches
        /// and logs its own errors.
        /// </summary>
        public async Task CheckAndLoadLookupDetails()
        {
            if (database.Table<LookupDetail>().Count() <= 0)
            {
                await this.GetAllLookupDetails();
            }
        }

        /// <summary>
        /// Fetches lookup masters and their names only when the table is empty.
        /// </summary>
        public async Task CheckAndLoadLookupMasters()
        {
            if (database.Table<LookupMaster>().Count() <= 0)
            {
                await this.GetAllLookupMasters();
            }
        }

        /// <summary>
        /// Retrieve all Arf Master Data.
        /// - lookup masters
        /// - lookup details
        /// - form fields
        /// - field type detail
        /// - forms
        /// - crash template
        /// </summary>
        public async Task CheckAndLoadArfMasterData()
        {
            // load all lookup masters
            if (database.Table<LookupMaster>().Count() <= 0)
            {
                // The steps run one after another in this order, each only for an empty table.
                // Each loader catches and logs its own errors, so a failed step does not stop the
                // later ones.
                await this.GetAllLookupMasters();
            }

            // load all lookup details
            if (database.Table<LookupDetail>().Count() <= 0)
            {
                await this.GetAllLookupDetails();
            }

            // load all form fields
            if (database.Table<FormField>().Count() <= 0)
            {
                await this.GetAllFormFields();
            }

            // load all field type details
            if (database.Table<FieldTypeDetail>().Count() <= 0)
            {
                await this.GetAllFieldTypeDetails();
            }

            // load all forms
            if (database.Table<Form>().Count() <= 0)
            {
                await this.GetAllForms();
            }

            // load crash template data for new ARF form
            if (database.Table<CrashTemplate>().Count() <= 0)
            {
                await this.LoadCrashTemplate();
            }
        }

        /// <summary>
        /// Retrieve all LookupDetails with its LookupDetailValues whose Language is English.
        /// </summary>
        public List<LookupDetail> GetAllLookupDetailsWithChildren()
        {
            // Loads every detail with its children, then removes in memory the values whose
            // LanguageId is not 1. A null LanguageId makes CompareTo yield null, so those values
            // are removed too. Example: values with LanguageId 1, 2 and null leave only the one
            // with 1.
            var lookupDetails = database.GetAllWithChildren<LookupDetail>().ToList();
            lookupDetails.ForEach(x =>
            {
                x.LookupDetailValues.RemoveAll(y => y.LanguageId?.CompareTo(1) != 0);
            });
            return lookupDetails;
        }

        /// <summary>
        /// Returns the local CrashRecord id for a server crash id and creates the record when
        /// needed. With no local record and a connection, the crash is fetched and stored as JSON;
        /// offline, 0 is returned. With an existing record, isRowVersionChanged refetches the crash
        /// and rewrites its JSON. In every case that finds an existing record, the Crash row with
        /// that id is linked to the record.
        /// </summary>
        public async Task<long> SetCrashRecordId(long id, bool isRowVersionChanged = false)
        {
            var crashRecord = database.Table<CrashRecord>().FirstOrDefault(c => c.CrashId == id);
            if (crashRecord == null)
            {
                if (App.GetConnectivity.IsConnected)
                {
                    var crash = await FetchCrashRecordById(id);
                    crashRecord = new CrashRecord()
                    {
                        CrashId = crash?.Crash?.Id ?? 0,
                        CrashDetailsJsonString = JsonConvert.SerializeObject(crash)
                    };

                    // Checked again after the remote fetch; the new record is saved only if none
                    // with this CrashId appeared in the meantime.
                    var crashRecordInDB = database.Table<CrashRecord>().Any(c => c.CrashId == id);
                    if (!crashRecordInDB)
                    {
                        this.SaveCrashRecord(crashRecord);
                    }
                }
            }
            else
            {
                if (isRowVersionChanged)
                {
                    var crash = await FetchCrashRecordById(id);
                    crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(crash);
                    this.SaveCrashRecord(crashRecord);
                }
                var crashInDB = database.Table<Crash>().FirstOrDefault(c => c.Id == id);
                if (crashInDB != null)
                {
                    // Links the dashboard crash to its local record, which GetCrashByCrashRecordId
                    // and SetCrashRecordStatus rely on.
                    crashInDB.CrashRecordId = crashRecord.Id;
                    database.Update(crashInDB);
                }
            }
            return crashRecord?.Id ?? 0;
        }

        /// <summary>
        /// Fetches one crash through App.RemoteService and reads its NumberOfCasualties field
        /// value. When that value does not parse as a positive integer, Casualties is cleared; a
        /// failed parse gives 0, so "0" and "abc" both clear the list.
        /// </summary>
        private async Task<ArfType> FetchCrashRecordById(long id)
        {
            var crash = (await App.RemoteService.GetCrashDetails(new List<long>() { id })).Data.FirstOrDefault();
            if (crash?.Crash != null)
            {
                var dictSearchResultFieldIds = this.GetSearchResultFieldIds();
                int.TryParse(crash.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == dictSearchResultFieldIds["NumberOfCasualties"]).Value, out int numberOfCasualties);
                if (numberOfCasualties <= 0)
                {
                    crash.Casualties = null;
                }
            }
            return crash;
        }

        /// <summary>
        /// Stores the profile name in AccountInformation on first use and returns the cached
        /// FullName afterwards. The remote call's result is used directly, without await.
        /// </summary>
        public string GetUserProfileName()
        {
            if (database.Table<AccountInformation>().Count() <= 0)
            {
                var info = _remoteService.GetUserProfileName();
                database.DeleteAll<AccountInformation>();
                database.Insert(new AccountInformation()
                {
                    FullName = info
                });
            }
            return database.Table<AccountInformation>().FirstOrDefault().FullName;
        }

        /// <summary>
        /// Load crash template data for new ARF.
        /// </summary>
        private async Task LoadCrashTemplate()
        {
            // Requests crash id 0 from the server and saves the first item of the reply as the
            // template JSON that GetCrashRecordById copies into new records. It is stored only if
            // the template table is still empty after the await.
            try
            {
                var crash = await _remoteService.GetCrashDetails(new List<long>() { 0 });
                if (database.Table<CrashTemplate>().Count() <= 0 && crash.Data != null && crash.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        CrashTemplate template = new CrashTemplate()
                        {
                            CrashDetailsJsonString = JsonConvert.SerializeObject(crash.Data[0])
                        };
                        database.Insert(template);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Load form fields.
        /// </summary>
        private async Task GetAllFormFields()
        {
            // Fetches every form field (argument 0) and, if the table is still empty, inserts them
            // with their name and description rows under one lock. Child rows with a zero Id or
            // FormFieldId are filtered out first.
            try
            {
                var formFields = await _remoteService.GetAllFormFields(0);
                if (database.Table<FormField>().Count() <= 0 && formFields.Data != null && formFields.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        database.InsertAll(formFields.Data, true);
                        var formFieldNames = formFields.Data.SelectMany(f => f.FormFieldName).Where(f => f.Id > 0 && f.FormFieldId > 0).ToList();
                        var formFieldDescriptions = formFields.Data.SelectMany(f => f.FormFieldDescription).Where(f => f.Id > 0 && f.FormFieldId > 0).ToList();

                        if (formFieldNames != null && formFieldNames.Count > 0)
                            database.InsertAll(formFieldNames, true);

                        if (formFieldDescriptions != null && formFieldDescriptions.Count > 0)
                            database.InsertAll(formFieldDescriptions, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Load lookup details.
        /// </summary>
        private async Task GetAllLookupDetails()
        {
            // Fetches every lookup detail and, if the table is still empty after the await,
            // inserts them followed by all their value rows, flattened with SelectMany.
            try
            {
                var lookups = await _remoteService.GetAllLookupDetails(0);
                if (database.Table<LookupDetail>().Count() <= 0 && lookups.Data != null && lookups.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        database.InsertAll(lookups.Data, true);
                        var lookupDetailValues = lookups.Data.SelectMany(f => f.LookupDetailValues).ToList();

                        if (lookupDetailValues != null && lookupDetailValues.Count > 0)
                            database.InsertAll(lookupDetailValues, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Load lookup masters.
        /// </summary>
        private async Task GetAllLookupMasters()
        {
            // Same pattern for lookup masters: the masters are inserted first, then their name
            // rows, both inside one lock.
            try
            {
                var lookupMasters = await _remoteService.GetAllLookupMasters(0);
                if (database.Table<LookupMaster>().Count() <= 0 && lookupMasters.Data != null && lookupMasters.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        database.InsertAll(lookupMasters.Data, true);
                        var lookupMasterNames = lookupMasters.Data.SelectMany(f => f.LookupMasterNameModel).ToList();

                        if (lookupMasterNames != null && lookupMasterNames.Count > 0)
                            database.InsertAll(lookupMasterNames, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Load field type details.
        /// </summary>
        private async Task GetAllFieldTypeDetails()
        {
            // Same pattern for field type details and their name rows; an empty or null reply
            // writes nothing.
            try
            {
                var fieldTypeDetails = await _remoteService.GetAllFieldTypeDetails();
                if (database.Table<FieldTypeDetail>().Count() <= 0 && fieldTypeDetails.Data != null && fieldTypeDetails.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        database.InsertAll(fieldTypeDetails.Data, true);
                        var fieldTypeNames = fieldTypeDetails.Data.SelectMany(f => f.FieldTypeName).ToList();

                        if (fieldTypeNames != null && fieldTypeNames.Count > 0)
                            database.InsertAll(fieldTypeNames, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Load forms.
        /// </summary>
        private async Task GetAllForms()
        {
            // Same pattern for forms and their name rows; a table that already has rows is left as
            // it is.
            try
            {
                var forms = await _remoteService.GetAllForms();
                if (database.Table<Form>().Count() <= 0 && forms.Data != null && forms.Data.Count > 0)
                {
                    lock (_thisLock)
                    {
                        database.InsertAll(forms.Data, true);
                        var formNames = forms.Data.SelectMany(f => f.FormNameModel).ToList();

                        if (formNames != null && formNames.Count > 0)
                            database.InsertAll(formNames, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Replaces the auto-populate values on every call, with no emptiness check. The delete and
        /// the insert run together under the lock.
        /// </summary>
        public async Task GetArfAutoPopulateFormFieldDetails()
        {
            try
            {
                var formFields = await _remoteService.GetAllAutoPopulateFormFieldDetails();
                lock (_thisLock)
                {
                    database.DeleteAll<AutoPopulateArfValues>();
                    database.InsertAll(formFields.Data, true);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the first value row for the detail in any language, or null.
        /// </summary>
        public LookupDetailValue GetLookupDetailValuesByLookupId(long lookupdetailId)
        {
            return database.Table<LookupDetailValue>().FirstOrDefault(c => c.LookupDetailId == lookupdetailId);
        }

        /// <summary>
        /// Counts every record that is not Completed, including InProgress ones.
        /// GetPendingCrashRecords, by contrast, returns only Pending and Incomplete records.
        /// </summary>
        public int GetPendingCrashRecordCount()
        {
            return database.Table<CrashRecord>().Count(c => c.Status != (short)CrashRecordStatus.Completed);
        }

        #region Attachments 

        /// <summary>
        /// save the attachment details
        /// </summary>
        public void SaveAttachment(Attachment attachments)
        {
            // Always inserts; changes to an existing attachment go through
            // UpdateAttachmentsOfCrash.
            database.Insert(attachments);
        }

        /// <summary>
        /// Delete an attachment records from the database.
        /// </summary>
        public void DeleteAttachment(long attachmentId)
        {
            // Deletes by attachment Id, whatever the attachment's sync or save state.
            this.database.Table<Attachment>().Delete(x => x.Id.Equals(attachmentId));
        }

        /// <summary>
        /// Retrieve all attachments of crashes.
        /// </summary>
        public List<Attachment> GetAttachmentsOfCrash(long crashId)
        {
            // Filters on CrashRecordId, while GetAttachmentsOfCrashById filters on CrashId.
            return database.Table<Attachment>().Where(x => x.CrashRecordId == crashId).ToList();
        }

        /// <summary>
        /// Retrieve attachments of a crash using crashId
        /// </summary>
        public List<Attachment> GetAttachmentsOfCrashById(long crashId)
        {
            // Filters on the attachment's CrashId column.
            return database.Table<Attachment>().Where(x => x.CrashId == crashId).ToList();
        }

        public IDictionary<long, string> GetAllFormFieldDescription()
        {
            // Maps FormFieldId to its LanguageId 1 description. Two such descriptions for one
            // field would make ToDictionary throw.
            return database.Table<FormFieldDescription>().Where(x=>x.LanguageId==1).ToDictionary(f => f.FormFieldId, f => f.Description);
        }

        /// <summary>
        /// Update status of crash and crash record in the database.
        /// </summary>
        public void SetCrashRecordStatus(long crashRecordId, short status)
        {
            // Applies the new status to both the Crash and its CrashRecord, unless both rows
            // already hold 3 or both hold 2 (the values named submitting and submitted here).
            // Example: crash 3 with record 3 blocks the change; crash 3 with record 1 allows it.
            // Nothing happens when no Crash is linked to the record.
            var crash = database.Table<Crash>().FirstOrDefault(c => c.CrashRecordId == crashRecordId);
            var crashRecord = database.Table<CrashRecord>().FirstOrDefault(c => c.Id == crashRecordId);
            short submittingStatus = 3;
            short submittedStatus = 2;
            if (crash != null && (crash.Status != submittingStatus || crashRecord.Status != submittingStatus) &&
                (crash.Status != submittedStatus || crashRecord.Status != submittedStatus))
            {
                crash.Status = status;
                crashRecord.Status = status;
                // SaveCrashRecord also copies the status onto the linked Crash row, so the crash
                // gets the same value written a second time.
                this.SaveCrash(crash);
                this.SaveCrashRecord(crashRecord);
            }
        }

        #endregion 
        
      
        /// <summary>
        /// Save updated attachments in the database.
        /// </summary>
        public void UpdateAttachmentsOfCrash(Attachment updatedAttachment)
        {
            // Updates the row with the same primary key; returns nothing, so a missing row goes
            // unreported.
            database.Update(updatedAttachment);
        }

        /// <summary>
        /// Retrieve all attachments of a specific attachment type.
        /// </summary>
        public List<Attachment> GetAllAttachmentsType(long crashId, int attachmentType)
        {
            // Matches both CrashId and the numeric attachment type.
            return database.Table<Attachment>().Where(x => x.CrashId == crashId && x.AttachmentType == attachmentType).ToList();
        }

        /// <summary>
        /// Retrieve dependent form field visibility details.
        /// </summary>   
        public List<DependentFormFieldsVisibility> GetDependentFormFieldVisibilty()
        {
            // Returns all visibility rules stored by SetDependentFormFieldVisibiltyDetails.
            return database.Table<DependentFormFieldsVisibility>().ToList();
        }
       
        /// <summary>
        /// Does at most one kind of refresh per call. If settings are missing, they are fetched and
        /// the method returns. Otherwise, if lookup details are missing, they are fetched with
        /// their values and it returns. Only when both are present does it ask the server for
        /// changes since App.LastSyncedTime and apply them. Every error is silently ignored.
        /// </summary>
        public async Task UpdateMasterData()
        {
            try
            {
                if (database.Table<ApplicationSetting>().Count() <= 0)
                {
                    this.SaveApplicationSettingsAsync((await _remoteService.GetAllApplicationSettings()).Data);
                    return;
                }

                if (database.Table<LookupDetail>().Count() <= 0)
                {
                    var lookups = await _remoteService.GetAllLookupDetails(0);
                    if (lookups.Data != null && lookups.Data.Count > 0)
                    {
                        lock (_thisLock)
                        {
                            database.InsertAll(lookups.Data, true);
                            var lookupDetailValues = lookups.Data.SelectMany(f => f.LookupDetailValues).ToList();

                            if (lookupDetailValues != null && lookupDetailValues.Count > 0)
                                database.InsertAll(lookupDetailValues, true);
                        }
                    }
                    return;
                }

                // App.LastSyncedTime is sent as whole seconds since the Unix epoch.
                var unixTimeStamp = ToUnixTimeStamp(App.LastSyncedTime);
                var refreshResponse = await _remoteService.UpdateMasterSettings(unixTimeStamp);
                
                if (refreshResponse.Data != null)
                {
                    var applicationSettings = refreshResponse.Data.ApplicationSettings;
                    var lookupDetails = refreshResponse.Data.LookupDetails;

                    // UpdateAll changes only existing rows by primary key, so a setting that is
                    // new on the server is not inserted here.
                    if (applicationSettings.Count > 0)
                    {
                        lock (_thisLock)
                            database.UpdateAll(applicationSettings, true);
                    }

                    // The same applies to lookup details: only rows already stored are updated.
                    if (lookupDetails.Count > 0)
                    {
                        lock (_thisLock)
                            database.UpdateAll(lookupDetails, true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Subtracts the Unix epoch and converts the seconds with Convert.ToInt64, which rounds to
        /// the nearest whole number. Example: 90.6 seconds after the epoch gives 91.
        /// </summary>
        private long ToUnixTimeStamp(DateTime dateTimeUtc)
        {
            DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0);
            return Convert.ToInt64((dateTimeUtc - epochStart).TotalSeconds);
        }

        public List<Attachment> GetAttachments()
        {
            // Returns every attachment of every crash.
            return this.database.Table<Attachment>().ToList();
        }
        public List<Attachment> GetPendingCrashAttachmentRecords(long crashId)
        {
            // Returns the crash's attachments whose IsSynced is 1.
            return database.Table<Attachment>().Where(c => c.IsSynced == 1 && c.CrashId == crashId).ToList();
        }
        public void DeleteAttachments(long crashId)
        {
            // Deletes the crash's attachments whose IsSynced is not 1, the complement of what
            // GetPendingCrashAttachmentRecords returns.
            this.database.Table<Attachment>().Delete(x => x.CrashId.Equals(crashId) && x.IsSynced != 1);
        }

        public void DeleteNotSavedAttachments(long crashId)
        {
            // Deletes the crash's attachments whose IsSaved flag is false, whatever their IsSynced
            // value.
            this.database.Table<Attachment>().Delete(x => x.CrashId.Equals(crashId) && !x.IsSaved);
        }

        public List<AutoPopulateArfValues> GetAllAutoPopulateFormFieldDetails()
        {
            // Returns the rows stored by GetArfAutoPopulateFormFieldDetails.
            return database.Table<AutoPopulateArfValues>().ToList();
        }

        /// <summary>
        /// Returns the previous login JSON kept by SetAuthResponse. It is null when there is no
        /// row, or when only one login has been stored.
        /// </summary>
        public string GetLastAuthResponse()
        {
            var auth = database.Table<UserLogin>().FirstOrDefault();
            return auth?.LastLoginResponse;
        }
        public List<string> GetComponentPrivileges()
        {
            // ToList runs first, so the projection to ComponentKey happens in memory.
            return database.Table<ComponentPrivileges>().ToList().Select(x => x.ComponentKey).ToList();
        }

        /// <summary>
        /// Keeps at most one ConfigurationData row: existing rows are deleted and the new one
        /// inserted, under the lock.
        /// </summary>
        public void SaveTenantData(ConfigurationData configurationData)
        {
            lock (_thisLock)
            {
                var existingTenantRegistrations = database.Table<ConfigurationData>().ToList();
                if (existingTenantRegistrations != null)
                {
                    database.DeleteAll(existingTenantRegistrations);
                }
                database.Insert(configurationData);
            }
        }

        public ConfigurationData GetTenantRegistrationData()
        {
           // Returns the single stored configuration row, or null before SaveTenantData has run.
           return database.Table<ConfigurationData>()?.FirstOrDefault();
        }

        public List<RouteRiskMaster> GetRouteRiskMasters()
        {
            // Loads every master with its children recursively, including the view types stored by
            // CheckAndLoadRouteRiskMetas.
            return database.GetAllWithChildren<RouteRiskMaster>(null, true).ToList();
        }

        /// <summary>
        /// Always rebuilds the route risk metadata. All seven tables are cleared first, so the
        /// emptiness check that follows passes unless another writer inserts in between. Each
        /// master's Icon bytes are saved as &lt;Id&gt;.png under RouteIcons through the platform
        /// IFileService, and the returned value is stored in IconFileName before the masters are
        /// inserted. The feature, category and rag view types and their name rows are inserted
        /// after that.
        /// </summary>
        public async Task CheckAndLoadRouteRiskMetas()
        {
            try
            {
                database.DeleteAll<RouteRiskMaster>();
                database.DeleteAll<RouteRiskFeatureViewType>();
                database.DeleteAll<RouteRiskFeatureCategoryViewType>();
                database.DeleteAll<RouteRiskFeatureRagViewType>();
                database.DeleteAll<RouteRiskFeatureNameViewType>();
                database.DeleteAll<RouteRiskFeatureCategoryNameViewType>();
                database.DeleteAll<RouteRiskFeatureRagNameViewType>();

                if (database.Table<RouteRiskMaster>().Count() <= 0)
                {
                    var result = await this._remoteService.GetRouteRiskMasters();

                    // An empty reply returns early and leaves every route risk table empty.
                    if (result.Data?.Count <= 0)
                    {
                        return;
                    }
                    lock (_thisLock)
                    {
                        result.Data.ForEach(x =>
                        {
                            // Example: master 7 gets the file name 7.png.
                            var iconStream = new MemoryStream(x.Icon);
                            var iconName = x.Id.ToString() + ".png";
                            // Save the Route Risk Meta Icon
                            x.IconFileName = Xamarin.Forms.DependencyService.Get<IFileService>().SavePicture(iconName, iconStream, "RouteIcons", remove: true);
                        });
                        database.InsertAll(result.Data, true);
                        // Select takes one view type of each kind per master; their name rows are
                        // then flattened with SelectMany and inserted after their parents.
                        var routeRiskFeatureViewType = result.Data.Select(f => f.RouteRiskFeatureViewType).ToList();
                        var routeRiskFeatureCategoryViewType = result.Data.Select(f => f.RouteRiskFeatureCategoryViewType).ToList();
                        var routeRiskFeatureRagViewType = result.Data.Select(f => f.RouteRiskFeatureRagViewType).ToList();

                        if (routeRiskFeatureViewType != null && routeRiskFeatureViewType.Count > 0)
                        { 
                        database.InsertAll(routeRiskFeatureViewType, true);
                            List<RouteRiskFeatureNameViewType> routeRiskFeatureNameViewType = routeRiskFeatureViewType.SelectMany(f => f.RouteRiskFeatureNames).ToList();
                            database.InsertAll(routeRiskFeatureNameViewType, true);
                        }

                        if (routeRiskFeatureCategoryViewType != null && routeRiskFeatureCategoryViewType.Count > 0)
                        {
                            database.InsertAll(routeRiskFeatureCategoryViewType, true);
                            List<RouteRiskFeatureCategoryNameViewType> routeRiskFeatureCategoryNameViewType = routeRiskFeatureCategoryViewType.SelectMany(f => f.RouteRiskFeatureCategoryNames).ToList();
                            database.InsertAll(routeRiskFeatureCategoryNameViewType, true);
                        }

                        if (routeRiskFeatureRagViewType != null && routeRiskFeatureRagViewType.Count > 0)
                        {
                            database.InsertAll(routeRiskFeatureRagViewType, true);
                            List<RouteRiskFeatureRagNameViewType> routeRiskFeatureRagNameViewType = routeRiskFeatureRagViewType.SelectMany(f => f.RouteRiskFeatureRagNames).ToList();
                            database.InsertAll(routeRiskFeatureRagNameViewType, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Add or replace a RouteRiskMaster.
        /// </summary>
        public void AddRouteRisk(RouteRiskMaster routeRisk)
        {
            // InsertOrReplace matches on primary key, so a master with an existing key is
            // overwritten in full.
            this.database.InsertOrReplace(routeRisk);
        }

        /// <summary>
        /// Save RouteRiskDataRecord in local DB.
        /// </summary>
        public int SaveRouteRiskFeatureRecord(RouteRiskDataRecord routeRiskDataRecord)
        {
            // Uses the same insert-or-update rule as SaveCrash, but leaves CreatedBy untouched; it
            // returns the affected row count.
            lock (_thisLock)
            {
                // Insert or update depending on primary key
                if (routeRiskDataRecord.PrimaryKeyId > 0)
                {
                    return database.Update(routeRiskDataRecord);
                }
                return database.Insert(routeRiskDataRecord);
            }
        }
        /// <summary>
        /// Retrieve all RouteRiskDataRecords.
        /// </summary>
        public List<RouteRiskDataRecord> GetRouteRiskDataRecords()
        {
            lock (_thisLock)
            {
                // Loads every record with its child relations, under the writers' lock.
                return database.GetAllWithChildren<RouteRiskDataRecord>().ToList();
            }
        }

        /// <summary>
        /// Retrieve RouteRiskDataRecord by id.
        /// </summary>
        public RouteRiskDataRecord GetRouteRiskDataRecordById(long id)
        {
            // A positive id is matched on PrimaryKeyId and gives null when there is no match. Zero
            // or a negative id returns a new record that is not stored.
            if (id > 0)
            {
                return database.Table<RouteRiskDataRecord>().FirstOrDefault(r => r.PrimaryKeyId == id);
            }
            else
            {
                return new RouteRiskDataRecord();
            }
        }

        /// <summary>
        /// Delete the removed RouteRiskDataRecord by id.
        /// </summary>
        public void DeleteRouteRiskData(long id)
        {
            // Deletes only when the stored row has IsRemoved set, so a row with this key and
            // IsRemoved false is kept.
            this.database.Table<RouteRiskDataRecord>().Delete(x => x.PrimaryKeyId.Equals(id) && x.IsRemoved);
        }

        /// <summary>
        /// Uses the same merge as SaveAllCrashRecordsAsync. Pending local rows survive the
        /// truncate, and each server item whose Id does not belong to a pending row becomes a new
        /// record with both Id and RouteRiskDataId set to the server Id. Example: pending ids 0 and
        /// 8, server ids 8 and 9 → the table holds both pending rows plus server 9. Errors are
        /// logged and return an empty list.
        /// </summary>
        public List<RouteRiskDataRecord> SaveAllRouteRiskRecords(List<RouteRiskData> routeRiskDatas)
        {
            // Under the lock the other writers take: their transactions share this connection.
            lock (_thisLock)
            try
            {
                // Retrieve unsynced route risk records
                var unsyncedRecords = database.Table<RouteRiskDataRecord>().Where(c => c.Status == RouteRiskDataSaveStatus.Pending).ToList();

                if (routeRiskDatas != null)
                {
                    foreach (var unsyncedRecord in unsyncedRecords.Where(c => c.Id == 0))
                    {
                        unsyncedRecord.Id = unsyncedRecord.RouteRiskDataId = routeRiskDatas.FirstOrDefault(f => f.Id == unsyncedRecord.Id)?.Id ?? unsyncedRecord.Id;
                    }
                }
                // The table is emptied only after the pending rows have been read into memory, so
                // they can be reinserted.
                database.DeleteAll<RouteRiskDataRecord>();

                // Save remaining unsynced route risk records
                database.InsertAll(unsyncedRecords, true);

                // A null or empty server list leaves just the pending rows in the table.
                if (routeRiskDatas != null && routeRiskDatas.Count > 0)
                {
                    List<RouteRiskDataRecord> routeRiskDataRecords = new List<RouteRiskDataRecord>();
                    foreach (var routeRiskData in routeRiskDatas.Where(c => !unsyncedRecords.Select(cr => cr.Id).Contains(c.Id)).ToList())
                    {
                        routeRiskDataRecords.Add(new RouteRiskDataRecord()
                        {
                            MasterId = routeRiskData.MasterId,
                            Description = routeRiskData.Description,
                            Lat = routeRiskData.Lat,
                            Long = routeRiskData.Long,
                            RowVersion = routeRiskData.RowVersion,
                            Id = routeRiskData.Id,
                            RouteRiskDataId = routeRiskData.Id,
                            IsRemoved = routeRiskData.IsRemoved
                        });
                    }
                    database.InsertAll(routeRiskDataRecords, true);
                }

                // Return all RouteRiskDataRecord
                return database.Table<RouteRiskDataRecord>().ToList();
            }
            catch (Exception ex)
            {
                Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
                return new List<RouteRiskDataRecord>();
            }
        }

        /// <summary>
        /// Replaces every string constant with the dictionary's pairs, under the lock. Errors,
        /// including a null dictionary, are logged with their message only and swallowed.
        /// </summary>
        public void SaveStringConstants(Dictionary<string, string> keyValPairs)
        {
            try
            {
                lock (_thisLock)
                {
                    this.database.DeleteAll<StringConstants>();
                    this.database.InsertAll(keyValPairs.Select(x => new StringConstants { Key = x.Key, Value = x.Value}).ToList());
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error("Message : " + ex.Message);
            }
        }

        public Dictionary<string, string> GetAllStringConstants()
        {
            // Turns the stored rows back into a dictionary; keys written by SaveStringConstants
            // are unique, because they come from a dictionary.
            return this.database.Table<StringConstants>().ToList().Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToDictionary(x => x.Key, x => x.Value);   
        }
    }
}
