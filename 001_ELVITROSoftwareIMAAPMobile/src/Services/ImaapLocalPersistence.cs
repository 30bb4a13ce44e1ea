/*
 * Implements the persistence interface against the on-device store through ILocalDataProvider, and
 * serves as the offline and fallback path that ImaapMobilePersistence calls. Saving stamps a
 * status on the record before handing it to the provider, then replaces the provider's response
 * messages with a single information message. Crash and attachment deletes branch on the offline
 * flag, and crash deletes also branch on the first request's row version. Several methods wrap
 * synchronous provider calls in Task.Run to fit the asynchronous interface. The attachment upload,
 * attachment listing and notification methods return fixed responses without touching the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Converters;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;


namespace ELVITRO.Software.IMAAPMobile.Services
{
    public class ImaapLocalPersistence : IImaapPersistence
    {
        private readonly ILocalDataProvider _dataProvider;
        private readonly IImaapSyncService _imaapSyncService;
        public ImaapLocalPersistence(ILocalDataProvider dataProvider, IImaapSyncService imaapSyncService)
        {
            this._dataProvider = dataProvider;
            this._imaapSyncService = imaapSyncService;
        }

        /// <summary>
        /// Picks Pending when the sync service reports the mandatory fields as filled and
        /// Incomplete otherwise, and only then saves, so the stored status always reflects the
        /// record as it was handed in.
        /// </summary>
        public async Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData, bool isDelete)
        {
            if (_imaapSyncService.IsMandatoryFieldsFilled(crashData))
            {
                crashData.Status = (short)CrashRecordStatus.Pending;
            }
            else
            {
                crashData.Status = (short)CrashRecordStatus.Incomplete;
            }


            var savedRecord = await this._dataProvider.SaveRecord(crashData);
            // Any messages the provider returned are discarded and replaced by the single
            // saved-successfully message.
            savedRecord.ResponseMessages = new List<Message>();
            var successMessage = GetSuccessMessage(ImaapMobile.Message_RecordSavedSuccessfully);
            savedRecord.ResponseMessages.Add(successMessage);
            return savedRecord;
        }

        public List<CrashViewType> GetRecentCrashes()
        {
            return _dataProvider.GetRecentCrashes();
        }

        /// <summary>
        /// The whole batch is routed by its first request only. An empty list, or a first row
        /// version below zero, sends every request to DeleteOfflineCrashRecords; otherwise
        /// DeleteCrashRecords runs with the offline flag passed through. For example, a batch whose
        /// first RowVersion is -1 takes the DeleteOfflineCrashRecords path even if later items have
        /// RowVersion 5.
        /// </summary>
        public async Task<ResponseDto<List<long>>> DeleteCrashRecords(List<CrashDeleteRequest> deleteRequestParams, bool offline)
        {
            return await Task.Run(() =>
            {
                var firstItem = deleteRequestParams.FirstOrDefault();
                var response = new ResponseDto<List<long>>();
                if (firstItem != null && firstItem.RowVersion >= 0)
                {
                    _dataProvider.DeleteCrashRecords(deleteRequestParams, offline);
                    // A success message is added only on the offline path. A local delete made
                    // with offline false, as ImaapMobilePersistence does after a remote success,
                    // returns a response with no messages set.
                    if (offline)
                    {
                        response.ResponseMessages = new List<Message>();
                        // The resource text passes through InstanceSpecificLabelConverter before
                        // it becomes the message text; the other branch repeats the same
                        // conversion.
                        var successMessage = GetSuccessMessage(new InstanceSpecificLabelConverter().Convert(ImaapMobile.Message_CrashDeletedSuccessfully, null, null, null).ToString());
                        response.ResponseMessages.Add(successMessage);
                    }
                }
                else
                {
                    _dataProvider.DeleteOfflineCrashRecords(deleteRequestParams);
                    response.ResponseMessages = new List<Message>();
                    var successMessage = GetSuccessMessage(new InstanceSpecificLabelConverter().Convert(ImaapMobile.Message_CrashDeletedSuccessfully, null, null, null).ToString());
                    response.ResponseMessages.Add(successMessage);
                }

                return response;
            });
        }

        public async Task<List<Crash>> SearchForCrashes(SearchCrashRequestType query)
        {
            return await Task.Run(() =>
            {
                return _dataProvider.SearchForCrashes(query);
            });
        }

        private static Message GetSuccessMessage(string message)
        {
            return new Message
            {
                MessageType = MessageType.Information,
                MessageText = message,
                MessageValueType = MessageValueType.VALUE
            };
        }

        /// <summary>
        /// A null attachment returns false and changes nothing. Offline, the attachment is only
        /// flagged IsDeleted and written back through UpdateAttachmentsOfCrash, so the row stays in
        /// the store; otherwise the row is removed by Id. Any non-null attachment yields true.
        /// </summary>
        public async Task<bool> DeleteAttachment(Attachment attachment, bool offline)
        {
            return await Task.Run(() =>
            {
                var isDeleted = false;
                if (attachment != null)
                {
                    if (offline)
                    {
                        attachment.IsDeleted = true;
                        _dataProvider.UpdateAttachmentsOfCrash(attachment);
                    }
                    else
                    {
                        _dataProvider.DeleteAttachment(attachment.Id);
                    }
                    isDeleted = true;
                }

                return isDeleted;
            });
        }

        /// <summary>
        /// Returns an empty response. ImaapMobilePersistence never calls this method and uploads
        /// attachments through the sync service only when connected.
        /// </summary>
        public Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId)
        {
            return Task.FromResult(new ResponseDto<string>());
        }

        /// <summary>
        /// ImaapMobilePersistence also skips this method and lists attachments only through the
        /// sync service.
        /// </summary>
        public Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId)
        {
            return Task.FromResult(new ResponseDto<List<FileInformationType>>());
        }

        /// <summary>
        /// The status is Removed only when a delete is requested for a record with Id 0. Every
        /// other case, including a delete of Id 42, is marked Pending, and the provider's messages
        /// are replaced as in SaveRecord.
        /// </summary>
        public async Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData, bool isDelete = false)
        {
            routeRiskData.Status = isDelete && routeRiskData.Id == 0 ? RouteRiskDataSaveStatus.Removed : RouteRiskDataSaveStatus.Pending;
            var savedRecord = await this._dataProvider.SaveRouteRiskData(routeRiskData);
            savedRecord.ResponseMessages = new List<Message>();
            var successMessage = GetSuccessMessage(ImaapMobile.Message_RecordSavedSuccessfully);
            savedRecord.ResponseMessages.Add(successMessage);
            return savedRecord;
        }

        public async Task<ResponseDto<List<RouteRiskData>>> GetAllRouteRiskData()
        {
            // The provider's records are projected synchronously into plain RouteRiskData objects
            // that carry only these seven fields; the Task.Run below only wraps the finished list.
            var routeRiskRecords = _dataProvider.GetRouteRiskDataRecords().Select(x => new RouteRiskData
            {
                Id = x.Id,
                Description = x.Description,
                MasterId = x.MasterId,
                IsRemoved = x.IsRemoved,
                Lat = x.Lat,
                Long = x.Long,
                RowVersion = x.RowVersion
            }).ToList();

            return await Task.Run(() =>
            {
                return new ResponseDto<List<RouteRiskData>>
                {
                    Data = routeRiskRecords
                };
            });
        }

        /// <summary>
        /// Stakeholders can only be notified through the server, so the device notifies no one.
        /// </summary>
        public Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails)
        {
            return Task.FromResult(new ResponseDto<bool> { Data = false });
        }
    }
}
