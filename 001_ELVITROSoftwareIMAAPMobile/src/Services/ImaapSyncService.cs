/*
 * Keeps crash records, their attachments and route risk records in the local store in step with a
 * remote crash API. Connectivity changes and a messaging-center message both lead to
 * SyncPendingRecords, which starts at most one crash upload task and one route risk upload task at
 * a time. The crash upload first sends local deletions, then removed attachments, then saves each
 * modified crash, uploads its pending attachment files and replaces the local attachment rows with
 * the server's list. DownloadCrashRecords works the other way: on a BackgroundWorker it fetches
 * crash details in batches of five and writes them into the local store. The running tasks, the
 * current worker and a success counter that SaveCrash raises and OnConnectivityChange reports are
 * shared across these methods.
 */
namespace ELVITRO.Software.IMAAPMobile.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using SelviVik.Xamarin;
    using Newtonsoft.Json;
    using Serilog;
    using ELVITRO.Software.Data.Shared;
    using ELVITRO.Software.IMAAPMobile.Converters;
    using ELVITRO.Software.IMAAPMobile.Models;
    using ELVITRO.Software.IMAAPMobile.Resources;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    /// <summary>
    /// Holds no lock. Overlap between runs is limited only by the task-completion checks in
    /// SyncPendingRecords and by the cancel request on the previous download worker.
    /// </summary>
    public class ImaapSyncService : IImaapSyncService
    {
        private readonly IConnectivity _connectivity;
        private readonly ILocalDataProvider _dataProvider;
        /// <summary>
        /// Batch size for crash detail downloads. For example, 12 ids are requested as 5, 5 and 2.
        /// </summary>
        private readonly int crashDowloadLimit = 5;
        private readonly IRestImaapService _client;
        private readonly ILogger _logger;
        /// <summary>
        /// Both tokens are created with the default constructor and are only passed to Task.Run for
        /// the two sync tasks.
        /// </summary>
        private readonly CancellationToken _syncToken;
        private readonly CancellationToken _syncTokenForRouteRisk;
        /// <summary>
        /// The last crash sync task started. It is null until the first start and is checked for
        /// completion before another one is started.
        /// </summary>
        private Task syncTask = null;
        private Task syncTaskForRouteRisk = null;
        /// <summary>
        /// Worker of the most recent download. Each DownloadCrashRecords call replaces it and first
        /// asks the previous worker to cancel.
        /// </summary>
        private BackgroundWorker _bgwLoadCrashSearchResult;
        /// <summary>
        /// Reset at the start of each crash sync run and raised by SaveCrash for each successful
        /// save response. The completion snackbar shows it against the number of crashes attempted.
        /// </summary>
        private int crashSuccessSyncCount = 0;

        /// <summary>
        /// The persistence argument is accepted but not stored. Only the connectivity, logger, data
        /// provider and REST client are kept.
        /// </summary>
        public ImaapSyncService(IConnectivity connectivity, ILogger logger, ILocalDataProvider dataProvider, IRestImaapService client, IImaapPersistence imaapMobilePersistence)
        {
            this._connectivity = connectivity;
            this._dataProvider = dataProvider;
            this._logger = logger;
            this._client = client;
            this._syncToken = new CancellationToken();
            this._syncTokenForRouteRisk = new CancellationToken();

            // Subscribes through the static Xamarin.Essentials Connectivity class. The sync
            // methods themselves query the injected _connectivity for IsConnected.
            Connectivity.ConnectivityChanged += this.Connectivity_ConnectivityChanged;

            // Any sender posting this message triggers the same path as a connectivity change, so
            // screens can request a sync without waiting for the network state to change.
            MessagingCenter.Subscribe<object>(this, "EVENT_SYNC_PENDING_CRASHES", (arg) =>
            {
                this.SyncPendingRecords();
            });
        }

        /// <summary>
        /// Removes both subscriptions added by the constructor.
        /// </summary>
        ~ImaapSyncService()
        {
            Connectivity.ConnectivityChanged -= this.Connectivity_ConnectivityChanged;
            MessagingCenter.Unsubscribe<object>(this, "EVENT_SYNC_PENDING_CRASHES");
        }

        /// <summary>
        /// Runs on every change, whether the connection was gained or lost. The sync methods return
        /// without work when _connectivity reports no connection.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            this.SyncPendingRecords();
        }

        /// <summary>
        /// Decides separately for each of the two uploads, so a long crash sync does not hold back
        /// the route risk sync. Both need App.AuthSvc.IsValid at the time of the event. If it is
        /// not valid, nothing starts and nothing is retried here until the next event or message.
        /// </summary>
        private void SyncPendingRecords()
        {
            // A new crash sync starts only if none has run yet or the last one has finished, so
            // connectivity events and sync messages arriving close together do not start
            // overlapping uploads.
            if (this.syncTask == null || this.syncTask.IsCompleted)
            {
                if (App.AuthSvc.IsValid)
                {
                    this.syncTask = Task.Run(async () =>
                    {
                        await this.OnConnectivityChange();
                    }, this._syncToken);
                }
            }

            // Uses the same guard as the crash sync above, but with its own task field, so the two
            // uploads can run at the same time.
            if (this.syncTaskForRouteRisk == null || this.syncTaskForRouteRisk.IsCompleted)
            {
                if (App.AuthSvc.IsValid)
                {
                    this.syncTaskForRouteRisk = Task.Run(async () =>
                    {
                        await this.SyncRouteRiskRecords();
                    }, this._syncTokenForRouteRisk);
                }
            }
        }

        /// <summary>
        /// Returns at once. The download runs on a thread-pool task that configures and starts a
        /// new BackgroundWorker.
        /// </summary>
        public void DownloadCrashRecords(List<long> crashIds)
        {
            if (this._bgwLoadCrashSearchResult != null)
            {
                // CancelAsync only sets CancellationPending. The old worker stops at its next
                // check, which comes before each batch or each crash.
                this._bgwLoadCrashSearchResult.CancelAsync();
            }

            // The field must be set before the task starts, because LoadCrashRecords reads the
            // worker from the field rather than from a parameter.
            this._bgwLoadCrashSearchResult = new BackgroundWorker();
            var task = new Task(() =>
            {
                this.LoadCrashRecords(crashIds);
            });
            task.Start();
        }

        /// <summary>
        /// Deletes old crash records first, then attaches the batch loop to the worker and starts
        /// it. Errors inside the loop end the whole download and are logged by the inner catch. The
        /// outer catch covers the delete and the worker setup.
        /// </summary>
        private void LoadCrashRecords(List<long> crashIds)
        {
            try
            {
                this._dataProvider.DeleteOldCrashRecords();
                // Copies the worker into a local, so that a later DownloadCrashRecords call that
                // replaces the field does not change which worker this loop checks for
                // cancellation.
                var bgw = this._bgwLoadCrashSearchResult;

                bgw.WorkerSupportsCancellation = true;
                bgw.WorkerReportsProgress = true;

                bgw.DoWork += (_, args) =>
                {
                    try
                    {
                        // With crashIds of count 12, i takes the values 0, 5 and 10, and Skip/Take
                        // yields 5, 5 and 2 ids.
                        for (int i = 0; i < crashIds.Count; i += this.crashDowloadLimit)
                        {
                            if (bgw.CancellationPending)
                            {
                                args.Cancel = true;
                                return;
                            }

                            var updatedCrashIds = crashIds.Skip(i).Take(this.crashDowloadLimit).ToList();
                            // .Result blocks the worker thread until the remote call for this
                            // batch completes.
                            var crashDetails = App.RemoteService.GetCrashDetails(updatedCrashIds).Result.Data;
                            // Reread once per batch, so crashes saved by earlier batches are
                            // visible in the lookups below.
                            var savedCrashes = this._dataProvider.GetCrashRecords();

                            foreach (var crashDetail in crashDetails)
                            {
                                if (bgw.CancellationPending)
                                {
                                    args.Cancel = true;
                                    return;
                                }

                                // For a crash already held locally, its attachment rows are
                                // replaced with the server's list whatever the local record's
                                // status is.
                                if (crashDetail.Attachments != null)
                                {
                                    var liveCrashRecord = savedCrashes.FirstOrDefault(c => c.CrashId == crashDetail.Crash.Id);
                                    if (liveCrashRecord != null)
                                    {
                                        // Removing the existing rows first keeps repeated
                                        // downloads from adding duplicate attachments.
                                        this._dataProvider.DeleteAttachments(crashDetail?.Crash?.Id ?? 0);

                                        foreach (var item in crashDetail.Attachments)
                                        {
                                            var attachment = new Attachment()
                                            {
                                                CrashId = crashDetail.Crash.Id,
                                                AttachmentReferenceURL = item.FileUrl,
                                                FileName = item.FileName,
                                                IsSynced = 3,
                                                FilePath = item.FileUrl,
                                                CrashRecordId = liveCrashRecord.Id,
                                                IsSaved = true,
                                            };
                                            this._dataProvider.SaveAttachment(attachment);
                                        }
                                    }
                                }

                                // The stored crash is overwritten only when there is no local copy
                                // or the local copy is Completed. Local records in any other
                                // status keep their own details.
                                var updatedCrashRecord = savedCrashes.FirstOrDefault(c => c.CrashId == crashDetail.Crash.Id);
                                if (updatedCrashRecord == null || updatedCrashRecord.Status == (short)CrashRecordStatus.Completed)
                                {
                                    if (crashDetail?.Crash != null)
                                    {
                                        // The casualty count is read from the field whose form
                                        // field id is mapped to "NumberOfCasualties". A missing,
                                        // empty or non-numeric value parses to 0, and so does "0";
                                        // either way the casualties are dropped, while "2" keeps
                                        // them. If that key is absent from the map, the indexer
                                        // throws and the catch ends the download.
                                        IDictionary<string, long> fieldIds = this._dataProvider.GetSearchResultFieldIds();
                                        int.TryParse(crashDetail.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == fieldIds["NumberOfCasualties"])?.Value, out int casualityCount);
                                        if (casualityCount <= 0)
                                        {
                                            crashDetail.Casualties = null;
                                        }
                                    }

                                    // Reuses the local row id when a copy exists, so the save
                                    // targets that row. A new crash gets 0.
                                    var crashRecord = new CrashRecord
                                    {
                                        Id = updatedCrashRecord?.Id ?? 0,
                                        CrashId = crashDetail?.Crash?.Id ?? 0,
                                        CrashDetailsJsonString = JsonConvert.SerializeObject(crashDetail),
                                    };
                                    this._dataProvider.SaveCrashRecord(updatedCrashRecord, crashRecord);

                                    // For a Completed local copy, this again replaces the
                                    // attachment rows written above, now linking them to
                                    // crashRecord.Id as it stands after the save call.
                                    if (crashDetail.Attachments != null)
                                    {
                                        this._dataProvider.DeleteAttachments(crashDetail?.Crash?.Id ?? 0);

                                        foreach (var item in crashDetail.Attachments)
                                        {
                                            var attachment = new Attachment()
                                            {
                                                CrashId = crashDetail.Crash.Id,
                                                AttachmentReferenceURL = item.FileUrl,
                                                FileName = item.FileName,
                                                IsSynced = 3,
                                                FilePath = item.FileUrl,
                                                CrashRecordId = crashRecord.Id,
                                                IsSaved = true,
                                            };
                                            this._dataProvider.SaveAttachment(attachment);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Error at LoadCrashRecords. \nError : {ex.Message} \nStack Trace : {ex.StackTrace}");
                    }
                };

                bgw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                this._logger.Error($"Error at LoadCrashRecords. \nError : {ex.Message} \nStack Trace : {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Only runs when _connectivity reports a connection. Order matters: deletions and removed
        /// attachments are sent before modified crashes are saved. A crash is uploaded only if it
        /// has a vehicle list and IsModified is true. A failure on one crash is logged and the loop
        /// moves on, unless the connection has dropped.
        /// </summary>
        public async Task OnConnectivityChange()
        {
            if (this._connectivity.IsConnected)
            {
                // Set as soon as the device is connected, even when nothing turns out to be
                // pending.
                App.LastSyncedTime = DateTime.UtcNow;
                await this.DeleteCrashRecords();
                this.DeleteAttachments();
                var crashes = this._dataProvider.GetPendingCrashRecords()?.Where(x => x.CrashDetails?.Vehicles != null && x.IsModified == true).ToList();
                if (!crashes.Any())
                {
                    return;
                }

                // The start message is shown only when there is at least one crash to send, for
                // 2000 ms, through the UI thread service.
                App.UIThreadService.RunAnonymousMethod(async () => { await App.UIThreadService.ShowSnackbar(new InstanceSpecificLabelConverter().Convert(ImaapMobile.SyncStartMessage, null, null, null).ToString(), 2000); });

                // Reset per run, so the completion message counts only this run's successful
                // saves.
                this.crashSuccessSyncCount = 0;
                foreach (var crash in crashes)
                {
                    try
                    {
                        await this.SaveCrash(crash);

                        // Selects attachments of this local record (crash.Id, not the server
                        // CrashId) whose IsSynced is 1. They are uploaded under the server
                        // CrashId.
                        var pendingAttachements = this._dataProvider.GetAttachmentsOfCrash(crash.Id).Where(x => x.IsSynced == 1).ToList();
                        // A comma-separated setting. Each extension is compared as exact text
                        // against the part of the path after the last dot, so case and spaces in
                        // the list matter.
                        var imageExtensions = App.Database.GetApplicationSettingByKey("IMAGE_EXTENSIONS").Result.Split(',');

                        foreach (var item in pendingAttachements)
                        {
                            // The upload name is the last path segment in lower case. For example,
                            // "/files/IMG_01.JPG" becomes "img_01.jpg".
                            item.FileName = item.FilePath.Split('/').LastOrDefault().ToLower();
                            if (string.IsNullOrEmpty(item.Base64String))
                            {
                                var byteArray = System.IO.File.ReadAllBytes(item.FilePath);
                                item.Base64String = Convert.ToBase64String(byteArray);
                            }
                            else
                            {
                                item.ByteArray = Convert.FromBase64String(item.Base64String);
                            }

                            // Whatever the branch above left, the payload ends with the file's
                            // bytes for image extensions and an empty string for other types.
                            item.Base64String = imageExtensions.Contains(item.FilePath.Split('.').LastOrDefault())
                                ? Convert.ToBase64String(System.IO.File.ReadAllBytes(item.FilePath))
                                : string.Empty;

                            // When the response carries any messages, the local attachment row and
                            // its file are deleted.
                            if ((await this.SaveCrashAttachment(item, crash.CrashId)).ResponseMessages.Any())
                            {
                                this._dataProvider.DeleteAttachment(item.Id);
                                System.IO.File.Delete(item.FilePath);
                            }
                        }

                        // Refreshes the local attachment rows from the server only when this crash
                        // had something to upload.
                        if (pendingAttachements.Count > 0)
                        {
                            await this.GetAllSyncedAttachmentDataOnSave(crash.CrashId, crash.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Error at OnConnectivityChange. \nError : {ex.Message} \nStack Trace : {ex.StackTrace}");
                        // A lost connection stops the remaining crashes. Other errors skip only
                        // this crash.
                        if (!this._connectivity.IsConnected)
                        {
                            break;
                        }
                    }
                }

                // Formats the completion message with the success count and the number attempted.
                // For example, 3 successes out of 4 crashes gives 3 and 4.
                App.UIThreadService.RunAnonymousMethod(async () => { await App.UIThreadService.ShowSnackbar(string.Format(new InstanceSpecificLabelConverter().Convert(ImaapMobile.SyncCompleteMessage, null, null, null).ToString(), this.crashSuccessSyncCount, crashes.Count), 5000); });
            }
        }

        /// <summary>
        /// Sends only records whose status is Pending. syncCount counts each call that returned
        /// without throwing, whatever status the server answered with.
        /// </summary>
        public async Task SyncRouteRiskRecords()
        {
            if (this._connectivity.IsConnected)
            {
                App.LastSyncedTime = DateTime.UtcNow;
                var pendingRecords = this._dataProvider.GetRouteRiskDataRecords()?.Where(x => x.Status == RouteRiskDataSaveStatus.Pending).ToList();
                if (!pendingRecords.Any())
                {
                    return;
                }

                App.UIThreadService.RunAnonymousMethod(async () => { await App.UIThreadService.ShowSnackbar(new InstanceSpecificLabelConverter().Convert(ImaapMobile.SyncStartMessage, null, null, null).ToString(), 5000); });

                int syncCount = 0;
                foreach (var record in pendingRecords)
                {
                    try
                    {
                        // Passing IsRemoved as isDelete lets a failed removal be reverted locally
                        // in SaveRouteRisk.
                        await this.SaveRouteRisk(record, record.IsRemoved);
                        syncCount++;
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error($"Error at OnConnectivityChange. \nError : {ex.Message} \nStack Trace : {ex.StackTrace}");
                        if (!this._connectivity.IsConnected)
                        {
                            break;
                        }
                    }
                }

                App.UIThreadService.RunAnonymousMethod(async () => { await App.UIThreadService.ShowSnackbar(string.Format(new InstanceSpecificLabelConverter().Convert(ImaapMobile.SyncCompleteMessage, null, null, null).ToString(), syncCount, pendingRecords.Count), 5000); });
            }
        }

        /// <summary>
        /// Checks mandatory fields first. A gap marks the record Incomplete and prepares a response
        /// carrying the local details. The crash is posted only when it has at least one vehicle.
        /// Afterwards the record is stored locally, and its linked crash row takes the final status
        /// and server id.
        /// </summary>
        public async Task<ResponseDto<ArfSaveResultType>> SaveCrash(CrashRecord crashDetails, bool isDelete = false)
        {
            ResponseDto<ArfSaveResultType> response = new ResponseDto<ArfSaveResultType>();
            if (!this.IsMandatoryFieldsFilled(crashDetails))
            {
                response.Data = new ArfSaveResultType { CrashDetails = crashDetails.CrashDetails, CrashId = crashDetails.CrashDetails?.Crash?.Id ?? 0 };
                crashDetails.Status = (short)CrashRecordStatus.Incomplete;
            }

            if (crashDetails != null && crashDetails.CrashDetails.Vehicles != null && crashDetails.CrashDetails.Vehicles.Count > 0)
            {
                // Posts the crash details object to the crash details endpoint of the configured
                // crash API.
                response = await this._client.ProcessPostRequest<ResponseDto<ArfSaveResultType>>(Store.Config.CrashApiUrl + "/api/crashdetails", crashDetails.CrashDetails);
                // Cleared after any response that did not throw, so a rejected crash is not sent
                // again by the next OnConnectivityChange until it is marked modified again.
                crashDetails.IsModified = false;
                if (response.Status == ResponseStatus.Success)
                {
                    this.crashSuccessSyncCount++;
                    var isNewCrash = crashDetails.CrashId == 0;

                    // Completed is set only on success with all mandatory fields filled. A record
                    // marked Incomplete above stays Incomplete even when the server accepts it.
                    if (this.IsMandatoryFieldsFilled(crashDetails))
                    {
                        crashDetails.Status = (short)CrashRecordStatus.Completed;
                    }

                    // On success the local copy takes the server's version of the details, id and
                    // validation results, before the attachment upload, so a failure there cannot
                    // lose the server id (the next save would then create the crash again).
                    crashDetails.CrashDetailsJsonString = JsonConvert.SerializeObject(response.Data.CrashDetails);
                    crashDetails.CrashId = response.Data.CrashId;
                    crashDetails.ValidationAsJsonString = JsonConvert.SerializeObject(response.Data.CrashRecordValidationDetails);

                    // CrashId 0 meant the server did not know this crash yet. Its attachments are
                    // then uploaded under the id the server just returned.
                    if (isNewCrash)
                    {
                        await this.SaveNewCrashAttachment(crashDetails.Id, response.Data.CrashId);
                    }
                }
                else
                {
                    // The server's validation details are taken before response.Data is replaced
                    // with the local details, so they can still be stored on the record.
                    var validation = response.Data?.CrashRecordValidationDetails;
                    response.Data = new ArfSaveResultType { CrashDetails = crashDetails.CrashDetails, CrashId = crashDetails.CrashDetails?.Crash?.Id ?? 0 };
                    crashDetails.Status = (short)CrashRecordStatus.Rejected;
                    if (validation != null)
                    {
                        crashDetails.ValidationAsJsonString = JsonConvert.SerializeObject(validation);
                    }
                }
            }

            // A failed delete only copies the new status onto the stored record and leaves its
            // other stored fields alone. Every other case saves the whole record as it is now.
            if (isDelete && response.Status != ResponseStatus.Success)
            {
                if (crashDetails != null)
                {
                    var existingCrashRecord = this._dataProvider.GetCrashRecordById(crashDetails.Id);
                    existingCrashRecord.Status = crashDetails.Status;
                    this._dataProvider.SaveCrashRecord(existingCrashRecord);
                }
            }
            else
            {
                this._dataProvider.SaveCrashRecord(crashDetails);
            }

            // Id above 0 means the record exists locally. Its crash row then takes the record's
            // status and the server crash id.
            if (crashDetails != null && crashDetails.Id > 0)
            {
                var crash = this._dataProvider.GetCrashByCrashRecordId(crashDetails.Id);
                crash.Status = crashDetails.Status;
                crash.Id = crashDetails.CrashId;
                this._dataProvider.SaveCrash(crash);
            }

            return response;
        }

        /// <summary>
        /// Unlike the attachment loop in OnConnectivityChange, this uploads every attachment of the
        /// local record, whatever its IsSynced value. The uploads go under the newly issued crash
        /// id, and the local list is refreshed from the server afterwards.
        /// </summary>
        private async Task SaveNewCrashAttachment(long crashRecordId, long crashId)
        {
            var saveCrashAttachments = this._dataProvider.GetAttachmentsOfCrash(crashRecordId);
            var imageExtensions = App.Database.GetApplicationSettingByKey("IMAGE_EXTENSIONS").Result.Split(',');

            foreach (Attachment item in saveCrashAttachments)
            {
                item.FileName = item.FilePath.Split('/').LastOrDefault().ToLower();
                if (string.IsNullOrEmpty(item.Base64String))
                {
                    var byteArray = System.IO.File.ReadAllBytes(item.FilePath);
                    item.Base64String = Convert.ToBase64String(byteArray);
                }
                else
                {
                    item.ByteArray = Convert.FromBase64String(item.Base64String);
                }

                item.Base64String = imageExtensions.Contains(item.FilePath.Split('.').LastOrDefault())
                    ? Convert.ToBase64String(System.IO.File.ReadAllBytes(item.FilePath))
                    : string.Empty;

                if ((await this.SaveCrashAttachment(item, crashId)).ResponseMessages.Any())
                {
                    this._dataProvider.DeleteAttachment(item.Id);
                    System.IO.File.Delete(item.FilePath);
                }
            }

            await this.GetAllSyncedAttachmentDataOnSave(crashId, crashRecordId);
        }

        /// <summary>
        /// Replaces the local attachment rows of crashId only when the server list was fetched with
        /// Success. GetAttachments turns exceptions into Error, so a failed fetch leaves the local
        /// rows as they are.
        /// </summary>
        private async Task GetAllSyncedAttachmentDataOnSave(long crashId, long crashRecordId)
        {
            var crashAttachments = await this.GetAttachments(crashId);
            if (crashAttachments.Status.Equals(ResponseStatus.Success))
            {
                // The rows are cleared by server crash id, and the new rows link back to the local
                // record through crashRecordId.
                this._dataProvider.DeleteAttachments(crashId);
                foreach (var item in crashAttachments?.Data)
                {
                    var attachment = new Attachment()
                    {
                        CrashId = crashId,
                        FilePath = item.FileUrl,
                        FileName = item.FileName,
                        IsSynced = 3,
                        AttachmentReferenceURL = item.FileUrl,
                        CrashRecordId = crashRecordId,
                        IsSaved = true,
                    };
                    this._dataProvider.SaveAttachment(attachment);
                }
            }
        }

        /// <summary>
        /// Returns false when any mandatory field is empty or whitespace in the crash, in any
        /// vehicle not removed, or in any casualty. A null vehicle list also counts as unfilled,
        /// but a null casualty list does not. For example, an empty mandatory field on a removed
        /// vehicle is ignored.
        /// </summary>
        public bool IsMandatoryFieldsFilled(CrashRecord crashDetails)
        {
            if (crashDetails.CrashDetails.Crash.FieldValues.Any(f => f.IsMandatory && string.IsNullOrWhiteSpace(f.Value)))
            {
                return false;
            }

            /* Vehicle data mandatory field check */
            if (crashDetails.CrashDetails.Vehicles == null || crashDetails.CrashDetails.Vehicles.Where(v => !v.IsRemoved).SelectMany(v => v.FieldValues).Any(f => f.IsMandatory && string.IsNullOrWhiteSpace(f.Value)))
            {
                return false;
            }

            if (crashDetails.CrashDetails.Casualties != null)
            {
                /* Person data mandatory field check */
                if (crashDetails.CrashDetails.Casualties.SelectMany(v => v.FieldValues).Any(f => f.IsMandatory && string.IsNullOrWhiteSpace(f.Value)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sends every locally deleted crash in one request. A denial (an Error carrying
        /// CRASH_DELETE_REQUEST_DENIED) leaves the list as it is, so it is sent again next sync.
        /// Question marks the records the server reports as wrong-versioned. Error marks the
        /// records not in MissedRecords as server failures. After Question, Success or Error, the
        /// list with these reasons goes to UpdateAndRemoveDeletedCrashes.
        /// </summary>
        private async Task DeleteCrashRecords()
        {
            try
            {
                var deletedCrashRecordsFromOfflineDB = this._dataProvider.GetDeletedCrashRecords();
                if (deletedCrashRecordsFromOfflineDB != null && deletedCrashRecordsFromOfflineDB.Any())
                {
                    var response = await this._client
                        .ProcessPostRequest<ResponseDto<CrashDeleteResponseType>>(Store.Config.CrashApiUrl + "/api/crashes/mobile", deletedCrashRecordsFromOfflineDB);
                    if (response.Status != ResponseStatus.Error || (response.Status == ResponseStatus.Error && !response.ResponseMessages.Any(x => x.MessageKey == "Messages.CRASH_DELETE_REQUEST_DENIED")))
                    {
                        if (response.Status == ResponseStatus.Question || response.Status == ResponseStatus.Error)
                        {
                            if (response.Status == ResponseStatus.Question)
                            {
                                deletedCrashRecordsFromOfflineDB.Where(x => response.Data != null && response.Data.WrongVersionedRecords.Contains(x.CrashId))
                                          .ToList().ForEach(x => x.FailureReason = (int)CrashDeleteResponseDenialReason.CrashRecordWasModifiedInMeantime);
                            }
                            else if (response.Status == ResponseStatus.Error)
                            {
                                var missedRecords = response.Data.MissedRecords;
                                deletedCrashRecordsFromOfflineDB.Where(x => !missedRecords.Contains(x.CrashId))
                                          .ToList().ForEach(x => x.FailureReason = (int)CrashDeleteResponseDenialReason.ServerOperationFailure);
                            }
                        }

                        if (response.Status == ResponseStatus.Question || response.Status == ResponseStatus.Success || response.Status == ResponseStatus.Error)
                        {
                            this._dataProvider.UpdateAndRemoveDeletedCrashes(deletedCrashRecordsFromOfflineDB);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs through the static Serilog Log rather than the injected logger.
                Log.Error($"Message : {ex.Message} Stack Trace : {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Fetches the server's attachment list for one crash. Any exception returns an empty
        /// response marked Error instead of throwing.
        /// </summary>
        public async Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId)
        {
            var attachments = new ResponseDto<List<FileInformationType>>();
            try
            {
                attachments = await this._client.ProcessGetRequest<ResponseDto<List<FileInformationType>>>(Store.Config.CrashApiUrl + "/api/attachments/crash/" + crashId.ToString());
            }
            catch (Exception ex)
            {
                attachments.Status = ResponseStatus.Error;
                Log.Error($"Message : {ex.Message} Stack Trace : {ex.StackTrace}");
            }

            return attachments;
        }

        /// <summary>
        /// Reads the maximum attachment count from application settings for every upload and sends
        /// it with the file. An exception is logged, and the empty response object is returned.
        /// </summary>
        public async Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId)
        {
            var crashAttachment = new ResponseDto<string>();
            try
            {
                var saveAttachmentPayload = new { Base64String = attachment.Base64String, FileName = attachment.FileName, FilePath = attachment.FilePath, CrashId = crashId, MaxAttachments = App.Database.GetApplicationSettingByKey("MAX_CRASH_ATTACHMENTS").Result };
                crashAttachment = await this._client.ProcessPostAttachmentRequest<ResponseDto<string>>(Store.Config.CrashApiUrl + "/api/attachments/crash", saveAttachmentPayload);
            }
            catch (Exception ex)
            {
                Log.Error($"Message : {ex.Message} Stack Trace : {ex.StackTrace}");
            }

            return crashAttachment;
        }

        /// <summary>
        /// Handles local attachment rows flagged IsDeleted, sending the delete requests
        /// concurrently with Parallel.ForEach. A row is removed locally only when the server
        /// returns true for its URL-encoded reference. Rows without a reference URL are never sent
        /// and stay flagged. A failure on one row is logged without stopping the others.
        /// </summary>
        public void DeleteAttachments()
        {
            var deletedAttachments = this._dataProvider.GetAttachments().Where(x => x.IsDeleted).ToList();
            if (deletedAttachments != null)
            {
                System.Threading.Tasks.Parallel.ForEach(deletedAttachments, (deletedRecord) =>
                {
                    try
                    {
                        if (deletedRecord.AttachmentReferenceURL != null && this._client.ProcessDeleteRequest<ResponseDto<bool>>(Store.Config.CrashApiUrl + "/api/attachments/crash/" + WebUtility.UrlEncode(deletedRecord.AttachmentReferenceURL)).Result.Data)
                        {
                            this._dataProvider.DeleteAttachment(deletedRecord.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.Error("Error at DeleteAttachments in ImaapSyncService. Error - ", ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Sends one record wrapped in a list and reads the first result. On success the server's
        /// status and row version are copied in. A Removed status deletes the local row by
        /// PrimaryKeyId. Any other status saves the record, taking the server id unless the status
        /// is Skipped. A Success with an empty list changes nothing locally.
        /// </summary>
        public async Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRisk(RouteRiskDataRecord routeRiskData, bool isDelete = false)
        {
            var result = new ResponseDto<List<RouteRiskSaveResultType>>();
            if (routeRiskData != null)
            {
                var payload = new List<RouteRiskData>
                {
                    new RouteRiskData
                    {
                        Id = routeRiskData.Id,
                        MasterId = routeRiskData.MasterId,
                        Description = routeRiskData.Description,
                        Lat = routeRiskData.Lat,
                        Long = routeRiskData.Long,
                        RowVersion = routeRiskData.RowVersion,
                        IsRemoved = routeRiskData.IsRemoved,
                    },
                };
                result = await this._client.ProcessPostRequest<ResponseDto<List<RouteRiskSaveResultType>>>(Store.Config.CrashApiUrl + "/api/routerisk/data", payload);
                if (result.Status == ResponseStatus.Success)
                {
                    if (result.Data.Count() > 0)
                    {
                        var responseSaveData = result.Data[0];
                        routeRiskData.Status = responseSaveData.Status;
                        routeRiskData.RowVersion = responseSaveData.RowVersion;
                        if (responseSaveData.Status == RouteRiskDataSaveStatus.Removed)
                        {
                            this._dataProvider.DeleteRouteRiskData(routeRiskData.PrimaryKeyId);
                        }
                        else
                        {
                            if (responseSaveData.Status != RouteRiskDataSaveStatus.Skipped)
                            {
                                // The server id is written to both Id and RouteRiskDataId, so
                                // later saves send the server's id.
                                routeRiskData.Id = routeRiskData.RouteRiskDataId = responseSaveData.Id;
                            }

                            this._dataProvider.SaveRouteRiskFeatureRecord(routeRiskData);
                        }
                    }
                }
                else
                {
                    // flag toggle to revert the change
                    if (isDelete)
                    {
                        // For example, a removal set IsRemoved to true. A failed save sets it back
                        // to false, and the None status keeps it out of the Pending filter of
                        // SyncRouteRiskRecords.
                        routeRiskData.IsRemoved = !routeRiskData.IsRemoved;
                        routeRiskData.Status = RouteRiskDataSaveStatus.None;
                    }
                    else
                    {
                        // Pending keeps a failed add or edit in the set that SyncRouteRiskRecords
                        // sends on the next run.
                        routeRiskData.Status = RouteRiskDataSaveStatus.Pending;
                    }

                    this._dataProvider.SaveRouteRiskFeatureRecord(routeRiskData);
                }
            }

            return result;
        }
    }
}
