/*
 * Drives the secondary crash form page: it loads the crash record's non-primary fields for
 * display, writes edited values back into the stored record, and sends that record through
 * persistence. The save path merges edited values into the stored JSON details, tops up vehicle
 * and casualty entries to the entered counts, and updates a listing summary row. The persistence
 * response, kept in SavedRecord, decides between a confirmation prompt, an error alert, or
 * navigation. The RefreshData flag, the crash record id set through ArfBaseViewModel, and
 * SavedFormFieldDetails are shared with the base view model. Together they control when fields are
 * rebound and whether saving or exit prompts take place.
 */
#region Namespace References
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
#endregion

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// View model behind the secondary crash page. Commands are wired in the constructor, and
    /// BindCrashDetails is the entry point that fills the form.
    /// </summary>
    public class CrashSecondaryViewModel : ArfBaseViewModel
    {
        #region Private Fields
        private readonly ILogger _logger;
        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;
        /// <summary>
        /// Backing fields for the page flags. MoreDetailsOrHasNoMandatory is derived from
        /// showMoreDetails and hasNoMandatoryFields.
        /// </summary>
        private bool showMoreDetails;
        private bool isSaving;
        private bool hasNoMandatoryFields;
        #endregion

        #region Public Properties
        /// <summary>
        /// Because MoreDetailsOrHasNoMandatory has no setter of its own, its change notice is
        /// raised here whenever this input changes.
        /// </summary>
        public bool ShowMoreDetails
        {
            get { return showMoreDetails; }
            set
            {
                SetProperty(ref showMoreDetails, value);
                OnPropertyChanged(nameof(MoreDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// Guards SaveCommand against re-entry while a save is running. It raises no
        /// PropertyChanged; it only refreshes the command's executable state.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return isSaving;
            }
            set
            {
                // The command state is refreshed only on an actual change, so setting the same
                // value twice does nothing.
                if (value != isSaving)
                {
                    isSaving = value;
                    ((Command)SaveCommand).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// if has no mandatory fields, set : true
        /// </summary>
        public bool HasNoMandatoryFields
        {
            get
            {
                return hasNoMandatoryFields;
            }
            // Raises the combined property's notice as well, as ShowMoreDetails does.
            set
            {
                SetProperty(ref hasNoMandatoryFields, value);
                OnPropertyChanged(nameof(MoreDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// True when either flag is set, for example more details hidden but no mandatory fields
        /// makes it true.
        /// </summary>
        public bool MoreDetailsOrHasNoMandatory
        {
            get
            {
                return showMoreDetails || hasNoMandatoryFields;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Chains to the full constructor with null services, so crashRecordId is 0 and isEditMode
        /// is false.
        /// </summary>
        public CrashSecondaryViewModel() : this(null, null, null, null, null, null, null)
        {

        }

        public CrashSecondaryViewModel(IUIThreadService uiService, SelviVik.Xamarin.IConnectivity connectivity,
            ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, ILocalDataProvider localDataProvider, 
            IImaapPersistence imaapMobilePersistence,
            long crashRecordId = 0, bool isEditMode = false)
            : base(uiService, connectivity, logger, messagingCenter, remoteService, localDataProvider)
        {
            _logger = logger;
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            CrashRecordId = crashRecordId;
            IsEditMode = isEditMode;
            // The save button is disabled for as long as IsSaving is true. SaveCrashFormFields
            // below sets and clears it through the main thread.
            SaveCommand = new Command(
                async () => await SaveCrashFormFields(),
                () => !IsSaving);

            // Flips the details flag, which also notifies the combined property through the
            // setter.
            ShowMoreDetailsCommand = new Command(
                () => ShowMoreDetails = !ShowMoreDetails);

            ShowWarningOnBackCommand = new Command(
                async () => await ShowWarningOnBack());

            SaveViewCommand = new Command(async () => 
            {
                await GoToCrashPreview();
            });

            CancelCommand = new Command(async () => 
            {
                await CancelChanges();
            });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Bind crash form fields
        /// </summary>
        public void BindCrashDetails()
        {
            // Binding runs only when RefreshData is set. It is cleared first so repeated calls
            // skip the work, and it is set back on failure so the next call retries.
            if (RefreshData)
            {
                try
                {
                    RefreshData = false;
                    IsBusy = true;
                    // BindFormFields receives the filtered page fields, and its boolean result
                    // becomes HasNoMandatoryFields.
                    HasNoMandatoryFields = BindFormFields(BindCrashFormFields(), true);
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Message : " + ex.Message + "\n Stack Trace : " + ex.StackTrace);
                    IsBusy = false;
                    RefreshData = true;
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Save Crash Form Fields
        /// </summary>
        /// <param name="crashFormFields"></param>
        /// <param name="isConfirmed"></param>
        private async Task SaveCrashFormFields(List<FormFieldValueViewType> crashFormFields, bool isConfirmed = false)
        {
            // IsSaving is changed on the main thread because it touches the command's CanExecute,
            // which the UI observes.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsSaving = true;
            });
            try
            {
                // Reloads the stored record by the current id, so values are merged into the
                // latest persisted copy.
                var crashTemplate = _localDataProvider.GetCrashRecordById(CrashRecordId);
                if (crashTemplate != null)
                {
                    // Writes happen only for a record with no CrashId yet, or when the exit-alert
                    // condition used throughout this class holds. Otherwise nothing is saved and
                    // SavedRecord keeps its previous value.
                    if (crashTemplate.CrashId <= 0 || (ShowAlertOnExit && !string.IsNullOrEmpty(SavedFormFieldDetails)))
                    {
                        var arfTemplate = crashTemplate.CrashDetails;
                        if (arfTemplate != null)
                        {
                            // Each stored field takes the value of the first posted field with the
                            // same FormFieldId; stored fields with no match keep their value. For
                            // example, a stored field 10 holding "A" with a posted field 10
                            // holding "B" becomes "B".
                            arfTemplate.Crash.FieldValues.ForEach(f => f.Value = crashFormFields.Any(ff => ff.FormFieldId == f.FormFieldId) ? crashFormFields.FirstOrDefault(ff => ff.FormFieldId == f.FormFieldId).Value : f.Value);
                            SetDefaultVehicleCasualty(arfTemplate);
                            // The flag is only ever set to true here; a false argument leaves an
                            // earlier confirmation in place.
                            if (isConfirmed)
                            {
                                arfTemplate.IsConfirmed = isConfirmed;
                            }
                            // The details object is serialized back into the JSON string, since
                            // that string is what SaveCrashRecord stores.
                            crashTemplate.CrashDetailsJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(arfTemplate);
                            _localDataProvider.SaveCrashRecord(crashTemplate);
                            // The shared crash record id takes this record's Id after the local
                            // save, and later navigation reads that shared id.
                            ArfBaseViewModel.CrashRecordId = crashTemplate.Id;

                            //Saving serverity, vehicle no, casualty no for the search record
                            SaveCrashForListing(crashTemplate);
                            // Callers read SavedRecord's Status and messages to decide what
                            // happens after the save.
                            SavedRecord = await _imaapMobilePersistence.SaveRecord(crashTemplate, false);
                        }
                    }
                }
            }
            finally
            {
                // Runs even when an exception escapes, so the save button is re-enabled; the
                // exception itself still reaches the caller.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsSaving = false;
                });
            }
        }

        /// <summary>
        /// Set default vehicle casualty
        /// </summary>
        /// <param name="arfTemplate"></param>
        private void SetDefaultVehicleCasualty(ArfType arfTemplate)
        {
            // The record with id 0 supplies the first vehicle and first casualty entries that get
            // cloned for new entries.
            CrashRecord crashDefaultTemplate = _localDataProvider.GetCrashRecordById(0);
            var numberOfVehicleCasulatiesIds = _localDataProvider.GetNumberOfVehiclesCasualtiesFieldIds();
            var referenceNumberFields = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();
            // Counts that cannot be parsed leave 0 in the out variable, which the check below
            // treats like a missing count.
            long.TryParse(arfTemplate.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == numberOfVehicleCasulatiesIds["NumberOfVehicles"]).Value, out long numberOfVehicles);
            long.TryParse(arfTemplate.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == numberOfVehicleCasulatiesIds["NumberOfCasualties"]).Value, out long numberOfCasualties);
            long vehicleReferenceNumberFieldId = referenceNumberFields.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle).Id;
            // A vehicle count of zero or less is raised to 1, and the stored field is rewritten to
            // "1" so the form agrees with the entries created.
            if (numberOfVehicles <= 0)
            {
                numberOfVehicles = 1;
                arfTemplate.Crash.FieldValues.Where(f => f.FormFieldId == numberOfVehicleCasulatiesIds["NumberOfVehicles"]).ForEach(f => f.Value = "1");
            }

            // After the previous step this is always true.
            if (numberOfVehicles > 0)
            {
                if (arfTemplate.Vehicles == null)
                {
                    arfTemplate.Vehicles = new List<DataViewType>();
                }
                // Entries are only appended, from the current count up to the entered count;
                // surplus existing vehicles are never removed. For example, 1 existing vehicle and
                // a count of 3 adds two vehicles.
                for (int i = arfTemplate.Vehicles.Count; i < numberOfVehicles; i++)
                {
                    var referenceNumberValue = "1";
                    // Each new vehicle's reference number is the previous entry's plus one. Since
                    // one entry is added per pass, index i - 1 is the last one; references "1"
                    // then give "2" and "3". An unparsable previous value yields "1".
                    if(arfTemplate.Vehicles.Count > 0)
                    {
                        long.TryParse(arfTemplate.Vehicles[i - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldId).Value, out long referenceNumber);
                        referenceNumberValue = (referenceNumber + 1).ToString();
                    }
                    // Deep-cloning gives each appended vehicle its own field objects instead of
                    // sharing the template's.
                    var vehicleDetails = crashDefaultTemplate.CrashDetails.Vehicles.FirstOrDefault().DeepClone<DataViewType>();
                    vehicleDetails.FieldValues.Where(f => f.FormFieldId == vehicleReferenceNumberFieldId).ToList().ForEach(f => f.Value = referenceNumberValue);
                    arfTemplate.Vehicles.Add(vehicleDetails);
                }
            }

            // Casualties are generated only when a positive casualty count was parsed.
            if(numberOfVehicles > 0 && numberOfCasualties > 0)
            {
                PopulateCasualtyReferenceNumber(arfTemplate, crashDefaultTemplate, 
                    referenceNumberFields, numberOfCasualties, vehicleReferenceNumberFieldId);
            }
        }

        /// <summary>
        /// Populate casualty reference number while NumberOfCasualties > 0
        /// </summary>
        /// <param name="arfTemplate"></param>
        /// <param name="crashTemplate"></param>
        /// <param name="refenceNumberIds"></param>
        /// <param name="noOfCasualties"></param>
        private static void PopulateCasualtyReferenceNumber(ArfType arfTemplate, CrashRecord crashTemplate, 
            List<FormField> refenceNumberIds, long noOfCasualties, long vehicleReferenceNumberFieldId)
        {
            // Appends casualties up to noOfCasualties, using the same numbering rule as vehicles.
            // It never removes existing entries.
            if(arfTemplate.Casualties == null)
            {
                arfTemplate.Casualties = new List<DataViewType>();
            }
            // Every appended casualty is linked to the first vehicle's reference number, which the
            // vehicle step guarantees exists.
            var vehicleReferenceNumberValue = arfTemplate.Vehicles[0].FieldValues.FirstOrDefault(f=>f.FormFieldId == vehicleReferenceNumberFieldId).Value;
            // The reference-number fields are matched on both property name and casualty form id,
            // because the vehicle form has a field with the same property name.
            var casualtyReferenceNumberFieldId = refenceNumberIds.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;
            var casualtyVehicleReferenceNumberFieldId = refenceNumberIds.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;
            for (int i = arfTemplate.Casualties.Count; i < noOfCasualties; i++)
            {
                var referenceNumberValue = "1";
                if (arfTemplate.Casualties.Count > 0)
                {
                    long.TryParse(arfTemplate.Casualties[i - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == casualtyReferenceNumberFieldId).Value, out long referenceNumber);
                    // The pre-increment gives the previous number plus one; for example, "2"
                    // yields "3".
                    referenceNumberValue = (++referenceNumber).ToString();
                }
                var casualtyDetails = crashTemplate.CrashDetails.Casualties.FirstOrDefault().DeepClone<DataViewType>();
                casualtyDetails.FieldValues.Where(f => f.FormFieldId == casualtyReferenceNumberFieldId).ToList().ForEach(f => f.Value = referenceNumberValue);
                casualtyDetails.FieldValues.Where(f => f.FormFieldId == casualtyVehicleReferenceNumberFieldId).ToList().ForEach(f => f.Value = vehicleReferenceNumberValue);
                arfTemplate.Casualties.Add(casualtyDetails);
            }
        }

        /// <summary>
        /// Save Crash for listing purposes
        /// </summary>
        private void SaveCrashForListing(CrashRecord crashRecord)
        {
            // Keeps a separate Crash summary row in step with the record, holding the counts,
            // severity and status used for search results.
            Crash crash = null;
            var searchResultFieldIds = _localDataProvider.GetSearchResultFieldIds();
            // Values that cannot be parsed are stored as 0 in the summary.
            int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["NumberOfVehicles"]).Value, out int noOfVehicles);
            int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["NumberOfCasualties"]).Value, out int noOfCasualties);
            long.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["CrashSeverityId"]).Value, out long severityId);

            // An existing summary is looked up only for a record that already has a positive Id;
            // otherwise a new one is created against that Id.
            if(crashRecord.Id > 0)
            {
                crash = _localDataProvider.GetCrashByCrashRecordId(crashRecord.Id);
            }
            if(crash == null)
            {
                crash = new Crash
                {
                    CrashRecordId = crashRecord.Id,
                    NumberOfCasualties = 0,
                    NumberOfVehicles = 0
                };
            }
            // Every save marks the summary as in progress, whatever status it held before.
            crash.Status = (short)CrashRecordStatus.InProgress;
            crash.NumberOfVehicles = noOfVehicles;
            crash.NumberOfCasualties = noOfCasualties;
            crash.CrashSeverityId = severityId;
            _localDataProvider.SaveCrash(crash);
        }
        /// <summary>
        /// Bind Crash Form Fields
        /// </summary>
        /// <returns></returns>
        private List<FormFieldValueViewType> BindCrashFormFields()
        {
            try
            {
                // Primary field ids are excluded here, so this page shows only the remaining crash
                // fields.
                var primaryFields = _localDataProvider.GetPrimaryFieldIds();
                var crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                // The setting is read synchronously through Result and must equal exactly "true"
                // for CrashSeverityId to be added to the lookup ids.
                if (App.Database.GetApplicationSettingByKey("AUTO_SAVE_SEVERITY_OF_CRASH").Result == "true")
                {
                    LookupsDictionary = _localDataProvider.GetFieldIds(new List<string>() { "NumberOfCasualties", "NumberOfVehicles", "ReferenceNumber", "CrashSeverityId" });
                }
                else
                {
                    LookupsDictionary = _localDataProvider.GetFieldIds(new List<string>() { "NumberOfCasualties", "NumberOfVehicles", "ReferenceNumber" });
                }

                if (crashRecord != null)
                {
                    // This is a deferred query, so every later enumeration filters the record's
                    // field objects again; the setters below act on those same objects.
                    var pageFields = crashRecord.CrashDetails?.Crash?.FieldValues
                        .Where(f => !primaryFields.Values.ToList().Contains(f.FormFieldId));

                    if (pageFields != null)
                    {
                        SetChildFormFieldAndLookupMasterId(_localDataProvider.GetChildFormFieldAndLookupMasterDetails(), pageFields);
                        SetLookupDetails(lookupDetails, pageFields);
                        // Each field gets the description stored under its id, or null when the
                        // dictionary or its key is missing.
                        pageFields.ForEach(x => x.FieldDescription = FormFieldDescriptionDictionary?.FirstOrDefault(y => y.Key == x.FormFieldId).Value);

                        var crashFormFields = new List<FormFieldValueViewType>(pageFields);

                        // Fields named in stored validation results get a visible message. The
                        // message joins the first message of each violated rule with ", ", for
                        // example two rules giving "Required, Too long".
                        var invalidFields = crashRecord.ValidationDetails?.CrashValidationResult?.ValidationDetails;
                        if (invalidFields != null)
                        {
                            // Bind validation message fields
                            foreach (var invalidField in invalidFields)
                            {
                                var fieldValue = crashFormFields.FirstOrDefault(x => x.FormFieldId == invalidField.FormFieldId);
                                if (fieldValue != null)
                                {
                                    fieldValue.IsValidationVisible = true;
                                    var validationMessageDetails = new List<string>();
                                    for (int i = 0; i < invalidField.ViolatedRules.Count; i++)
                                    {
                                        validationMessageDetails.Add(invalidField.ViolatedRules[i].Messages.FirstOrDefault()?.Message);
                                    }
                                    fieldValue.ValidationMessage = string.Join(", ", validationMessageDetails);
                                }
                            }
                        }

                        // After auto-populate routes and initial visibility are applied, the list
                        // is rebuilt from the returned sequence and returned.
                        SetAutoPopulateAPIRoute(_localDataProvider.GetAutoPopulateFormFieldDetails(), pageFields);
                        pageFields = SetInitialFieldVisibility(pageFields);
                        crashFormFields = new List<FormFieldValueViewType>(pageFields);
                        return crashFormFields;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and an empty list is returned, so the page binds with no
                // fields instead of throwing.
                _logger.Error("Error at BindCrashFormFields.\nError Message : " + ex.Message);
            }
            return new List<FormFieldValueViewType>();
        }

        /// <summary>
        /// Save Crash Form Fields
        /// </summary>
        private async Task SaveCrashFormFields()
		{
            // Handler for SaveCommand. It saves only under the exit-alert condition, handles the
            // response, and then either closes the page in edit mode or moves on to the vehicle
            // page.
            try
            {
                IsBusy = true;
                if (ShowAlertOnExit && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    // Set before saving so the next BindCrashDetails call reloads from the saved
                    // record.
                    RefreshData = true;
                    await SaveCrashFormFields(GetBindedFormFields());
                    // A Question response asks the user to confirm. On yes, the fields are saved
                    // again with isConfirmed true and the new status is handled. The method
                    // returns here whether the user answered yes or no, so no navigation follows.
                    if (SavedRecord?.Status == ResponseStatus.Question)
                    {
                        if (await RootPage.GetRootPage().DisplayAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, ImaapMobile.ConfirmationText, ImaapMobile.No))
                        {
                            await SaveCrashFormFields(GetBindedFormFields(),true);
                            if (SavedRecord.Status == ResponseStatus.Success)
                            {
                                BindFormFields(BindCrashFormFields(), true);
                            }
                            else if (SavedRecord.Status == ResponseStatus.Error)
                            {
                                RootPage.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, RootPage.GetRootPage());
                            }
                            else
                            {
                                // For any other status, the shared crash record id is reset from
                                // the CrashId returned in the response before rebinding.
                                ArfBaseViewModel.CrashRecordId = await _localDataProvider.SetCrashRecordId(SavedRecord.Data.CrashId, true);
                                BindFormFields(BindCrashFormFields(), true);
                            }
                        }
                        IsBusy = false;
                        return;
                    }
                    // On an Error response the first message is shown and the method stops without
                    // navigating.
                    if (SavedRecord?.Status == ResponseStatus.Error)
                    {
                        RootPage.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, RootPage.GetRootPage());
                        IsBusy = false;
                        return;
                    }
                }

                // In edit mode the page closes only after a successful response. The current
                // fields, ordered by Order, are serialized into SavedFormFieldDetails, and a
                // snackbar is shown for 5000 ms. In create mode the flow always moves on to the
                // first vehicle page.
                if (IsEditMode)
                {
                    if (SavedRecord?.Status == ResponseStatus.Success)
                    {
                        SavedFormFieldDetails = Newtonsoft.Json.JsonConvert.SerializeObject(GetBindedFormFields().OrderBy(x => x.Order));
                        RootPage.RunAnonymousMethod(async () =>
                        {
                            await RootPage.ShowSnackbar(ImaapMobile.Message_RecordSavedSuccessfully, 5000);
                        });
                        RootPage.RunAnonymousMethod(async () =>
                        {
                            await RootPage.GetRootPage().Navigation.PopAsync();
                        });
                    }
                }
                else
                {
                    await RootPage.GetRootPage().Navigation.PushAsync(new VehiclePage(ArfBaseViewModel.CrashRecordId, 1, false, false));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only; IsBusy is still cleared below.
                _logger.Error("Error Message : " + ex.Message + ".\n Stack Trace : " + ex.StackTrace);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Show warning on back
        /// </summary>
        /// <returns></returns>
        private async Task ShowWarningOnBack()
        {
            // Back presses are ignored while an operation is running.
            if (IsBusy)
            {
                return;
            }

            // Under the exit-alert condition the user must confirm before leaving; otherwise the
            // page pops straight away. Either way RefreshData is set so a later visit rebinds.
            if (ShowAlertOnExit && !string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                if (await RootPage.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle,
                ImaapMobile.ArfExitMessage, ImaapMobile.ConfirmationText, ImaapMobile.CancelText))
                {
                    RefreshData = true;
                    await RootPage.GetCurrentNavigation(true).PopAsync();
                }
            }
            else
            {
                RefreshData = true;
                await RootPage.GetCurrentNavigation(true).PopAsync();
            }
        }

        /// <summary>
        /// Navigate to crash page
        /// </summary>
        /// <returns></returns>
        private async Task GoToCrashPreview()
        {
            RefreshData = true;
            // The setting is lowercased before parsing; any value other than "true" or "false"
            // parses as false.
            bool.TryParse((await _localDataProvider.GetApplicationSettingByKey("IS_DISCLAIMER_POPUP_ENABLED_IN_ARF")).ToLower(), out bool isDisclaimerPopUpEnabledInArf);
            IPopupNavigation declarationPopup = null;
            if (isDisclaimerPopUpEnabledInArf)
            {
                declarationPopup = PopupNavigation.Instance;
                await declarationPopup.PushAsync(new DeclarationPage(2, 0, 0), true);
            }
            // When the disclaimer popup is showing, saving waits for the close message. The
            // handler pops the popup, unsubscribes so it runs only once, and then continues to
            // save and preview.
            if (declarationPopup != null && declarationPopup.PopupStack.Count > 0)
            {
                MessagingCenter.Subscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION", async (sender) => {
                    await declarationPopup.PopAsync(true);
                    MessagingCenter.Unsubscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION");
                    await SaveAndPreviewCrash();
                });
            }
            else
            {
                await SaveAndPreviewCrash();
            }
        }

        /// <summary>
        /// Under the exit-alert condition the user confirms, the fields are saved, and the preview
        /// becomes the root page unless the response is an Error. If the user cancels, nothing
        /// happens. Otherwise the preview opens without saving.
        /// </summary>
        private async Task SaveAndPreviewCrash()
        {
            if (ShowAlertOnExit && !string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                if (await RootPage.GetRootPage().DisplayAlert(ImaapMobile.ArfExitAlertTitle,
                  ImaapMobile.SaveToPreviewMessage, ImaapMobile.OkText, ImaapMobile.CancelText))
                {
                    IsBusy = true;
                    RefreshData = true;
                    await SaveCrashFormFields(GetBindedFormFields());
                    IsBusy = false;
                    // On Error the message is shown and the user stays on this page.
                    if (SavedRecord.Status == ResponseStatus.Error)
                    {
                        RootPage.ShowNormalAlert("", SavedRecord.ResponseMessages.FirstOrDefault().MessageText, RootPage.GetRootPage());
                    }
                    else
                    {
                        RootPage.SetAsRootPage(new CrashPreviewPage(ArfBaseViewModel.CrashRecordId));
                    }
                }
            }
            else
            {
                RefreshData = true;
                RootPage.SetAsRootPage(new CrashPreviewPage(ArfBaseViewModel.CrashRecordId));
            }
        }

        #endregion
    }
}
