/*
 * Routes each persistence call to either the remote store or the local store, checking the
 * device's connectivity on every call. When connected, crash and route-risk saves go through the
 * sync service rather than the remote persistence, while reads, searches and deletes go to the
 * remote persistence. Six methods fall back to the local store when the connected path throws, and
 * log through Serilog only if that fallback fails too. The attachment methods just log and return
 * their default. A remote delete is repeated locally only after the remote call reports success.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public class ImaapMobilePersistence : IImaapPersistence
    {
        private readonly SelviVik.Xamarin.IConnectivity _connectivity;
        private readonly IImaapPersistence _localPersistence;
        private readonly IImaapPersistence _remotePersistance;
        private readonly IImaapSyncService _imaapSyncService;

        public ImaapMobilePersistence(SelviVik.Xamarin.IConnectivity connectivity, IImaapPersistence localPersistence, IImaapPersistence remotePersistance, IImaapSyncService imaapSyncService)
        {
            this._connectivity = connectivity;
            this._localPersistence = localPersistence;
            this._remotePersistance = remotePersistance;
            _imaapSyncService = imaapSyncService;
        }

        /// <summary>
        /// Goes remote only when connected and the first request's row version is zero or more, the
        /// same rule ImaapLocalPersistence uses. The local delete that follows uses offline false,
        /// so it removes local rows without adding messages, and its result is ignored in favor of
        /// the server's response. When offline, or with an empty list or a negative first row
        /// version, the local store handles the delete with offline true.
        /// </summary>
        public async Task<ResponseDto<List<long>>> DeleteCrashRecords(List<CrashDeleteRequest> deleteRequestParams, bool offline)
        {
            var response = new ResponseDto<List<long>>();
            try
            {
                var firstItem = deleteRequestParams.FirstOrDefault();
                if (_connectivity.IsConnected && firstItem != null && firstItem.RowVersion >= 0)
                {
                    response = await _remotePersistance.DeleteCrashRecords(deleteRequestParams, false);
                    if (response.Status == ResponseStatus.Success)
                    {
                        await _localPersistence.DeleteCrashRecords(deleteRequestParams, false);
                    }
                }
                else
                {
                    response = await _localPersistence.DeleteCrashRecords(deleteRequestParams, true);
                }
            }
            catch
            {
                // Any failure on the remote path, including a failure of the follow-up local
                // delete, falls back to an offline local delete whose response replaces the
                // server's. If that also throws, the error is logged and the method returns
                // whatever response was last assigned.
                try
                {
                    response = await _localPersistence.DeleteCrashRecords(deleteRequestParams, true);
                }
                catch (Exception ex)
                {
                    Log.Error("Message : " + ex.Message + " Stack Trace : " + ex.StackTrace);
                }


            }
            return response;
        }



        /// <summary>
        /// IsModified is set before routing, so both the sync-service save and the local save see
        /// the record as modified. The local save is always called with isDelete false, whatever
        /// the caller passed.
        /// </summary>
        public async Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData, bool isDelete = false)
        {
            var savedRecord = new ResponseDto<ArfSaveResultType>();
            try
            {
                crashData.IsModified = true;
                if (_connectivity.IsConnected)
                {
                    // Connected saves go through the sync service rather than _remotePersistance.
                    savedRecord = await _imaapSyncService.SaveCrash(crashData, isDelete);

                }
                else
                {
                    savedRecord = await _localPersistence.SaveRecord(crashData, false);

                }
            }
            catch
            {
                // A failed online save is kept locally, where ImaapLocalPersistence marks it
                // Pending or Incomplete. If that also fails, the empty response created above is
                // returned.
                try
                {
                    savedRecord = await _localPersistence.SaveRecord(crashData, false);
                }
                catch (Exception ex)
                {
                    Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
                }

            }
            return savedRecord;

        }

        /// <summary>
        /// Uploads only when connected. Offline there is no local fallback, so the caller gets an
        /// empty response; an exception is logged and also yields that empty response.
        /// </summary>
        public async Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId)
        {
            var result = new ResponseDto<string>();
            try
            {
                if (_connectivity.IsConnected)
                {
                    result = await this._imaapSyncService.SaveCrashAttachment(attachment, crashId);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as SaveCrashAttachment: attachments come from the sync service
        /// when connected, and otherwise the caller gets an empty response.
        /// </summary>
        public async Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId)
        {
            var result = new ResponseDto<List<FileInformationType>>();
            try
            {
                if (_connectivity.IsConnected)
                {
                    result = await this._imaapSyncService.GetAttachments(crashId);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Reads from the remote store when connected and from the local store otherwise, and from
        /// the local store again if the remote call throws. An empty list comes back only when the
        /// local read also fails.
        /// </summary>
        public List<CrashViewType> GetRecentCrashes()
        {
            var crashRecords = new List<CrashViewType>();
            try
            {
                if (_connectivity.IsConnected)
                {
                    crashRecords = _remotePersistance.GetRecentCrashes();
                }
                else
                {
                    crashRecords = _localPersistence.GetRecentCrashes();
                }

            }
            catch
            {
                try
                {
                    crashRecords = _localPersistence.GetRecentCrashes();
                }
                catch (Exception ex)
                {
                    Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
                }

            }
            return crashRecords;
        }

        /// <summary>
        /// The early returns mean only the catch path can reach the final empty list, which is
        /// returned when both the remote search and the fallback local search throw.
        /// </summary>
        public async Task<List<Crash>> SearchForCrashes(SearchCrashRequestType query)
        {
            try
            {
                if (_connectivity.IsConnected)
                {
                    return await _remotePersistance.SearchForCrashes(query);
                }
                return await _localPersistence.SearchForCrashes(query);
            }
            catch
            {
                try
                {
                    return await _localPersistence.SearchForCrashes(query);
                }
                catch (Exception ex)
                {
                    Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
                }
            }
            return new List<Crash>();
        }

        /// <summary>
        /// Unlike the crash delete, a remote exception is only logged, with no local retry, so
        /// false is returned. A remote success is mirrored by a local hard delete with offline
        /// false, while an offline delete only flags the attachment in the local store. If the
        /// mirror fails after the server succeeded, true is still returned.
        /// </summary>
        public async Task<bool> DeleteAttachment(Attachment attachment, bool offline)
        {
            var isDeleted = false;
            try
            {
                if (_connectivity.IsConnected)
                {
                    isDeleted = await _remotePersistance.DeleteAttachment(attachment, false);
                    if (isDeleted)
                    {
                        await _localPersistence.DeleteAttachment(attachment, false);
                    }
                }
                else
                {
                    isDeleted = await _localPersistence.DeleteAttachment(attachment, true);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
            }

            return isDeleted;
        }

        /// <summary>
        /// Connected saves go through the sync service's SaveRouteRisk. Offline saves, and failed
        /// online saves, go to the local store with the caller's isDelete, which it uses to choose
        /// Removed or Pending.
        /// </summary>
        public async Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData, bool isDelete = false)
        {
            var savedRecord = new ResponseDto<List<RouteRiskSaveResultType>>();
            try
            {
                if (_connectivity.IsConnected)
                {
                    savedRecord = await _imaapSyncService.SaveRouteRisk(routeRiskData, isDelete);

                }
                else
                {
                    savedRecord = await _localPersistence.SaveRouteRiskData(routeRiskData, isDelete);

                }
            }
            catch
            {
                try
                {
                    savedRecord = await _localPersistence.SaveRouteRiskData(routeRiskData, isDelete);
                }
                catch (Exception ex)
                {
                    Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
                }

            }
            return savedRecord;
        }

        /// <summary>
        /// Mirrors SearchForCrashes: an empty ResponseDto is returned only when both the remote
        /// read and the fallback local read throw.
        /// </summary>
        public async Task<ResponseDto<List<RouteRiskData>>> GetAllRouteRiskData()
        {
            try
            {
                if (_connectivity.IsConnected)
                {
                    return await _remotePersistance.GetAllRouteRiskData();
                }
                return await _localPersistence.GetAllRouteRiskData();
            }
            catch
            {
                try
                {
                    return await _localPersistence.GetAllRouteRiskData();
                }
                catch (Exception ex)
                {
                    Log.Error("Error Message : " + ex.Message + " \nStack Trace : " + ex.StackTrace);
                }
            }
            return new ResponseDto<List<RouteRiskData>>();
        }

        /// <summary>
        /// This method has no try/catch, so a failing remote call surfaces to the caller. Offline,
        /// the local store answers with Data false.
        /// </summary>
        public Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails)
        {
            return _connectivity.IsConnected ? _remotePersistance.SendNotificationsToStakeHolders(crashDetails) : _localPersistence.SendNotificationsToStakeHolders(crashDetails);
        }
    }
}
