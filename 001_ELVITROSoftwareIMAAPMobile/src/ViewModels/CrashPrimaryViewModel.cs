/*
 * Drives the page where a crash's location, date and time are chosen or edited, plus, for users
 * holding the ReportIncidentForTO privilege, severity level, rationale, test-bed area and
 * sub-area. The constructor wires the commands and message subscriptions and centres the map, and
 * BindCrashDetails must run next: it loads field ids and pickers, fills in either the stored
 * values or the current time and a GPS fix, and clears IsBusy. Map taps, location messages and a
 * burst of GPS requests sharing one cancellation token all end in SetLatLong, which replaces the
 * single pin and rounds the coordinates. Saving writes the values into the stored record's form
 * fields by the ids found at bind time, saves the record and its listing row, then navigates
 * according to privilege. A snapshot string taken at load and at save is compared on back
 * navigation to decide whether to warn about unsaved changes.
 */
using SelviVik.Xamarin;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using static ELVITRO.Software.IMAAPMobile.Models.Enums;
using LookupDetail = ELVITRO.Software.IMAAPMobile.Models.LookupDetail;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Holds the crash's location, date and time, and for TO users the severity and test-bed
    /// choices, for one crash record. CrashRecordId 0 means a new record; any positive id means
    /// edit mode.
    /// </summary>
    public class CrashPrimaryViewModel : ArfBaseViewModel
    {
        public enum ActionState
        {
            None,
            AddPointAnnotation,
        }

        /// <summary>
        /// Starting zoom until SetMapExtent replaces it from the user's preferences or the default
        /// extent.
        /// </summary>
        private double _zoomLevel = Convert.ToDouble("14");
        private string _selectedCrashDate;
        private string _selectedCrashTime;
        private string _latitude;
        private string _longitude;
        private string _timeFormat;
        private bool _isValid;
        private DateTime? _crashDate;
        private TimeSpan _crashTime;
        /// <summary>
        /// Defaults to adding a point annotation; nothing in this class changes it, so it is only
        /// read through CurrentAction.
        /// </summary>
        private ActionState _currentAction = ActionState.AddPointAnnotation;
        /// <summary>
        /// Set by a map tap and cleared with _gpsTapped in SetLatLong; while both are true, the
        /// next SetLatLong call pauses before it moves the map.
        /// </summary>
        private bool _mapTapped;
        private bool _gpsTapped;
        /// <summary>
        /// Set to true only around the SetLatLong call that restores a stored location in edit
        /// mode, which makes SetLatLong pause 500 ms before it recentres.
        /// </summary>
        private bool mapExtentVisible;
        /// <summary>
        /// Result of the last TO validation in SaveCrashDetails, which NavigateToPageOnPrivilege
        /// also reads. It starts true, so users who are not TO always pass.
        /// </summary>
        private bool _areAllFieldsFilled = true;

        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;
        private readonly Serilog.ILogger _logger;

        private ICommand _zoomCommand;
        private LatLng _centerLocation;
        private ObservableCollection<Annotation> _annotations;
        private LookupDetail _selectedSeverityLevel;
        private LookupDetail _selectedTestBedArea;
        private LookupDetail _selectedTestBedSubArea;
        private ICommand _didTapOnMapCommand;
        /// <summary>
        /// Shared by every GPS request and replaced on each renewal. A map tap or a high-accuracy
        /// fix cancels it, and cancelled requests then stop at their next check.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isUserTO;
        private string _addMoreText;
        private bool _isSMLL;
        private bool _showAddAttachments;
        private bool _areSubAreasAvailable;

        /// <summary>
        /// Maps field internal names such as "CrashDate" or "LocationNorthing" to form field ids.
        /// It is filled in BindCrashDetails, and every read and write of the record's FieldValues
        /// looks ids up here, so it must be bound before saving.
        /// </summary>
        private IDictionary<string, long> _primaryFields;
        /// <summary>
        /// Copy of the record's field values with lookup lists and descriptions attached.
        /// PopulateDependentPicker and ShowDescription read it, and it is set only for TO users.
        /// </summary>
        private List<FormFieldValueViewType> _crashFormFields;
        private ObservableCollection<LookupDetail> _severityLevels;
        private ObservableCollection<LookupDetail> _testBedAreas;
        private ObservableCollection<LookupDetail> _testBedSubAreas;
        private string _severityRationale;
        /// <summary>
        /// Background load of the severity and test-bed pickers. The edit path awaits it before it
        /// selects the stored lookup values.
        /// </summary>
        private Task populatePickerTask;

        public string SelectedCrashDate
        {
            get { return _selectedCrashDate; }
            set { SetProperty(ref _selectedCrashDate, value); }
        }
        public string SelectedCrashTime
        {
            get { return _selectedCrashTime; }
            set { SetProperty(ref _selectedCrashTime, value); }
        }

        public LookupDetail SelectedSeverityLevel
        {
            get { return _selectedSeverityLevel; }
            set { SetProperty(ref _selectedSeverityLevel, value); }
        }

        public LookupDetail SelectedTestBedArea
        {
            get { return _selectedTestBedArea; }
            set { SetProperty(ref _selectedTestBedArea, value); }
        }

        public LookupDetail SelectedTestBedSubArea
        {
            get { return _selectedTestBedSubArea; }
            set { SetProperty(ref _selectedTestBedSubArea, value); }
        }

        public string AddMoreText
        {
            get { return _addMoreText; }
            set { SetProperty(ref _addMoreText, value); }
        }

        public bool IsSMLL
        {
            get { return _isSMLL; }
            set { SetProperty(ref _isSMLL, value); }
        }

        public bool ShowAddAttachments
        {
            get { return _showAddAttachments; }
            set { SetProperty(ref _showAddAttachments, value); }
        }

        public bool AreSubAreasAvailable
        {
            get { return _areSubAreasAvailable; }
            set { SetProperty(ref _areSubAreasAvailable, value); }
        }

        public string Latitude
        {
            get { return _latitude; }
            set
            {
                // double.Parse throws on null or unparsable text, so only numeric strings are
                // accepted. "NaN" is stored as "0.00".
                if (double.IsNaN(double.Parse(value))) value = "0.00";
                SetProperty(ref _latitude, value);
            }
        }

        public string Longitude
        {
            get { return _longitude; }
            set
            {
                // Same rule as Latitude: the text must parse, and NaN becomes "0.00".
                if (double.IsNaN(double.Parse(value))) value = "0.00";
                SetProperty(ref _longitude, value);
            }
        }

        /// <summary>
        /// NextCommand's and AddAttachmentsCommand's CanExecute read this flag. The buttons are only
        /// re-queried when the value actually changes, and that happens on the UI thread.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (value != _isValid)
                {
                    _isValid = value;
                    MobileNavigation.RunAnonymousMethod(() =>
                    {
                        (NextCommand as Xamarin.Forms.Command).ChangeCanExecute();
                        (AddAttachmentsCommand as Xamarin.Forms.Command).ChangeCanExecute();
                    });
                }
            }
        }

        public ICommand ZoomCommand
        {
            get
            {
                // Created on first use. The command parameter is added to the current zoom, so a
                // step of -1 from 14 gives 13.
                return _zoomCommand ?? (_zoomCommand = new Command<int>((step) =>
                {
                    ZoomLevel += step;
                }));
            }
            set { SetProperty(ref _zoomCommand, value); }
        }

        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set { SetProperty(ref _zoomLevel, value); }
        }

        public LatLng CenterLocation
        {
            get { return _centerLocation; }
            set { SetProperty(ref _centerLocation, value); }
        }

        public ObservableCollection<Annotation> Annotations
        {
            get { return _annotations; }
            set { SetProperty(ref _annotations, value); }
        }

        public ActionState CurrentAction
        {
            get { return _currentAction; }
            set { SetProperty(ref _currentAction, value); }
        }
        public ICommand DidTapOnMapCommand
        {
            get
            {
                // Bound to the map's tap event, which passes the tapped coordinates together with
                // the screen point.
                return _didTapOnMapCommand ?? (_didTapOnMapCommand = new Command<(LatLng Coordinates, Point Point)>(ExecuteDidTapOnMapCommand));
            }
        }

        public DateTime? CrashDate
        {
            get => _crashDate;
            set
            {
                // Also refreshes the display text. The date format is read synchronously from the
                // local settings, and "dd-MMM-yyyy" is used when that setting is null.
                SetProperty(ref _crashDate, value);
                var dateFormat = App.Database.GetApplicationSettingByKey("APP_DATE_FORMAT").Result ?? "dd-MMM-yyyy";
                SelectedCrashDate = value.ToDateStringFormat(dateFormat);
            }
        }

        public TimeSpan CrashTime
        {
            get => _crashTime;
            set
            {
                // The display text is built from whole minutes, so 14:37:45 becomes 877 minutes
                // before TimeFormat formats it.
                SetProperty(ref _crashTime, value);
                SelectedCrashTime = ConvertToMinutes(_crashTime).ToMinuteString(TimeFormat);
            }
        }

        public string TimeFormat
        {
            get { return _timeFormat; }
            set { SetProperty(ref _timeFormat, value); }
        }

        public bool ShowAlertOnExit
        {
            // Recomputed on every read. Reading it also updates isSaved as a side effect of
            // AreFormFieldsEqual.
            get { return !AreFormFieldsEqual(); }
        }

        public ObservableCollection<LookupDetail> SeverityLevelItems
        {
            get { return _severityLevels; }
            set { SetProperty(ref _severityLevels, value); }
        }
        public ObservableCollection<LookupDetail> TestBedAreas
        {
            get { return _testBedAreas; }
            set { SetProperty(ref _testBedAreas, value); }
        }
        public ObservableCollection<LookupDetail> TestBedSubAreas
        {
            get { return _testBedSubAreas; }
            set { SetProperty(ref _testBedSubAreas, value); }
        }

        public string SeverityRationale
        {
            get { return _severityRationale; }
            set { SetProperty(ref _severityRationale, value); }
        }

        public ICommand NextCommand { get; set; }

        public ICommand CurrentLocationCommand { get; set; }

        public ICommand CancellationTokenCommand { get; set; }

        public ICommand AddAttachmentsCommand { get; set; }

        public ICommand IncidentLocationCommand { get; set; }

        public ICommand ShowDescriptionCommand { get; set; }

        /// <summary>
        /// Passes null for every dependency, so the logger, data provider and persistence fields
        /// stay null in instances made this way.
        /// </summary>
        public CrashPrimaryViewModel() : this(null, null, null, null, null, null, null) { }

        public CrashPrimaryViewModel(IUIThreadService uiService, IConnectivity connectivity, Serilog.ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, ILocalDataProvider localDataProvider, IImaapPersistence imaapMobilePersistence, long crashRecordId = 0) :
            base(uiService, connectivity, logger, messagingCenter, remoteService, localDataProvider)
        {
            // A positive id selects the edit title and edit mode. Zero or a negative id means a
            // new crash.
            Title = crashRecordId <= 0 ? ImaapMobile.ChooseCrashLocationTitle : ImaapMobile.EditCrashLocationDateTime;
            _logger = logger;
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            CrashRecordId = crashRecordId;
            IsEditMode = CrashRecordId > 0;

            CurrentLocationCommand = new Command(() =>
            {
                // Runs the location lookup off the calling thread; the command returns without
                // waiting for a fix.
                _ = Task.Run(async () => await RunTasksGetCurrentLocation());
            });

            // A true parameter renews the GPS token and false cancels it, as RenewOrCancelToken
            // does.
            CancellationTokenCommand = new Command<bool>(RenewOrCancelToken);

            // Both buttons stay disabled until BindCrashDetails sets IsValid, and both save
            // through the same path. Where the page goes afterwards is decided by privilege, not
            // by which button was pressed.
            NextCommand = new Command(async () => await SaveCrashDetails(), () => IsValid);

            AddAttachmentsCommand = new Command(async () => await SaveCrashDetails(), () => IsValid);

            // Cancelling rebinds the page from the stored record, so unsaved edits are discarded.
            CancelCommand = new Command(async () => await ResetCrashPrimaryData());

            ShowWarningOnBackCommand = new Command(async () => await ShowWarningOnBack());

            IncidentLocationCommand = new Command(() => OnIncidentLocationClicked());

            ShowDescriptionCommand = new Command<string>((arg) => ShowDescription(arg));

            Annotations = new ObservableCollection<Annotation>();

            TimeFormat = App.Database.GetApplicationSettingByKey("APP_TIME_FORMAT").Result;

            // subscribe to messaging events
            Xamarin.Forms.MessagingCenter.Subscribe<object>(this, "EVENT_GET_CURRENT_LOCATION", (sender) =>
            {
                // Another part of the app can ask for a fresh GPS fix through this message.
                _ = Task.Run(async () => await RunTasksGetCurrentLocation());
            });

            Xamarin.Forms.MessagingCenter.Subscribe<object, Models.Feature>(this, "EVENT_SHOW_LOCATION_ON_MAP", (sender, args) =>
            {
                // The feature's Center holds longitude at index 0 and latitude at index 1, so the
                // two are swapped into Location's latitude-then-longitude order.
                var location = new Location(args.Center[1], args.Center[0]);
                SetLatLong(location);
            });

            // Privilege flags drive the whole page. TO users get the extra severity and test-bed
            // fields, and IsSMLL is true only when editing with the CrashDetailsPage privilege.
            _isUserTO = Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString());
            IsSMLL = Store.Components.Contains(ComponentPrivilege.CrashDetailsPage.ToString()) && IsEditMode;
            // New records with the CrashDetailsPage privilege offer "add more details". TO users
            // without that privilege offer attachments instead. With neither case, AddMoreText
            // stays unset and the button stays hidden.
            if (Store.Components.Contains(ComponentPrivilege.CrashDetailsPage.ToString()) && !IsEditMode)
            {
                AddMoreText = ImaapMobile.AddMoreDetails;
                ShowAddAttachments = true;
            }
            else if (_isUserTO && !Store.Components.Contains(ComponentPrivilege.CrashDetailsPage.ToString()))
            {
                AddMoreText = ImaapMobile.AddAttachments;
                ShowAddAttachments = true;
            }

            SetMapExtent();
            // Stays busy until BindCrashDetails finishes and clears it.
            IsBusy = true;
        }

        ~CrashPrimaryViewModel()
        {
            // Subscriptions are removed only when the finalizer runs, so they stay in place until
            // the instance is garbage-collected.
            Xamarin.Forms.MessagingCenter.Unsubscribe<object>(this, "EVENT_GET_CURRENT_LOCATION");
            Xamarin.Forms.MessagingCenter.Unsubscribe<object>(this, "EVENT_SHOW_LOCATION_ON_MAP");
        }

        /// <summary>
        /// Centres the map on the user's preferred centre and zoom when both coordinates are set.
        /// Otherwise it fits the default map extent stored as JSON.
        /// </summary>
        private void SetMapExtent()
        {
            var userDetails = App.Database.GetAllUserDetails();
            var centerLat = userDetails.PreferredMapCentreLat;
            var centerLong = userDetails.PreferredMapCentreLon;
            if (centerLat == null || centerLong == null)
            {
                var extentVal = App.Database.GetDefaultMapExtent();
                MapExtent extent = JsonConvert.DeserializeObject<Models.MapExtent>(extentVal);

                var b = 322;
                // Divides degrees by 57.2958 to get radians and multiplies by the earth radius of
                // 6371 km, combining the extent's X bounds with the difference of its Y bounds
                // through the spherical law of cosines.
                var c = 6371 * Math.Acos(Math.Sin(extent.XMin / 57.2958) * Math.Sin(extent.XMax / 57.2958)
                + Math.Cos(extent.XMin / 57.2958) * Math.Cos(extent.XMax / 57.2958) * Math.Cos(extent.YMax / 57.2958
                - extent.YMin / 57.2958));
                var dist = 1.6446 * c;
                // The distance is scaled by the diagonal of a square with side b, then zoom is 8
                // minus log2 of the result. For example, k = 4 gives 8 - 2 = 6, and k = 1 gives 8.
                var k = dist / Math.Sqrt(2 * (double)b * (double)b);
                var zom = 8 - Math.Log(k) / Math.Log(2);

                //Need to use Floor() here so that the whole extent it qdisplayed as per the browse map functionality.
                ZoomLevel = Math.Floor(zom);

                // For a single-point extent c is 0, so Math.Log(0) is negative infinity and the
                // computed zoom would be infinite. A fixed zoom of 14 is used instead.
                if (extent.XMin == extent.XMax && extent.YMin == extent.YMax)
                {
                    ZoomLevel = Convert.ToDouble("14");
                }

                // The map centre is the midpoint of the extent: the Y midpoint as latitude and the
                // X midpoint as longitude.
                CenterLocation = new LatLng((extent.YMin + extent.YMax) / 2, (extent.XMin + extent.XMax) / 2);
            }
            else
            {
                CenterLocation = new LatLng((double)centerLat, (double)centerLong);
                // The preferred zoom is used as stored, with no fitting.
                ZoomLevel = Convert.ToDouble(userDetails.PreferredMapZoomLevel);
            }
        }

        /// <summary>
        /// Renewing cancels and disposes the old source, so any in-flight GPS tasks stop at their
        /// next check and new requests get a fresh token. Cancelling alone keeps the same cancelled
        /// source, so later GetGpsLocation calls throw at once until the next renewal.
        /// </summary>
        private void RenewOrCancelToken(bool renewToken = true)
        {
            if (renewToken)
            {
                _cts?.Cancel();
                _cts?.Dispose();
                _cts = new CancellationTokenSource();
            }
            else
            {
                _cts?.Cancel();
            }
        }
        /// <summary>
        /// Loads everything the page shows and must finish before saving works, because it fills
        /// _primaryFields and sets IsValid. On an error it logs, leaves IsValid unchanged and still
        /// clears IsBusy.
        /// </summary>
        public async Task BindCrashDetails()
        {
            try
            {
                // FormIds.All looks the ids up across every form. The returned dictionary is keyed
                // by these internal names.
                _primaryFields = _localDataProvider.GetFieldIds(new List<string>() { "CrashDate", "CrashTime", "LocationEasting", "LocationNorthing" }, FormIds.All);

                if (_isUserTO)
                {
                    // Adds the TO-only field ids into the same dictionary. Dictionary.Add throws
                    // if a name repeats, but _primaryFields is rebuilt above on each call.
                    _localDataProvider.GetFieldIds(new List<string>() { "CrashDescription", "CrashSeverityId", "TestBedAreaId", "TestBedSubAreaId" }, FormIds.All).ForEach(x => _primaryFields.Add(x));

                    BindPrimaryFormFields();

                    // The picker lists are loaded only once. Later rebinds reuse both the lists
                    // and the earlier task.
                    if (SeverityLevelItems == null || TestBedAreas == null)
                    {
                        populatePickerTask = Task.Run(() =>
                        {
                            PopulateSeverityLevelPicker();
                            PopulateTestBedPicker();
                        });
                    }
                }

                if (CrashRecordId > 0)
                {
                    var crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                    if (crashRecord != null)
                    {
                        var crashFields = crashRecord.CrashDetails?.Crash?.FieldValues;
                        if (crashFields != null)
                        {
                            // An empty stored northing or easting is shown as "0". The same "0" is
                            // what SaveCrashDetails treats as no location and saves as null.
                            Latitude = string.IsNullOrEmpty(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationNorthing"]).Value) ? "0" : crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationNorthing"]).Value;
                            Longitude = string.IsNullOrEmpty(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationEasting"]).Value) ? "0" : crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationEasting"]).Value;

                            // The date is stored as a Unix timestamp and the time as minutes since
                            // midnight, the same encodings SaveCrashDetails writes.
                            CrashDate = Convert.ToInt64(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashDate"]).Value).UnixTimeStampToDateTime();
                            CrashTime = TimeSpan.FromMinutes(Convert.ToInt64(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashTime"]).Value));

                            Location location = new Location { Latitude = Convert.ToDouble(Latitude), Longitude = Convert.ToDouble(Longitude) };
                            // The flag is raised only for this call, so that restoring the stored
                            // pin includes SetLatLong's short pause before the map recentres.
                            mapExtentVisible = true;
                            SetLatLong(location);
                            mapExtentVisible = false;

                            if (_isUserTO)
                            {
                                // The pickers must be loaded before the stored ids can be matched
                                // against their items.
                                await populatePickerTask;

                                SeverityRationale = crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashDescription"]).Value;
                                var severityLevelId = Convert.ToInt32(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashSeverityId"]).Value);
                                // Items are matched on the id of their first LookupDetailValues
                                // entry. An id that matches no item leaves the selection null.
                                SelectedSeverityLevel = SeverityLevelItems.FirstOrDefault(x => x.LookupDetailValues[0].LookupDetailId == severityLevelId);

                                var testBedAreaId = Convert.ToInt32(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["TestBedAreaId"]).Value);
                                SelectedTestBedArea = TestBedAreas.FirstOrDefault(x => x.LookupDetailValues[0].LookupDetailId == testBedAreaId);
                                // The sub-area list depends on the chosen area, so it is rebuilt
                                // before the stored sub-area is selected. A missing or unparsable
                                // sub-area id becomes 0 through TryParse.
                                PopulateDependentPicker(testBedAreaId);
                                int.TryParse(crashFields.FirstOrDefault(f => f.FormFieldId == _primaryFields["TestBedSubAreaId"]).Value, out int testBedSubAreaId);
                                SelectedTestBedSubArea = TestBedSubAreas.FirstOrDefault(x => x.LookupDetailValues[0].LookupDetailId == testBedSubAreaId);
                            }

                            // serialize form values to compare that there are changes on back button click (in 'ShowAlertOnExit' boolean flag)
                            SavedFormFieldDetails = _isUserTO
                                        ? JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString()
                                        + SelectedSeverityLevel?.ToString() + SeverityRationale + SelectedTestBedSubArea?.ToString() + SelectedTestBedArea?.ToString())
                                        : JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString());
                        }
                    }
                }
                else
                {
                    // For a new record the location comes from GPS in the background, while the
                    // date and time are set at once to now.
                    CurrentLocationCommand.Execute(null);
                    CrashTime = DateTime.Now.TimeOfDay;
                    CrashDate = DateTime.Now.Date;
                }
                // Enables NextCommand and AddAttachmentsCommand through the IsValid setter.
                IsValid = true;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                _logger.Error("Error at GetCrashTemplate.\nError Message : " + ex.Message);
            }

            IsBusy = false;
        }

        private void PopulateSeverityLevelPicker()
        {
            // Loads every lookup detail and keeps those under the "SeverityOfCrash" master. The
            // master must exist, because its Id is read without a null check.
            var severityLookupMasterId = App.Database.GetLookupMasterByInternalName("SeverityOfCrash").Id;
            var crashSeverityLevels = App.Database.GetAllLookupDetailsWithChildren().Where(x => x.LookupMasterId == severityLookupMasterId).ToList();
            SeverityLevelItems = new ObservableCollection<LookupDetail>(crashSeverityLevels);
        }
        private void PopulateTestBedPicker()
        {
            // Same approach for the "TestBedArea" master. Sub-areas are filtered later by
            // PopulateDependentPicker.
            var testBedAreaMasterId = App.Database.GetLookupMasterByInternalName("TestBedArea").Id;
            var testBedAreas = App.Database.GetAllLookupDetailsWithChildren().Where(x => x.LookupMasterId == testBedAreaMasterId).ToList();
            TestBedAreas = new ObservableCollection<LookupDetail>(testBedAreas);
        }

        /// <summary>
        /// Converts a time to whole minutes and drops seconds, with days counted as 1440 minutes.
        /// For example, 1 day 2 h 5 m gives 1440 + 120 + 5 = 1565.
        /// </summary>
        private long? ConvertToMinutes(TimeSpan crashTime)
        {
            return crashTime.Days * 24 * 60 + crashTime.Hours * 60 + crashTime.Minutes;
        }

        /// <summary>
        /// Renews the GPS token, then applies the last known location when one exists. Returns true
        /// whenever permission is granted, even with no cached location, and false when permission
        /// is missing or the lookup throws.
        /// </summary>
        private async Task<bool> GetLastLocation()
        {
            RenewOrCancelToken(true);

            try
            {
                if (DependencyService.Get<IPermissionService>().IsPermissionGranted)
                {
                    //doing this extra request to the GPS to get a quick location result since each new GPS request is atm taking several seconds in between to execute regardless the passed GeolocationAccuracy or timeout settings
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        _gpsTapped = true;
                        SetLatLong(location);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Message Error : " + ex.Message + " Stack Trace : " + ex.StackTrace);
                return false;
            }

            return false;
        }

        /// <summary>
        /// After a quick cached fix, four requests with rising accuracy start together. Each has a
        /// 2 second timeout and all share _cts. Fixes are applied in the order they arrive until a
        /// high-accuracy fix or a map tap cancels the rest.
        /// </summary>
        private async Task RunTasksGetCurrentLocation()
        {
            try
            {
                if (await GetLastLocation())
                {
                    // The token passed here only stops a task that has not started yet. Once a
                    // task is running, cancellation is seen through the checks in GetGpsLocation.
                    new Task(async () =>
                    {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Lowest);
                        }
                        catch (OperationCanceledException ocex)
                        {
                            _logger.Error("Operation canceled. Message : " + ocex.Message);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    new Task(async () =>
                    {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Low);
                        }
                        catch (OperationCanceledException ocex)
                        {
                            _logger.Error("Operation canceled. Message : " + ocex.Message);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    new Task(async () =>
                    {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.Medium);
                        }
                        catch (OperationCanceledException ocex)
                        {
                            _logger.Error("Operation canceled. Message : " + ocex.Message);
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex.Message);
                        }
                    }, _cts.Token).Start();

                    new Task(async () =>
                    {
                        try
                        {
                            await GetGpsLocation(GeolocationAccuracy.High);
                        }
                        catch (OperationCanceledException ocex)
                        {
                            _logger.Error("Operation canceled. Message : " + ocex.Message);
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
                _logger.Error("Get Location error. Message : " + ex.Message);
                // On failure, outstanding requests are cancelled rather than renewed.
                RenewOrCancelToken(false);
            }
        }

        /// <summary>
        /// Requests one fix at the given accuracy, checking the shared token before the request and
        /// again after it returns. A fix that arrives after a map tap or a high-accuracy result is
        /// therefore dropped instead of moving the pin.
        /// </summary>
        private async Task GetGpsLocation(GeolocationAccuracy accuracyType)
        {
            _cts.Token.ThrowIfCancellationRequested();

            var request = new GeolocationRequest(accuracyType, TimeSpan.FromSeconds(2));
            var location = await Geolocation.GetLocationAsync(request);

            _cts.Token.ThrowIfCancellationRequested();
            if (location != null)
            {
                // A high-accuracy fix is treated as final and stops the remaining requests.
                if (accuracyType == GeolocationAccuracy.High)
                    _cts.Cancel();

                _gpsTapped = true;
                SetLatLong(location);
            }
        }

        /// <summary>
        /// Every location source ends here. The pin list is replaced with one annotation, and the
        /// zoom is reset to 14 each time.
        /// </summary>
        private void SetLatLong(Location location)
        {
            var center = new LatLng(location.Latitude, location.Longitude);
            ZoomLevel = Convert.ToDouble("14");

            Annotations = new ObservableCollection<Annotation>
                {
                    new SymbolAnnotation
                    {
                    Coordinates = center,
                    IconImage = (ImageSource)"pin.png",
                    Title = "Crash Location",
                    }
                };
            // When a GPS fix follows a map tap, the calling thread waits 1.5 s and both flags are
            // cleared, so this happens once per tap.
            if (_mapTapped && _gpsTapped)
            {
                System.Threading.Thread.Sleep(1500);
                _mapTapped = _gpsTapped = false;
            }

            if (mapExtentVisible)
                System.Threading.Thread.Sleep(500);

            // Compares the previous coordinates before they are updated, so the map recentres only
            // when a location was already set. A first fix over "0" values moves the pin without
            // panning.
            if (Latitude != "0" && Longitude != "0")
                CenterLocation = center;

            var decimalPlaces = 4;
            // Stored as text rounded to four decimal places, so 51.507351 becomes "51.5074".
            Latitude = Convert.ToString(Math.Round(center.Lat, decimalPlaces));
            Longitude = Convert.ToString(Math.Round(center.Long, decimalPlaces));
        }

        /// <summary>
        /// Writes the values into the stored record found by CrashRecordId. When that record or its
        /// details are missing, nothing is saved and IsBusy stays true.
        /// </summary>
        private async Task SaveCrashDetails()
        {
            IsBusy = true;
            var crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);

            if (crashRecord?.CrashDetails != null)
            {
                // A "0" coordinate means no location, so both fields are cleared to null rather
                // than saved as zero.
                if (Latitude != "0" && Longitude != "0")
                {
                    crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationNorthing"]).Value = Latitude;
                    crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationEasting"]).Value = Longitude;
                }
                else
                {
                    crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationNorthing"]).Value = null;
                    crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["LocationEasting"]).Value = null;
                }

                // Uses the same encodings BindCrashDetails reads back: a Unix timestamp for the
                // date and minutes for the time.
                crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashDate"]).Value = CrashDate.Value.ToUnixTimeStamp().ToString() ?? string.Empty;
                crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashTime"]).Value = ConvertToMinutes(CrashTime).Value.ToString();

                if (_isUserTO)
                {
                    // TO users must choose a severity level and a test-bed area and enter a
                    // rationale. An alert is shown and nothing is persisted until they do.
                    if (SelectedSeverityLevel == null || SelectedTestBedArea == null || string.IsNullOrEmpty(SeverityRationale))
                    {
                        _areAllFieldsFilled = false;
                        IsBusy = false;
                        DisplayAlert(ImaapMobile.Message_FillAllFields);
                    }
                    else if (SelectedTestBedArea != null && TestBedSubAreas.Count() > 0 && SelectedTestBedSubArea == null)
                    {
                        _areAllFieldsFilled = false;
                        IsBusy = false;
                        DisplayAlert(ImaapMobile.Message_FillAllFields);
                    }
                    else
                    {
                        _areAllFieldsFilled = true;
                        IsBusy = true;

                        crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashSeverityId"]).Value = SelectedSeverityLevel?.LookupDetailValues[0].LookupDetailId.ToString();
                        crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["CrashDescription"]).Value = SeverityRationale;
                        crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["TestBedAreaId"]).Value = SelectedTestBedArea?.LookupDetailValues[0].LookupDetailId.ToString();
                        crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == _primaryFields["TestBedSubAreaId"]).Value = SelectedTestBedSubArea?.LookupDetailValues[0].LookupDetailId.ToString();
                    }
                }

                // A record without a positive id is saved without casualties or vehicles.
                if (crashRecord.Id <= 0)
                {
                    crashRecord.CrashDetails.Casualties = null;
                    crashRecord.CrashDetails.Vehicles = null;
                }

                // The JSON string is rebuilt even when validation failed, but the record is stored
                // only when all fields are filled.
                crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(crashRecord.CrashDetails);

                if (_areAllFieldsFilled)
                {
                    // Refreshes the snapshot so that leaving right after a save gives no
                    // unsaved-changes warning.
                    SavedFormFieldDetails = !_isUserTO
                        ? JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString())
                        : JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString() + SelectedSeverityLevel?.ToString() +
                                                      SeverityRationale + SelectedTestBedSubArea?.ToString() + SelectedTestBedArea?.ToString());
                    // Saves the record locally, then its listing row, then hands it to the
                    // persistence layer. The false argument is passed through unchanged, and the
                    // result is not inspected.
                    _localDataProvider.SaveCrashRecord(crashRecord);
                    SaveCrashForListing(crashRecord.Id);
                    var result = await _imaapMobilePersistence.SaveRecord(crashRecord, false);

                    isSaved = true;

                    IsBusy = false;
                    NavigateToPageOnPrivilege(crashRecord);
                }
            }
        }

        /// <summary>
        /// Edit mode returns to the previous page with a confirmation, except TO users, who
        /// continue to attachments. New records continue to the secondary page or, for TO users
        /// without CrashDetailsPage, to attachments.
        /// </summary>
        void NavigateToPageOnPrivilege(CrashRecord crashRecord)
        {
            // IsSMLL implies edit mode, so this branch and the plain edit branch below act the
            // same way.
            if (IsSMLL)
            {
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000));
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetRootPage().Navigation.PopAsync());
            }
            else if (_isUserTO && IsEditMode)
            {
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetCurrentNavigation(true).PushAsync(new AttachmentsPage(crashRecord?.Id ?? 0, false)));
            }
            else if (IsEditMode)
            {
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000));
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetRootPage().Navigation.PopAsync());
            }

            // Never true in edit mode, so at most one of the two navigation groups runs.
            if (!IsEditMode && _areAllFieldsFilled)
            {
                if (_isUserTO)
                {
                    if (Store.Components.Contains(ComponentPrivilege.CrashDetailsPage.ToString()))
                        MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetCurrentNavigation(true).PushAsync(new CrashSecondaryPage(crashRecord?.Id ?? 0, false)));
                    else
                        MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetCurrentNavigation(true).PushAsync(new AttachmentsPage(crashRecord?.Id ?? 0, false)));
                }
                else
                {
                    MobileNavigation.RunAnonymousMethod(async () =>
                    {
                        await MobileNavigation.GetCurrentNavigation(true).PushAsync(new CrashSecondaryPage(crashRecord?.Id ?? 0, false)
                        {
                            IsNewRecord = crashRecord?.CrashDetails?.Crash?.Id <= 0
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Reloads the page from the stored record, overwriting any values the user changed.
        /// </summary>
        private async Task ResetCrashPrimaryData()
        {
            await BindCrashDetails();
        }

        /// <summary>
        /// Keeps the lightweight listing row in step with the record. When no row exists, it
        /// creates one marked Incomplete with zero casualties and vehicles.
        /// </summary>
        private void SaveCrashForListing(long crashRecordId)
        {
            Crash listingCrash = null;

            if (crashRecordId > 0)
                listingCrash = _localDataProvider.GetCrashByCrashRecordId(crashRecordId);

            if (listingCrash == null)
                listingCrash = new Crash { CrashRecordId = crashRecordId, NumberOfCasualties = 0, NumberOfVehicles = 0, Status = (short)CrashRecordStatus.Incomplete };

            listingCrash.CrashDate = CrashDate?.Date;
            listingCrash.CrashTime = ConvertToMinutes(CrashTime).Value;
            // Unselected severity or test-bed values are stored as 0. Otherwise the id of the
            // first lookup value is used.
            listingCrash.CrashSeverityId = SelectedSeverityLevel != null ? SelectedSeverityLevel.LookupDetailValues.First().LookupDetailId : 0;
            listingCrash.TestBedId = SelectedTestBedArea != null ? SelectedTestBedArea.LookupDetailValues.First().LookupDetailId : 0;

            var id = _localDataProvider.SaveCrash(listingCrash);
            // A new record takes the id of the crash record just saved. An existing id is kept.
            CrashRecordId = CrashRecordId == 0 ? crashRecordId : CrashRecordId;
        }

        private void DisplayAlert(string message)
        {
            MobileNavigation.GetRootPage().DisplayAlert(ImaapMobile.AlertTitle, message, ImaapMobile.OkText);
        }

        /// <summary>
        /// Warns only when the fields differ from the last snapshot. ShowAlertOnExit is evaluated
        /// first, and it refreshes isSaved before isSaved is checked here.
        /// </summary>
        private async Task ShowWarningOnBack()
        {
            if (ShowAlertOnExit && !isSaved)
            {
                var result = await MobileNavigation.GetRootPage().DisplayAlert(
                                        ImaapMobile.ArfExitAlertTitle, ImaapMobile.ArfExitMessage,
                                        ImaapMobile.ConfirmationText, ImaapMobile.CancelText);

                // Stays on the page when the user declines.
                if (result)
                    await NavigateBackToPage();
            }
            else
                await NavigateBackToPage();
        }

        /// <summary>
        /// A new record returns to a fresh Dashboard, while an edit pops back to the previous page.
        /// </summary>
        private async Task NavigateBackToPage()
        {
            if (!IsEditMode)
                MobileNavigation.ResetAndGetMasterDetailPage(new Dashboard());
            else
                MobileNavigation.RunAnonymousMethod(async () => await MobileNavigation.GetCurrentNavigation(true).PopAsync());
        }

        /// <summary>
        /// Rebuilds the snapshot string and compares it with SavedFormFieldDetails. The
        /// concatenation and its order must match the two snapshots in BindCrashDetails and
        /// SaveCrashDetails, or the page would always report changes.
        /// </summary>
        private bool AreFormFieldsEqual()
        {
            string flattenedFormFields = _isUserTO
                                        ? JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString()
                                        + SelectedSeverityLevel?.ToString() + SeverityRationale + SelectedTestBedSubArea?.ToString() + SelectedTestBedArea?.ToString())
                                        : JsonConvert.SerializeObject(Latitude + Longitude + CrashDate.ToString() + CrashTime.ToString());

            // Also stores the result in isSaved, which ShowWarningOnBack reads.
            isSaved = flattenedFormFields.Equals(SavedFormFieldDetails);
            return isSaved;
        }

        /// <summary>
        /// Prepares the field list for the TO pickers and descriptions. The record for
        /// CrashRecordId is dereferenced directly, so it must exist.
        /// </summary>
        private void BindPrimaryFormFields()
        {
            // get crash details from crash record
            List<FormFieldValueViewType> crashDetailsFormFields = _localDataProvider.GetCrashRecordById(CrashRecordId).CrashDetails?.Crash?.FieldValues;

            // Base-class helpers attach the child field ids, lookup master ids and lookup detail
            // lists to the field values before they are copied.
            SetChildFormFieldAndLookupMasterId(_localDataProvider.GetChildFormFieldAndLookupMasterDetails(), crashDetailsFormFields);
            SetLookupDetails(lookupDetails, crashDetailsFormFields);

            // A missing description dictionary, or a field without an entry, gives a null
            // description.
            crashDetailsFormFields.ForEach(x => x.FieldDescription = FormFieldDescriptionDictionary?.FirstOrDefault(y => y.Key == x.FormFieldId).Value);
            _crashFormFields = new List<FormFieldValueViewType>(crashDetailsFormFields);
        }

        /// <summary>
        /// Rebuilds the sub-area list for one area. The child field of the area field, taken from
        /// ParentChildPairs, receives the lookup details whose DependentLookupDetailId equals the
        /// area id, so area 12 keeps only sub-areas that depend on 12.
        /// </summary>
        public void PopulateDependentPicker(long lookupDetailId)
        {
            var childFormFieldId = ParentChildPairs.FirstOrDefault(y => y.Key == _primaryFields["TestBedAreaId"]).Value;
            _crashFormFields.Where(x => x.FormFieldId == childFormFieldId).ForEach(x => x.LookupDetails = lookupDetails.Where(y => y.DependentLookupDetailId == lookupDetailId).ToList());
            // The list is read back from the TestBedSubAreaId field, which must be the area's
            // child for it to receive the filtered details.
            List<LookupDetail> dependentPicker = _crashFormFields.FirstOrDefault(x => x.FormFieldId == _primaryFields["TestBedSubAreaId"]).LookupDetails;

            TestBedSubAreas = new ObservableCollection<LookupDetail>(dependentPicker);
            // An empty list hides the sub-area picker, and SaveCrashDetails then does not require
            // a sub-area.
            AreSubAreasAvailable = dependentPicker.Count() > 0;
        }

        /// <summary>
        /// A tap overrides GPS. Pending GPS requests are cancelled first so a late fix cannot move
        /// the tapped pin.
        /// </summary>
        private void ExecuteDidTapOnMapCommand((LatLng Coordinates, Point Point) currentTap)
        {
            RenewOrCancelToken(false);

            if (Annotations == null)
                return;

            // Marks this location as coming from a tap. A GPS fix that slips through afterwards
            // triggers SetLatLong's pause.
            _mapTapped = true;
            _gpsTapped = false;
            SetLatLong(new Location(currentTap.Coordinates.Lat, currentTap.Coordinates.Long));
        }

        private void OnIncidentLocationClicked()
        {
            // Opens the incident location popup without awaiting it.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new IncidentLocationPopup(), true);
        }

        /// <summary>
        /// Shows the stored description for the rationale or severity field, picked by comparing
        /// the label text. Any other label shows an empty description.
        /// </summary>
        public void ShowDescription(string field)
        {
            string description = string.Empty;

            if (field == ImaapMobile.Label_IncidentRationale)
                description = _crashFormFields.FirstOrDefault(x => x.FormFieldId == _primaryFields["CrashDescription"]).FieldDescription;
            if (field == ImaapMobile.Label_IncidentSeverityLevel)
                description = _crashFormFields.FirstOrDefault(x => x.FormFieldId == _primaryFields["CrashSeverityId"]).FieldDescription;

            DescriptionDialogControl descriptionDialog = new DescriptionDialogControl() { FormFieldName = field, Description = description };
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(descriptionDialog, true);
        }
    }
}
