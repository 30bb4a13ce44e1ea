/*
 * Fills three lists for the records page: crashes and incidents from one crash search, and route
 * risks. OnInitPopulateCrashData sends the saved search through the persistence layer. When
 * online, it writes the answer into the local store and then runs the same query on the store. It
 * can then drop completed rows, and it builds the incident rows from the same crashes.
 * PopulateRouteRisks follows the same pattern, saving first and then reading the store. Each list
 * is replaced on the UI thread and announced by property change. Row commands resolve the local
 * record id before they push a preview or edit page.
 */
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// The records list: crashes, incidents and route risks, filtered by the saved search, with
    /// edit, open and delete of a row.
    /// </summary>
    public class CrashRecordsViewModel : BaseViewModel
    {
        private const double _cellWidth = 86;
        /// <summary>
        /// A crash whose Status equals this value counts as synced; the unsynced list leaves such
        /// rows out.
        /// </summary>
        private const short _syncedStatus = (short)CrashRecordStatus.Completed;
        private readonly IImaapPersistence _imaapMobilePersistence;
        private readonly ILocalDataProvider _localDataProvider;
        /// <summary>
        /// Set once by the constructor; when true, only crashes whose Status differs from Completed
        /// are listed.
        /// </summary>
        private readonly bool _isUnsynced;
        private bool _hasSearched;
        private bool _isCrashesRefreshing;
        private bool _isRouteBusy;

        public ObservableCollection<Crash> Crashes { get; private set; } = new ObservableCollection<Crash>();

        public ObservableCollection<IncidentRecordViewType> Incidents { get; private set; } = new ObservableCollection<IncidentRecordViewType>();

        public ObservableCollection<RouteRiskViewType> RouteRisks { get; private set; } = new ObservableCollection<RouteRiskViewType>();

        public bool CanDelete { get; }

        public bool CanEdit { get; }

        /// <summary>
        /// Width of a row's swipe menu: 86 for each action the user may take.
        /// </summary>
        public double SlideWidth { get; }

        public bool HasSearched { get => _hasSearched; set => SetProperty(ref _hasSearched, value); }

        public bool IsCrashesRefreshing { get => _isCrashesRefreshing; set => SetProperty(ref _isCrashesRefreshing, value); }

        public bool IsRouteBusy { get => _isRouteBusy; set => SetProperty(ref _isRouteBusy, value); }

        /// <summary>
        /// The rows DeleteCommand deletes; a row never uploaded carries its CrashRecordId and
        /// RowVersion -111.
        /// </summary>
        public List<CrashDeleteRequest> DeleteRequestParams { get; set; }

        public ICommand DeleteCommand { get; }

        public ICommand EditCommand { get; }

        public ICommand SelectCommand { get; }

        public ICommand SelectIncidentCommand { get; }

        public ICommand RiskDataSelectCommand { get; }

        public ICommand SearchCommand { get; }

        public CrashRecordsViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, IImaapPersistence imaapMobilePersistence, ILocalDataProvider localDataProvider, bool isUnsynced = false)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _imaapMobilePersistence = imaapMobilePersistence;
            _localDataProvider = localDataProvider;
            _isUnsynced = isUnsynced;

            // A missing privilege row leaves both CanDelete and CanEdit false, so the row offers
            // no swipe action.
            MobileMasterData privileges = _localDataProvider.GetUserPrivilege();
            CanDelete = privileges?.CanDeleteCrash ?? false;
            CanEdit = privileges?.IsUserHasSaveCrashPrivilege ?? false;
            // With both privileges the menu is 2 × 86 = 172 wide, with one it is 86, and with none
            // it is 0.
            SlideWidth = ((CanDelete ? 1 : 0) + (CanEdit ? 1 : 0)) * _cellWidth;

            // DeleteRecords reads DeleteRequestParams when the command runs, so the page must fill
            // that list before it executes the command.
            DeleteCommand = new Command(async () => await DeleteRecords());
            // Takes object because crash, incident and route-risk rows share this command;
            // EditRecord picks the page by the row's runtime type.
            EditCommand = new Command<object>(async row => await EditRecord(row));
            // The page is built only after GetCrashRecordId is awaited, which can download the
            // record first.
            SelectCommand = new Command<Crash>(async crash =>
                OpenPage(new CrashPreviewPage(await GetCrashRecordId(crash.Id, crash.CrashRecordId))));
            SelectIncidentCommand = new Command<IncidentRecordViewType>(async incident =>
                OpenPage(new IncidentPreviewPage(await GetCrashRecordId(incident.Id, incident.CrashRecordId))));
            // Needs no lookup, since RouteRiskDataId already holds the local key set in
            // ToRouteRisk.
            RiskDataSelectCommand = new Command<RouteRiskViewType>(routeRisk => OpenPage(new RouteRiskPreviewPage(routeRisk.RouteRiskDataId)));
            // Opens the search page as a modal; the lists are read again only when
            // OnInitPopulateCrashData runs.
            SearchCommand = new Command(() => uiService.PushModal(new CrashSearchPage(), true));
        }

        /// <summary>
        /// Lists the crashes that match the saved search: from the server when online (merged into
        /// the local store, which keeps the rows not yet uploaded), else from the local store.
        /// </summary>
        public async Task OnInitPopulateCrashData()
        {
            try
            {
                // Set before any await and cleared after the catch, so the refresh indicator stops
                // even when a step throws.
                IsCrashesRefreshing = true;
                SearchCrashParameter parameter = _localDataProvider.GetSearchCrashParameterAsync(true);
                // When no search is stored, HasSearched is false and the query goes out with a
                // null reference number and dates and severity 0.
                HasSearched = parameter != null;
                var query = new SearchCrashRequestType
                {
                    CrashReferenceNumber = parameter?.ReferenceNumber,
                    CrashSeverity = parameter?.SeverityType?.Id ?? 0,
                    FromDate = parameter?.StartDate,
                    ToDate = parameter?.EndDate
                };

                // Deletes still queued are read first: the server may list them until the sync,
                // which runs alongside, has sent them.
                var queuedDeletes = _localDataProvider.GetDeletedCrashRecords().Select(d => d.CrashId).ToList();
                // When offline, this answer is the list shown; when online, it only feeds the
                // local store.
                List<Crash> crashes = await _imaapMobilePersistence.SearchForCrashes(query);
                if (connectivity.IsConnected)
                {
                    // Rows whose id is in queuedDeletes are not written, so a deleted record does
                    // not come back; a null answer is passed on as null.
                    _localDataProvider.SaveAllCrashRecordsAsync(crashes?.Where(c => !queuedDeletes.Contains(c.Id)).ToList());
                    // The rows shown are the store's answer to the same query, so they include
                    // rows the server did not return.
                    crashes = _localDataProvider.SearchForCrashes(query);
                }

                if (_isUnsynced)
                {
                    crashes = crashes.Where(c => c.Status != _syncedStatus).ToList();
                }

                // Incidents come from the same filtered crashes, so both lists show the same
                // records; each row looks up its severity and test bed names in the store.
                var incidents = crashes.Select(crash => ToIncident(crash, _localDataProvider)).ToList();
                // The collections are replaced, not changed, and the binding learns of it through
                // the two property notifications.
                uiService.RunAnonymousMethod(() =>
                {
                    Crashes = new ObservableCollection<Crash>(crashes);
                    Incidents = new ObservableCollection<IncidentRecordViewType>(incidents);
                    OnPropertyChanged(nameof(Crashes));
                    OnPropertyChanged(nameof(Incidents));
                });
            }
            catch (Exception ex)
            {
                // Errors are only logged; Crashes and Incidents keep their earlier contents.
                _Logger.Error("Error at OnInitPopulateCrashData.\nMessage : " + ex.Message + "\nStack Trace : " + ex.StackTrace);
            }

            IsCrashesRefreshing = false;
        }

        /// <summary>
        /// Lists the route risks kept on the device, refreshed from the server first when online.
        /// </summary>
        public async Task PopulateRouteRisks()
        {
            try
            {
                IsRouteBusy = true;
                if (connectivity.IsConnected)
                {
                    // The server's route risks are stored before the read below, so the list
                    // always comes from the store; records marked IsRemoved are then left out.
                    _localDataProvider.SaveAllRouteRiskRecords((await _imaapMobilePersistence.GetAllRouteRiskData()).Data);
                }

                var routeRisks = _localDataProvider.GetRouteRiskDataRecords().Where(r => !r.IsRemoved).Select(ToRouteRisk).ToList();
                uiService.RunAnonymousMethod(() =>
                {
                    RouteRisks = new ObservableCollection<RouteRiskViewType>(routeRisks);
                    OnPropertyChanged(nameof(RouteRisks));
                });
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at PopulateRouteRisks.\nMessage : " + ex.Message + "\nStack Trace : " + ex.StackTrace);
            }

            IsRouteBusy = false;
        }

        /// <summary>
        /// Deletes DeleteRequestParams (on the server first when online, else queued) and hands
        /// the answer to the page.
        /// </summary>
        private async Task DeleteRecords()
        {
            // The second argument is true only when the device is offline.
            var response = await _imaapMobilePersistence.DeleteCrashRecords(DeleteRequestParams, !connectivity.IsConnected);
            // Subscribers to EVENT_LAUNCH_CRASH_DELETE get the response with its list of ids; this
            // view model does not reload its lists here.
            messagingCenter.Send<object, ResponseDto<List<long>>>(this, App.EVENT_LAUNCH_CRASH_DELETE, response);
        }

        private async Task EditRecord(object row)
        {
            // A row of any other type matches no case, and nothing opens.
            switch (row)
            {
                case Crash crash:
                    // Crash rows open the crash form and incident rows the incident form, both
                    // with the local record id.
                    OpenPage(new CrashPrimaryPage(await GetCrashRecordId(crash.Id, crash.CrashRecordId)));
                    break;
                case IncidentRecordViewType incident:
                    OpenPage(new ReportIncidentPage(await GetCrashRecordId(incident.Id, incident.CrashRecordId)));
                    break;
                case RouteRiskViewType routeRisk:
                    OpenPage(new AddRouteRiskFeaturePage(routeRisk.RouteRiskDataId));
                    break;
            }
        }

        /// <summary>
        /// The local record of a row. A row listed by the server has none yet (CrashRecordId 0),
        /// so it is found, or downloaded, by the server's crash id.
        /// </summary>
        private async Task<long> GetCrashRecordId(long crashId, long crashRecordId)
        {
            // A row with CrashRecordId 12 opens record 12 at once; a row with 0 and crash id 5000
            // gets its id from SetCrashRecordId(5000).
            return crashRecordId > 0 ? crashRecordId : await _localDataProvider.SetCrashRecordId(crashId);
        }

        private void OpenPage(Page page)
        {
            // Wrapped in RunAnonymousMethod so the push runs on the UI thread, also when it is
            // called after an await.
            uiService.RunAnonymousMethod(async () => await uiService.GetCurrentNavigation(true).PushAsync(page));
        }

        /// <summary>
        /// A listed route risk, with its feature's name and icon.
        /// </summary>
        internal static RouteRiskViewType ToRouteRisk(RouteRiskDataRecord record)
        {
            // The feature is matched on RouteRiskFeatureId equal to MasterId; with no match the
            // feature name is null and the icon falls back to pin.png.
            var master = Store.RouteRiskMasters.FirstOrDefault(m => m.RouteRiskFeatureId == record.MasterId);
            // ReferenceNumber is the record's Id as text, and the feature name is the one whose
            // LanguageId is 1.
            return new RouteRiskViewType
            {
                // The local key, which the preview and edit pages look the record up by.
                RouteRiskDataId = record.PrimaryKeyId,
                ReferenceNumber = record.Id.ToString(),
                RouteRiskFeatureName = master?.RouteRiskFeatureViewType?.RouteRiskFeatureNames?.FirstOrDefault(n => n.LanguageId == 1)?.Name,
                AssignedRoad = record.Description,
                Icon = master?.Icon != null ? master.IconFileName : "pin.png",
                Status = record.Status
            };
        }

        /// <summary>
        /// A listed incident, with its severity's and test bed's names.
        /// </summary>
        internal static IncidentRecordViewType ToIncident(Crash crash, ILocalDataProvider localDataProvider)
        {
            // Date and time are formatted for display; severity and test bed names are null when
            // their lookup id finds no row, and RowVersion is copied as it is.
            return new IncidentRecordViewType
            {
                Id = crash.Id,
                CrashRecordId = crash.CrashRecordId,
                NumberOfVehicles = crash.NumberOfVehicles,
                ReferenceNumber = crash.ReferenceNumber,
                CrashDate = crash.CrashDate.FormatDateForApplication(),
                CrashTime = ((long?)crash.CrashTime).FormatTimeForApplication(),
                Severity = localDataProvider.GetLookupDetailValuesByLookupId(crash.CrashSeverityId)?.LookupValue,
                CrashSeverityId = crash.CrashSeverityId,
                ImageUrl = crash.ImageUrl,
                Testbed = localDataProvider.GetLookupDetailValuesByLookupId(crash.TestBedId)?.LookupValue,
                Status = (CrashRecordStatus)crash.Status,
                RowVersion = crash.RowVersion
            };
        }
    }
}
