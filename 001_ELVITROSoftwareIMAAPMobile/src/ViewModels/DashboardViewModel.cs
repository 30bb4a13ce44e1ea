/*
 * Loads the dashboard panels through separate Populate methods, each setting its own refreshing
 * flag and resetting it in a finally block, so a failed load still stops that panel's spinner
 * while the exception goes on to the caller. Data comes through the persistence service; online
 * results are handed to the local data provider to store, and route risks are then read from what
 * that provider returns. Commands open pages through the UI service, and crash and incident
 * selections go through OpenPreview, which first needs a positive local record id.
 * PopulateInitialData and PopulateRecentCrashesComponent both re-read PendingRecords from the
 * local provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Plugin.LatestVersion;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// The Dashboard's panels: recent crashes, latest incidents, route risks and the count of
    /// records waiting to be sent, from the server when online and the local store when not.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        private readonly IImaapPersistence _imaapPersistence;
        private readonly IImaapSyncService _imaapSyncService;
        private readonly ILocalDataProvider _localDataProvider;

        public DashboardViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService, IImaapPersistence imaapPersistence, IImaapSyncService imaapSyncService, ILocalDataProvider localDataProvider)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _imaapPersistence = imaapPersistence;
            _imaapSyncService = imaapSyncService;
            _localDataProvider = localDataProvider;

            // A selection that is not a Crash gets record id 0, so OpenPreview resolves the record
            // from crash.Id.
            SelectCrashRecordCommand = new Command<CrashViewType>(async crash =>
                await OpenPreview((crash as Crash)?.CrashRecordId ?? 0, crash.Id, id => new CrashPreviewPage(id)));
            IncidentSelectedCommand = new Command<IncidentRecordViewType>(async incident =>
                await OpenPreview(incident.CrashRecordId, incident.Id, id => new IncidentPreviewPage(id)));
            // Route risks are opened by the id passed in, with no lookup.
            SelectRouteRiskDataCommand = new Command<long>(id => uiService.PushPageToBasePage(new RouteRiskPreviewPage(id)));
            // The map page gets the records read from the local provider at the moment of the tap.
            RiskDataMapViewCommand = new Command(() => uiService.PushPageToBasePage(new RouteRiskMapViewPage(_localDataProvider.GetRouteRiskDataRecords())));
            // Resets the navigation root to the records list in unsynced mode instead of pushing a
            // page.
            PendingRecordsCommand = new Command(() => uiService.ResetAndGetMasterDetailPage(new CrashRecordsPage(isUnsynced: true)));
            AddIncidentCommand = new Command(() => uiService.PushPageToBasePage(new ReportIncidentPage()));
            ReportIncidentCommand = new Command(() => uiService.PushPageToBasePage(new ReportIncidentPage()));
            AddRouteRiskFeatureCommand = new Command(() => uiService.PushPageToBasePage(new AddRouteRiskFeaturePage()));
        }

        public ICommand SelectCrashRecordCommand { get; }
        public ICommand IncidentSelectedCommand { get; }
        public ICommand SelectRouteRiskDataCommand { get; }
        public ICommand RiskDataMapViewCommand { get; }
        public ICommand PendingRecordsCommand { get; }
        public ICommand AddIncidentCommand { get; }
        public ICommand ReportIncidentCommand { get; }
        public ICommand AddRouteRiskFeatureCommand { get; }

        private int pendingRecords;
        public int PendingRecords { get => pendingRecords; set => SetProperty(ref pendingRecords, value); }

        private List<CrashViewType> crashes = new List<CrashViewType>();
        public List<CrashViewType> Crashes { get => crashes; set => SetProperty(ref crashes, value); }

        private bool isRecentCrashesRefreshing;
        public bool IsRecentCrashesRefreshing { get => isRecentCrashesRefreshing; set => SetProperty(ref isRecentCrashesRefreshing, value); }

        private List<IncidentRecordViewType> incidents = new List<IncidentRecordViewType>();
        public List<IncidentRecordViewType> Incidents { get => incidents; set => SetProperty(ref incidents, value); }

        private bool isRefreshing;
        public bool IsRefreshing { get => isRefreshing; set => SetProperty(ref isRefreshing, value); }

        private List<RouteRiskViewType> routeRisks = new List<RouteRiskViewType>();
        public List<RouteRiskViewType> RouteRisks { get => routeRisks; set => SetProperty(ref routeRisks, value); }

        private bool isRiskDataRefreshing;
        public bool IsRiskDataRefreshing { get => isRiskDataRefreshing; set => SetProperty(ref isRiskDataRefreshing, value); }

        /// <summary>
        /// Starts loading the master data the forms need and counts the records waiting to be sent.
        /// </summary>
        public void PopulateInitialData()
        {
            // Not awaited, so the count below is read without waiting for the master data to load.
            _localDataProvider.LoadMasterDataAsync();
            PendingRecords = _localDataProvider.GetPendingCrashRecordCount();
        }

        /// <summary>
        /// Offers the store's newer version once a session.
        /// </summary>
        public async void RequestForAppUpdate()
        {
            // As an async void method no exception can reach a caller, so all are caught and
            // logged here.
            try
            {
                // The session flag is checked first, so the store is queried only while no offer
                // has been made this session.
                if (uiService.HasRequestedAppUpdate || await CrossLatestVersion.Current.IsUsingLatestVersion())
                {
                    return;
                }

                // Set before the alert is shown, so a second call while the dialog is open returns
                // early.
                uiService.HasRequestedAppUpdate = true;
                await uiService.OnUIThreadAsync(async () =>
                {
                    // Only the Update answer opens the store; No leaves things as they are.
                    if (await uiService.ShowInteractiveAlert(ImaapMobile.Update, ImaapMobile.AppUpdateMessage, ImaapMobile.Update, ImaapMobile.No, uiService.GetRootPage()))
                    {
                        await CrossLatestVersion.Current.OpenAppInStore();
                    }
                });
            }
            catch (Exception ex)
            {
                _Logger.Error(ex, "App update check failed");
            }
        }

        /// <summary>
        /// The latest crashes: online from the server, kept on the device for offline use and
        /// their details downloaded; offline from the device.
        /// </summary>
        public async Task PopulateRecentCrashesComponent()
        {
            IsRecentCrashesRefreshing = true;
            try
            {
                // The persistence call runs on the thread pool; a null result becomes an empty
                // list, so Count and Crashes are never null.
                var recentCrashes = await Task.Run(() => _imaapPersistence.GetRecentCrashes()) ?? new List<CrashViewType>();
                // Only a non-empty result while connected is stored and its details requested; an
                // empty list leaves the stored dashboard untouched.
                if (connectivity.IsConnected && recentCrashes.Count > 0)
                {
                    _localDataProvider.SaveCrashDashBoardAsync(recentCrashes);
                    _imaapSyncService.DownloadCrashRecords(recentCrashes.Select(c => c.Id).ToList());
                }

                Crashes = recentCrashes;
                // Re-read each time this panel loads so the pending badge stays current.
                PendingRecords = _localDataProvider.GetPendingCrashRecordCount();
            }
            finally
            {
                IsRecentCrashesRefreshing = false;
            }
        }

        /// <summary>
        /// The latest incidents, newest first.
        /// </summary>
        public async Task PopulateLatestIncidentComponent()
        {
            IsRefreshing = true;
            try
            {
                // An empty request is sent; a null answer becomes an empty list.
                var records = await _imaapPersistence.SearchForCrashes(new SearchCrashRequestType()) ?? new List<Crash>();
                // Sorted by CrashDate before mapping, using the same conversion as
                // CrashRecordsViewModel.
                Incidents = records.OrderByDescending(c => c.CrashDate).Select(c => CrashRecordsViewModel.ToIncident(c, _localDataProvider)).ToList();
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// The route risks: online the server's, merged with those still waiting to be sent.
        /// </summary>
        public async Task PopulateRouteRiskData()
        {
            IsRiskDataRefreshing = true;
            try
            {
                var result = await _imaapPersistence.GetAllRouteRiskData();
                // Connected with data: the list is what SaveAllRouteRiskRecords returns after
                // storing the server records; otherwise the stored records are used, including
                // when the server call returned nothing.
                var records = connectivity.IsConnected && result?.Data != null
                    ? _localDataProvider.SaveAllRouteRiskRecords(result.Data)
                    : _localDataProvider.GetRouteRiskDataRecords();
                // Records flagged as removed are hidden from the panel.
                RouteRisks = records.Where(r => !r.IsRemoved).Select(CrashRecordsViewModel.ToRouteRisk).ToList();
            }
            finally
            {
                IsRiskDataRefreshing = false;
            }
        }

        /// <summary>
        /// Opens the preview of a listed record; a record known only to the server is fetched and
        /// kept on the device first.
        /// </summary>
        private async Task OpenPreview(long crashRecordId, long crashId, Func<long, Page> previewPage)
        {
            // A zero or negative id means no local record is known yet; SetCrashRecordId resolves
            // one from the crash id.
            if (crashRecordId <= 0)
            {
                crashRecordId = await _localDataProvider.SetCrashRecordId(crashId);
            }

            // If the id is still not positive after the lookup, an alert is shown instead of a
            // page.
            if (crashRecordId > 0)
            {
                // The page factory is called only with a positive record id.
                uiService.PushPageToBasePage(previewPage(crashRecordId));
            }
            else
            {
                uiService.ShowNormalAlert(string.Empty, ImaapMobile.FailedToFetchRecord, uiService.GetRootPage());
            }
        }
    }
}
