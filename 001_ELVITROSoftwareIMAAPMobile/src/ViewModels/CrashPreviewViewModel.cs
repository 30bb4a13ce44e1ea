/*
 * Backs a preview screen for one locally stored crash or incident record: it reads the record by
 * its local id, turns its field values into display text, lists its non-removed vehicles,
 * casualties and saved attachments, and pins its coordinates on a map. BindCrashDetails or
 * BindIncidentDetails fills the view state, and the Rebind methods rebuild single sections after a
 * delete. Vehicle and casualty deletes are soft: matching entries get IsRemoved, the whole details
 * object is serialized back into the record and saved through the persistence service, and the
 * outcome is broadcast with MessagingCenter. Validation flags computed while binding decide
 * whether the record is stored as Incomplete or Completed. Shared fields such as _crashRecordId,
 * _refenceNumberIds and _casualtyDetailsFields link the binding, delete and navigation paths.
 */
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using SkiaSharp;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using xf = Xamarin.Forms;
using Win = Xamarin.Forms.Internals.Log;
using System.Net.Http;
using Plugin.LatestVersion;
using ELVITRO.Software.IMAAPMobile.Controls;
using Rg.Plugins.Popup.Services;
using ELVITRO.Software.IMAAPMobile.Resources;
using System.Threading;
using Naxam.Mapbox;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Views;
using System.Windows.Input;
using SQLite;
using Xamarin.Essentials;
using Naxam.Mapbox.Annotations;
using Newtonsoft.Json;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Crash preview view model.
    /// </summary>
    public class CrashPreviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of crash records, field id maps, lookup values, attachments and user privileges
        /// read throughout the class.
        /// </summary>
        private readonly ILocalDataProvider _localDataProvider;
        /// <summary>
        /// Local id of the record on preview. It is not readonly because DownloadLatestCrashRecord
        /// can replace it with the id of a freshly downloaded copy, and later reads of this field
        /// then see the new record.
        /// </summary>
        private long _crashRecordId;
        private readonly Serilog.ILogger _logger;
        private ObservableCollection<Annotation> _annotations;
        private double _zoomLevel;
        private LatLng _centerLocation;
        private bool _canDeleteVehicleRecord;
        private bool _canDeleteAttachmentRecord;
        private bool _canDeleteCasualtyRecord;
        /// <summary>
        /// The three panel flags are kept mutually exclusive by the Show...Info methods, each of
        /// which clears the other two.
        /// </summary>
        private bool _vehiclePanel;
        private bool _casualityPanel;
        private bool _attachmentPanel;
        /// <summary>
        /// Set to true once a bind finds at least one item of that kind; the Show...Info methods
        /// highlight a card and send false on EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE only when the
        /// matching flag is set.
        /// </summary>
        private bool _vehicledataAvailable;
        private bool _casualtydataAvailable;
        private bool _attachmentdataAvailable;
        private bool _canEditIncident;
        private bool _isAddMoreVehicleVisible;
        private bool _isAddMoreCasualtyVisible;
        /// <summary>
        /// True only for the span of the map call inside BindCrashDetails; while it is set,
        /// BindMapBoxAnnotation resets the zoom and pauses before moving the center.
        /// </summary>
        private bool mapExtentVisible;
        private string _loaderMessage;

        /// <summary>
        /// Delegates to the full constructor with null services and a record id of 0.
        /// </summary>
        public CrashPreviewViewModel() : this(null, null, null, null, null, null, 0, null) { }

        /// <summary>
        /// Taken from the user's CanDeleteCrash privilege in the constructor and false when
        /// privileges could not be read. It feeds SlideWidth and the three CanDelete...Record
        /// flags.
        /// </summary>
        public bool CanDelete { get; set; }

        public bool ViewCrashAttachment { get; set; }

        public bool HasEditPrivilege { get; set; }

        public bool HasAttachmentPrivilege { get; set; }

        /// <summary>
        /// Set by the view before VehicleDeleteCommand runs; ParentRecordId, ChildIndex and
        /// VehicleReferenceNumber pick the record and the vehicle to mark as removed.
        /// </summary>
        public VehicleDeleteRequest VehicleDeleteRequestParams { get; set; }

        public CasualtyDeleteRequest CasualtyDeleteRequestParams { get; set; }

        /// <summary>
        /// AttachmentId has to match an attachment of the current record before
        /// AttachmentDeleteCommand runs.
        /// </summary>
        public AttachmentDeleteRequest AttachmentDeleteRequestParams { get; set; }

        public ICommand VehicleDeleteCommand { get; set; }

        public ICommand CasualtyDeleteCommand { get; set; }

        public ICommand AttachmentDeleteCommand { get; set; }

        public ICommand GotoCrashListingCommand { get; set; }

        public ICommand NavigateToCrashCommand { get; set; }

        public ICommand OpenGallery { get; set; }

        public ICommand NavigateToAttachmentScreenCommand { get; set; }

        public ICommand NavigateToCrashPrimaryScreenCommand { get; set; }

        public ICommand SelectVehicleCommand { get; set; }

        public ICommand SelectCasualtyCommand { get; set; }

        public ICommand EditIncidentCommand { get; set; }

        public ICommand SubmitIncidentCommand { get; set; }
        
        public ICommand SaveAsDraftIncidentCommand { get; set; }
        
        public ICommand DeleteIncidentCommand { get; set; }

        public IConnectivity Connectivity { get; set; }

        public ICommand NotifyStakeholdersCommand { get; set; }
        /// <summary>
        /// Height of the pull-up menu layout; SetPullLayoutHeight resets it to its base value and
        /// grows it for long lists.
        /// </summary>
        public double QuickMenuPullLayoutHeight
        {
            get
            {
                return _quickMenuPullLayoutHeight;
            }
            set
            {
                SetProperty(ref _quickMenuPullLayoutHeight, value);
            }
        }
        /// <summary>
        /// Set to 50 when no attachment card is listed and 119 otherwise, after each attachment
        /// bind that builds cards with the IsSynced filter.
        /// </summary>
        public double AttachmentPanelHeight
        {
            get
            {
                return _attachmentPanelHeight;
            }
            set
            {
                SetProperty(ref _attachmentPanelHeight, value);
            }
        }

        /// <summary>
        /// True only when deletes are allowed and more than one non-removed vehicle exists,
        /// matching the delete handler's own count check.
        /// </summary>
        public bool CanDeleteVehicleRecord
        {
            get
            {
                return _canDeleteVehicleRecord;
            }
            set
            {
                SetProperty(ref _canDeleteVehicleRecord, value);
            }
        }

        public bool CanDeleteAttachmentRecord
        {
            get
            {
                return _canDeleteAttachmentRecord;
            }
            set
            {
                SetProperty(ref _canDeleteAttachmentRecord, value);
            }
        }

        public bool CanDeleteCasualtyRecord
        {
            get
            {
                return _canDeleteCasualtyRecord;
            }
            set
            {
                SetProperty(ref _canDeleteCasualtyRecord, value);
            }
        }

        public double ZoomLevel
        {
            get
            {
                return _zoomLevel;
            }
            set
            {
                SetProperty(ref _zoomLevel, value);
            }
        }
        /// <summary>
        /// Replaced wholesale by BindMapBoxAnnotation with a single pin rather than edited in
        /// place.
        /// </summary>
        public ObservableCollection<Annotation> Annotations
        {
            get
            {
                return _annotations;
            }
            set
            {
                SetProperty(ref _annotations, value);
            }
        }

        /// <summary>
        /// Set after the annotation so the map centers on the same coordinates as the pin.
        /// </summary>
        public LatLng CenterLocation
        {
            get
            {
                return _centerLocation;
            }
            set
            {
                SetProperty(ref _centerLocation, value);
            }
        }

        public bool VehiclePanel
        {
            get
            {
                return _vehiclePanel;
            }
            set
            {
                SetProperty(ref _vehiclePanel, value);
            }
        }

        public bool AttachmentPanel
        {
            get
            {
                return _attachmentPanel;
            }
            set
            {
                SetProperty(ref _attachmentPanel, value);
            }
        }

        public bool CasualityPanel
        {
            get
            {
                return _casualityPanel;
            }
            set
            {
                SetProperty(ref _casualityPanel, value);
            }
        }
        /// <summary>
        /// Each card color switches between the plain value held in its backing field and a
        /// highlight value while the matching panel is open and has data.
        /// </summary>
        public string VehicleCardColor
        {
            get
            {
                return _vehicleCardColor;
            }
            set
            {
                SetProperty(ref _vehicleCardColor, value);
            }
        }

        public string AttachmentCardColor
        {
            get
            {
                return _attachmentCardColor;
            }
            set
            {
                SetProperty(ref _attachmentCardColor, value);
            }
        }

        public string CasualtyCardColor
        {
            get
            {
                return _casualtyCardColor;
            }
            set
            {
                SetProperty(ref _casualtyCardColor, value);
            }
        }

        public string LoaderMessage
        {
            get
            {
                return _loaderMessage;
            }
            set
            {
                SetProperty(ref _loaderMessage, value);
            }
        }
        /// <summary>
        /// Width of the swipe area for a card's context actions; UpdateContextMenuThickness
        /// recomputes it from the allowed actions.
        /// </summary>
        public double SlideWidth { get; set; } = 86; //86 is the width of one Image

        private readonly IImaapPersistence _imaapMobilePersistence;
        /// <summary>
        /// Form fields loaded once in the constructor; lookups by PropertyName and FormId find the
        /// field ids holding vehicle and casualty reference numbers in each form.
        /// </summary>
        private List<FormField> _refenceNumberIds;
        private readonly IConnectivity _connectivity;
        /// <summary>
        /// Count of non-removed vehicles from the last bind; AddMoreVehicles opens the vehicle page
        /// at this count plus one.
        /// </summary>
        private int _vehicleIndex;
        private int _casualtyIndex;
        private const double _cellWidth = 86;
        /// <summary>
        /// Base height restored on every SetPullLayoutHeight call before any growth is added.
        /// </summary>
        private double _quickMenuPullLayoutHeight = 1000;
        private double _attachmentPanelHeight = 119;

        /// <summary>
        /// Field id map for casualty cards, filled in BindCrashDetails and reused by
        /// RebindCasualtyDetails, so a casualty rebind needs an earlier full bind that found
        /// casualties. Its keys depend on the IncidentTemplate component and must match the keys
        /// BindCasualtyDetails reads.
        /// </summary>
        private IDictionary<string, long> _casualtyDetailsFields;
        private string _vehicleCardColor = "#222455";
        private string _attachmentCardColor = "#222455";
        private string _casualtyCardColor = "#222455";

        private bool _isSeverityAvailable;
        /// <summary>
        /// True when the crash carries a severity id, even if the lookup for that id gives no text.
        /// </summary>
        public bool IsSeverityAvailable
        {
            get
            {
                return _isSeverityAvailable;
            }
            set
            {
                SetProperty(ref _isSeverityAvailable, value);
            }
        }

        private bool _isDescriptionAvailable;
        public bool IsDescriptionAvailable
        {
            get
            {
                return _isDescriptionAvailable;
            }
            set
            {
                SetProperty(ref _isDescriptionAvailable, value);
            }
        }

        /// <summary>
        /// Set by BindIncidentDetails to true only while the record has no vehicle list.
        /// </summary>
        public bool CanEditIncident
        {
            get
            {
                return _canEditIncident;
            }
            set
            {
                SetProperty(ref _canEditIncident, value);
            }
        }

        /// <summary>
        /// Shown while the vehicle count is below the MAX_NO_OF_VEHICLES setting; see
        /// ResetAddMoreVehicleVisible.
        /// </summary>
        public bool IsAddMoreVehicleVisible
        {
            get
            {
                return _isAddMoreVehicleVisible;
            }
            set
            {
                SetProperty(ref _isAddMoreVehicleVisible, value);
            }
        }

        public bool IsAddMoreCasualtyVisible
        {
            get
            {
                return _isAddMoreCasualtyVisible;
            }
            set
            {
                SetProperty(ref _isAddMoreCasualtyVisible, value);
            }
        }

        public ICommand ShowVehicleInfoCommand { get; set; }

        public ICommand ShowCasualityInfoCommand { get; set; }

        public ICommand ShowAttachmentInfoCommand { get; set; }

        public ICommand AddMoreVehicleCommand { get; set; }

        public ICommand AddMoreCasualtyCommand { get; set; }

        /// <summary>
        /// Lets BindIncidentDetails run its full bind once. It is cleared only after a bind that
        /// throws nothing, so a failed bind is tried again on the next call.
        /// </summary>
        private bool renderPage = true;

        /// <summary>
        /// Stores the services, builds the commands, and reads privileges and reference-number
        /// field ids. CanDelete has to be assigned before UpdateContextMenuThickness, which reads
        /// it to size SlideWidth, and _refenceNumberIds is loaded here once and reused by binding,
        /// deletes and GetAssociatedCasualtyCount. No record data is read yet; the view calls
        /// BindCrashDetails or BindIncidentDetails for that.
        /// </summary>
        public CrashPreviewViewModel(IUIThreadService uiService, IConnectivity connectivity, Serilog.ILogger logger, xf::IMessagingCenter messagingCenter, IRemoteService remoteService, ILocalDataProvider localDataProvider, long crashRecordId, IImaapPersistence imaapMobilePersistence) : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _localDataProvider = localDataProvider;
            _crashRecordId = crashRecordId;
            _logger = logger;
            _connectivity = connectivity;
            _imaapMobilePersistence = imaapMobilePersistence;

            Annotations = new ObservableCollection<Annotation>();
            ShowVehicleInfoCommand = new xf::Command(ShowVehicleInfo);
            ShowCasualityInfoCommand = new xf::Command(ShowCasualtyInfo);
            ShowAttachmentInfoCommand = new xf::Command(ShowAttachmentInfo);

            EditIncidentCommand = new xf::Command(EditIncident);
            // Submit and save-as-draft share SubmitIncident; only the draft flag differs, and a
            // draft skips the declaration popup.
            SubmitIncidentCommand = new xf::Command(async () => 
            {
                await SubmitIncident(false);
            });
            SaveAsDraftIncidentCommand = new xf::Command(async () =>
            {
                await SubmitIncident(true);
            });

            DeleteIncidentCommand = new xf::Command(async () =>
            {
                await DeleteIncident();
            });

            // GetUserPrivileges logs and returns null on failure, so both flags then fall back to
            // false.
            MobileMasterData userpreviliges = GetUserPrivileges();
            CanDelete = userpreviliges?.CanDeleteCrash ?? false;
            ViewCrashAttachment = userpreviliges?.ViewCrashAttachment ?? false;

            VehicleDeleteCommand = new xf::Command(async () => await DeleteVehicleRecordButtonClicked());
            CasualtyDeleteCommand = new xf::Command(async () => await DeleteCasualtyRecordButtonClicked());
            AttachmentDeleteCommand = new xf::Command(async () => await DeleteAttachmentRecordButtonClicked());
            GotoCrashListingCommand = new xf::Command(PopPreviewPage);
            UpdateContextMenuThickness();
            _refenceNumberIds = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();
            // Starting map zoom of 14; BindMapBoxAnnotation sets the same value again during a
            // full crash bind.
            ZoomLevel = Convert.ToDouble("14");
            SetEditPrivilege();
            NavigateToCrashCommand = new xf::Command(async () => 
            {
                await NavigateToCrash();
            });
            NavigateToCrashPrimaryScreenCommand = new xf::Command(() =>
            {
                NavigateToCrashPrimaryScreen();
            });

            NavigateToAttachmentScreenCommand = new xf::Command(async () => 
            {
                await NavigateToAttachmentScreen();
            });

            // The command parameter is the tapped card, whose position in the list picks the page
            // index.
            SelectVehicleCommand = new xf::Command<VehiclesViewType>(async x => 
            {
                await NavigateToVehicleScreen(x);
            });

            SelectCasualtyCommand = new xf::Command<CasualtiesViewType>(async x => 
            {
                await NavigateToCasualtyScreen(x);
            });

            AddMoreVehicleCommand = new xf::Command(async () => 
            {
                await AddMoreVehicles();
            });

            OpenGallery = new xf::Command<Attachment>(async (filePath) =>
             {
                 await OpenImageInGallery(filePath);
             });
            AddMoreCasualtyCommand = new xf::Command(async () =>
            {
                await AddMoreCasualties();
            });

            NotifyStakeholdersCommand = new xf::Command(async () => await SendNotificationsToStakeHolders());
        }
        /// <summary>
        /// Resets the master-detail root instead of popping, so the navigation history is dropped;
        /// users with the RecordsListing component land on the records list and others on the
        /// dashboard.
        /// </summary>
        private void PopPreviewPage()
        {
            if (Store.Components.Contains(ComponentPrivilege.RecordsListing.ToString()))
            {
                RootPage.ResetAndGetMasterDetailPage(new CrashRecordsPage());
                return;
            }
            RootPage.ResetAndGetMasterDetailPage(new Dashboard());
        }
        public CrashDetailsViewType CrashDetails { get; set; } = new CrashDetailsViewType();

        public ObservableCollection<VehiclesViewType> VehiclesDetails { get; set; } = new ObservableCollection<VehiclesViewType>();

        public ObservableCollection<CasualtiesViewType> CasualtiesDetails { get; set; } = new ObservableCollection<CasualtiesViewType>();

        public List<Attachment> AttachmentList { get; set; } = new List<Attachment>();

        public ObservableCollection<Attachment> AttachmentDetails { get; set; } = new ObservableCollection<Attachment>();

        /// <summary>
        /// Full bind for a crash record. DownloadLatestCrashRecord runs first because it may swap
        /// _crashRecordId for a newer copy, and the reads below must see that id. It then fills
        /// crash fields, vehicle and casualty cards, attachment cards and counts, stores the record
        /// status from the validation flags, and pins the map. An exception is logged and the
        /// remaining steps are skipped.
        /// </summary>
        public async Task BindCrashDetails()
        {
            try
            {
                await DownloadLatestCrashRecord();
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                IDictionary<string, long> crashDetailsFields = _localDataProvider.GetCrashDetailsFieldIds();
                // Both settings are read by blocking on the task's Result; the formats feed the
                // date and time text in SetCrashDetails.
                string dateFormat = App.Database.GetApplicationSettingByKey("APP_DATE_FORMAT").Result;
                string timeFormat = App.Database.GetApplicationSettingByKey("APP_TIME_FORMAT").Result;
                // Field ids of the reference number inside the vehicle form and the casualty form;
                // each is 0 when the field is not configured.
                long vehicleReferenceNumberFieldIdInVehicle = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle)?.Id ?? 0;
                long CasualtyReferenceNumberFieldId = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty)?.Id ?? 0;
                if (crashRecord != null)
                {
                    var crashFields = crashRecord.CrashDetails?.Crash?.FieldValues;
                    if (crashFields != null)
                    {
                        SetCrashDetails(crashRecord, crashDetailsFields, dateFormat, timeFormat, crashFields);
                    }
                    // Removed entries stay in the stored record with IsRemoved set, so counts and
                    // card lists filter them out.
                    List<DataViewType> vehicledata = crashRecord.CrashDetails?.Vehicles?.Where(v => !v.IsRemoved)?.ToList();
                    // With no vehicle list the count is 0. The count is turned into a string for
                    // CrashDetails and parsed back for the add-more check, so with 3 vehicles the
                    // check receives 3.
                    _vehicleIndex = vehicledata?.Count ?? 0;
                    var vehicleNumber = _vehicleIndex.ToString();
                    ResetAddMoreVehicleVisible(vehicleNumber == null ? 1 : Convert.ToInt32(vehicleNumber));

                    List<DataViewType> casualtydata = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved)?.ToList();
                    _casualtyIndex = casualtydata?.Count ?? 0;
                    var casualtyNumber = _casualtyIndex.ToString();
                    ResetAddMoreCasualtyVisible(casualtyNumber == null ? 1 : Convert.ToInt32(casualtyNumber));
                    if (vehicleNumber != "0" && vehicleNumber != null) { _vehicledataAvailable = true; }
                    if (vehicledata != null && _vehicledataAvailable)
                    {
                        IDictionary<string, long> vehicleDetailsFields = _localDataProvider.GetFieldIds(new List<string>() { "PlateNumber", "VehicleTypeId" }, FormIds.All);
                        // A fresh collection is filled by BindVehicleDetails, then copied into
                        // another instance and announced with OnPropertyChanged, because this
                        // auto-property setter raises no change notice itself.
                        VehiclesDetails = new ObservableCollection<VehiclesViewType>();
                        // Cleared before the loop; BindVehicleDetails runs the vehicle validation
                        // only while this flag is false, so the first vehicle that sets it ends
                        // further checks.
                        CrashDetails.IsValidationVisibleForVehicles = false;
                        foreach (var vehicle in vehicledata)
                        {
                            // IndexOf gives the zero-based position used for the label and the
                            // card's VehicleIndex; with vehicles A and B the labels end in 1 and
                            // 2.
                            int vehicleIndex = vehicledata.IndexOf(vehicle);
                            BindVehicleDetails(vehicleDetailsFields, vehicle, vehicleReferenceNumberFieldIdInVehicle, vehicleIndex, crashRecord);
                        }
                        VehiclesDetails = new ObservableCollection<VehiclesViewType>(VehiclesDetails);
                        OnPropertyChanged(nameof(VehiclesDetails));
                    }
                    if (casualtyNumber != "0" && casualtyNumber != null) { _casualtydataAvailable = true; }
                    if (casualtydata != null && _casualtydataAvailable)
                    {
                        // Incident-template installs read injury severity, others casualty
                        // severity and plate number; BindCasualtyDetails picks the severity key by
                        // the same component test, so the two branches must stay in step.
                        if (Store.Components.Contains(ComponentPrivilege.IncidentTemplate.ToString()))
                        {
                            _casualtyDetailsFields = _localDataProvider.GetFieldIds(new List<string>() { "InjurySeverityId", "CasualtyClassId" }, FormIds.All);
                        }
                        else
                        {
                            _casualtyDetailsFields = _localDataProvider.GetFieldIds(new List<string>() { "PlateNumber", "CasualtySeverityId", "CasualtyClassId" }, FormIds.All);
                        }
                        CasualtiesDetails = new ObservableCollection<CasualtiesViewType>();
                        CrashDetails.IsValidationVisibleForCasualties = false;
                        foreach (var casualty in casualtydata)
                        {
                            int casualtyIndex = casualtydata.IndexOf(casualty);
                            BindCasualtyDetails(casualtydata, _casualtyDetailsFields, casualty, CasualtyReferenceNumberFieldId, casualtyIndex, crashRecord);
                        }
                        CasualtiesDetails = new ObservableCollection<CasualtiesViewType>(CasualtiesDetails);
                        OnPropertyChanged(nameof(CasualtiesDetails));
                    }
                    CrashDetails.NumberOfVehicles = vehicleNumber;
                    CrashDetails.NumberOfCasualties = casualtyNumber;
                    // Only saved, not deleted attachments whose IsSynced value is not 2 are
                    // counted and listed.
                    AttachmentList = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId).Where(x => x.IsSynced != 2 && x.IsSaved && !x.IsDeleted).ToList();
                    CrashDetails.NumberOfAttachments = AttachmentList.Count.ToString();
                    if (CrashDetails.NumberOfAttachments != "0" && CrashDetails.NumberOfAttachments != null) { _attachmentdataAvailable = true; }
                    AttachmentDetails.Clear();
                    foreach (var attachment in AttachmentList)
                    {
                        Attachment filteredAttachment = new Attachment
                        {
                            Id = attachment.Id,
                            FileName = attachment.FileName,
                            FilePath = attachment.FilePath,
                            AttachmentReferenceURL = attachment.AttachmentReferenceURL,
                            CrashRecordId = attachment.CrashRecordId,
                            IsSynced = attachment.IsSynced
                        };
                        // Attachments with IsSynced 3 and no reference URL are counted in
                        // NumberOfAttachments above but get no card.
                        if (attachment.IsSynced == 3 && attachment.AttachmentReferenceURL == null && attachment.IsSynced != 1)
                        {
                            continue;
                        }
                        AttachmentDetails.Add(filteredAttachment);
                    }
                    // Replaced with a new instance and announced so the bound view picks up the
                    // rebuilt list.
                    AttachmentDetails = new ObservableCollection<Attachment>(AttachmentDetails);
                    AttachmentPanelHeight = AttachmentDetails == null || AttachmentDetails.Count() == 0 ? 50 : 119;
                    OnPropertyChanged(nameof(AttachmentDetails));
                    OnPropertyChanged(nameof(CrashDetails));
                    // Vehicle delete needs at least two vehicles so the last one cannot be
                    // removed; casualty and attachment deletes need only the privilege.
                    CanDeleteVehicleRecord = CanDelete && (vehicledata?.Count ?? 0) > 1;
                    CanDeleteCasualtyRecord = CanDelete;
                    // Runs after the vehicle and casualty loops because the status is chosen from
                    // the validation flags those loops set.
                    SetCrashRecordStatus();
                    CanDeleteAttachmentRecord = CanDelete;
                }
                // The flag brackets the map call so BindMapBoxAnnotation applies its zoom reset
                // and pause only on this path. double.Parse throws on a non-numeric coordinate,
                // and the outer catch logs it.
                mapExtentVisible = true;
                if (!string.IsNullOrEmpty(CrashDetails.Latitude) && !string.IsNullOrEmpty(CrashDetails.Longitude))
                {
                    BindMapBoxAnnotation(new LatLng(double.Parse(CrashDetails.Latitude), double.Parse(CrashDetails.Longitude)));
                }
                mapExtentVisible = false;
            }
            catch (Exception ex)
            {
               _Logger.Error("Error at Binding CrashDetails in BindCrashDetails.\nError Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Counts non-removed casualties whose vehicle-reference field in the casualty form equals
        /// the given value; if two casualties carry "2" and one carries "1", asking for "2" gives
        /// 2. A record without a casualty list gives 0, and the record is read fresh from local
        /// data on each call.
        /// </summary>
        public int GetAssociatedCasualtyCount(string vehicleReferenceNumber)
        {
            CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
            List<DataViewType> casualtydata = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved)?.ToList();
            long vehicleReferenceNumberInCasualty = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Casualty)?.Id ?? 0;
            if (casualtydata == null)
            {
                return 0;
            }
            return casualtydata.Count(x => x.FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberInCasualty)?.Value == vehicleReferenceNumber);
        }

        /// <summary>
        /// Lighter bind for incident reports: crash fields, map pin and attachment panel only, with
        /// no vehicle or casualty cards. The renderPage guard makes it run once; it sets IsBusy
        /// around the work and, on failure, shows a snackbar and logs the message.
        /// </summary>
        public async Task BindIncidentDetails()
        {
            try
            {
                if (!renderPage)
                {
                    return;
                }
                IsBusy = true;
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                DataViewType crash = crashRecord.CrashDetails?.Crash;
                await SetIncidentDetails(crash, crashRecord);
                // TryParse here skips the pin without error when either coordinate is not a
                // number.
                if (double.TryParse(CrashDetails.Latitude, out double latitude) && double.TryParse(CrashDetails.Longitude, out double longitude))
                {
                    BindMapBoxAnnotation(new LatLng(latitude, longitude));
                }
                OnPropertyChanged(nameof(CrashDetails));
                SetAttachmentsPanel();
                // Editing as an incident is offered only while the record has no vehicle list, the
                // same state in which SubmitIncident asks for its declaration.
                CanEditIncident = crashRecord?.CrashDetails.Vehicles == null;
                renderPage = false;
            }
            catch (Exception ex)
            {
                RootPage.RunAnonymousMethod(async () =>
                {
                    await RootPage.ShowSnackbar(ImaapMobile.FailedToFetchRecord, 5000);
                });
                _logger.Error("Message : " + ex.Message);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Same crash field mapping as the full bind, with its own key list that includes the
        /// test-bed keys, and with the date and time formats awaited rather than blocked on.
        /// </summary>
        private async Task SetIncidentDetails(DataViewType crash, CrashRecord crashRecord)
        {
            IDictionary<string, long> incidentDescriptionDetailIds = _localDataProvider.GetFieldIds(new List<string> { "LocationEasting", "LocationNorthing", "ReferenceNumber", "CrashSeverityId", "CrashDescription", "CrashDate", "CrashTime", "TestBedAreaId", "TestBedSubAreaId" }, FormIds.All);
            string dateFormat = await App.Database.GetApplicationSettingByKey("APP_DATE_FORMAT");
            string timeFormat = await App.Database.GetApplicationSettingByKey("APP_TIME_FORMAT");
            if (crash != null)
            {
                SetCrashDetails(crashRecord, incidentDescriptionDetailIds, dateFormat, timeFormat, crash.FieldValues);
            }
        }

        /// <summary>
        /// Builds one casualty card. Severity and class hold lookup ids that are replaced with
        /// their lookup text, while empty values stay empty. The severity and class keys must exist
        /// in casualtyDetailsFields and the casualty must carry those field values, because each
        /// found value is read without a null check. IsAllCasualtyDataAvailable needs both texts to
        /// be non-empty after the lookup.
        /// </summary>
        private void BindCasualtyDetails(List<DataViewType> casualtyData, IDictionary<string, long> casualtyDetailsFields, DataViewType casualty, long casualtyReferenceNumberFieldId, int index, CrashRecord crashRecord)
        {
            var fields = casualty?.FieldValues;
            var casualtyReferenceNumber = fields.FirstOrDefault(f => f.FormFieldId == casualtyReferenceNumberFieldId);
            CasualtiesViewType casualties = new CasualtiesViewType
            {
                CasualtyNumber = ImaapMobile.CasualtyLabel + " " + (casualtyData.IndexOf(casualty) + 1),
                CasualtySeverity = Store.Components.Contains(ComponentPrivilege.IncidentTemplate.ToString()) ? fields.FirstOrDefault(f => f.FormFieldId == casualtyDetailsFields["InjurySeverityId"]).Value : fields.FirstOrDefault(f => f.FormFieldId == casualtyDetailsFields["CasualtySeverityId"]).Value,
                CasualtyClass = fields.FirstOrDefault(f => f.FormFieldId == casualtyDetailsFields["CasualtyClassId"]).Value,
                RecordId = _crashRecordId,
                CasualtyReferenceNumber = casualtyReferenceNumber?.Value,
                Index = index
            };
            casualties.CasualtySeverity = !string.IsNullOrEmpty(casualties.CasualtySeverity) ? App.Database.GetLookupDetailValuesByLookupId(Convert.ToInt64(casualties.CasualtySeverity)).LookupValue : casualties.CasualtySeverity;
            casualties.CasualtyClass = !string.IsNullOrEmpty(casualties.CasualtyClass) ? App.Database.GetLookupDetailValuesByLookupId(Convert.ToInt64(casualties.CasualtyClass)).LookupValue : casualties.CasualtyClass;

            // Validation runs only for a casualty with fields and only while no earlier casualty
            // has set the flag.
            if (fields.Any() && !CrashDetails.IsValidationVisibleForCasualties)
            {
                ShowValidationForCasualty(crashRecord, fields);
            }
            casualties.IsAllCasualtyDataAvailable = !string.IsNullOrEmpty(casualties.CasualtySeverity) && !string.IsNullOrEmpty(casualties.CasualtyClass);
            CasualtiesDetails.Add(casualties);
        }

        /// <summary>
        /// Maps crash field values to the display model by field id. With the IncidentTemplate
        /// component it first makes sure the map has a TestBedAreaId entry, adding it to the
        /// caller's dictionary, and shows the area lookup text or the TestBed resource when the
        /// lookup is missing; an unparsable area leaves TestBedArea unchanged. Every other key read
        /// through the indexer has to be present in crashDetailsFields.
        /// </summary>
        private void SetCrashDetails(CrashRecord crashRecord, IDictionary<string, long> crashDetailsFields, string dateFormat, string timeFormat, List<FormFieldValueViewType> crashFields)
        {
            if (Store.Components.Contains(ComponentPrivilege.IncidentTemplate.ToString()))
            {
                if (!crashDetailsFields.ContainsKey("TestBedAreaId"))
                {
                    crashDetailsFields.Add(_localDataProvider.GetFieldIds(new List<string>() { "TestBedAreaId" }, FormIds.All).First());
                }
                if (long.TryParse(crashFields.SingleOrDefault(x => x.FormFieldId == crashDetailsFields["TestBedAreaId"])?.Value, out var areaId))
                {
                    CrashDetails.TestBedArea = _localDataProvider.GetLookupDetailValuesByLookupId(areaId)?.LookupValue ?? ImaapMobile.TestBed;
                }
            }
            var crashDate = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["CrashDate"])?.Value;
            // The date value is parsed as a long, handed to UnixTimeStampToDateTime and formatted
            // with the app date format; an empty value is kept as it is.
            CrashDetails.CrashDate = string.IsNullOrEmpty(crashDate) ? crashDate : Convert.ToInt64(crashDate).UnixTimeStampToDateTime().ToDateStringFormat(dateFormat);
            var crashTime = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["CrashTime"])?.Value;
            // The time value holds whole minutes; it goes through TimeSpan and back, so 615
            // becomes 10 h 15 min and returns as 615 for ToMinuteString.
            CrashDetails.CrashTime = string.IsNullOrEmpty(crashTime) ?
                crashTime :
                ConvertToMinutes(TimeSpan.FromMinutes(Convert.ToInt64(crashTime))).ToMinuteString(timeFormat);

            CrashDetails.CrashDescription = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["CrashDescription"])?.Value;
            IsDescriptionAvailable = !string.IsNullOrEmpty(CrashDetails.CrashDescription);
            var refNumber = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["ReferenceNumber"])?.Value;
            CrashDetails.CrashRefNumber = string.IsNullOrEmpty(refNumber) ? ImaapMobile.ReferenceNumberUnassigned : refNumber;
            // Latitude comes from the northing field and longitude from the easting field; both
            // stay strings until the map step parses them.
            CrashDetails.Latitude = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["LocationNorthing"])?.Value;
            CrashDetails.Longitude = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["LocationEasting"])?.Value;

            var crashSeverityId = crashFields.FirstOrDefault(f => f.FormFieldId == crashDetailsFields["CrashSeverityId"])?.Value;
            CrashDetails.CrashSeverity = string.IsNullOrEmpty(crashSeverityId) ? string.Empty : GetSeverityById(Convert.ToInt64(crashSeverityId));
            IsSeverityAvailable = !string.IsNullOrEmpty(crashSeverityId);
            // Set to "0" here; both bind paths overwrite it with the real attachment count
            // afterwards.
            CrashDetails.NumberOfAttachments = 0.ToString();
            ShowValidation(crashRecord);
        }
        /// <summary>
        /// Flags the crash when a mandatory field is blank, or otherwise when the stored crash
        /// validation result has details. The second check is skipped when those details are
        /// absent, since CheckForValidationInCrash reads them without a null test.
        /// </summary>
        private void ShowValidation(CrashRecord crashRecord)
        {
            var showValidation = CheckForMandatoryFields(crashRecord.CrashDetails.Crash.FieldValues);
            if (!showValidation)
            {
                if (crashRecord.ValidationDetails?.CrashValidationResult?.ValidationDetails != null)
                {
                    showValidation = CheckForValidationInCrash(crashRecord.ValidationDetails);
                }
            }
            CrashDetails.IsValidationVisible = showValidation;
        }

        /// <summary>
        /// Builds one vehicle card labeled by its one-based position, turns the vehicle type lookup
        /// id into text, and marks it complete only when type text and plate number are both
        /// present. The PlateNumber and VehicleTypeId keys must be in the map and their values on
        /// the vehicle. The card is added before validation, which runs only while no earlier
        /// vehicle has set the flag.
        /// </summary>
        private void BindVehicleDetails(IDictionary<string, long> vehicleDetailsFields, DataViewType vehicle, long vehicleReferenceNumberInVehicle, int index, CrashRecord crashRecord)
        {
            var fields = vehicle?.FieldValues;
            var vehicleReferenceNumber = fields.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberInVehicle);
            VehiclesViewType vehicles = new VehiclesViewType
            {
                VehicleNumber = ImaapMobile.VehicleLabel + " " + (index + 1),
                VehiclePlateNumber = fields.FirstOrDefault(f => f.FormFieldId == vehicleDetailsFields["PlateNumber"]).Value,
                VehicleType = fields.FirstOrDefault(f => f.FormFieldId == vehicleDetailsFields["VehicleTypeId"]).Value,
                RecordId = _crashRecordId,
                VehicleReferenceNumber = vehicleReferenceNumber?.Value,
                VehicleIndex = index
            };
            vehicles.VehicleType = !string.IsNullOrEmpty(vehicles.VehicleType) ? App.Database.GetLookupDetailValuesByLookupId(Convert.ToInt64(vehicles.VehicleType)).LookupValue : vehicles.VehicleType;
            vehicles.IsAllVehicleDataAvailable = !string.IsNullOrEmpty(vehicles.VehicleType) && !string.IsNullOrEmpty(vehicles.VehiclePlateNumber);
            VehiclesDetails.Add(vehicles);
            if (!CrashDetails.IsValidationVisibleForVehicles)
            {
                ShowValidationForVehicle(crashRecord, fields);
            }
        }

        /// <summary>
        /// Checks this vehicle's blank mandatory fields first; only when none are found does it
        /// look at the stored vehicle validation results, which cover the whole list of vehicles
        /// rather than this one alone.
        /// </summary>
        private void ShowValidationForVehicle(CrashRecord crashRecord, List<FormFieldValueViewType> vehicleFields)
        {
            var showValidation = CheckForMandatoryFields(vehicleFields);
            if (!showValidation)
            {
                if (crashRecord.ValidationDetails?.VehicleValidationResults != null)
                {
                    showValidation = CheckForValidationInVehicleCasualty(crashRecord.ValidationDetails.VehicleValidationResults);
                }
            }
            CrashDetails.IsValidationVisibleForVehicles = showValidation;
        }

        private void ShowValidationForCasualty(CrashRecord crashRecord, List<FormFieldValueViewType> casualtyFields)
        {
            var showValidation = CheckForMandatoryFields(casualtyFields);
            if (!showValidation)
            {
                if (crashRecord.ValidationDetails?.CasualtyValidationResults != null)
                {
                    showValidation = CheckForValidationInVehicleCasualty(crashRecord.ValidationDetails.CasualtyValidationResults);
                }
            }
            CrashDetails.IsValidationVisibleForCasualties = showValidation;
        }



        /// <summary>
        /// Soft-deletes a vehicle and its linked casualties. The guard needs more than one active
        /// vehicle and a ChildIndex inside the active list; for 3 vehicles ChildIndex 2 passes and
        /// 3 fails. On a successful save the listing row counts are refreshed. Listeners get
        /// EVENT_LAUNCH_VEHICLE_DELETE with the outcome, and an exception sends
        /// EVENT_UNHANDLED_EXCEPTION instead.
        /// </summary>
        private async Task DeleteVehicleRecordButtonClicked()
        {
            try
            {
                IsBusy = true;
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(VehicleDeleteRequestParams.ParentRecordId);
                if (crashRecord != null)
                {
                    ArfType arfTemplate = crashRecord.CrashDetails;
                    List<DataViewType> vehicleDetails = arfTemplate.Vehicles?.Where(x => !x.IsRemoved)?.ToList();
                    if (arfTemplate != null && vehicleDetails != null && vehicleDetails.Count > 1 && (VehicleDeleteRequestParams.ChildIndex + 1) <= vehicleDetails.Count)
                    {
                        //Updating vehicle details
                        long? vehicleReferenceNumberFieldIdInVehicle = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle)?.Id;
                        long? vehicleReferenceNumberFieldIdInCasualty = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Casualty)?.Id;
                        // Entries are matched by reference number rather than by ChildIndex, so
                        // each vehicle with that number is marked; casualties linked through the
                        // casualty form's field are marked too, so none stays attached to a
                        // removed vehicle.
                        arfTemplate.Vehicles.Where(x => x.FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldIdInVehicle)?.Value == VehicleDeleteRequestParams.VehicleReferenceNumber).ToList().ForEach(i => i.IsRemoved = true);
                        if (arfTemplate.Casualties != null)
                        {
                            arfTemplate.Casualties.Where(x => x.FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldIdInCasualty)?.Value == VehicleDeleteRequestParams.VehicleReferenceNumber).ToList().ForEach(i => i.IsRemoved = true);
                        }
                        // Serialization writes the IsRemoved changes into the record's JSON field
                        // before the save.
                        crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(arfTemplate);
                        var result = await _imaapMobilePersistence.SaveRecord(crashRecord, true);
                        bool isDeleted = result.Status == ResponseStatus.Success;
                        if (isDeleted)
                        {
                            SaveCrashForListing(crashRecord);
                        }
                        IsBusy = false;
                        // Listeners receive the outcome before the lists are rebuilt; casualties
                        // are rebuilt too because linked ones may have been removed.
                        xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_VEHICLE_DELETE", isDeleted);
                        if (isDeleted)
                        {
                            RebindVehicleDetails();
                            RebindCasualtyDetails();
                        }
                        return;
                    }
                }
                IsBusy = false;
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_VEHICLE_DELETE", false);
            }
            catch (Exception)
            {
                IsBusy = false;
                xf::MessagingCenter.Send<object, string>(this, "EVENT_UNHANDLED_EXCEPTION", Resources.ImaapMobile.Message_UnhandledException);
            }
        }

        /// <summary>
        /// Same soft-delete flow for one casualty, matched by casualty reference number. Unlike
        /// vehicles there is no minimum count, so the last casualty can be removed, and only the
        /// casualty list is rebuilt on success.
        /// </summary>
        private async Task DeleteCasualtyRecordButtonClicked()
        {
            try
            {
                IsBusy = true;
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CasualtyDeleteRequestParams.ParentRecordId);
                if (crashRecord != null)
                {
                    ArfType arfTemplate = crashRecord.CrashDetails;
                    var casualtyDetails = arfTemplate.Casualties?.Where(x => !x.IsRemoved)?.ToList();
                    if (arfTemplate != null && casualtyDetails != null && (CasualtyDeleteRequestParams.ChildIndex + 1) <= casualtyDetails.Count)
                    {
                        long? CasualtyReferenceNumberFieldId = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty)?.Id;
                        arfTemplate.Casualties.Where(x => x.FieldValues.FirstOrDefault(f => f.FormFieldId == CasualtyReferenceNumberFieldId)?.Value == CasualtyDeleteRequestParams.CasualtyReferenceNumber).ToList().ForEach(i => i.IsRemoved = true);
                        crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(arfTemplate);
                        var result = await _imaapMobilePersistence.SaveRecord(crashRecord, true);
                        bool isDeleted = result.Status == ResponseStatus.Success;
                        if (isDeleted)
                        {
                            SaveCrashForListing(crashRecord);
                        }
                        IsBusy = false;
                        xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_CASUALTY_DELETE", isDeleted);
                        if (isDeleted)
                        {
                            RebindCasualtyDetails();
                        }
                        return;
                    }
                }
                IsBusy = false;
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_CASUALTY_DELETE", false);
            }
            catch (Exception)
            {
                IsBusy = false;
                xf::MessagingCenter.Send<object, string>(this, "EVENT_UNHANDLED_EXCEPTION", Resources.ImaapMobile.Message_UnhandledException);
            }
        }

        /// <summary>
        /// Deletes one attachment of the current record. An attachment without a reference URL is
        /// removed from local data only and counts as deleted; one with a URL is deleted through
        /// the persistence service, whose result decides success. The panel is rebuilt only on
        /// success, EVENT_LAUNCH_ATTACHMENT_DELETE carries the outcome, and a record with no
        /// attachments sends false.
        /// </summary>
        private async Task DeleteAttachmentRecordButtonClicked()
        {
            try
            {
                IsBusy = true;
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                bool isDeleted = false;
                var attachmentDetails = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId);
                if (attachmentDetails.Any())
                {
                    var file = attachmentDetails.FirstOrDefault(x => x.Id == AttachmentDeleteRequestParams.AttachmentId);
                    if (file.AttachmentReferenceURL == null)
                    {
                        _localDataProvider.DeleteAttachment(file.Id);
                        isDeleted = true;
                    }
                    else
                    {
                        isDeleted = await _imaapMobilePersistence.DeleteAttachment(file, true);
                    }
                    if (isDeleted)
                    {
                        RebindAttachmentDetails();
                    }
                    IsBusy = false;
                    xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_ATTACHMENT_DELETE", isDeleted);
                    return;
                }
                IsBusy = false;
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_ATTACHMENT_DELETE", false);
            }
            catch (Exception)
            {
                IsBusy = false;
                xf::MessagingCenter.Send<object, string>(this, "EVENT_UNHANDLED_EXCEPTION", Resources.ImaapMobile.Message_UnhandledException);
            }
        }

        /// <summary>
        /// Keeps the listing row's vehicle and casualty counts in step with the record, counting
        /// only non-removed entries; with 3 vehicles of which 1 is removed it stores 2. It updates
        /// the existing row for a saved record and creates one when no row is found or the record
        /// id is not positive.
        /// </summary>
        private void SaveCrashForListing(CrashRecord crashRecord)
        {
            Crash crash = null;
            var vehicleCount = crashRecord.CrashDetails?.Vehicles?.Count(v => !v.IsRemoved) ?? 0;
            var casualtyCount = crashRecord.CrashDetails?.Casualties?.Count(v => !v.IsRemoved) ?? 0;
            if (crashRecord.Id > 0)
            {
                crash = _localDataProvider.GetCrashByCrashRecordId(crashRecord.Id);
            }
            if (crash == null)
            {
                crash = new Crash { CrashRecordId = crashRecord.Id };
            }
            crash.NumberOfVehicles = vehicleCount;
            crash.NumberOfCasualties = casualtyCount;
            _localDataProvider.SaveCrash(crash);
        }

        /// <summary>
        /// Sizes the swipe area to one cell per allowed action; with delete allowed SlideWidth
        /// becomes 86, otherwise 0.
        /// </summary>
        private void UpdateContextMenuThickness()
        {
            int noOfImages = 0;

            if (CanDelete) { noOfImages++; }

            SlideWidth = noOfImages * _cellWidth;
        }

        /// <summary>
        /// Wraps the privilege read so a failure is logged with its stack trace and yields null
        /// instead of throwing out of the constructor.
        /// </summary>
        private MobileMasterData GetUserPrivileges()
        {
            MobileMasterData userpreviliges = null;
            try
            {
                userpreviliges = _localDataProvider.GetUserPrivilege();
            }
            catch (Exception exception)
            {
                _logger.Error($"Error at GetUserPrivileges \nStackTrace: { exception.StackTrace} \nMessage: { exception.Message}");
            }
            return userpreviliges;
        }

        /// <summary>
        /// Rebuilds the vehicle cards from the stored record after a change, resetting the vehicle
        /// validation flag first. Counts, the add-more button and the CrashDetails change notice
        /// are refreshed only when the record has crash fields. With no vehicle list _vehicleIndex
        /// becomes 1, so AddMoreVehicles would then open index 2.
        /// </summary>
        public void RebindVehicleDetails()
        {
            VehiclesDetails = new ObservableCollection<VehiclesViewType>();
            CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
            var vehicleReferenceNumberFieldIdInVehicle = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle)?.Id ?? 0;
            if (crashRecord != null)
            {
                _vehicleIndex = crashRecord.CrashDetails.Vehicles?.Count(v => !v.IsRemoved) ?? 1;
                var crashFields = crashRecord.CrashDetails?.Crash?.FieldValues;
                var vehicledata = crashRecord.CrashDetails?.Vehicles?.Where(v => !v.IsRemoved)?.ToList();
                var casualtydata = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved)?.ToList();
                if (vehicledata != null)
                {
                    IDictionary<string, long> vehicleDetailsFields = _localDataProvider.GetFieldIds(new List<string>() { "PlateNumber", "VehicleTypeId" }, FormIds.All);
                    CrashDetails.IsValidationVisibleForVehicles = false;
                    foreach (var vehicle in vehicledata)
                    {
                        int vehicleIndex = vehicledata.IndexOf(vehicle);
                        BindVehicleDetails(vehicleDetailsFields, vehicle, vehicleReferenceNumberFieldIdInVehicle, vehicleIndex, crashRecord);
                    }
                    VehiclesDetails = new ObservableCollection<VehiclesViewType>(VehiclesDetails);
                    OnPropertyChanged(nameof(VehiclesDetails));
                }
                if (crashFields != null)
                {
                    CrashDetails.NumberOfVehicles = vehicledata?.Count.ToString() ?? 0.ToString();
                    CrashDetails.NumberOfCasualties = casualtydata?.Count.ToString() ?? 0.ToString();
                    ResetAddMoreVehicleVisible(vehicledata?.Count ?? 0);
                    OnPropertyChanged(nameof(CrashDetails));
                }
                // Recomputed with the same two-vehicle minimum as the full bind.
                CanDeleteVehicleRecord = CanDelete && (vehicledata?.Count ?? 0) > 1;
            }
        }

        /// <summary>
        /// Clears the middle of the navigation stack, keeping the first page and the current one,
        /// then pushes the incident form. The loop runs backwards so a removal does not shift the
        /// pages still to visit; with stack A, B, C, D it removes C then B, leaving A, D before the
        /// push.
        /// </summary>
        public void EditIncident()
        {
            var nav = RootPage.GetCurrentNavigation(true);
            for (int idx = nav.NavigationStack.Count - 2; idx >= 1; idx--)
            {
                nav.RemovePage(nav.NavigationStack[idx]);
            }
            
            RootPage.RunAnonymousMethod(async () =>
            {
                await RootPage.GetCurrentNavigation(true).PushAsync(new ReportIncidentPage(_crashRecordId));
            });
        }
        /// <summary>
        /// Rebuilds casualty cards with the field map saved by the last full bind and the casualty
        /// reference-number field id, which has to be configured because its Id is read without a
        /// null check. Counts and the add-more button are refreshed only when the record has crash
        /// fields.
        /// </summary>
        public void RebindCasualtyDetails()
        {
            CasualtiesDetails = new ObservableCollection<CasualtiesViewType>();
            CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
            var casualtyReferenceNumberFieldId = _refenceNumberIds.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;
            if (crashRecord != null)
            {
                _casualtyIndex = crashRecord.CrashDetails.Casualties?.Count(v => !v.IsRemoved) ?? 0;
                var crashFields = crashRecord.CrashDetails?.Crash?.FieldValues;
                var casualtydata = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved)?.ToList();
                if (casualtydata != null)
                {
                    CrashDetails.IsValidationVisibleForCasualties = false;
                    foreach (var casualty in casualtydata)
                    {
                        int casualtyIndex = casualtydata.IndexOf(casualty);
                        BindCasualtyDetails(casualtydata, _casualtyDetailsFields, casualty, casualtyReferenceNumberFieldId, casualtyIndex, crashRecord);
                    }
                    CasualtiesDetails = new ObservableCollection<CasualtiesViewType>(CasualtiesDetails);
                    OnPropertyChanged(nameof(CasualtiesDetails));
                }
                if (crashFields != null)
                {
                    CrashDetails.NumberOfCasualties = casualtydata?.Count.ToString() ?? 0.ToString();
                    ResetAddMoreCasualtyVisible(casualtydata?.Count ?? 0);
                    OnPropertyChanged(nameof(CrashDetails));
                }
            }
        }

        /// <summary>
        /// Reloads attachment cards after a delete with the same query filter as the full bind, but
        /// each attachment passing it gets a card stamped with the record's CrashId. It also stores
        /// the record status again and refreshes the casualty and attachment delete flags; errors
        /// are logged.
        /// </summary>
        public void RebindAttachmentDetails()
        {
            try
            {
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                if (crashRecord != null)
                {
                    AttachmentList.Clear();
                    AttachmentDetails.Clear();
                    AttachmentList = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId).Where(x => x.IsSynced != 2 && x.IsSaved && !x.IsDeleted).ToList();
                    CrashDetails.NumberOfAttachments = AttachmentList.Count.ToString();
                    if (CrashDetails.NumberOfAttachments != "0" && CrashDetails.NumberOfAttachments != null) { _attachmentdataAvailable = true; }
                    foreach (var attachment in AttachmentList)
                    {
                        Attachment filteredAttachment = new Attachment
                        {
                            Id = attachment.Id,
                            CrashId = crashRecord.CrashId,
                            FileName = attachment.FileName,
                            FilePath = attachment.FilePath,
                            AttachmentReferenceURL = attachment.AttachmentReferenceURL,
                            CrashRecordId = attachment.CrashRecordId
                        };
                        AttachmentDetails.Add(filteredAttachment);
                    }
                    AttachmentDetails = new ObservableCollection<Attachment>(AttachmentDetails);
                    OnPropertyChanged(nameof(AttachmentDetails));
                    OnPropertyChanged(nameof(CrashDetails));
                    CanDeleteCasualtyRecord = CanDelete;
                    SetCrashRecordStatus();
                    CanDeleteAttachmentRecord = CanDelete;
                }
            }
            catch (Exception generalException)
            {
                _Logger.Error("Error at Binding Attachments in RebindAttachmentDetails.\nError Message : " + generalException.Message);
            }
        }

        /// <summary>
        /// True when any mandatory field is null, empty or whitespace; an empty field list gives
        /// false.
        /// </summary>
        private bool CheckForMandatoryFields(List<FormFieldValueViewType> fields)
        {
            return fields.Any(x => x.IsMandatory && string.IsNullOrWhiteSpace(x.Value));
        }

        /// <summary>
        /// The caller must have checked that ValidationDetails exists; a single entry counts as a
        /// validation error.
        /// </summary>
        private bool CheckForValidationInCrash(CrashRecordValidationDetailViewType validation)
        {
            return validation.CrashValidationResult.ValidationDetails.Any();
        }

        /// <summary>
        /// This returns true as soon as any of the given vehicle or casualty validation results has
        /// at least one detail. Entries whose ValidationDetails is null or empty are skipped, and an
        /// empty results list gives false.
        /// </summary>
        private bool CheckForValidationInVehicleCasualty(List<RecordValidationResultViewType> validationResults)
        {
            for(int i = 0; i < validationResults.Count; i++)
            {
                if(validationResults[i].ValidationDetails != null && validationResults[i].ValidationDetails.Any())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Total whole minutes of the span, ignoring seconds; 1 day 2 h 5 min gives 1440 + 120 + 5
        /// = 1565.
        /// </summary>
        private long? ConvertToMinutes(TimeSpan crashTime)
        {
            return (crashTime.Days * 24 * 60) + (crashTime.Hours * 60) + (crashTime.Minutes);
        }

        /// <summary>
        /// Finds the lookup master named SeverityOfCrash, keeps its details, and returns the first
        /// value text of the detail with the given id, or null when none matches. Lookup details
        /// are loaded and filtered in memory on each call.
        /// </summary>
        private string GetSeverityById(long severityId)
        {
            var severityLookupMasterId = App.Database.GetLookupMasterByInternalName("SeverityOfCrash").Id;

            return App.Database.GetAllLookupDetailsWithChildren().Where(x => x.LookupMasterId == severityLookupMasterId).ToList().FirstOrDefault(x => x.Id == severityId)?.LookupDetailValues[0].LookupValue;
        }

        /// <summary>
        /// Puts a single pin at the position and centers the map there. The annotation list is
        /// swapped through RootPage.RunAnonymousMethod, and the zoom reset with a blocking 500 ms
        /// sleep happens only while mapExtentVisible is set. Nothing happens when the stored
        /// coordinate strings are empty, whatever position is passed.
        /// </summary>
        private void BindMapBoxAnnotation(LatLng position)
        {
            if (!string.IsNullOrEmpty(CrashDetails.Latitude) && !string.IsNullOrEmpty(CrashDetails.Longitude))
            {
                RootPage.RunAnonymousMethod(() =>
                {
                    Annotations = new ObservableCollection<Annotation>()
                    {
                        new SymbolAnnotation
                        {
                             Coordinates = position,
                             IconImage = (xf::ImageSource)"pin.png"
                        }
                    };
                });
                if (mapExtentVisible)
                {
                    ZoomLevel = Convert.ToDouble("14");
                    Thread.Sleep(500);
                }
                OnPropertyChanged(nameof(Annotations));
                CenterLocation = position;
            }
        }

        /// <summary>
        /// To show/hide vehicle data
        /// </summary>
        public void ShowVehicleInfo()
        {
            VehiclePanel = !VehiclePanel;
            SetPullLayoutHeight(VehiclePanel, VehiclesDetails.Count());
            CasualityPanel = false;
            AttachmentPanel = false;
            AttachmentCardColor = "#222455";
            CasualtyCardColor = "#222455";
            // Highlight and a false message only when the panel has just opened and vehicles
            // exist; closing, or opening with none, sends true and restores the plain color.
            if (VehiclePanel && _vehicledataAvailable)
            {
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", false);
                VehicleCardColor = "#3f405e";
            }
            else
            {
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", true);
                VehicleCardColor = "#222455";
            }
        }

        /// <summary>
        /// Starts at 1000 and, for an open panel with more than seven items, adds 75 per extra
        /// item; 10 items give 1000 + 3 × 75 = 1225. A closed panel or seven or fewer items keep
        /// 1000.
        /// </summary>
        private void SetPullLayoutHeight(bool panelVisibility, int listItemCount)
        {
            QuickMenuPullLayoutHeight = 1000;
            if (panelVisibility == true && listItemCount > 7)
            {
                var extendHeightByListItems = (listItemCount - 7) * 75;
                QuickMenuPullLayoutHeight = QuickMenuPullLayoutHeight + extendHeightByListItems;
            }
        }

        /// <summary>
        /// To show/hide casualty data
        /// </summary>
        public void ShowCasualtyInfo()
        {
            // Same toggle for the casualty panel; the height uses the casualty card count, and it
            // sends the same EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE message as the vehicle panel.
            CasualityPanel = !CasualityPanel;
            VehiclePanel = false;
            AttachmentPanel = false;
            SetPullLayoutHeight(CasualityPanel, CasualtiesDetails.Count());
            VehicleCardColor = "#222455";
            AttachmentCardColor = "#222455";
            if (CasualityPanel && _casualtydataAvailable)
            {
                CasualtyCardColor = "#3f405e";
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", false);
            }
            else
            {
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", true);
                CasualtyCardColor = "#222455";
            }
        }

        /// <summary>
        /// HasEditPrivilege follows the save-crash privilege and gates NavigateToCrash and
        /// NavigateToCrashPrimaryScreen; both flags stay false when no privileges are stored.
        /// </summary>
        private void SetEditPrivilege()
        {
            MobileMasterData mobileMasterData = _localDataProvider.GetUserPrivilege();
            if (mobileMasterData != null)
            {
               HasEditPrivilege = mobileMasterData.IsUserHasSaveCrashPrivilege;
               HasAttachmentPrivilege = mobileMasterData.ViewCrashAttachment;
            }
        }

        private async Task NavigateToCrash()
        {
            if (HasEditPrivilege)
            {
                await RootPage.GetRootPage().Navigation.PushAsync(new CrashSecondaryPage(_crashRecordId, true));
            }
        }

        private void NavigateToCrashPrimaryScreen()
        {
            if (HasEditPrivilege)
            {
                // Users with the ReportIncidentForTO component edit through the incident form,
                // others through the primary crash page.
                if (Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString()))
                {
                    RootPage.RunAnonymousMethod(() => { RootPage.GetRootPage().Navigation.PushAsync(new ReportIncidentPage(_crashRecordId)); });
                    return;
                }
                RootPage.RunAnonymousMethod(() => { RootPage.GetRootPage().Navigation.PushAsync(new CrashPrimaryPage(_crashRecordId)); });
            }
        }

        /// <summary>
        /// The page index is the card's one-based position in VehiclesDetails, so the third card
        /// opens index 3.
        /// </summary>
        private async Task NavigateToVehicleScreen(VehiclesViewType vehicle)
        {
            if (VehiclesDetails != null && vehicle != null)
            {
                await RootPage.GetRootPage().Navigation.PushAsync(new VehiclePage(_crashRecordId, VehiclesDetails.IndexOf(vehicle) + 1, true, true));
            }
        }

        private async Task NavigateToCasualtyScreen(CasualtiesViewType casualty)
        {
            if (CasualtiesDetails != null && casualty != null)
            {
                await RootPage.GetRootPage().Navigation.PushAsync(new CasualtyPage(_crashRecordId, CasualtiesDetails.IndexOf(casualty) + 1, true, true));
            }
        }

        /// <summary>
        /// Opens an empty vehicle slot one past the current count; with 2 vehicles it opens index
        /// 3.
        /// </summary>
        private async Task AddMoreVehicles()
        {
            await RootPage.GetRootPage().Navigation.PushAsync(new VehiclePage(_crashRecordId, _vehicleIndex + 1, false, true));
        }

        /// <summary>
        /// Stores Incomplete when the crash, a vehicle or a casualty was flagged by the last
        /// validation pass and Completed otherwise, so it belongs after those flags are set.
        /// </summary>
        private void SetCrashRecordStatus()
        {
            if (CrashDetails.IsValidationVisible || CrashDetails.IsValidationVisibleForCasualties || CrashDetails.IsValidationVisibleForVehicles)
            {
                _localDataProvider.SetCrashRecordStatus(_crashRecordId, (short)CrashRecordStatus.Incomplete);
            }
            else
            {
                _localDataProvider.SetCrashRecordStatus(_crashRecordId, (short)CrashRecordStatus.Completed);
            }
        }

        /// <summary>
        /// To show/hide attachment data
        /// </summary>
        public void ShowAttachmentInfo()
        {
            // Opens only with the attachment privilege; closing works without it.
            AttachmentPanel = (!AttachmentPanel && HasAttachmentPrivilege) ? true : false;
            VehiclePanel = false;
            CasualityPanel = false;
            SetPullLayoutHeight(AttachmentPanel, AttachmentDetails.Count());
            VehicleCardColor = "#222455";
            CasualtyCardColor = "#222455";
            if (AttachmentPanel && _attachmentdataAvailable)
            {
                AttachmentCardColor = "#3f405e";
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", false);
            }
            else
            {
                xf::MessagingCenter.Send<object, bool>(this, "EVENT_LAUNCH_PREVIEW_SELECT_VEHICLE", true);
                AttachmentCardColor = "#222455";
            }
        }

        private async Task NavigateToAttachmentScreen()
        {
            await RootPage.GetRootPage().Navigation.PushAsync(new AttachmentsPage(_crashRecordId, true));
        }

        /// <summary>
        /// Picks the viewer by file extension using the IMAGE_EXTENSIONS and VIDEO_EXTENSIONS
        /// settings, split on commas without trimming. The extension is the text after the last
        /// dot, lowercased, so Photo.JPG gives jpg. Absolute URIs need a connection while local
        /// paths open directly, and remote videos on iOS open in a video page. Other extensions do
        /// nothing, and errors are logged.
        /// </summary>
        private async Task OpenImageInGallery(Attachment attachment)
        {
            try
            {
                string[] videoExtensions = App.Database.GetApplicationSettingByKey("VIDEO_EXTENSIONS").Result.Split(',');
                string[] imageExtensions = App.Database.GetApplicationSettingByKey("IMAGE_EXTENSIONS").Result.Split(',');
                var fileExtension = attachment.FileName.Split('.').LastOrDefault().ToLower();

                if (imageExtensions.Contains(fileExtension))
                {
                    if (Uri.IsWellFormedUriString(attachment.FilePath, UriKind.Absolute))
                    {
                        if (_connectivity.IsConnected)
                        {
                            await xf::DependencyService.Get<Interfaces.IAttachmentLoader>().LoadAttachmentAsync(attachment.FilePath, "image/*");
                        }
                        else
                        {
                            DisplayConnectivityAlert();
                        }
                    }
                    else
                    {
                        await xf::DependencyService.Get<Interfaces.IAttachmentLoader>().LoadAttachmentAsync(attachment.FilePath, "image/*");
                    }
                }
                else if (videoExtensions.Contains(fileExtension))
                {
                    if (Uri.IsWellFormedUriString(attachment.FilePath, UriKind.Absolute))
                    {
                        if (_connectivity.IsConnected)
                        {
                            if (xf::Device.RuntimePlatform == xf::Device.iOS)
                            {
                                await RootPage.GetRootPage().Navigation.PushAsync(new VideoPlayerPage(attachment.FilePath));
                            }
                            else
                            {
                                await xf::DependencyService.Get<Interfaces.IAttachmentLoader>().LoadAttachmentAsync(attachment.FilePath, "video/*");
                            }
                        }
                        else
                        {
                            DisplayConnectivityAlert();
                        }
                    }
                    else
                    {
                        await xf::DependencyService.Get<Interfaces.IAttachmentLoader>().LoadAttachmentAsync(attachment.FilePath, "video/*");
                    }
                }
            }
            catch (Exception generalException)
            {
                _logger.Error("Error at OpenImageInGallery.\nError Message : " + generalException.Message);
            }
        }

        private async Task AddMoreCasualties()
        {
            await RootPage.GetRootPage().Navigation.PushAsync(new CasualtyPage(_crashRecordId, _casualtyIndex + 1, false, true));
        }

        /// <summary>
        /// Acts only on a rejected record: it tries a save, and if the service answers with a
        /// question whose first message key is RECORD_UPDATED_BY_OTHER_USER, compared without case,
        /// it asks the user to download. On accept, the local id returned for the server CrashId
        /// replaces _crashRecordId, so later reads see the downloaded record.
        /// </summary>
        private async Task DownloadLatestCrashRecord()
        {
            try
             {
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                if (crashRecord.Status == (short)CrashRecordStatus.Rejected)
                {
                    IsBusy = true;
                    var result = await _imaapMobilePersistence.SaveRecord(crashRecord, false);
                    if (result.Status == ResponseStatus.Question && result.ResponseMessages.FirstOrDefault().MessageKey.ToLower().Equals("Messages.RECORD_UPDATED_BY_OTHER_USER".ToLower()))
                    {
                        if (await RootPage.GetRootPage().DisplayAlert("", ImaapMobile.DownloadLatestRecordMessage, ImaapMobile.Download, " "))
                        {
                            _crashRecordId = await _localDataProvider.SetCrashRecordId(result.Data.CrashId, true);
                        }
                    }
                    IsBusy = false;
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                _logger.Error("Error Message : " + ex.Message);
            }
        }

        private void DisplayConnectivityAlert()
        {
            RootPage.RunAnonymousMethod(async () => {
                await xf::Application.Current.MainPage.DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.NoInternetMessage, ImaapMobile.Ok);
            });
        }
        /// <summary>
        /// Drafts and records that already have vehicles just return to the dashboard. A non-draft
        /// without vehicles first shows the declaration popup; on continue it copies the vehicle
        /// list from the record stored under id 0, sets the first vehicle's reference number and
        /// the crash vehicle count to 1, saves locally, refreshes the listing row, saves through
        /// the service, notifies incident managers and returns to the dashboard. Cancel only closes
        /// the popup.
        /// </summary>
        public async Task SubmitIncident(bool isDraft = false)
        {
            try
            {
                var crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                var crashDetails = crashRecord.CrashDetails;

                if (!isDraft && crashDetails.Vehicles == null)
                {
                    var declarationPopup = PopupNavigation.Instance;
                    await declarationPopup.PushAsync(new Alert(ImaapMobile.DeclarationTitle, ImaapMobile.DeclarationContent, ImaapMobile.DeclarationFooter, ImaapMobile.Continue, ImaapMobile.Cancel,
                        async () =>
                        {
                            await declarationPopup.PopAsync(true);
                            LoaderMessage = ImaapMobile.Saving;
                            IsBusy = true;
                            IDictionary<string, long> vehicleFormsProps = _localDataProvider.GetFieldIds(new List<string>(new string[] { "VehicleReferenceNumber" }), FormIds.Vehicle);
                            // The lines that follow assume this copied list holds at least one
                            // vehicle carrying a reference-number field.
                            crashDetails.Vehicles = _localDataProvider.GetCrashRecordById(0).CrashDetails?.Vehicles;
                            crashDetails.Vehicles.First().FieldValues.FirstOrDefault(x => x.FormFieldId == vehicleFormsProps["VehicleReferenceNumber"]).Value = "1";
                            IDictionary<string, long> crashFormsProps = _localDataProvider.GetFieldIds(new List<string>(new string[] { "NumberOfVehicles" }), FormIds.Crash);
                            crashDetails.Crash.FieldValues.FirstOrDefault(x => x.FormFieldId == crashFormsProps["NumberOfVehicles"]).Value = "1";
                            // Serialized again after the edits so the saved record holds the new
                            // vehicle and count.
                            crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(crashRecord.CrashDetails);
                            _localDataProvider.SaveCrashRecord(crashRecord);
                            SaveCrashForListing(crashRecord);
                            // Save record
                            await _imaapMobilePersistence.SaveRecord(crashRecord, false);
                            // Notify Incident Managers
                            await NotifyIncidentManagers(crashRecord.CrashDetails);
                            IsBusy = false;
                            LoaderMessage = string.Empty;
                            RootPage.ResetAndGetMasterDetailPage(new Dashboard());
                        },
                        async () =>
                        {
                            await declarationPopup.PopAsync(true);
                        }), true);
                }
                else
                {
                    RootPage.ResetAndGetMasterDetailPage(new Dashboard());
                }
            }
            catch (Exception ex)
            {
                IsBusy = false;
                _logger.Error("Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the success snackbar only when the service returns true in Data; an exception
        /// shows the generic error snackbar and is not logged.
        /// </summary>
        private async Task NotifyIncidentManagers(ArfType crashDetails)
        {
            try
            {
                var messageResponse = await _imaapMobilePersistence.SendNotificationsToStakeHolders(crashDetails);
                if (messageResponse.Data)
                {
                    RootPage.RunAnonymousMethod(async () =>
                    {
                        await RootPage.ShowSnackbar(ImaapMobile.NotifiedIncidentManagers, 5000);
                    });
                }
            }
            catch
            {
                RootPage.RunAnonymousMethod(async () =>
                {
                    await RootPage.ShowSnackbar(ImaapMobile.OopsError, 5000);
                });
            }
        }

        /// <summary>
        /// Looks up the listing row for the record. A row with a positive Id sends its RowVersion;
        /// otherwise the Id is set to the record id and -111 is sent as row version. After the user
        /// confirms, the delete request goes to the persistence service and the root page is reset
        /// to the records list or the dashboard.
        /// </summary>
        public async Task DeleteIncident()
        {
            try
            {
                Crash crash = _localDataProvider.GetCrashByCrashRecordId(_crashRecordId);
                long rowversion = -111;
                if (crash.Id > 0)
                {
                    rowversion = crash.RowVersion;
                }
                else
                {
                    crash.Id = crash.CrashRecordId;
                }
                var userAction = await RootPage.GetRootPage().DisplayAlert(ImaapMobile.DeleteConfirmationTitle, ImaapMobile.DeleteConfirmationMessage, "Yes", "No");
                if (userAction)
                {
                    List<CrashDeleteRequest> crashes = new List<CrashDeleteRequest>()
                    {
                        new CrashDeleteRequest()
                        {
                            CrashId = crash.Id,
                            RowVersion = rowversion
                        }
                    };
                    await _imaapMobilePersistence.DeleteCrashRecords(crashes, false);
                    //Assuming it is deleted successfully
                    if (Store.Components.Contains(ComponentPrivilege.RecordsListing.ToString()))
                    {
                        RootPage.ResetAndGetMasterDetailPage(new CrashRecordsPage());
                        return;
                    }
                    RootPage.ResetAndGetMasterDetailPage(new Dashboard());
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Same attachment filtering and card building as the full bind, including skipping
        /// IsSynced 3 entries without a reference URL, and sets the panel height to 50 when no card
        /// results, 119 otherwise.
        /// </summary>
        private void SetAttachmentsPanel()
        {
            AttachmentList = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId).Where(x => x.IsSynced != 2 && x.IsSaved && !x.IsDeleted).ToList();
            CrashDetails.NumberOfAttachments = AttachmentList.Count.ToString();
            if (CrashDetails.NumberOfAttachments != "0" && CrashDetails.NumberOfAttachments != null)
            {
                _attachmentdataAvailable = true;
            }
            AttachmentDetails.Clear();
            foreach (var attachment in AttachmentList)
            {
                Attachment filteredAttachment = new Attachment
                {
                    Id = attachment.Id,
                    FileName = attachment.FileName,
                    FilePath = attachment.FilePath,
                    AttachmentReferenceURL = attachment.AttachmentReferenceURL,
                    CrashRecordId = attachment.CrashRecordId,
                    IsSynced = attachment.IsSynced
                };
                if (attachment.IsSynced == 3 && attachment.AttachmentReferenceURL == null && attachment.IsSynced != 1)
                {
                    continue;
                }
                AttachmentDetails.Add(filteredAttachment);
            }
            AttachmentDetails = new ObservableCollection<Attachment>(AttachmentDetails);
            AttachmentPanelHeight = AttachmentDetails == null || AttachmentDetails.Count() == 0 ? 50 : 119;
            OnPropertyChanged(nameof(AttachmentDetails));
        }
        /// <summary>
        /// Needs a connection; the success snackbar follows the awaited call without looking at its
        /// result, and an exception is logged with a fixed message only.
        /// </summary>
        public async Task SendNotificationsToStakeHolders()
        {
            try
            {
                if (_connectivity.IsConnected)
                {
                    CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(_crashRecordId);
                    await _imaapMobilePersistence.SendNotificationsToStakeHolders(crashRecord.CrashDetails);
                    RootPage.RunAnonymousMethod(async () =>
                    {
                        await RootPage.ShowSnackbar(ImaapMobile.SuccessMessageNotifyStakeholders, 5000);
                    });
                }
                else
                {
                    RootPage.RunAnonymousMethod(async () =>
                    {
                        await RootPage.ShowSnackbar(ImaapMobile.NotConnectedInternet, 5000);
                    });
                }

            }
            catch (Exception)
            {
                _logger.Error("Error at sending notifications to stakeholders");
            }
            
            
        }

        /// <summary>
        /// Visible while the count is below MAX_NO_OF_VEHICLES; with a limit of 5, four vehicles
        /// show the button and five hide it. Without the setting the limit is int.MaxValue.
        /// </summary>
        private void ResetAddMoreVehicleVisible(int numberOfVehicles)
        {
            var maximumNumberOfVehicles = Store.FromAppSettingKey("MAX_NO_OF_VEHICLES") ?? int.MaxValue;
            IsAddMoreVehicleVisible = numberOfVehicles < maximumNumberOfVehicles;
        }

        /// <summary>
        /// Same rule for casualties, using MAX_NO_OF_CASUALTIES.
        /// </summary>
        private void ResetAddMoreCasualtyVisible(int numberOfCasualties)
        {
            var maximumNumberOfCasualties = Store.FromAppSettingKey("MAX_NO_OF_CASUALTIES") ?? int.MaxValue;
            IsAddMoreCasualtyVisible = numberOfCasualties < maximumNumberOfCasualties;
        }
    }
}
