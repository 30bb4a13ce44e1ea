/*
 * Edits one casualty of a locally stored crash record for a Xamarin.Forms page. OnAppearing loads
 * the record's non-removed vehicles for the picker, reads the casualty count, binds the casualty's
 * fields and selects the matching vehicle. Casualties are addressed by a 1-based CasualtyIndex
 * counted over non-removed entries only, and a position past the stored ones creates a new
 * casualty, both when binding and when saving. Saving writes the bound values into the record's
 * CrashDetails, refreshes its JSON string and listing row, stores it locally and sends it through
 * the persistence service. The response, kept in SavedRecord, decides whether a warning is put to
 * the user, an error is shown or navigation continues. Unsaved edits are found by comparing the
 * bound fields with the SavedFormFieldDetails snapshot, and LookupsDictionary is filled by
 * BindCasualtyFormFields, which OnAppearing runs before any vehicle reference lookup.
 */
using SelviVik.Xamarin;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Casualty info page view model.
    /// </summary>
    public class CasualtyViewModel : ArfBaseViewModel
    {
        #region Private fields

        private readonly ILogger _logger;
        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;

        /// <summary>
        /// Backing field toggled by ShowMoreDetailsCommand and read directly by
        /// MoreCasualtyDetailsOrHasNoMandatory.
        /// </summary>
        private bool showMoreCasualtyDetails = default;

        private bool isSavingCasualty = default;

        /// <summary>
        /// Set in OnAppearing straight from BindFormFields's result, bypassing the property setter,
        /// so that assignment raises no change notification.
        /// </summary>
        private bool hasNoMandatoryCasualtyFields = default;

        private bool isAddCasualtyVisible = default;

        /// <summary>
        /// True while AddNewCasualty runs; AddCasualtyCommand's CanExecute reads it, so the add
        /// button cannot start a second run.
        /// </summary>
        private bool isAddMoreBusy = default;

        /// <summary>
        /// Set only in the constructor; it makes the page count as edit mode, keeps the add button
        /// possible in OnAppearing and is passed on to the next casualty page by NavigateToPage.
        /// </summary>
        private readonly bool _isNavigationFromPreview = default;

        /// <summary>
        /// Position in AssociatedVehicles of the vehicle shown in the picker; SetAssociatedVehicle
        /// writes this field directly and raises the notification itself, and -1 results when no
        /// vehicle matches the reference.
        /// </summary>
        private int selectedVehicleIndex = default;
        #endregion

        #region Public properties
        /// <summary>
        /// Indicates whether the user has the permission for attachment.
        /// </summary>
        public bool HasAttachmentPrivilege { get; set; }

        /// <summary>
        /// Indicates whether the complete button is visible.
        /// </summary>
        public bool IsCompleteButtonVisible { get; set; } = false;

        /// <summary>
        /// Indicates whether the casualty page is in add mode.
        /// </summary>
        public bool IsAddMode { get; set; } = false;

        /// <summary>
        /// Indicates whether more casualty details are shown.
        /// </summary>
        public bool ShowMoreCasualtyDetails
        {
            get => showMoreCasualtyDetails;
            set
            {
                SetProperty(ref showMoreCasualtyDetails, value);
                // MoreCasualtyDetailsOrHasNoMandatory is computed from this flag and
                // hasNoMandatoryCasualtyFields, so it must be raised again whenever either one
                // changes.
                OnPropertyChanged(nameof(MoreCasualtyDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// Indicates whether the casualty data is being saved.
        /// </summary>
        public bool IsSavingCasualty
        {
            get => isSavingCasualty;
            set
            {
                // Only an actual change re-evaluates SaveCommand, which is disabled while a save
                // runs; this setter raises no PropertyChanged for the property itself.
                if (value != isSavingCasualty)
                {
                    isSavingCasualty = value;
                    (SaveCommand as Command).ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Indicates whether the casualty page has no mandatory data.
        /// </summary>
        public bool HasNoMandatoryCasualtyFields
        {
            get => hasNoMandatoryCasualtyFields;
            set
            {
                SetProperty(ref hasNoMandatoryCasualtyFields, value);
                OnPropertyChanged(nameof(MoreCasualtyDetailsOrHasNoMandatory));
            }
        }

        /// <summary>
        /// Indicates whether the casualty page has to show more details or not.
        /// </summary>
        public bool MoreCasualtyDetailsOrHasNoMandatory => showMoreCasualtyDetails || hasNoMandatoryCasualtyFields;

        /// <summary>
        /// Indicates whether the user wants to save the casualty details or not before exiting.
        /// </summary>
        public bool ShowAlertOnExitInCasualty
        {
            get
            {
                // Computed on each read: true when the fields bound now differ from the JSON
                // snapshot in SavedFormFieldDetails, as judged by AreFormFieldsEqual. Every caller
                // also requires a non-empty snapshot before prompting, so a page without a
                // snapshot never asks.
                return !AreFormFieldsEqual(SavedFormFieldDetails, GetBindedFormFields());
            }
        }

        /// <summary>
        /// Represents the associated vehicle selected in the picker currently.
        /// </summary>
        public int SelectedVehicleIndex
        {
            get => selectedVehicleIndex;
            set
            {
                SetProperty(ref selectedVehicleIndex, value);
            }
        }

        /// <summary>
        /// Indicates whether the Add New Casualty button should be displayed or not.
        /// </summary>
        public bool IsAddCasualtyVisible
        {
            get => isAddCasualtyVisible;
            set
            {
                SetProperty(ref isAddCasualtyVisible, value);
            }
        }

        /// <summary>
        /// Collection of vehicles associated with the crash record.
        /// </summary>
        public List<AssociatedVehicleViewType> AssociatedVehicles { get; set; }

        /// <summary>
        /// Casualty Index will be used when in edit mode.
        /// </summary>
        public long CasualtyIndex { get; set; }

        /// <summary>
        /// Keeps track of the casualty count of the ARF.
        /// </summary>
        public int CasualtyCount { get; set; }

        /// <summary>
        /// Command for adding a new casualty row.
        /// </summary>
        public ICommand AddCasualtyCommand { get; set; }

        /// <summary>
        /// Contains the command that is executed when a vehicle is selected from the associated vehicles dropdown.
        /// </summary>
        public ICommand SelectAssociatedVehicleCommand { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public CasualtyViewModel()
            : this(null, null, null, null, null, null, null, 0, 0, false)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CasualtyViewModel(IUIThreadService uithread,
            IConnectivity connectivity,
            ILogger logger,
            IMessagingCenter messagingCenter,
            IRemoteService remoteService,
            ILocalDataProvider localDataProvider,
            IImaapPersistence imaapMobilePersistence,
            long crashRecordId = 0, long casualtyIndex = 0, bool isEditMode = false, bool isNavigationFromPreview = false)
            : base(uithread, connectivity, logger, messagingCenter, remoteService, localDataProvider)
        {
            _logger = logger;
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            CasualtyIndex = casualtyIndex;
            _isNavigationFromPreview = isNavigationFromPreview;

            // SaveCommand can run only while IsSavingCasualty is false; the IsSavingCasualty
            // setter triggers the re-evaluation.
            SaveCommand = new Command(async () => await SaveCasualtyFormFields(), () => !IsSavingCasualty);
            ShowMoreDetailsCommand = new Command(() =>
            {
                ShowMoreCasualtyDetails = !ShowMoreCasualtyDetails;
            });
            ShowWarningOnBackCommand = new Command(async () => await ShowWarningOnBackFromCasualty());
            // The picker passes the chosen AssociatedVehicleViewType as the command parameter.
            SelectAssociatedVehicleCommand = new Command<AssociatedVehicleViewType>(ChangeVehicleReferenceNumber);
            // Disabled while isAddMoreBusy is true; ChangeAddMoreCasualtyBusyState toggles it.
            AddCasualtyCommand = new Command(async () => await AddNewCasualty(), () => !isAddMoreBusy);

            CrashRecordId = crashRecordId;
            // The title depends only on the isEditMode argument, while IsEditMode on the next line
            // also becomes true when arriving from the preview: isEditMode false with
            // isNavigationFromPreview true gives the add title but IsEditMode true.
            MainTitle = isEditMode ? Resources.ImaapMobile.EditCasualtyPageTitle : Resources.ImaapMobile.AddCasualtyPageTitle;
            IsEditMode = !isNavigationFromPreview ? isEditMode : isNavigationFromPreview;
            SaveViewCommand = new Command(async () => await GoToCrashPreviewFromCasualty());
            CancelCommand = new Command(async () => await CancelCasualtyChanges());
            // Runs before OnAppearing, which reads HasAttachmentPrivilege to decide whether the
            // complete button is shown.
            SetAttachmentPrivilege();
            // Read after IsEditMode is set, so preview navigation yields IsAddMode false;
            // OnAppearing may clear both flags again.
            IsAddMode = !IsEditMode;
        }
        #endregion

        #region Protected methods


        /// <summary>
        /// Cancels the casualty page changes.
        /// </summary>
        /// <returns></returns>
        protected async Task CancelCasualtyChanges()
        {
            // Only when the base CancelChanges returns true is the picker re-synced to the vehicle
            // reference now held in the bound fields.
            if (await CancelChanges())
            {
                try
                {
                    // The reference field may sit in either the mandatory or the optional list, so
                    // both are searched together.
                    List<FormFieldValueViewType> fields = FormFieldsMandatory.ToList();
                    fields.AddRange(FormFieldsNotMandatory);
                    // The casualty form's vehicle reference is keyed by the form id followed by
                    // "VehicleReferenceNumber", as in SetAssociatedVehicle.
                    string refNum = fields.FirstOrDefault(x => LookupsDictionary[((short)FormIds.Casualty).ToString() + "VehicleReferenceNumber"] == x.FormFieldId).Value;
                    // IndexOf gives -1 when no vehicle has that reference; failures such as no
                    // matching field are logged and leave the index unchanged.
                    SelectedVehicleIndex = AssociatedVehicles.IndexOf(AssociatedVehicles.FirstOrDefault(x => x.VehicleReferenceNumber == refNum));
                }
                catch (Exception ex)
                {
                    _logger.Error("Message : " + ex.Message);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Method to execute when the page is about to appear.
        /// </summary>
        /// <returns></returns>
        public async Task OnAppearing()
        {
            // Work is done only when RefreshData is set; it is reset at once, and the save, back,
            // preview and next-casualty paths set it again before navigating.
            if (RefreshData)
            {
                try
                {
                    RefreshData = false;
                    IsBusy = true;
                    // The vehicle list is loaded first because SetAssociatedVehicle, run at the
                    // end, looks indexes up in it.
                    AssociatedVehicles = GetAssociatedVehiclesCollection(CrashRecordId);
                    OnPropertyChanged(nameof(AssociatedVehicles));
                    // The stored count covers only saved casualties; when CasualtyIndex is past
                    // it, the count is raised by one: stored 2 with index 3 gives 3, so the title
                    // reads 3/3.
                    CasualtyCount = GetCasualtyCount();
                    if (CasualtyCount < CasualtyIndex)
                    {
                        CasualtyCount++;
                    }

                    // The add button needs the last casualty (index equal to count), add mode or
                    // arrival from the preview, and a count below the MAX_NO_OF_CASUALTIES
                    // setting, taken as int.MaxValue when the lookup yields null: with a maximum
                    // of 5, index 4 of 4 shows it and index 5 of 5 hides it.
                    IsAddCasualtyVisible = (CasualtyCount == CasualtyIndex) && (!IsEditMode || _isNavigationFromPreview) && (CasualtyCount < (Store.FromAppSettingKey("MAX_NO_OF_CASUALTIES") ?? int.MaxValue));

                    // On the last casualty in add mode without attachment permission, the complete
                    // button is shown and both mode flags are cleared; these are plain
                    // auto-properties, so their changes are raised by hand.
                    if (IsAddCasualtyVisible && !HasAttachmentPrivilege && IsAddMode)
                    {
                        IsCompleteButtonVisible = true;
                        IsEditMode = false;
                        IsAddMode = false;
                        OnPropertyChanged(nameof(IsCompleteButtonVisible));
                        OnPropertyChanged(nameof(IsEditMode));
                        OnPropertyChanged(nameof(IsAddMode));

                    }
                    // Example: index 2 with count 3 gives MainTitle followed by " 2/3".
                    Title = MainTitle + " " + CasualtyIndex + "/" + CasualtyCount;
                    // BindCasualtyFormFields may create and store a new casualty first;
                    // BindFormFields's result fills the backing field directly, without
                    // notification.
                    hasNoMandatoryCasualtyFields = BindFormFields(await BindCasualtyFormFields(), true);
                    IsBusy = false;
                    // Runs after binding because binding fills LookupsDictionary, which the
                    // reference lookup needs.
                    SetAssociatedVehicle();
                }
                catch (Exception e)
                {
                    // A failure only logs and clears IsBusy; RefreshData stays false, so the next
                    // appearance does not retry the load.
                    _logger.Error("Error at OnAppearing.\n Message : " + e.Message + ".\n Stack Trace : " + e.StackTrace);
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Changes the vehicle reference number in the form fields.
        /// </summary>
        /// <param name="vehicle"></param>
        public void ChangeVehicleReferenceNumber(AssociatedVehicleViewType vehicle)
        {
            // The reference is written into the mandatory list if found there, otherwise into the
            // optional list; every matching field receives the vehicle's number.
            bool isReferenceNumberAvailable = false;
            FormFieldsMandatory.ForEach(x =>
            {
                if (LookupsDictionary[((short)FormIds.Casualty).ToString() + "VehicleReferenceNumber"] == x.FormFieldId)
                {
                    x.Value = vehicle.VehicleReferenceNumber.ToString();
                    isReferenceNumberAvailable = true;
                }
            });
            if (!isReferenceNumberAvailable)
            {
                FormFieldsNotMandatory.ForEach(x =>
                {
                    if (LookupsDictionary[((short)FormIds.Casualty).ToString() + "VehicleReferenceNumber"] == x.FormFieldId)
                    {
                        x.Value = vehicle.VehicleReferenceNumber.ToString();
                        isReferenceNumberAvailable = true;
                    }
                });
            }
            // The changed fields are wrapped in a new collection and raised, so bindings receive a
            // fresh instance carrying the new value; the optional list is re-wrapped only when the
            // field was found in either list.
            FormFieldsMandatory = new ObservableCollection<FormFieldValueViewType>(FormFieldsMandatory.ToList());
            OnPropertyChanged(nameof(FormFieldsMandatory));
            if (isReferenceNumberAvailable)
            {
                FormFieldsNotMandatory = new ObservableCollection<FormFieldValueViewType>(FormFieldsNotMandatory.ToList());
                OnPropertyChanged(nameof(FormFieldsNotMandatory));
            }
        }

        /// <summary>
        /// Sets Associated Vehicle index for picker binding.
        /// </summary>
        private void SetAssociatedVehicle()
        {
            try
            {
                // The reference comes from the stored casualty at position CasualtyIndex - 1 among
                // non-removed casualties, not from the bound fields; any failure, such as an
                // out-of-range position or no matching field, selects index 0.
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                string refNum = crashRecord.CrashDetails.Casualties.Where(v => !v.IsRemoved).ToList()[(int)CasualtyIndex - 1].FieldValues.FirstOrDefault(x => LookupsDictionary[((short)FormIds.Casualty).ToString() + "VehicleReferenceNumber"] == x.FormFieldId).Value;
                selectedVehicleIndex = AssociatedVehicles.IndexOf(AssociatedVehicles.FirstOrDefault(x => x.VehicleReferenceNumber == refNum));
            }
            catch
            {
                selectedVehicleIndex = 0;
            }
            // Raised by hand because the backing field was set directly.
            OnPropertyChanged(nameof(SelectedVehicleIndex));
        }

        /// <summary>
        /// Gets the collection of the vehicles part of the ARF.
        /// </summary>
        /// <param name="crashRecordId"></param>
        /// <returns></returns>
        private List<AssociatedVehicleViewType> GetAssociatedVehiclesCollection(long crashRecordId)
        {
            try
            {
                CrashRecord record = _localDataProvider.GetCrashRecordById(crashRecordId);
                // GetFieldIds supplies the field ids keyed by these names, used to read each
                // vehicle's plate and reference.
                var primaryFields = _localDataProvider.GetFieldIds(new List<string>
                {
                "PlateNumber",
                "VehicleReferenceNumber"
                });
                // Counter captured by the lambda; it advances once per non-removed vehicle as
                // ToList enumerates, so labels are numbered 1, 2, 3 in list order, skipping
                // removed vehicles.
                var index = 1;
                return record.CrashDetails.Vehicles.Where(v => !v.IsRemoved).Select(x =>
                {
                    string plateNumber = x.FieldValues.FirstOrDefault(y => y.FormFieldId == primaryFields["PlateNumber"]).Value;
                    // Example: the second non-removed vehicle with plate ABC12 is labelled with
                    // the VehicleLabel text plus " 2 - ABC12"; an empty plate drops the " - "
                    // part.
                    AssociatedVehicleViewType vehicle = new AssociatedVehicleViewType
                    {
                        AssociatedVehicleName = Resources.ImaapMobile.VehicleLabel + " " + index++ + (string.IsNullOrEmpty(plateNumber) ? string.Empty : " - " + plateNumber),
                        VehicleReferenceNumber = x.FieldValues.FirstOrDefault(
                            y => primaryFields["VehicleReferenceNumber"] == y.FormFieldId)
                        .Value
                    };
                    return vehicle;
                }).ToList();
            }
            catch (Exception e)
            {
                _logger.Error("Error at GetAssociatedVehiclesCollection.\n Message : " + e.Message + ".\n Stack Trace : " + e.StackTrace);
            }
            // Reached only after an error; the empty list leaves the picker with no choices.
            return new List<AssociatedVehicleViewType>();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method to add new casualty.
        /// </summary>
        /// <returns></returns>
        private async Task AddNewCasualty()
        {
            try
            {
                // A second tap while busy is ignored; past this guard the command itself is also
                // disabled through isAddMoreBusy.
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                ChangeAddMoreCasualtyBusyState(true);
                // The user is asked only when there are unsaved edits and a snapshot exists;
                // declining leaves the page as is, otherwise NavigateToPage saves and opens the
                // next casualty.
                if (ShowAlertOnExitInCasualty && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    if (await App.GetRootPage().DisplayAlert(Resources.ImaapMobile.ArfExitAlertTitle, Resources.ImaapMobile.AddNewCasualtyConfirmMsg, Resources.ImaapMobile.ConfirmationText, Resources.ImaapMobile.CancelText))
                    {
                        await NavigateToPage();
                    }
                }
                else
                {
                    await NavigateToPage();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at AddNewCasualty.\n Message : " + e.Message + ".\n Stack Trace : " + e.StackTrace);
            }
            finally
            {
                // Also after an exception, so the add command is enabled again.
                ChangeAddMoreCasualtyBusyState();
            }
            // Reached after success and after a caught exception, but not after the early return
            // above.
            IsBusy = false;
        }

        /// <summary>
        /// Changes the busy state of the AddCasualtyCommand.
        /// </summary>
        /// <param name="value"></param>
        private void ChangeAddMoreCasualtyBusyState(bool value = false)
        {
            // CanExecute of AddCasualtyCommand reads this field, so ChangeCanExecute must follow
            // each change for the button to update; calling without an argument re-enables it.
            isAddMoreBusy = value;
            (AddCasualtyCommand as Command).ChangeCanExecute();
        }

        /// <summary>
        /// Saves the casualty fields
        /// </summary>
        /// <returns></returns>
        private async Task SaveCasualtyFormFields()
        {
            try
            {
                // A save with a server round trip happens only when there are unsaved edits; with
                // none, the method goes straight to the navigation below.
                IsBusy = true;
                if (ShowAlertOnExitInCasualty && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    await SaveCasualtyFormFields(GetBindedFormFields());
                    // A server question is put to the user; on Yes the save is repeated with
                    // isConfirmed, then success rebinds the fields, an error is shown, and any
                    // other answer takes CrashRecordId from SetCrashRecordId for the response's
                    // CrashId before rebinding. Whatever the answer, this branch returns and the
                    // user stays on this casualty.
                    if (SavedRecord?.Status == ResponseStatus.Question)
                    {
                        if (await App.GetRootPage().DisplayAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, Resources.ImaapMobile.ConfirmationText, Resources.ImaapMobile.No))
                        {
                            await SaveCasualtyFormFields(GetBindedFormFields(), true);
                            if (SavedRecord.Status == ResponseStatus.Success)
                            {
                                List<FormFieldValueViewType> formFields = await BindCasualtyFormFields();
                                BindFormFields(formFields, true);
                            }
                            else if (SavedRecord.Status == ResponseStatus.Error)
                            {
                                App.ShowNormalAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, App.GetRootPage());
                            }
                            else
                            {
                                CrashRecordId = await _localDataProvider.SetCrashRecordId(SavedRecord.Data.CrashId);

                                List<FormFieldValueViewType> formFields = await BindCasualtyFormFields();
                                BindFormFields(formFields, true);
                            }
                        }
                        IsBusy = false;
                        return;
                    }
                    else if (SavedRecord?.Status == ResponseStatus.Error)
                    {
                        App.ShowNormalAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, App.GetRootPage());
                        IsBusy = false;
                        return;
                    }
                }
                // In add mode the next page is chosen whether or not a save happened.
                if (IsEditMode)
                {
                    // Without a successful save in this view model (nothing changed), the user
                    // stays on the page.
                    if (SavedRecord?.Status == ResponseStatus.Success)
                    {
                        // The snapshot is refreshed in the same ordered JSON form, so later
                        // comparisons start from the saved values.
                        SavedFormFieldDetails = JsonConvert.SerializeObject(GetBindedFormFields().OrderBy(x => x.Order));
                        App.RunAnonymousMethod(async () =>
                        {
                            await App.ShowSnackbar(Resources.ImaapMobile.Message_RecordSavedSuccessfully);
                        });
                        App.RunAnonymousMethod(async () =>
                        {
                            await App.GetCurrentNavigation().PopToRootAsync();
                        });
                    }
                }
                else
                {
                    // CASUALTY INDEX STARTS FROM 1
                    if (CasualtyIndex + 1 > CasualtyCount)
                    {
                        // Index 3 of 3 is the last casualty and leads to the attachments page;
                        // index 2 of 3 opens casualty 3.
                        RefreshData = true;
                        await App.GetCurrentNavigation().PushAsync(new AttachmentsPage(CrashRecordId));
                    }
                    else
                    {
                        RefreshData = true;
                        await App.GetCurrentNavigation().PushAsync(new CasualtyPage(CrashRecordId, CasualtyIndex + 1));
                    }
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                _logger.Error("Error Message : " + e.Message + ".\n Stack Trace : " + e.StackTrace);
            }
            IsBusy = false;
        }

        /// <summary>
        /// Save crashrecord with casualty field values.
        /// </summary>
        /// <param name="formFields">Field values to save.</param>
        /// <param name="isConfirmed">Indicates whether the user wants to continue the save even with warnings.</param>
        private async Task SaveCasualtyFormFields(List<FormFieldValueViewType> formFields, bool isConfirmed = false)
        {
            // Disables SaveCommand for the duration of the save.
            IsSavingCasualty = true;
            // This record is read before any edit; it is the one written back with Completed
            // status when the server asks a question in edit mode.
            CrashRecord crashRecordBeforeSave = _localDataProvider.GetCrashRecordById(CrashRecordId);

            CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
            if (crashRecord != null)
            {
                try
                {
                    #region Vehicles

                    ArfType arfTemplate = crashRecord.CrashDetails;
                    if (arfTemplate != null)
                    {
                        // Writes the bound values into the casualty at CasualtyIndex, appending a
                        // new casualty first when the index is past the stored ones.
                        SetCasualtyReferenceNumber(formFields, crashRecord, arfTemplate);

                        var primaryFormFields = _localDataProvider.GetFieldIds(new List<string>()
                    {
                        "NumberOfCasualties"
                    });

                        // The crash's NumberOfCasualties field is recomputed from non-removed
                        // casualties: three kept and one removed gives "3".
                        arfTemplate.Crash.FieldValues.ForEach(x =>
                        {
                            if (x.FormFieldId == primaryFormFields["NumberOfCasualties"])
                            {
                                x.Value = arfTemplate.Casualties.Count(v => !v.IsRemoved).ToString();
                            }
                        });
                        // The confirmation flag is only ever set here, never cleared.
                        if (isConfirmed)
                        {
                            arfTemplate.IsConfirmed = isConfirmed;
                        }

                        // CrashDetails is serialized back into the record's JSON string before the
                        // record is stored locally.
                        crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(arfTemplate);
                        _localDataProvider.SaveCrashRecord(crashRecord);
                        CrashRecordId = crashRecord.Id;

                        // The listing row is updated before the server call, so it reflects the
                        // local save whatever the response.
                        SaveCrashForListingFromCasualty(crashRecord);
                        // The response is kept in SavedRecord, which every caller inspects right
                        // after this method returns.
                        SavedRecord = await _imaapMobilePersistence.SaveRecord(crashRecord);
                        if (SavedRecord.Status == ResponseStatus.Question && IsEditMode)
                        {
                            crashRecordBeforeSave.Status = (int)CrashRecordStatus.Completed;
                            _localDataProvider.SaveCrashRecord(crashRecordBeforeSave);
                        }
                    }
                    #endregion
                }
                finally
                {
                    // A missing record never gets here, so IsSavingCasualty then stays true and the save
                    // command stays disabled.
                    IsSavingCasualty = false;
                }
            }
        }

        /// <summary>
        /// Sets the Casualty Reference Number.
        /// </summary>
        /// <param name="formFields"></param>
        /// <param name="crashRecord"></param>
        /// <param name="arfTemplate"></param>
        private void SetCasualtyReferenceNumber(List<FormFieldValueViewType> formFields, CrashRecord crashRecord, ArfType arfTemplate)
        {
            List<FormField> referenceNumberFormFields = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();
            long casualtyReferenceNumberFieldId = referenceNumberFormFields.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;

            string casualtyReferenceNumber = string.Empty;

            // A CasualtyIndex beyond the non-removed casualties means a new casualty: it is
            // appended from the first casualty of the record returned for id 0, and its reference
            // number is chosen here.
            if (CasualtyIndex > (crashRecord.CrashDetails?.Casualties?.Count(v => !v.IsRemoved) ?? 0))
            {
                CrashRecord emptiedCrashRecord = _localDataProvider.GetCrashRecordById(0);
                if (arfTemplate.Casualties == null)
                {
                    arfTemplate.Casualties = new List<DataViewType>();
                    casualtyReferenceNumber = "1";
                }
                else if (arfTemplate.Casualties != null && arfTemplate.Casualties.Count > 0)
                {
                    // The last entry of the full list, removed ones included, decides the number,
                    // so numbers of removed casualties are not reused: a last value "4" gives "5",
                    // and a missing or unparsable value parses to 0 and gives "1".
                    _ = long.TryParse(arfTemplate.Casualties[arfTemplate.Casualties.Count - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == casualtyReferenceNumberFieldId)?.Value, out long lastCasualtyReferenceNumber);
                    casualtyReferenceNumber = (++lastCasualtyReferenceNumber).ToString();
                }
                arfTemplate.Casualties.Add(emptiedCrashRecord.CrashDetails?.Casualties?[0]);
            }

            // Each field of the target casualty takes the bound value with the same FormFieldId;
            // fields without a bound counterpart keep their stored value.
            arfTemplate.Casualties.Where(v => !v.IsRemoved).ToList()[(int)CasualtyIndex - 1].FieldValues.ForEach(f =>
            {
                f.Value = formFields.Any(ff => ff.FormFieldId == f.FormFieldId) ?
                    formFields.FirstOrDefault(ff => ff.FormFieldId == f.FormFieldId).Value : f.Value;
            });

            // Only a newly appended casualty receives a reference number here; existing casualties
            // keep theirs.
            if (!string.IsNullOrEmpty(casualtyReferenceNumber))
            {
                arfTemplate.Casualties.Where(v => !v.IsRemoved).ToList()[(int)CasualtyIndex - 1].FieldValues.Where(f => f.FormFieldId == casualtyReferenceNumberFieldId).ToList().ForEach(f => f.Value = casualtyReferenceNumber);
            }
        }

        /// <summary>
        /// Saves the crash information
        /// </summary>
        /// <param name="crashRecord"></param>
        private void SaveCrashForListingFromCasualty(CrashRecord crashRecord)
        {

            Crash crash = null;
            var searchResultFieldIds = _localDataProvider.GetSearchResultFieldIds();
            // Missing values or text that does not parse leave 0, so an empty NumberOfVehicles
            // stores 0 vehicles.
            _ = int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["NumberOfVehicles"]).Value, out int numberOfVehicles);
            _ = int.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["NumberOfCasualties"]).Value, out int numberOfCasualties);
            _ = long.TryParse(crashRecord.CrashDetails.Crash.FieldValues.FirstOrDefault(f => f.FormFieldId == searchResultFieldIds["CrashSeverityId"]).Value, out long crashSeverityId);
            // A record with a positive id may already have a listing row, which is then updated;
            // otherwise a new row is created for this record id.
            if (crashRecord.Id > 0)
            {
                crash = _localDataProvider.GetCrashByCrashRecordId(crashRecord.Id);
            }

            if (crash == null)
            {
                crash = new Crash { CrashRecordId = crashRecord.Id };
            }

            // Every save marks the listing row in progress, whatever its earlier status.
            crash.Status = (int)CrashRecordStatus.InProgress;

            crash.NumberOfVehicles = numberOfVehicles;
            crash.NumberOfCasualties = numberOfCasualties;
            crash.CrashSeverityId = crashSeverityId;

            _localDataProvider.SaveCrash(crash);
        }

        /// <summary>
        /// Binds casualty form fields.
        /// </summary>
        /// <returns></returns>
        private async Task<List<FormFieldValueViewType>> BindCasualtyFormFields()
        {
            try
            {
                CrashRecord crashRecord = _localDataProvider.GetCrashRecordById(CrashRecordId);
                // LookupsDictionary is filled here; ChangeVehicleReferenceNumber,
                // CancelCasualtyChanges and SetAssociatedVehicle index into it, so they rely on
                // this having run first.
                LookupsDictionary = _localDataProvider.GetFieldIds(new List<string>
                {
                    "NumberOfCasualties",
                    "NumberOfVehicles", "ReferenceNumber", "CasualtyReferenceNumber",
                    "VehicleReferenceNumber", "PlateNumber"
                });
                if (crashRecord != null)
                {
                    long? casualtyId = null;
                    List<FormFieldValueViewType> casualtyBindedFormFields = null;
                    // Past the stored non-removed casualties, a new casualty is created at once
                    // and stored locally and through the persistence service, before the user
                    // enters anything.
                    if (CasualtyIndex > (crashRecord.CrashDetails?.Casualties?.Count(v => !v.IsRemoved) ?? 0))
                    {
                        List<FormField> referenceNumberFormFields = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();
                        long vehicleReferenceNumberFieldId = referenceNumberFormFields.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Vehicle).Id;
                        long casualtyVehicleReferenceNumberFieldId = referenceNumberFormFields.FirstOrDefault(f => f.PropertyName == "VehicleReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;
                        // A new casualty starts linked to the first vehicle of the full vehicle
                        // list, removed or not.
                        string firstVehicleReferenceNumber = crashRecord.CrashDetails.Vehicles[0].FieldValues.FirstOrDefault(f => f.FormFieldId == vehicleReferenceNumberFieldId).Value;

                        // Builds the field list carrying the next reference number, following the
                        // same numbering as SetCasualtyReferenceNumber.
                        casualtyBindedFormFields = BindCasualtyReferenceNumber(crashRecord);
                        casualtyBindedFormFields.Where(f => f.FormFieldId == casualtyVehicleReferenceNumberFieldId).ToList().ForEach(f => f.Value = firstVehicleReferenceNumber);

                        ArfType arfTemplate = crashRecord.CrashDetails;
                        var primaryFormFields = _localDataProvider.GetFieldIds(new List<string>()
                        {
                            "NumberOfCasualties"
                        });
                        // Creates the list when absent; the crash's casualty count is then
                        // recomputed the same way as in the save path.
                        arfTemplate.Casualties = arfTemplate.Casualties ?? new List<DataViewType>();
                        arfTemplate.Casualties.Add(new DataViewType { FieldValues = casualtyBindedFormFields });
                        arfTemplate.Crash.FieldValues.ForEach(x =>
                        {
                            if (x.FormFieldId == primaryFormFields["NumberOfCasualties"])
                            {
                                x.Value = arfTemplate.Casualties.Count(v => !v.IsRemoved).ToString();
                            }
                        });
                        crashRecord.CrashDetailsJsonString = JsonConvert.SerializeObject(arfTemplate);

                        _localDataProvider.SaveCrashRecord(crashRecord);
                        CrashRecordId = crashRecord.Id;
                        SaveCrashForListingFromCasualty(crashRecord);
                        // The response is not kept in SavedRecord, so it has no effect on later
                        // save decisions.
                        await _imaapMobilePersistence.SaveRecord(crashRecord);
                    }
                    else
                    {
                        // An existing casualty supplies its own fields and id; the id is needed to
                        // find its validation results, so a new casualty shows none.
                        casualtyBindedFormFields = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved).ToList()[(int)CasualtyIndex - 1].FieldValues;
                        casualtyId = crashRecord.CrashDetails?.Casualties?.Where(v => !v.IsRemoved).ToList()[(int)CasualtyIndex - 1].Id;
                    }

                    #region Bind to fields
                    // The fields are enriched in order: child and lookup masters, lookup details,
                    // descriptions, auto-populate routes, then initial visibility.
                    if (casualtyBindedFormFields != null)
                    {
                        this.SetChildFormFieldAndLookupMasterId(_localDataProvider.GetChildFormFieldAndLookupMasterDetails(), casualtyBindedFormFields);
                        this.SetLookupDetails(ArfBaseViewModel.lookupDetails, casualtyBindedFormFields);
                        casualtyBindedFormFields.ForEach(x =>
                        {
                            // A field id absent from the description dictionary gets the default
                            // pair's value; a null dictionary gives null.
                            x.FieldDescription = ArfBaseViewModel.FormFieldDescriptionDictionary?.FirstOrDefault(y => y.Key == x.FormFieldId).Value;
                        });

                        this.SetAutoPopulateAPIRoute(_localDataProvider.GetAutoPopulateFormFieldDetails(), casualtyBindedFormFields);
                        casualtyBindedFormFields = this.SetInitialFieldVisibility(casualtyBindedFormFields).ToList();
                        casualtyBindedFormFields = new List<FormFieldValueViewType>(casualtyBindedFormFields);

                        //---------------Set the validations---------
                        var casualtyValidationResult = crashRecord.ValidationDetails?.CasualtyValidationResults;
                        // Validation results are matched by casualty id; each invalid field is
                        // flagged and the first message of each violated rule joined with ", ":
                        // rules with "Required" and "Too short" give "Required, Too short".
                        if (casualtyValidationResult != null && casualtyId.HasValue)
                        {
                            var casualtyValidation = casualtyValidationResult.FirstOrDefault(x => x.Id == casualtyId)?.ValidationDetails;

                            if (casualtyValidation != null)
                            {
                                foreach (var invalidField in casualtyValidation)
                                {
                                    var formField = casualtyBindedFormFields.FirstOrDefault(x => x.FormFieldId == invalidField.FormFieldId);
                                    if (formField != null)
                                    {
                                        formField.IsValidationVisible = true;
                                        List<string> messages = new List<string>();
                                        for (int i = 0; i < invalidField.ViolatedRules.Count; i++)
                                        {
                                            messages.Add(invalidField.ViolatedRules[i].Messages.FirstOrDefault()?.Message);
                                        }
                                        formField.ValidationMessage = string.Join(", ", messages);
                                    }
                                }
                            }
                        }
                        //---------------Set the validations---------
                        return casualtyBindedFormFields;
                    }
                    else
                    {
                        // With no fields to show, the page is popped and the empty list below is
                        // returned.
                        await App.GetRootPage().Navigation.PopAsync();
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                // Errors are logged and also end with the empty list.
                _logger.Error("Error at BindCrashFormFields.\nError Message : " + e.Message);
            }
            return new List<FormFieldValueViewType>();
        }

        /// <summary>
        /// Sets the casualty reference number.
        /// </summary>
        /// <param name="crashRecord"></param>
        /// <returns></returns>
        private List<FormFieldValueViewType> BindCasualtyReferenceNumber(CrashRecord crashRecord)
        {
            string casualtyReferenceNumber = string.Empty;
            List<FormFieldValueViewType> casualtyFormFields;
            List<FormField> referenceNumberFormFields = _localDataProvider.GetVehicleCasualtyReferenceNumberFieldIds();
            long casualtyReferenceNumberFieldId = referenceNumberFormFields.FirstOrDefault(f => f.PropertyName == "CasualtyReferenceNumber" && f.FormId == (long)FormIds.Casualty).Id;

            // Gives "1" when there are no casualties, otherwise one more than the number in the
            // last entry of the full list, with 0 used when that value does not parse.
            if ((crashRecord.CrashDetails?.Casualties == null) || (crashRecord.CrashDetails.Casualties.Count == 0))
            {
                casualtyReferenceNumber = "1";
            }
            else if (crashRecord.CrashDetails?.Casualties != null)
            {

                if (crashRecord.CrashDetails?.Casualties.Count > 0)
                {
                    _ = long.TryParse(crashRecord.CrashDetails?.Casualties[crashRecord.CrashDetails.Casualties.Count - 1].FieldValues.FirstOrDefault(f => f.FormFieldId == casualtyReferenceNumberFieldId)?.Value, out long lastCasualtyReferenceNumber);
                    casualtyReferenceNumber = (++lastCasualtyReferenceNumber).ToString();
                }
            }
            // The fields come from the first casualty of the record returned for id 0; only its
            // reference field is overwritten.
            casualtyFormFields = _localDataProvider.GetCrashRecordById(0).CrashDetails?.Casualties?[0]?.FieldValues;
            if (!string.IsNullOrEmpty(casualtyReferenceNumber))
            {
                casualtyFormFields.Where(f => f.FormFieldId == casualtyReferenceNumberFieldId).ToList().ForEach(f => f.Value = casualtyReferenceNumber);
            }
            return casualtyFormFields;
        }

        /// <summary>
        /// Navigate to previous screen.
        /// </summary>
        /// <returns></returns>
        private async Task ShowWarningOnBackFromCasualty()
        {
            // Ignored while a load or save is running.
            if (!IsBusy)
            {
                // Leaving without edits, or after confirming the exit prompt, pops the page;
                // cancelling the prompt keeps it.
                if (ShowAlertOnExitInCasualty && !string.IsNullOrEmpty(SavedFormFieldDetails))
                {
                    if (await App.GetRootPage().DisplayAlert(Resources.ImaapMobile.ArfExitAlertTitle, Resources.ImaapMobile.ArfExitMessage, Resources.ImaapMobile.ConfirmationText, Resources.ImaapMobile.CancelText))
                    {
                        RefreshData = true;
                        await App.GetCurrentNavigation().PopAsync();
                    }
                }
                else
                {
                    RefreshData = true;
                    await App.GetCurrentNavigation().PopAsync();
                }
            }
        }

        /// <summary>
        /// Gets the number of casualties of an ARF.
        /// </summary>
        /// <returns></returns>
        private int GetCasualtyCount()
        {
            try
            {
                // The stored NumberOfCasualties value is parsed strictly; a missing field or an
                // empty or non-numeric value is logged and yields 0.
                var primaryFields = _localDataProvider.GetNumberOfVehiclesCasualtiesFieldIds();
                return int.Parse(_localDataProvider.GetCrashRecordById(CrashRecordId).CrashDetails.Crash.FieldValues.FirstOrDefault(x => x.FormFieldId == primaryFields.FirstOrDefault(y => y.Key == "NumberOfCasualties").Value).Value);
            }
            catch (Exception e)
            {
                _logger.Error("Error at GetCasualtyCount.\nError Message : " + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Navigates to CrashPreviewPage by saving the current data.
        /// </summary>
        /// <returns></returns>
        private async Task GoToCrashPreviewFromCasualty()
        {
            // The setting is compared case-insensitively, and any value that does not parse as a
            // boolean leaves the popup off.
            bool.TryParse((await _localDataProvider.GetApplicationSettingByKey("IS_DISCLAIMER_POPUP_ENABLED_IN_ARF")).ToLower(), out bool isDeclarationEnabled);
            IPopupNavigation declarationPopup = null;
            if (isDeclarationEnabled)
            {
                declarationPopup = PopupNavigation.Instance;
                await declarationPopup.PushAsync(new DeclarationPage(2));
            }
            // The save waits for the popup's confirmation message only while the popup is still on
            // the stack; otherwise saving starts at once.
            if (declarationPopup != null && declarationPopup.PopupStack.Count != 0)
            {
                // The handler removes the popup and unsubscribes itself before saving, so a later
                // message cannot start a second save.
                MessagingCenter.Subscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION", async (sender) =>
                {
                    await declarationPopup.PopAsync();
                    MessagingCenter.Unsubscribe<object>(this, "EVENT_CLOSE_POP_UP_CONFIRMATION");
                    await SaveAndPreviewCrash();
                });
            }
            else
            {
                await SaveAndPreviewCrash();
            }
        }

        private async Task SaveAndPreviewCrash()
        {
            // With no unsaved edits the preview opens directly; otherwise the user confirms saving
            // first, and cancelling stays on the page.
            if (ShowAlertOnExitInCasualty && !string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                if (await App.GetRootPage().DisplayAlert(Resources.ImaapMobile.ArfExitAlertTitle, Resources.ImaapMobile.SaveToPreviewMessage, Resources.ImaapMobile.OkText, Resources.ImaapMobile.CancelText))
                {
                    IsBusy = true;
                    RefreshData = true;
                    await SaveCasualtyFormFields(GetBindedFormFields());

                    bool isProceedToPreview = true;
                    // A declined question keeps the user on this casualty instead of opening the
                    // preview.
                    if (SavedRecord.Status == ResponseStatus.Question)
                    {
                        if (!await App.GetRootPage().DisplayAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, Resources.ImaapMobile.ConfirmationText, Resources.ImaapMobile.No))
                        {
                            isProceedToPreview = false;
                        }
                        else
                        {
                            // For the severity mismatch message key, compared case-insensitively,
                            // the save is repeated with confirmation and success refreshes the
                            // snapshot and shows an alert; any other question reloads the page for
                            // the server's crash id through OnAppearing, which runs because
                            // RefreshData was set above.
                            if (SavedRecord.ResponseMessages.FirstOrDefault().MessageKey.ToLower().Equals("Messages.SEVERITY_MISMATCH_WARNING".ToLower()))
                            {
                                await SaveCasualtyFormFields(GetBindedFormFields(), true);
                                if (SavedRecord.Status == ResponseStatus.Success)
                                {
                                    SavedFormFieldDetails = JsonConvert.SerializeObject(GetBindedFormFields().OrderBy(x => x.Order));
                                    App.ShowNormalAlert(string.Empty, Resources.ImaapMobile.Message_RecordSavedSuccessfully, App.GetRootPage());
                                }
                            }
                            else
                            {
                                CrashRecordId = await _localDataProvider.SetCrashRecordId(SavedRecord.Data.CrashId);
                                await OnAppearing();
                            }
                        }
                    }
                    IsBusy = false;
                    if (isProceedToPreview)
                    {
                        await App.GetRootPage().Navigation.PushAsync(new CrashPreviewPage(CrashRecordId));

                    }
                }
            }
            else
            {
                RefreshData = true;
                await App.GetRootPage().Navigation.PushAsync(new CrashPreviewPage(CrashRecordId));
            }
        }

        /// <summary>
        /// Navigates to the next page.
        /// </summary>
        /// <returns></returns>
        private async Task NavigateToPage()
        {
            // Set before saving, so this page reloads when it appears again.
            RefreshData = true;
            await SaveCasualtyFormFields(GetBindedFormFields());
            // A server warning is asked about and the save repeated once it is accepted; an error
            // is shown. Either keeps this casualty open.
            if (SavedRecord?.Status == ResponseStatus.Question)
            {
                if (!await App.GetRootPage().DisplayAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, Resources.ImaapMobile.ConfirmationText, Resources.ImaapMobile.No))
                {
                    return;
                }
                await SaveCasualtyFormFields(GetBindedFormFields(), true);
            }
            if (SavedRecord?.Status == ResponseStatus.Error)
            {
                App.ShowNormalAlert(string.Empty, SavedRecord.ResponseMessages.FirstOrDefault().MessageText, App.GetRootPage());
                return;
            }
            // The next page shows casualty CasualtyIndex + 1, for example 3 after 2; arrival from
            // the preview is passed on to it.
            if (_isNavigationFromPreview)
            {
                await App.GetRootPage().Navigation.PushAsync(new CasualtyPage(CrashRecordId, CasualtyIndex + 1, false, _isNavigationFromPreview));
            }
            else
            {
                await App.GetRootPage().Navigation.PushAsync(new CasualtyPage(CrashRecordId, CasualtyIndex + 1));
            }
        }

        /// <summary>
        /// Checks if the user has attachment permission or not.
        /// </summary>
        private void SetAttachmentPrivilege()
        {
            // Without a privilege response HasAttachmentPrivilege stays false.
            var response = _localDataProvider.GetUserPrivilege();
            if (response != null)
            {
                HasAttachmentPrivilege = response.ViewCrashAttachment;
            }
        }
        #endregion
    }
}
