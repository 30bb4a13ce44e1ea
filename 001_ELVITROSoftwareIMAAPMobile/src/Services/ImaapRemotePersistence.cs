/*
 * Implements the persistence interface by sending each call to the crash API through
 * IRestImaapService, building every URL from Store.Config.CrashApiUrl plus a fixed path. Writes,
 * deletes of crash records and searches use POST, reads use GET, and attachment removal uses
 * DELETE. Most methods pass the service's response straight through or unwrap its Data.
 * Constructing an instance sets App.LastSyncedTime to the current UTC time. The attachment upload
 * and listing methods return empty responses without sending a request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public class ImaapRemotePersistence : IImaapPersistence
    {
        private readonly IRestImaapService _client;
        public ImaapRemotePersistence(IRestImaapService client)
        {
            _client = client;
            App.LastSyncedTime = DateTime.UtcNow;
        }
        public async Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData, bool isDelete)
        {
            // Only the CrashDetails part of the record is posted as the request body.
            return await _client.ProcessPostRequest<ResponseDto<ArfSaveResultType>>(Store.Config.CrashApiUrl + "/api/crashdetails", crashData.CrashDetails);
        }

        public List<CrashViewType> GetRecentCrashes()
        {
            // The interface method is synchronous, so .Result blocks the calling thread until the
            // GET completes. Any request failure arrives wrapped in an AggregateException, which
            // ImaapMobilePersistence catches to fall back to local data.
            return _client.ProcessGetRequest<ResponseDto<List<CrashViewType>>>(Store.Config.CrashApiUrl + "/api/crashes/recent").Result.Data;
        }

        public async Task<ResponseDto<List<long>>> DeleteCrashRecords(List<CrashDeleteRequest> deleteRequestParams, bool offline)
        {
            // Crash deletes are sent as a POST of the request list to /api/crashes, not as an HTTP
            // DELETE.
            return await _client.ProcessPostRequest<ResponseDto<List<long>>>(Store.Config.CrashApiUrl + "/api/crashes", deleteRequestParams);
        }

        public async Task<List<Crash>> SearchForCrashes(SearchCrashRequestType query)
        {
            // Only Data is returned, so the status and messages in the server's response do not
            // reach the caller.
            var result = await _client.ProcessPostRequest<ResponseDto<List<Crash>>>(Store.Config.CrashApiUrl + "/api/crashes/mobilesearch", query);
            return result.Data;
        }

        public async Task<bool> DeleteAttachment(Attachment attachment, bool offline)
        {
            // The attachment's reference URL is URL-encoded into a single path segment, so a '/'
            // becomes %2F and a space becomes '+', which keeps the value from splitting the route.
            var response = await _client.ProcessDeleteRequest<ResponseDto<bool>>(Store.Config.CrashApiUrl + "/api/attachments/crash/" + WebUtility.UrlEncode(attachment.AttachmentReferenceURL));
            return response.Data;
        }

        public Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId)
        {
            return Task.FromResult(new ResponseDto<string>());
        }

        public Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId)
        {
            return Task.FromResult(new ResponseDto<List<FileInformationType>>());
        }

        public async Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData, bool isDelete = false)
        {
            // The endpoint takes a list, so the single record is wrapped in a one-element list,
            // and the response carries a list of save results.
            var routeRiskRecords = new List<RouteRiskData>
            {
                routeRiskData
            };

            return await _client.ProcessPostRequest<ResponseDto<List<RouteRiskSaveResultType>>>(Store.Config.CrashApiUrl + "/api/routerisk/data", routeRiskRecords);
        }

        public async Task<ResponseDto<List<RouteRiskData>>> GetAllRouteRiskData()
        {
            return await _client.ProcessGetRequest<ResponseDto<List<RouteRiskData>>>(Store.Config.CrashApiUrl + "/api/routerisk/data");
        }

        public Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails)
        {
            return _client.ProcessPostRequest<ResponseDto<bool>>(Store.Config.CrashApiUrl + "/api/crashes/notify", crashDetails);
        }
    }
}
