/*
 * Drives a map-based form for adding or editing a route risk record: picking a feature type,
 * positioning a marker by GPS, map tap or an incoming message, and saving to the local store and
 * then through the persistence service. Location comes first from the last known fix, then from
 * four parallel GPS requests of rising accuracy that share one cancellation source; a Best result
 * or a map tap cancels the rest. SetLatLong is the single funnel that moves the marker, recenters
 * the map and rewrites Latitude/Longitude. Unsaved changes are detected by comparing a JSON
 * snapshot of the field values, taken on load and on save, with the current values.
 */
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// View model behind the add/edit route risk page; a positive routeRiskDataId selects edit
    /// mode, and BindRouteRiskData must be called after construction to fill the form.
    /// </summary>
    public class AddRouteRiskFeatureViewModel : BaseViewModel
    {
        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;
        private readonly ILogger _logger;
        /// <summary>
        /// Shared by every running location lookup; it stays null until the first GetLastLocation
        /// renews it, so GetGpsLocation relies on that renewal having happened.
        /// </summary>
        private CancellationTokenSource _cts;
        private long _routeRiskDataId;
        /// <summary>
        /// The tap and GPS flags let SetLatLong notice a GPS fix arriving right after a map tap;
        /// _mapExtentVisible is set only while BindRouteRiskData places the stored point.
        /// </summary>
        private bool _mapTapped;
        private bool _gpsTapped;
        private bool _mapExtentVisible;
        private bool _isSaved;
        /// <summary>
        /// JSON snapshot of the concatenated field values; it stays empty in add mode until the
        /// first save.
        /// </summary>
        private string _savedFieldValues { get; set; } = string.Empty;

        /// <summary>
        /// Last coordinate handed to SetLatLong; SetAnnotationsOnMap places the marker here.
        /// </summary>
        private LatLng latLng;
        /// <summary>
        /// Default zoom, also reapplied on every SetLatLong and when the default extent is a single
        /// point.
        /// </summary>
        private double _zoomLevel = Convert.ToDouble("14");
        private LatLng _centerLocation;
        private string _latitude;
        private string _longitude;
        private bool _isEditMode;
        private string _assignedRoad;
        private string _featureName;
        private RouteRiskMaster _selectedRouteRiskFeature;
        private bool _isValid;
        private ObservableCollection<Annotation> _annotations;
        private ObservableCollection<RouteRiskMaster> _routeRiskFeatures;

        private ICommand _didTapOnMapCommand;

        /// <summary>
        /// True whenever the current fields differ from the snapshot; in add mode before any save
        /// the snapshot is empty while the serialized string is at least two quote characters, so
        /// it is true.
        /// </summary>
        public bool ShowAlertOnExit => !AreFormFieldsEqual();

        public double ZoomLevel { get => _zoomLevel; set { SetProperty(ref _zoomLevel, value); } }

        public LatLng CenterLocation { get => _centerLocation; set { SetProperty(ref _centerLocation, value); } }

        public string Latitude
        {
            get => _latitude;
            set
            {
                // The value must be readable by double.Parse; "NaN" parses to NaN and is stored as
                // "0.00" instead.
                if (double.IsNaN(double.Parse(value)))
                {
                    value = "0.00";
                }

                SetProperty(ref _latitude, value);
            }
        }

        public string Longitude
        {
            get => _longitude;
            set
            {
                // Same NaN substitution as Latitude.
                if (double.IsNaN(double.Parse(value)))
                {
                    value = "0.00";
                }

                SetProperty(ref _longitude, value);
            }
        }

        public bool IsEditMode { get => _isEditMode; set { SetProperty(ref _isEditMode, value); } }

        public string AssignedRoad { get => _assignedRoad; set { SetProperty(ref _assignedRoad, value); } }

        public string FeatureName
        {
            get => _featureName;
            set
            {
                SetProperty(ref _featureName, value);
            }
        }

        public RouteRiskMaster SelectedRouteRiskFeature
        {
            get => _selectedRouteRiskFeature;
            set
            {
                SetProperty(ref _selectedRouteRiskFeature, value);
                // Only a picked feature type marks the form valid and so enables SaveCommand.
                IsValid = value != null;
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                // Raises CanExecuteChanged only on an actual change, and casts SaveCommand to
                // Command, so this setter must not run before the constructor assigns SaveCommand.
                if (value != _isValid)
                {
                    _isValid = value;
                    CrossUtility.RunAnonymousMethod(() =>
                    {
                        ((Command)SaveCommand).ChangeCanExecute();
                    });
                }
            }
        }

        public ObservableCollection<Annotation> Annotations
        {
            get => _annotations;
            set
            {
                SetProperty(ref _annotations, value);
            }
        }

        public ObservableCollection<RouteRiskMaster> RouteRiskFeatures
        {
            get => _routeRiskFeatures;
            set { SetProperty(ref _routeRiskFeatures, value); }
        }

        public ICommand CurrentLocationCommand { get; set; }

        public ICommand CancellationTokenCommand { get; set; }

        public ICommand IncidentLocationCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ShowWarningOnBackCommand { get; set; }

        /// <summary>
        /// Created lazily on first access; the map passes the tapped coordinate together with its
        /// screen point.
        /// </summary>
        public ICommand DidTapOnMapCommand => _didTapOnMapCommand ?? (_didTapOnMapCommand = new Command<(LatLng currentTap, Point currentScreenPoint)>(ExecuteDidTapOnMapCommand));

        public AddRouteRiskFeatureViewModel(
          IUIThreadService uiService,
          IConnectivity connectivity,
          ILogger logger,
          IMessagingCenter messagingCenter,
          IRemoteService remoteService,
          ILocalDataProvider localDataProvider,
          IImaapPersistence imaapMobilePersistence,
          long routeRiskDataId = 0)
          : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _logger = logger;
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            _routeRiskDataId = routeRiskDataId;
            // Only the id decides the mode, before any data is loaded; 0 means a new record.
            IsEditMode = _routeRiskDataId > 0;

            // Runs the location lookup on a thread-pool thread so GPS waits and the sleeps in
            // SetLatLong do not block the caller.
            CurrentLocationCommand = new Command(() =>
            {
                Task.Run(() => RunTasksGetCurrentLocation());
            });

            CancellationTokenCommand = new Command<bool>(RenewOrCancelToken);

            IncidentLocationCommand = new Command(() =>
            {
                OnIncidentLocationClicked();
            });

            ShowWarningOnBackCommand = new Command(async () =>
            {
                await ShowWarningOnBack();
            });

            // The Save button stays disabled until IsValid turns true when a feature type is
            // picked.
            SaveCommand = new Command(async () =>
            {
                await SaveRouteRiskFeature();
            }, () => { return IsValid; });

            CancelCommand = new Command(CancelChanges);

            // Gives the map an initial center and zoom before BindRouteRiskData moves it to the
            // record or the device position.
            SetMapExtent();

            //messages
            MessagingCenter.Subscribe<object>(this, "EVENT_GET_CURRENT_LOCATION", (sender) =>
            {
                // Another page can request a fresh device position through this message; it starts
                // the same lookup as CurrentLocationCommand.
                Task.Run(() => RunTasksGetCurrentLocation());
            });

            MessagingCenter.Subscribe<object, Feature>(this, "EVENT_SHOW_LOCATION_ON_MAP", (sender, args) =>
            {
                // Center holds longitude first and latitude second, while Location takes latitude
                // first, hence the swapped indexes.
                var location = new Xamarin.Essentials.Location(args.Center[1], args.Center[0]);
                SetLatLong(location);
            });
        }

        ~AddRouteRiskFeatureViewModel()
        {
            // Drops the message subscriptions so the messaging center stops calling into this
            // instance.
            MessagingCenter.Unsubscribe<object>(this, "EVENT_GET_CURRENT_LOCATION");
            MessagingCenter.Unsubscribe<object>(this, "EVENT_SHOW_LOCATION_ON_MAP");
        }

        /// <summary>
        /// Launch view.
        /// </summary>
        public void BindRouteRiskData()
        {
            // The feature list must be rebuilt before the stored MasterId is looked up in it
            // below.
            PopulateRouteRiskFeatures();

            if (_routeRiskDataId > 0)
            {
                var data = _localDataProvider.GetRouteRiskDataRecordById(_routeRiskDataId);
                if (data != null)
                {
                    Latitude = data.Lat;
                    Longitude = data.Long;
                    // Matches by id because the list was just rebuilt; with no match the selection
                    // becomes null and IsValid turns false.
                    SelectedRouteRiskFeature = RouteRiskFeatures.FirstOrDefault(x => x.RouteRiskFeatureId == data.MasterId);
                    AssignedRoad = data.Description;
                    var location = new Xamarin.Essentials.Location()
                    {
                        Latitude = Convert.ToDouble(data.Lat),
                        Longitude = Convert.ToDouble(data.Long)
                    };

                    // Makes SetLatLong pause 500 ms while placing the stored point, and is cleared
                    // straight after so later updates do not pause.
                    _mapExtentVisible = true;
                    SetLatLong(location);
                    _mapExtentVisible = false;

                    // Snapshot taken after all fields are set, so an untouched edit form reports
                    // no changes and ShowAlertOnExit is false.
                    _savedFieldValues = JsonConvert.SerializeObject(Latitude + Longitude + AssignedRoad + SelectedRouteRiskFeature?.ToString());
                }
            }
            else
            {
                // A new record starts at the device position.
                CurrentLocationCommand.Execute(null);
            }
        }

        /// <summary>
        /// Populate saved route risk features.
        /// </summary>
        private void PopulateRouteRiskFeatures()
        {
            // Copies Store.RouteRiskMasters into a fresh collection on every call, replacing the
            // one bound to the picker.
            RouteRiskFeatures = new ObservableCollection<RouteRiskMaster>(Store.RouteRiskMasters);
        }

        /// <summary>
        /// Set selected route risk feature category device type icon.
        /// </summary>
        public void SetRouteRiskFeature()
        {
            try
            {
                // Uses only the first category name; any exception, such as no selection or an
                // empty name list, is swallowed and leaves FeatureName and the marker as they
                // were.
                FeatureName = SelectedRouteRiskFeature.RouteRiskFeatureCategoryViewType.RouteRiskFeatureCategoryNames[0].Name;
                SetAnnotationsOnMap(SelectedRouteRiskFeature.IconFileName);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Save route risk feature record.
        /// </summary>
        private async Task SaveRouteRiskFeature()
        {
            IsBusy = true;
            // Only an existing local record for _routeRiskDataId is updated; when the lookup
            // returns null nothing is saved or shown.
            var routeRiskFeature = _localDataProvider.GetRouteRiskDataRecordById(_routeRiskDataId);
            if (routeRiskFeature != null)
            {
                // Empty road text is stored as an empty string and empty coordinates as "0.00".
                routeRiskFeature.MasterId = SelectedRouteRiskFeature?.RouteRiskFeatureId;
                routeRiskFeature.Description = !string.IsNullOrEmpty(AssignedRoad) ? AssignedRoad : string.Empty;
                routeRiskFeature.Lat = !string.IsNullOrEmpty(Latitude) ? Latitude : "0.00";
                routeRiskFeature.Long = !string.IsNullOrEmpty(Longitude) ? Longitude : "0.00";

                // The snapshot is refreshed before the remote save, so leaving afterwards no
                // longer prompts even if that save reports an error.
                _savedFieldValues = JsonConvert.SerializeObject(Latitude + Longitude + AssignedRoad + SelectedRouteRiskFeature?.ToString());
                _localDataProvider.SaveRouteRiskFeatureRecord(routeRiskFeature);
               
                // The local copy is written first, then handed to the persistence service, whose
                // response decides the messages and navigation below.
                var savedRecord = await _imaapMobilePersistence.SaveRouteRiskData(routeRiskFeature, false);
                IsBusy = false;
                _isSaved = true;

                if (IsEditMode)
                {
                    if (savedRecord.Status == ResponseStatus.Success)
                    {
                        // In edit mode a Skipped status on the first returned item lets the user
                        // download the record held remotely instead of keeping local edits.
                        if (savedRecord.Data[0].Status == RouteRiskDataSaveStatus.Skipped)
                        {
                            var result = await CrossUtility.GetRootPage().DisplayAlert("", ImaapMobile.DownloadLatestRecordMessage, ImaapMobile.Download, " ");
                            if (result)
                            {
                                IsBusy = true;
                                // Fetches only this record by id and copies its row version and
                                // fields over the local record, then rebinds the form so fields
                                // and snapshot show the downloaded values.
                                var response = await _remoteService.GetRouteRiskDataByIds(new List<long> { routeRiskFeature.Id });
                                var data = response.Data.FirstOrDefault();
                                routeRiskFeature.RowVersion = data.RowVersion;
                                routeRiskFeature.MasterId = data.MasterId;
                                routeRiskFeature.Lat = data.Lat;
                                routeRiskFeature.Long = data.Long;
                                routeRiskFeature.Description = data.Description;
                                routeRiskFeature.IsRemoved = data.IsRemoved;
                                _localDataProvider.SaveRouteRiskFeatureRecord(routeRiskFeature);

                                BindRouteRiskData();
                                IsBusy = false;
                            }
                        }
                        else
                        {
                            CrossUtility.RunAnonymousMethod(async () =>
                            {
                                await CrossUtility.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000);
                            });

                            CrossUtility.RunAnonymousMethod(async () =>
                            {
                                await CrossUtility.GetCurrentNavigation(true).PopAsync();
                            });
                        }
                    }
                    else if (savedRecord.Status == ResponseStatus.Error)
                    {
                        CrossUtility.RunAnonymousMethod(async () =>
                        {
                            await CrossUtility.ShowSnackbar(savedRecord.ResponseMessages.FirstOrDefault().MessageText, 5000);
                        });

                        CrossUtility.RunAnonymousMethod(async () =>
                        {
                            await CrossUtility.GetCurrentNavigation(true).PopAsync();
                        });
                    }
                }
                else
                {
                    if (savedRecord.Status == ResponseStatus.Success)
                    {
                        CrossUtility.RunAnonymousMethod(async () =>
                        {
                            await CrossUtility.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000);
                        });
                    }
                    else if (savedRecord.Status == ResponseStatus.Error)
                    {
                        CrossUtility.RunAnonymousMethod(async () =>
                        {
                            await CrossUtility.ShowSnackbar(savedRecord.ResponseMessages.FirstOrDefault().MessageText, 5000);
                        });
                    }

                    // After adding, the user lands on the records list when they hold the listing
                    // privilege, otherwise on the dashboard; this runs for success and error
                    // alike.
                    if (Store.Components.Contains(ComponentPrivilege.RecordsListing.ToString()))
                    {
                        CrossUtility.ResetAndGetMasterDetailPage(new CrashRecordsPage(false, 2));
                    }
                    else
                    {
                        CrossUtility.ResetAndGetMasterDetailPage(new Dashboard());
                    }
                }
            }
        }

        /// <summary>
        /// Open incident location popup.
        /// </summary>
        private void OnIncidentLocationClicked()
        {
            // Pushed without awaiting, so the command returns before the popup is shown.
            PopupNavigation.Instance.PushAsync(new IncidentLocationPopup());
        }

        /// <summary>
        /// Just check all fields were edited or not.
        /// </summary>
        private bool AreFormFieldsEqual()
        {
            // Concatenates the four values with no separator and serializes the result so it
            // matches the snapshot format written on load and save.
            var all = JsonConvert.SerializeObject(Latitude + Longitude + AssignedRoad + SelectedRouteRiskFeature?.ToString());
            // Reading ShowAlertOnExit therefore also overwrites _isSaved with this comparison.
            _isSaved = all.Equals(_savedFieldValues);
            return _isSaved;
        }

        /// <summary>
        /// Show warning when user navigates to previous page after editing route risk feature.
        /// </summary>
        private async Task ShowWarningOnBack()
        {
            // ShowAlertOnExit is evaluated first and resets _isSaved, so the second test reflects
            // that comparison rather than an earlier save.
            if (ShowAlertOnExit && !_isSaved)
            {
                var action = await CrossUtility.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle, ImaapMobile.ArfExitMessage, ImaapMobile.ConfirmationText, ImaapMobile.CancelText);
                if (action)
                {
                    await NavigateBackToPage();
                }
            }
            else
            {
                await NavigateBackToPage();
            }
        }

        /// <summary>
        /// Revert back to saved values.
        /// </summary>
        private void CancelChanges()
        {
            // In edit mode, reloads the stored record over the form; in add mode, behaves like the
            // back button with its unsaved-changes prompt.
            if (IsEditMode)
            {
                BindRouteRiskData();
            }
            else
            {
                ShowWarningOnBackCommand.Execute(null);
            }
        }

        /// <summary>
        /// When a new record is being added, go back to dashboard, otherwise to the previous page.
        /// </summary>
        private async Task NavigateBackToPage()
        {
            // A new record returns to a freshly reset dashboard; an edit pops back to the page
            // that opened it.
            if (!IsEditMode)
            {
                CrossUtility.ResetAndGetMasterDetailPage(new Dashboard());
            }
            else
            {
                await CrossUtility.GetCurrentNavigation(true).PopAsync();
            }
        }

        /// <summary>
        /// Get device current location.
        /// </summary>
        private async Task RunTasksGetCurrentLocation()
        {
            try
            {
                // The four GPS requests start only when GetLastLocation reports granted
                // permission, even if it found no last known fix.
                if (await GetLastLocation())
                {
                    // Low, Medium, High and Best requests run in parallel on the same token; each
                    // fix that arrives moves the marker, so the position refines as better results
                    // come in.
                    new Task(async () => {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Low);
                        }
                        catch (OperationCanceledException ex)
                        {
                            _logger.Error($"Operation canceled. Message : {ex.Message}");
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    new Task(async () => {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Medium);
                        }
                        catch (OperationCanceledException ex)
                        {
                            _logger.Error($"Operation canceled. Message : {ex.Message}");
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    new Task(async () => {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.High);
                        }
                        catch (OperationCanceledException ex)
                        {
                            _logger.Error($"Operation canceled. Message : {ex.Message}");
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    // The Best request cancels the shared token on success, so the others throw at
                    // their post-await check and are logged instead of overwriting the best fix.
                    new Task(async () =>
                    {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Best);
                        }
                        catch (OperationCanceledException ex)
                        {
                            _logger.Error($"Operation canceled. Message : {ex.Message}");
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Get Location error. Message : {ex.Message}");
                RenewOrCancelToken(false);
            }
        }

        private async Task<bool> GetLastLocation()
        {
            // Renewing cancels requests left from an earlier lookup or a map tap before new ones
            // start.
            RenewOrCancelToken(true);
            try
            {
                // Without granted permission the method returns false and no GPS requests are
                // made.
                if (DependencyService.Get<IPermissionService>().IsPermissionGranted)
                {
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        _gpsTapped = true;
                        SetLatLong(location);
                    }
                    // Returns true even when no cached location exists, so the fresh GPS requests
                    // still run.
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Message Error : {ex.Message} Stack Trace : {ex.StackTrace}");
                return false;
            }

            return false;
        }

        private async Task GetGpsLocation(GeolocationAccuracy accuracyType)
        {
            // Cancel if cancelled.
            _cts.Token.ThrowIfCancellationRequested();

            // Each request waits at most two seconds; the token is checked before and after
            // because GetLocationAsync here does not receive it.
            var location = await Geolocation.GetLocationAsync(new GeolocationRequest(accuracyType, TimeSpan.FromSeconds(2)));

            // Cancel if cancelled.
            _cts.Token.ThrowIfCancellationRequested();

            if (location != null)
            {
                // Only a Best fix ends the lookup; lower-accuracy fixes leave the remaining
                // requests running.
                if (accuracyType == GeolocationAccuracy.Best)
                {
                    _cts.Cancel();
                }
                _gpsTapped = true;
                SetLatLong(location);
            }
        }

        private void RenewOrCancelToken(bool renewToken = true)
        {
            if (renewToken)
            {
                // Cancels and disposes the old source before replacing it, so tasks holding the
                // old token see cancellation.
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
            }
            else
            {
                // Cancel-only keeps the current source, so pending requests stop and nothing new
                // starts until the next renewal.
                _cts?.Cancel();
            }
        }

        private void SetMapExtent()
        {
            // A preferred center stored for the user wins, together with that user's zoom level.
            var userDetail = App.Database.GetAllUserDetails();
            if (userDetail.PreferredMapCentreLat.HasValue && userDetail.PreferredMapCentreLon.HasValue)
            {
                CenterLocation = new LatLng((double)userDetail.PreferredMapCentreLat, (double)userDetail.PreferredMapCentreLon);
                ZoomLevel = Convert.ToDouble(userDetail.PreferredMapZoomLevel);
            }
            else
            {
                var extentJson = App.Database.GetDefaultMapExtent();
                // Otherwise the view is fitted to the default extent stored as JSON.
                MapExtent extent = JsonConvert.DeserializeObject<MapExtent>(extentJson);

                int mapWidth = 322; // width of Mapbox mobile
                const double radiusOfEarth = 6371;
                // Spherical law of cosines with coordinates divided by 57.2958 to turn degrees
                // into radians, using the extent's X and Y bounds as shown.
                double distance = radiusOfEarth * Math.Acos(Math.Sin(extent.XMin / 57.2958) * Math.Sin(extent.XMax / 57.2958) +
                                 Math.Cos(extent.XMin / 57.2958) * Math.Cos(extent.XMax / 57.2958) *
                                 Math.Cos(extent.YMax / 57.2958 - extent.YMin / 57.2958));

                // The zoom grows as the distance shrinks relative to the map width; sqrt(2·322²)
                // is about 455.4.
                ZoomLevel = Math.Floor(8 - Math.Log(1.6446 * distance / Math.Sqrt(2 * (mapWidth * mapWidth))) / Math.Log(2));
                // For a single-point extent the distance is 0 and the logarithm gives an infinite
                // or undefined zoom, so the fixed zoom of 14 replaces it.
                if (extent.XMin == extent.XMax && extent.YMin == extent.YMax)
                    ZoomLevel = Convert.ToDouble("14");
                // Centers on the midpoint of the extent, with Y used as latitude and X as
                // longitude.
                CenterLocation = new LatLng((extent.YMin + extent.YMax) / 2, (extent.XMin + extent.XMax) / 2);
            }
        }

        private void SetLatLong(Xamarin.Essentials.Location location)
        {
            latLng = new LatLng(location.Latitude, location.Longitude);
            // Every position update resets zoom to 14, overriding any zoom the user has set.
            ZoomLevel = Convert.ToDouble("14");

            // The marker shows the chosen feature's icon, or a plain pin before a feature type is
            // picked.
            if (SelectedRouteRiskFeature != null)
            {
                SetAnnotationsOnMap(SelectedRouteRiskFeature.IconFileName);
            }
            else
            {
                SetAnnotationsOnMap("pin.png");
            }

            // Both flags are set only when a GPS fix lands after a tap, since a tap clears
            // _gpsTapped; the calling thread then sleeps 1.5 s and the flags reset.
            if (_mapTapped && _gpsTapped)
            {
                Thread.Sleep(1500);
                _mapTapped = _gpsTapped = false;
            }

            // Set only by BindRouteRiskData while loading a stored point.
            if (_mapExtentVisible)
            {
                Thread.Sleep(500);
            }

            // Compares the previous field values, before they are overwritten below; an exact "0"
            // skips recentering, while "0.00" or null still recenters.
            if (Latitude != "0" && Longitude != "0")
            {
                CenterLocation = latLng;
            }

            // Four decimals, so a longitude of -0.127758 is shown and saved as "-0.1278"; the
            // marker keeps the unrounded coordinate.
            var roundOff = 4;
            Latitude = Convert.ToString(Math.Round(latLng.Lat, roundOff));
            Longitude = Convert.ToString(Math.Round(latLng.Long, roundOff));
        }

        private void ExecuteDidTapOnMapCommand((LatLng currentTap, Point currentScreenPoint) currentTap)
        {
            // A tap cancels pending GPS requests so a late fix cannot move the marker away from
            // the tapped point.
            RenewOrCancelToken(false);
            // Taps are ignored until a marker has been placed at least once.
            if (Annotations == null) return;

            // Marks this update as coming from the map so a GPS fix arriving afterwards triggers
            // the pause in SetLatLong.
            _mapTapped = true;
            _gpsTapped = false;
            SetLatLong(new Xamarin.Essentials.Location(currentTap.currentTap.Lat, currentTap.currentTap.Long));
        }

        private void SetAnnotationsOnMap(ImageSource icon)
        {
            // Replaces the whole collection with a single symbol at latLng, so the map shows
            // exactly one marker.
            Annotations = new ObservableCollection<Annotation>
            {
                new SymbolAnnotation
                {
                    Coordinates = latLng,
                    IconImage = (IconImageSource) icon
                }
            };
        }
    }
}
