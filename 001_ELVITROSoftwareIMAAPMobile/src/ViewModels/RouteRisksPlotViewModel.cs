/*
 * Plots route risk records as symbol annotations on a Mapbox map and reloads them for the visible
 * area. The first records come from the constructor list and are drawn by OnInit. Later records
 * come from the remote service when a feature is chosen, the search is cleared or the camera
 * moves. Each of those paths renews the shared cancellation token source and runs ShowRouteRisks
 * in the background, which replaces the record list and replots without resetting the zoom. Marker
 * taps map an index back into the current record list to open a preview page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    public class RouteRisksPlotViewModel : BaseViewModel
    {
        private LatLng _centerLocation;
        private readonly ILocalDataProvider _localDataProvider;
        private double zoomLevel;
        private List<RouteRiskDataRecord> routeRisks;
        private RouteRiskMasterViewType selectedFeature;
        /// <summary>
        /// Shared by every background load; RenewOrCancelToken replaces it, so only the most
        /// recently started load can pass its cancellation checks.
        /// </summary>
        private System.Threading.CancellationTokenSource cts;
        /// <summary>
        /// Record count at the last plot, used to wrap tapped marker indexes.
        /// </summary>
        private int lastAddedRouteRiskCount;
        private readonly IConnectivity _connectivity;
        private bool isShowDataVisible;
        /// <summary>
        /// Drops the feature filter and reloads through ShowRouteRisksCommand with a null feature,
        /// which requests master id 0 for the visible area.
        /// </summary>
        public ICommand ClearSearch => _clearSearch ??
                                       (_clearSearch = new Command(() =>
                                       {
                                           SelectedFeature = null;
                                           ShowRouteRisksCommand.Execute(null);
                                       }));
        public bool IsCancelVisible
        {
            get { return isCancelVisible; }
            set { SetProperty(ref isCancelVisible, value); }
        }
        private bool isCancelVisible;
        public RouteRiskMasterViewType SelectedFeature
        {
            get { return selectedFeature; }
            set
            {
                SetProperty(ref selectedFeature, value);
                // The cancel control shows only for a real selection; a feature whose Id is 0
                // counts as no selection.
                IsCancelVisible = selectedFeature != null && selectedFeature.Id != 0;
            }
        }
        public double ZoomLevel
        {
            get { return zoomLevel; }
            set { SetProperty(ref zoomLevel, value); }
        }
        public LatLng CenterLocation { get => _centerLocation; set => SetProperty(ref _centerLocation, value); }
        public ObservableCollection<SymbolAnnotation> Annotations { get; set; } = new ObservableCollection<SymbolAnnotation>();

        public bool IsShowDataVisible 
        { 
            get => isShowDataVisible; 
            set => SetProperty(ref isShowDataVisible, value); 
        }

        public ObservableCollection<RouteRiskMasterViewType> RouteRiskFeatures
        {
            get;
            set;
        }
        public IMapFunctions MapFunctions
        {
            get;
            set;
        }
        public ICommand DidTapOnMarkerCommand
        {
            get
            {
                return _didTapOnMarkerCommand ??
                       (_didTapOnMarkerCommand = new Command<string>(ExecuteDidTapOnMarkerCommand));
            }

        }
        private ICommand _didTapOnMarkerCommand;
        public ICommand ShowRouteRisksCommand
        {
            get
            {
                // Runs on every read of this property, not only when the command is first created,
                // so each binding lookup hides the show-data indicator.
                this.IsShowDataVisible = false;
                return _showRouteRisksCommand ??
                       (_showRouteRisksCommand = new Command<RouteRiskMasterViewType>((feature) =>
                       {
                           RenewOrCancelToken();
                           // Bounds are read on the calling thread before the task starts, whereas
                           // camera moves read them inside the background task.
                           var visibleBounds = MapFunctions?.GetVisibleBounds();
                           SelectedFeature = feature;
                           Task.Run(async () =>
                           {
                               await ShowRouteRisks(visibleBounds, feature == null ? 0 : feature.RouteRiskFeatureId).ConfigureAwait(false);
                           }, cts.Token);
                       }));
            }
        }

        private ICommand _showRouteRisksCommand;

        public ICommand CameraMovedCommand
        {
            get
            {
                return _cameraMovedCommand ??
                       (_cameraMovedCommand = new Command(() =>
                       {
                           RenewOrCancelToken();
                           Task.Run(() =>
                           {
                               IsShowDataVisible = true;
                               var visibleBounds = MapFunctions?.GetVisibleBounds();
                               ShowRouteRisks(visibleBounds, SelectedFeature == null ? 0 : SelectedFeature.RouteRiskFeatureId).ConfigureAwait(false);
                           }, cts.Token);
                       }));

            }

        }

        private ICommand _cameraMovedCommand;
        private ICommand _clearSearch;

        /// <summary>
        /// Passes null for every dependency, so the record list is null and OnInit plots nothing.
        /// </summary>
        public RouteRisksPlotViewModel() : this(null, null, null, null, null, null, null)
        {
        }

        public RouteRisksPlotViewModel(IUIThreadService uiService,
            IConnectivity connectivity,
            ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService,
            ILocalDataProvider localDataProvider,
            List<RouteRiskDataRecord> routeRisks
            ) : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _connectivity = connectivity;
            _localDataProvider = localDataProvider;
            this.routeRisks = routeRisks;
        }
        public void OnInit()
        {
            // Plots the constructor-supplied records off the calling thread and fits zoom and
            // center to them.
            Task.Run(() =>
            {
                PlotRouteRisks(true);
            }).ConfigureAwait(false);
        }


        public void PlotRouteRisks(bool resetZoomLevel = true)
        {
            var masters = Store.RouteRiskMasters;
            List<SymbolAnnotation> annotations = new List<SymbolAnnotation>();
            // Returning here leaves Annotations and lastAddedRouteRiskCount as the previous plot
            // set them.
            if (routeRisks == null)
            {
                return;
            }
            routeRisks.ForEach(x =>
            {
                // Matches the record's MasterId against RouteRiskFeatureId; SingleOrDefault throws
                // if two masters share that id.
                var routeRiskMaster = masters.SingleOrDefault(y => y.RouteRiskFeatureId == x.MasterId);
                ImageSource source;
                // The master's file name is used only when it has an icon and a non-empty file
                // name; otherwise the default pin image is shown.
                if (routeRiskMaster.Icon != null && !string.IsNullOrEmpty(routeRiskMaster.IconFileName))
                {
                    source = routeRiskMaster.IconFileName;
                }
                else
                {
                    source = "pin.png";
                }
                annotations.Add(new SymbolAnnotation()
                {
                    IconImage = source,
                    Coordinates = new LatLng(Convert.ToDouble(x.Lat), Convert.ToDouble(x.Long)),

                });
            });
            lastAddedRouteRiskCount = routeRisks.Count;
            if (resetZoomLevel)
            {
                // Only the initial plot fits the view; reloads pass false so the user's current
                // zoom and center stay.
                CalculateZoomLevelAndCenterLocationForCluster(annotations);
            }

            // The full list is built first, so the bound collection is only cleared and refilled
            // inside this one call.
            ThreadHelper.RunAnonymousMethod(() =>
            {
                Annotations.Clear();
                annotations.ForEach(x =>
                {
                    Annotations.Add(x);
                });

                OnPropertyChanged(nameof(Annotations));
            });


        }
        public void PopulateRouteRiskFeature(string featureName = "")
        {
            try
            {
                // Only the stored name side is lowercased, trimmed and stripped of spaces, so
                // featureName must already be in that form to match; the empty default matches
                // every master with a language 1 name.
                var features = Store.RouteRiskMasters.Where(x => x.RouteRiskFeatureViewType.RouteRiskFeatureNames
                .FirstOrDefault(y => y.LanguageId == 1).Name
                .ToLower().Trim().Replace(" ", "").Contains(featureName)).Select(x => new RouteRiskMasterViewType()
                {
                    Icon = x.Icon != null ? x.IconFileName : "pin.png",
                    Id = x.Id,
                    RouteRiskFeatureId = x.RouteRiskFeatureId,
                    RouteRiskFeatureName = x.RouteRiskFeatureViewType.RouteRiskFeatureNames.FirstOrDefault(b => b.LanguageId == 1).Name
                }).ToList();

                RouteRiskFeatures = new ObservableCollection<RouteRiskMasterViewType>(features);
                OnPropertyChanged(nameof(RouteRiskFeatures));
            }
            catch (Exception ex)
            {
                // Any failure, such as a master without a language 1 name, is logged and leaves
                // RouteRiskFeatures unchanged.
                _Logger.Error("Message : " + ex.Message);
            }
        }

        private void ExecuteDidTapOnMarkerCommand(string index)
        {
            if (int.TryParse(index, out int result))
            {
                // Wraps the index into the last plotted range, e.g. with 5 plotted records index
                // "7" gives 7 % 5 = 2.
                result = result % lastAddedRouteRiskCount;
                // A load may have replaced routeRisks with a shorter list since the last plot, so
                // the wrapped index is checked against the current list.
                if (result < routeRisks.Count)
                {
                    ThreadHelper.GetCurrentNavigation(true).PushAsync(new RouteRiskPreviewPage(routeRisks[result]));
                }
            }
        }

        /// <summary>
        /// Expects at least one annotation, because LINQ Average, Min and Max throw on an empty
        /// sequence.
        /// </summary>
        private void CalculateZoomLevelAndCenterLocationForCluster(List<SymbolAnnotation> annotations)
        {
            var latAvg = annotations.Average(x => x.Coordinates.Lat);
            var longAvg = annotations.Average(x => x.Coordinates.Long);
            CenterLocation = new LatLng(latAvg, longAvg);
            var mapExtent = new MapExtent();
            // X bounds come from latitude and Y bounds from longitude.
            mapExtent.XMin = annotations.Min(x => x.Coordinates.Lat);
            mapExtent.XMax = annotations.Max(x => x.Coordinates.Lat);
            mapExtent.YMin = annotations.Min(x => x.Coordinates.Long);
            mapExtent.YMax = annotations.Max(x => x.Coordinates.Long);
            // Backs off three levels from the fitted zoom and clamps to 0..14, e.g. a fitted 10
            // gives 7, 2 gives 0 and 20 gives 14.
            ZoomLevel = Math.Min(Math.Max(0, mapExtent.ZoomToBounds(660) - 3), int.Parse("14"));
        }

        private async Task ShowRouteRisks(LatLngBounds? visibleBounds, long routeRiskFeatureId)
        {
            try
            {
                // Reads the token of whichever source is current when the task runs, so a later
                // renewal cancels it.
                var token = cts.Token;
                IsBusy = true;
                // Returning here still runs the finally block, so IsBusy is reset.
                if (!visibleBounds.HasValue)
                {
                    return;
                }

                // Checked before and after the remote call so a superseded load never replaces
                // routeRisks.
                token.ThrowIfCancellationRequested();
                var data = await _remoteService.GetRouteRiskDataByFeatureAndVisibleBounds(new RouteRiskDataSearchViewType()
                {
                    MasterId = routeRiskFeatureId,
                    NortheastLat = visibleBounds.Value.NorthEast.Lat,
                    NortheastLong = visibleBounds.Value.NorthEast.Long,
                    SouthWestLat = visibleBounds.Value.SouthWest.Lat,
                    SouthWestLong = visibleBounds.Value.SouthWest.Long
                });
                token.ThrowIfCancellationRequested();
                // Each fetched item becomes a record carrying its server Id as RouteRiskDataId,
                // replacing the list that marker taps index into.
                routeRisks = data.Data.Select(x => new RouteRiskDataRecord(x) { RouteRiskDataId = x.Id }).ToList();

                PlotRouteRisks(false);
            }
            catch (Exception ex)
            {

                // Cancellation exceptions from the token checks also land here and are only
                // logged.
                _Logger.Error("Message : " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Renewing cancels and disposes the old source before creating a new one; passing false
        /// only cancels, leaving no fresh token.
        /// </summary>
        private void RenewOrCancelToken(bool renewToken = true)
        {
            if (renewToken)
            {
                cts?.Cancel();
                cts?.Dispose();
                cts = new System.Threading.CancellationTokenSource();
            }
            else
            {
                cts?.Cancel();
            }

        }
    }

}
