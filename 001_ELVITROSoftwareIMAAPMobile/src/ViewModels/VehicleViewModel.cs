/*
 * Drives one vehicle step of a crash report form. VehicleIndex is a 1-based position among the
 * crash record's vehicles that are not marked as removed. OnAppearing reads the stored vehicle
 * count and works out the title and button visibility. BindVehicleFormFields then loads that
 * vehicle's fields from the local crash record, appending a new vehicle built from template record
 * 0 when the index is past the end, and marks fields named in stored validation results. The save
 * overload that takes a field list writes the bound values into the record, refreshes the
 * NumberOfVehicles field, stores the record locally, updates the listing row and hands the record
 * to the persistence service, whose response in SavedRecord decides whether to ask, alert or move
 * on; the commands then navigate to the next vehicle, the casualty or attachments page, the crash
 * preview, or back.
 */
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Services.Models.Crash;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// VehicleViewModel
    /// </summary>
    public class VehicleViewModel : ArfBaseViewModel
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;

        /// <summary>
        /// backing fields
        /// </summary>
        private bool showMoreVehicleDetails;
        /// <summary>
        /// True while the list-taking SaveVehicleFormFields runs; SaveCommand cannot execute while
        /// it is set, so a second save cannot start.
        /// </summary>
        private bool isSavingVehicle;
        private bool hasNoMandatoryVehicleFields;
        private bool isAddVehicleVisible;
        /// <summary>
        /// Set by AddNewVehicle and cleared in its finally block; AddVehicleCommand cannot execute
        /// while it is true, so a second tap is refused.
        /// </summary>
        private bool isAddMoreBusy;
        /// <summary>
        /// Passed on to the next VehiclePage by NavigateToPage, forces IsEditMode on in the
        /// constructor, and keeps the Add vehicle button available in edit mode.
        /// </summary>
        private readonly bool _isNavigationFromPreview;
        #endregion

        #region Properties

        /// <summary>
        /// Set only in OnAppearing, which raises its change notification by hand because this
        /// auto-property raises none.
        /// </summary>
        public bool IsCompleteButtonVisible { get; set; }

        /// <summary>
        /// Copied from the user's ViewCrashAttachment privilege in the constructor; it stays false
        /// when no privilege data is stored.
        /// </summary>
        public bool HasAttachmentPrivilege { get; set; }

        /// <summary>
        /// Starts as the opposite of IsEditMode; OnAppearing clears both when the Complete button
        /// is shown instead.
        /// </summary>
        public bool IsAddMode { get; set; }

        /// <summary>
        /// More vehicle details boolean
        /// </summary>
        public bool ShowMoreVehicleDetails
        {
            get
            {
                return showMoreVehicleDetails;
            }
            set
            {
                SetProperty(ref showMoreVehicleDetails, value);
                // MoreVehicleDetailsOrHasNoMandatory has no setter, so its change is raised here,
                // and again in the HasNoMandatoryVehicleFields setter, whenever either input
                // changes.
                OnPropertyChanged(nameof(MoreVehicleDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// IS Saving vehicle
        /// </summary>
        public bool IsSavingVehicle
        {
            get { return isSavingVehicle; }
            set
            {
                // SaveCommand is re-evaluated only when the value really changes; no
                // PropertyChanged is raised for this property.
                if (value != isSavingVehicle)
                {
                    isSavingVehicle = value;
                    ((Command)SaveCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// HAS NO MANDATORY VEHICLE
        /// </summary>
        public bool HasNoMandatoryVehicleFields
        {
            get
            {
                return hasNoMandatoryVehicleFields;
            }
            set
            {
                SetProperty(ref hasNoMandatoryVehicleFields, value);
                OnPropertyChanged(nameof(MoreVehicleDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// MORE_VEHICLE_DETAILS_OR_HAS_NO_MANDATORY
        /// </summary>
        public bool MoreVehicleDetailsOrHasNoMandatory => showMoreVehicleDetails || hasNoMandatoryVehicleFields;

        /// <summary>
        /// Gets whether exit page warning should be displayed
        /// </summary>
        public bool ShowAlertOnExitInVehicle
        {
            get
            {
                // Compares the JSON snapshot in SavedFormFieldDetails with the fields now bound on
                // the page, so it turns true once the user edits anything after the snapshot;
                // callers also require a non-empty snapshot before they warn.
                return !AreFormFieldsEqual(SavedFormFieldDetails, GetBindedFormFields());
            }
        }

        /// <summary>IS ADD VEHICLE VISIBLE</summary>
        public bool IsAddVehicleVisible

        {
            get
            {
                return isAddVehicleVisible;
            }
            set
            {
                SetProperty(ref isAddVehicleVisible, value);
            }
        }

        /// <summary>
        /// vehicle index
        /// </summary>
        public long VehicleIndex { get; set; }

        /// <summary>
        /// vehicle count
        /// </summary>
        public int VehicleCount { get; set; }

        /// <summary>
        /// GET_VEHICLE_TYPE
        /// </summary>
        public ReturnStringFunc GetVehicleType { get; set; }

        /// <summary>
        /// Add vehicle command
        /// </summary>
        public ICommand AddVehicleCommand { get; set; }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public VehicleViewModel() : this(null, null, null, null, null, null, null)
        {

        }

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public VehicleViewModel(IUIThreadService uiService, SelviVik.Xamarin.IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService, ILocalDataProvider localDataProvider, IImaapPersistence imaapMobilePersistence,
            long crashRecordId = 0, long vehicleIndex = 0, bool isEditMode = false, bool isNavigationFromPreview = false)
            : base(uiService, connectivity, logger, messagingCenter, remoteService, localDataProvider)
        {
            _logger = logger;
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            VehicleIndex = vehicleIndex;
            _isNavigationFromPreview = isNavigationFromPreview;

            // Runs the no-argument SaveVehicleFormFields, which saves only when needed and then
            // chooses the next page.
            SaveCommand = new Command(async () => { await SaveVehicleFormFields(); }, () => !IsSavingVehicle);

            ShowMoreDetailsCommand = new Command(() => { ShowMoreVehicleDetails = !ShowMoreVehicleDetails; });

            ShowWarningOnBackCommand = new Command(async () => { await ShowWarningOnBackFromVehicle(); });

            AddVehicleCommand = new Command(async () => await AddNewVehicle(), () => !isAddMoreBusy);

            CrashRecordId = crashRecordId;

            // The title comes from isEditMode alone, so a page opened from the preview in add mode
            // still shows the add title while IsEditMode becomes true below.
            MainTitle = isEditMode ? ImaapMobile.EditVehiclePageTitle : ImaapMobile.AddVehiclePageTitle;

            // Opening from the preview always means edit mode; otherwise the flag is used as
            // given: (false, true) gives true, (true, false) gives true, (false, false) gives
            // false.
            IsEditMode = !isNavigationFromPreview ? isEditMode : isNavigationFromPreview;

            SaveViewCommand = new Command(async () => { await GoToCrashPreviewFromVehicle(); });

            CancelCommand = new Command(async () => { await CancelChanges(); });

            SetAttachmentPrivilege();

            // Must follow the IsEditMode assignment above, since it is derived from it.
            IsAddMode = !IsEditMode;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to call while navigating to the page
        /// </summary>
        public async Task OnAppearing()
        {
            // Runs only when RefreshData is set; several navigation steps below set it before
            // leaving, so the form reloads once when the page is shown again.
            if (RefreshData)
            {
                try
                {
                    // Cleared first, so a second OnAppearing during the awaits below does nothing;
                    // after an exception it also stays false.
                    RefreshData = false;
                    IsBusy = true;

                    VehicleCount = GetVehicleCount();
                    // The stored count does not yet include a vehicle being added: with 2 stored
                    // vehicles and VehicleIndex 3, the count becomes 3 and the title ends in 3/3.
                    if (VehicleCount < VehicleIndex)
                    {
                        VehicleCount++;
                    }
                    // Add is offered only on the last vehicle, not in plain edit mode (edit opened
                    // from the preview still allows it), and while the count is below the
                    // MAX_NO_OF_VEHICLES setting; a null setting means no limit. For example, 3 of
                    // 3 with a limit of 3 hides it.
                    IsAddVehicleVisible = VehicleCount == VehicleIndex && !(IsEditMode && !_isNavigationFromPreview) && VehicleCount < (Store.FromAppSettingKey("MAX_NO_OF_VEHICLES") ?? int.MaxValue);

                    // On the last vehicle of a new report, when the user lacks the attachment
                    // privilege and the record has no casualties, the Complete button is shown and
                    // both edit and add modes are cleared.
                    if (IsAddVehicleVisible && !HasAttachmentPrivilege && IsAddMode && (_localDataProvider.GetCrashRecordById(CrashRecordId).CrashDetails.Casualties.Count == 0))
                    {
                        IsCompleteButtonVisible = true;
                        IsEditMode = false;
                        IsAddMode = false;
                        // These are plain auto-properties, so the view is told of each change
                        // explicitly.
                        OnPropertyChanged(nameof(IsCompleteButtonVisible));
                        OnPropertyChanged(nameof(IsEditMode));
                        OnPropertyChanged(nameof(IsAddMode));
                    }
                    // MainTitle followed by the position, for example "2/3" on the second of three
                    // vehicles.
                    Title = MainTitle + " " + VehicleIndex + "/" + VehicleCount;

                    // Binding also stores the record, appending a new vehicle if needed; the
                    // returned flag feeds MoreVehicleDetailsOrHasNoMandatory through the setter.
                    HasNoMandatoryVehicleFields = BindFormFields(await BindVehicleFormFields(), true);

                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the page keeps whatever was bound, and RefreshData
                    // stays false.
                    _logger.Error("Error Message : " + ex.Message + "\n Stack Trace : " + ex.StackTrace);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// METHOD : ADD_NEW_VEHICLE
        /// </summary>
        private async Task AddNewVehicle()
        {
            // Ignores the tap while another operation on this view model holds IsBusy.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {

                // Disables AddVehicleCommand until the finally block below.
                ChangeAddMoreVehicleBusyState(true);
                // Asks before saving only when a snapshot exists and the fields differ from it;
                // otherwise it saves and moves on at once. Declining the dialog leaves the page as
                // it is.
                if (ShowAlertOnExitInVehicle && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    if (await uiService.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle, ImaapMobile.AddNewVehicleConfirmMsg, ImaapMobile.ConfirmationText, ImaapMobile.CancelText))
                    {
                        await NavigateToPage();
                    }
                }
                else
                {
                    await NavigateToPage();
                }

            }
            catch (Exception ex)
            {
                _logger.Error("Error at AddNewVehicle.\n Message : " + ex.Message + ".\n Stack Trace : " + ex.StackTrace);
            }
            finally
            {
                // Also after an exception, so the Add command is enabled again.
                ChangeAddMoreVehicleBusyState();
            }
            // Also reached after a logged exception, since the catch block swallows it.
            IsBusy = false;
        }

        /// <summary>
        /// METHOD : NAVIGATE TO PAGE
        /// </summary>
        /// <returns></returns>
        private async Task NavigateToPage()
        {
            // Set before saving, so this page reloads when the user comes back to it.
            RefreshData = true;
            await SaveVehicleFormFields(GetBindedFormFields(), false);
            // A server warning is asked about and the save repeated once it is accepted; an error
            // is shown. Either keeps this vehicle open.
            if (SavedRecord?.Status == ResponseStatus.Question)
            {
                if (!await uiService.GetRootPage().DisplayAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, ImaapMobile.ConfirmationText, ImaapMobile.No))
                    return;
                // isConfirmed true marks the template confirmed before the save is repeated.
                await SaveVehicleFormFields(GetBindedFormFields(), true);
            }
            if (SavedRecord?.Status == ResponseStatus.Error)
            {
                uiService.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, uiService.GetRootPage());
                return;
            }
            // The next vehicle always opens in add mode at VehicleIndex + 1, for example 2 after
            // vehicle 1; the preview flag is passed on only when it is set.
            if (_isNavigationFromPreview)
                await uiService.GetRootPage().Navigation.PushAsync(new VehiclePage(CrashRecordId, VehicleIndex + 1, false, _isNavigationFromPreview));
            else
                await uiService.GetRootPage().Navigation.PushAsync(new VehiclePage(CrashRecordId, VehicleIndex + 1, false));
        }

        /// <summary>
        /// METHOD : CHANGE_ADD_MORE_VEHICLE_BUSY_STATE
        /// </summary>
        /// <param name="value"></param>
        private void ChangeAddMoreVehicleBusyState(bool value = false)
        {
            // Defaults to false, so a call with no argument re-enables the command.
            isAddMoreBusy = value;
            ((Command)AddVehicleCommand).ChangeCanExecute();
        }

        /// <summary>
        /// METHOD : SAVE_VEHICLE_FORM_FIELDS
        /// </summary>
        private async Task SaveVehicleFormFields()
        {
            try
            {
                IsBusy = true;
                CrashRecord crashRecord = null;
                // A save is made only if the fields changed since the snapshot; otherwise the
                // record is just read back, and the navigation below relies on whatever
                // SavedRecord already holds.
                if (ShowAlertOnExitInVehicle && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    crashRecord = await SaveVehicleFormFields(GetBindedFormFields(), false);
                    // After a server question this method returns without navigating in both
                    // cases, whether the user accepts or declines.
                    if (SavedRecord?.Status == ResponseStatus.Question)
                    {
                        if (await uiService.GetRootPage().DisplayAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, ImaapMobile.ConfirmationText, ImaapMobile.No))
                        {
                            await SaveVehicleFormFields(GetBindedFormFields(), true);
                            // After the confirmed save, Success rebinds the fields and Error shows
                            // the first message. Any other status stores the crash id from
                            // SavedRecord.Data as CrashRecordId before rebinding.
                            if (SavedRecord.Status == ResponseStatus.Success)
                            {
                                List<FormFieldValueViewType> formFields = await BindVehicleFormFields();
                                BindFormFields(formFields, true);
                            }
                            else if (SavedRecord.Status == ResponseStatus.Error)
                            {
                                uiService.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, uiService.GetRootPage());
                            }
                            else
                            {
                                CrashRecordId = await _localDataProvider.SetCrashRecordId(SavedRecord.Data.CrashId);
                                List<FormFieldValueViewType> formFields = await BindVehicleFormFields();
                                BindFormFields(formFields, true);
                            }

                        }
                        IsBusy = false;
                        return;
                    }
                    if (SavedRecord?.Status == ResponseStatus.Error)
                    {
                        uiService.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, uiService.GetRootPage());
                        IsBusy = false;
                        return;
                    }
                }
                else
                {
                    crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                }

                if (IsEditMode)
                {
                    // In edit mode the page leaves only when SavedRecord reports Success. The
                    // snapshot is refreshed first so ShowAlertOnExitInVehicle turns false, then a
                    // 5000 ms snackbar is shown and navigation pops to the root.
                    if (SavedRecord?.Status == ResponseStatus.Success)
                    {
                        SavedFormFieldDetails = Newtonsoft.Json.JsonConvert.SerializeObject(GetBindedFormFields().OrderBy(x => x.Order));

                        // Both UI actions are started through RunAnonymousMethod and not awaited
                        // here.
                        uiService.RunAnonymousMethod(async () => await uiService.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000));

                        uiService.RunAnonymousMethod(async () => await uiService.GetCurrentNavigation().PopToRootAsync());
                    }
                }
                else if ((VehicleIndex + 1) > VehicleCount)
                {
                    // Reached from the last vehicle: VehicleIndex 3 with VehicleCount 3 gives 4 >
                    // 3. Casualty 1 comes next when any casualty is not removed; otherwise
                    // attachments, which is also the outcome for a null record or casualty list.
                    if ((crashRecord != null && crashRecord.CrashDetails != null && crashRecord.CrashDetails.Casualties != null) && crashRecord.CrashDetails.Casualties.Any(v => v.IsRemoved == false))
                    {
                        RefreshData = true;
                        await uiService.GetCurrentNavigation().PushAsync(new CasualtyPage(CrashRecordId, 1, false));
                    }
                    else
                    {
                        RefreshData = true;
                        await uiService.GetCurrentNavigation().PushAsync(new AttachmentsPage(CrashRecordId, false));
                    }
                }
                else
                {
                    // Not the last vehicle, for example index 1 of 3, so vehicle 2 opens in add
                    // mode.
                    RefreshData = true;
                    await uiService.GetCurrentNavigation().PushAsync(new VehiclePage(CrashRecordId, VehicleIndex + 1, false));
                }
            }
            catch (Exception ex)
            {
                // Errors, including those thrown by the list-taking save, are logged and the page
                // stays.
                _logger.Error("Error Message : " + ex.Message + ".\n Stack Trace : " + ex.StackTrace);
            }
            IsBusy = false;
        }

        /// <summary>
        /// METHOD : SAVE_VEHICLE_FORM_FIELDS
        /// </summary>
        private async Task<CrashRecord> SaveVehicleFormFields(List<FormFieldValueViewType> formFields, bool isConfirmed = false)
        {
            // Disables SaveCommand for the duration of the save; the finally block below
            // re-enables it.
            IsSavingVehicle = true;

            CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);

            if (crashRecord != null)
            {
                try
                {
                    // Only an ArfType template is edited; otherwise the record is returned
                    // unchanged and SavedRecord keeps its earlier value.
                    if (crashRecord.CrashDetails is ArfType arfTemplate)
                    {
                        // Writes the bound values into the template's vehicle list, plus a
                        // reference number when the vehicle is new.
                        SetVehicleReferenceNumber(formFields, crashRecord, arfTemplate);

                        var primaryFormFields = _localDataProvider.GetFieldIds(new List<string> { "NumberOfVehicles" });
                        // Keeps the crash form's NumberOfVehicles field equal to the count of
                        // vehicles not marked removed, for example "2" for three vehicles with one
                        // removed. GetVehicleCount reads this same property.
                        arfTemplate.Crash.FieldValues.ForEach(x => { if (x.FormFieldId == primaryFormFields["NumberOfVehicles"]) x.Value = arfTemplate.Vehicles?.Count(v => v.IsRemoved == false).ToString(); });

                        // The flag is only ever set here, never cleared.
                        if (isConfirmed)
                            arfTemplate.IsConfirmed = isConfirmed;

                        // The edited template is serialized into the record's JSON before the
                        // record is stored.
                        crashRecord.CrashDetailsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(arfTemplate);

                        _localDataProvider.SaveCrashRecord(crashRecord);
                        // Taken from the stored record so later reads use its id.
                        CrashRecordId = crashRecord.Id;

                        SaveCrashForListing(crashRecord);

                        // The persistence response becomes SavedRecord, whose Status the callers
                        // check; this method catches no exceptions, so they reach the caller.
                        SavedRecord = await _imaapMobilePersistence.SaveRecord(crashRecord, false);
                    }
                }
                finally
                {
                    IsSavingVehicle = false;
                }
            }

            return crashRecord;
        }

        /// <summary>
        /// METHOD : SET_VEHICLE_REFERENCE_NUMBER
        /// </summary>
        /// <param name="formFields"></param>
        /// <param name="crashRecord"></param>
        /// <param name="arfTemplate"></param>
        private void SetVehicleReferenceNumber(List<FormFieldValueViewType> formFields, CrashRecord crashRecord, ArfType arfTemplate)
        {
            List<FormField> fieldDetails = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();

            // The id of the VehicleReferenceNumber field on the vehicle form, used to read and
            // write reference numbers below.
            long vehicleReferenceNumberFieldId = fieldDetails.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle).Id;

            string vehicleReferenceNumber = string.Empty;

            // True only when VehicleIndex points past the vehicles not marked removed, meaning
            // this vehicle is not yet in the record.
            if (VehicleIndex > (crashRecord.CrashDetails?.Vehicles?.Where(v => v.IsRemoved == false).ToList()?.Count ?? 0))
            {
                // Record id 0 holds the template whose first vehicle is appended as the new entry.
                CrashRecord templateRecord = _localDataProvider.GetCrashRecordById(0);
                if (arfTemplate.Vehicles == null)
                {
                    arfTemplate.Vehicles = new List<DataViewType>();
                    // With no list yet, the first vehicle gets reference 1.
                    vehicleReferenceNumber = "1";
                }
                else if (arfTemplate.Vehicles != null && arfTemplate.Vehicles.Count > 0)
                {
                    // The last vehicle in the full list, removed or not, gives the base: reference
                    // "3" yields "4", and a missing or unparsable value parses as 0 and yields
                    // "1". With an empty list, no reference is assigned.
                    long.TryParse(arfTemplate.Vehicles[arfTemplate.Vehicles.Count - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldId)?.Value, out long existingReferenceNumber);
                    vehicleReferenceNumber = (++existingReferenceNumber).ToString();
                }
                arfTemplate.Vehicles.Add(templateRecord.CrashDetails?.Vehicles?[0]);
            }

            // Copies each bound value onto the matching field of the VehicleIndex-th vehicle not
            // marked removed; fields with no bound counterpart keep their stored value.
            arfTemplate.Vehicles.Where(v => v.IsRemoved == false).ToList()[(int)VehicleIndex - 1].FieldValues.ForEach(f => { f.Value = formFields.Any(ff => ff.FormFieldId == f.FormFieldId) ? formFields.FirstOrDefault(ff => ff.FormFieldId == f.FormFieldId).Value : f.Value; });

            // Only a newly appended vehicle gets a reference number; existing vehicles keep
            // theirs.
            if (!string.IsNullOrEmpty(vehicleReferenceNumber))
            {
                arfTemplate.Vehicles.Where(v => v.IsRemoved == false).ToList()[(int)VehicleIndex - 1].FieldValues.Where(f => f.FormFieldId == vehicleReferenceNumberFieldId).ToList().ForEach(f => f.Value = vehicleReferenceNumber);
            }
         }

        /// <summary>
        /// METHOD : SAVE_CRASH_FOR_LISTING
        /// </summary>
        /// <param name="crashRecord"></param>
        private void SaveCrashForListing(CrashRecord crashRecord)
        {
            try
            {
                Crash crash = null;

                // Field ids for the crash form values that the listing row carries.
                IDictionary<string, long> primaryFormFields = _localDataProvider.GetSearchResultFieldIds();

                // TryParse leaves 0 when a value is missing or not numeric.
                int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == primaryFormFields["NumberOfVehicles"]).Value, out int numberOfVehicles);
                int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == primaryFormFields["NumberOfCasualties"]).Value, out int numberOfCasualties);
                long.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == primaryFormFields["CrashSeverityId"]).Value, out long crashSeverityId);

                // An id of 0 or less cannot match a stored listing row, so a new one is created.
                if (crashRecord.Id > 0)
                {
                    crash = _localDataProvider.GetCrashByCrashRecordId(crashRecord.Id);
                }

                if (crash == null)
                {
                    crash = new Crash
                    {
                        CrashRecordId = crashRecord.Id
                    };
                }
                // Every save here marks the crash as in progress, whatever its previous status.
                crash.Status = (int)CrashRecordStatus.InProgress;
                crash.NumberOfVehicles = numberOfVehicles;
                crash.NumberOfCasualties = numberOfCasualties;
                crash.CrashSeverityId = crashSeverityId;

                _localDataProvider.SaveCrash(crash);
            }
            catch (Exception ex)
            {
                // A failure leaves the listing row as it was and does not stop the caller's save.
                _logger.Error("Error at BindCrashFormFields.\nError Message : " + ex.Message);
            }
        }

        /// <summary>
        /// METHOD : BIND_VEHICLE_FORM_FIELDS
        /// </summary>
        /// <returns></returns>
        private async Task<List<FormFieldValueViewType>> BindVehicleFormFields()
        {
            try
            {
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                LookupsDictionary = _localDataProvider.GetFieldIds(new List<string>
                {
                     "NumberOfCasualties",
                     "NumberOfVehicles",
                     "ReferenceNumber",
                     "VehicleReferenceNumber",
                     "VehicleTypeId",
                });

                List<FormFieldValueViewType> fieldValues = null;

                if (crashRecord != null)
                {
                    long? vehicleId = null;
                    // An existing vehicle: its stored field list is bound directly, and its id is
                    // used to find its validation results.
                    if (VehicleIndex <= (crashRecord.CrashDetails?.Vehicles?.Count(v => v.IsRemoved == false) ?? 0))
                    {
                        fieldValues = crashRecord.CrashDetails?.Vehicles?.Where(v => v.IsRemoved == false).ToList()[(int)VehicleIndex - 1].FieldValues;
                        vehicleId = crashRecord.CrashDetails?.Vehicles?.Where(v => v.IsRemoved == false).ToList()[(int)VehicleIndex - 1].Id;
                    }
                    else
                    {
                        // A vehicle not yet in the record: template fields with the next reference
                        // number are appended as a new vehicle and the count field is updated, so
                        // the vehicle exists in the record before the user saves.
                        fieldValues = BindVehicleReferenceNumber(crashRecord);

                        ArfType arfTemplate = crashRecord.CrashDetails;
                        if (arfTemplate.Vehicles == null)
                            arfTemplate.Vehicles = new List<DataViewType>();

                        var primaryFormFields = _localDataProvider.GetFieldIds(new List<string> { "NumberOfVehicles" });
                        arfTemplate.Vehicles.Add(new DataViewType { FieldValues = fieldValues });
                        arfTemplate.Crash.FieldValues.ForEach(x => { if (x.FormFieldId == primaryFormFields["NumberOfVehicles"]) x.Value = arfTemplate.Vehicles?.Count(v => v.IsRemoved == false).ToString(); });

                        crashRecord.CrashDetailsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(arfTemplate);
                    }
                    // The record is stored and passed to the persistence service on every bind,
                    // for existing vehicles as well; that response is not kept in SavedRecord.
                    _localDataProvider.SaveCrashRecord(crashRecord);
                    CrashRecordId = crashRecord.Id;

                    SaveCrashForListing(crashRecord);

                    await _imaapMobilePersistence.SaveRecord(crashRecord, false);

                    // Looks up the stored validation details for this vehicle by its id; when none
                    // are found, no field is marked.
                    var vehicleValidationResult = crashRecord.ValidationDetails?.VehicleValidationResults?.FirstOrDefault(x => x.Id == vehicleId)?.ValidationDetails;

                    if (fieldValues != null)
                    {
                        // The field list is enriched in place with child, lookup, description and
                        // auto-populate data before initial visibility is worked out.
                        SetChildFormFieldAndLookupMasterId(_localDataProvider.GetChildFormFieldAndLookupMasterDetails(), fieldValues);

                        SetLookupDetails(lookupDetails, fieldValues);

                        // FirstOrDefault on the dictionary yields a default pair when the id is
                        // absent, so the description becomes null.
                        fieldValues.ForEach(x => x.FieldDescription = ArfBaseViewModel.FormFieldDescriptionDictionary?.FirstOrDefault(y => y.Key == x.FormFieldId).Value);

                        SetAutoPopulateAPIRoute(_localDataProvider.GetAutoPopulateFormFieldDetails(), fieldValues);

                        fieldValues = SetInitialFieldVisibility(fieldValues).ToList();

                        // A new list over the same field objects, so the validation flags set
                        // below show in both lists.
                        List<FormFieldValueViewType> tempFieldValues = new List<FormFieldValueViewType>(fieldValues);

                        if (vehicleValidationResult != null)
                        {
                            foreach (FieldValidationViewType invalidField in vehicleValidationResult)
                            {
                                FormFieldValueViewType field = tempFieldValues.FirstOrDefault(x => x.FormFieldId == invalidField.FormFieldId);

                                if (field != null)
                                {
                                    field.IsValidationVisible = true;
                                    List<string> violatedMessages = new List<string>();
                                    // Each violated rule adds its first message, and the messages
                                    // are joined with ", ": two rules give "A, B", and a rule with
                                    // no message adds an empty entry.
                                    for (int i = 0; i < invalidField.ViolatedRules.Count; i++)
                                    {
                                        violatedMessages.Add(invalidField.ViolatedRules[i].Messages.FirstOrDefault()?.Message);
                                    }
                                    field.ValidationMessage = string.Join(", ", violatedMessages);
                                }
                            }
                        }

                        return tempFieldValues;
                    }

                    // With no field list at all, the page is closed and the empty list below is
                    // returned.
                    await uiService.GetRootPage().Navigation.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure also returns an empty list, so the page binds no fields.
                _logger.Error($"Error at BindCrashFormFields.\nError Message : " + ex.Message);
            }

            return new List<FormFieldValueViewType>();
        }

        /// <summary>
        /// METHOD : BIND_VEHICLE_REFERENCE_NUMBER
        /// </summary>
        /// <param name="crashRecord"></param>
        /// <returns></returns>
        private List<FormFieldValueViewType> BindVehicleReferenceNumber(CrashRecord crashRecord)
        {
            string vehicleReferenceNumber = string.Empty;

            // Takes the field list of the template record's first vehicle; the reference number is
            // written into that list, which is then returned.
            List<FormFieldValueViewType> templateFieldValues = _localDataProvider.GetCrashRecordById(0).CrashDetails?.Vehicles?[0]?.FieldValues;

            List<FormField> fieldDetails = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();

            long vehicleReferenceNumberFieldId = fieldDetails.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle).Id;

            // Same numbering as SetVehicleReferenceNumber: no list gives "1"; otherwise the last
            // vehicle's number plus one, for example "2" after "1". An empty list leaves the
            // number unset.
            if (crashRecord.CrashDetails?.Vehicles == null)
                vehicleReferenceNumber = "1";
            else if (crashRecord.CrashDetails?.Vehicles != null)
            {
                if (crashRecord.CrashDetails?.Vehicles.Count > 0)
                {
                    long.TryParse(crashRecord.CrashDetails?.Vehicles[crashRecord.CrashDetails.Vehicles.Count - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldId)?.Value, out long existingReferenceNumber);
                    vehicleReferenceNumber = (++existingReferenceNumber).ToString();
                }
            }

            if (!string.IsNullOrEmpty(vehicleReferenceNumber))
            {
                templateFieldValues.Where(f => f.FormFieldId == vehicleReferenceNumberFieldId).ToList().ForEach(f => f.Value = vehicleReferenceNumber);
            }

            return templateFieldValues;
        }

        /// <summary>
        /// METHOD : SHOW_WARNING_ON_BACK_FROM_VEHICLE
        /// </summary>
        private async Task ShowWarningOnBackFromVehicle()
        {
            // Back is ignored while an operation holds IsBusy.
            if (IsBusy)
            {
                return;
            }

            // Unsaved changes need confirmation before the page is popped; cancelling keeps the
            // page and its edits.
            if (ShowAlertOnExitInVehicle && !string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                if (await uiService.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle, ImaapMobile.ArfExitMessage, ImaapMobile.ConfirmationText, ImaapMobile.CancelText))
                {
                    RefreshData = true;
                    await uiService.GetCurrentNavigation().PopAsync();
                }
            }
            else
            {
                RefreshData = true;
                await uiService.GetCurrentNavigation().PopAsync();
            }
        }

        /// <summary>
        /// METHOD : GET_VEHICLE_COUNT
        /// </summary>
        private int GetVehicleCount()
        {
            try
            {
                var primaryFields = _localDataProvider.GetNumberOfVehiclesCasualtiesFieldIds();
                // Reads the crash form's NumberOfVehicles value; a missing record or field, or a
                // non-numeric value, ends in the catch block and a count of 0.
                return int.Parse(_localDataProvider.GetCrashRecordById(CrashRecordId).CrashDetails.Crash.FieldValues.FirstOrDefault(x => x.FormFieldId == primaryFields.FirstOrDefault(y => y.Key == "NumberOfVehicles").Value).Value);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error at GetVehicleCount.\nError Message : " + ex.Message);
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// METHOD : GO_TO_CRASH_PREVIEW_FROM_VEHICLE
        /// </summary>
        /// <returns></returns>
        private async Task GoToCrashPreviewFromVehicle()
        {
            //show disclaimer popup
            bool.TryParse((await _localDataProvider.GetApplicationSettingByKey("IS_DISCLAIMER_POPUP_ENABLED_IN_ARF")).ToLower(), out var isDisclaimerPopupEnabled);
            IPopupNavigation declarationPopup = null;

            // isDisclaimerPopupEnabled is true only when the setting reads "true" in any letter
            // case; any other value makes TryParse yield false.
            if (isDisclaimerPopupEnabled)
            {
                declarationPopup = PopupNavigation.Instance;

                // Opens the disclaimer popup; the preview then waits for the close message handled
                // below.
                await declarationPopup.PushAsync(new DeclarationPage(2, 0, 0), true);
            }
            //check the popup is there or not, if not continue the PreviewCrash
            if ((declarationPopup is null || declarationPopup.PopupStack.Count == 0))
            {
                // With no popup open, the preview follows at once.
                await SaveAndPreviewCrash();
                return;
            }
            // subscribe here to listen for the popup close confirmation.
            MessagingCenter.Subscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION", async (sender) =>
            {
                //close the popup
                await declarationPopup.PopAsync(true);
                // Unsubscribing at once lets the handler run for one close only; each later
                // preview tap subscribes again.
                MessagingCenter.Unsubscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION");
                //Continue the save and preview crash
                await SaveAndPreviewCrash();
            });
        }

        /// <summary>
        /// METHOD : SAVE_AND_PREVIEW_CRASH
        /// </summary>
        /// <returns></returns>
        private async Task SaveAndPreviewCrash()
        {
            // With unsaved changes, the user must agree to save first; the preview opens after the
            // save returns, whatever its status, and Cancel stays on the page.
            if (ShowAlertOnExitInVehicle && !string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                if (await uiService.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle, ImaapMobile.SaveToPreviewMessage, ImaapMobile.OkText, ImaapMobile.CancelText))
                {
                    IsBusy = true;
                    RefreshData = true;
                    await SaveVehicleFormFields(GetBindedFormFields(), false);
                    IsBusy = false;
                    await uiService.GetRootPage().Navigation.PushAsync(new CrashPreviewPage(CrashRecordId));
                }
            }
            else
            {
                // Nothing to save, so the preview opens with the stored record.
                RefreshData = true;
                await uiService.GetRootPage().Navigation.PushAsync(new CrashPreviewPage(CrashRecordId));
            }
        }

        /// <summary>
        /// Called from the constructor; the result later decides in OnAppearing whether the
        /// Complete button replaces the add flow.
        /// </summary>
        private void SetAttachmentPrivilege()
        {
            MobileMasterData mobileMasterData = _localDataProvider.GetUserPrivilege();

            if (mobileMasterData != null)
            {
                HasAttachmentPrivilege = mobileMasterData.ViewCrashAttachment;
            }
        }
    }
}
