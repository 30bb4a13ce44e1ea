using Newtonsoft.Json;
using Serilog;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Base of the crash form view models (primary, secondary, vehicle and casualty pages): the
    /// record being edited, the two field lists shown by DynamicControl, the snapshot used for the
    /// unsaved-changes check, and the handlers of the messages the form controls send.
    /// </summary>
    public class ArfBaseViewModel : BaseViewModel
    {
        #region Fields
        private readonly ILocalDataProvider _localDataProvider;
        private bool isEditMode;
        private IDictionary<string, long> lookupsDictionary;
        private ObservableCollection<FormFieldValueViewType> formFieldsMandatory = new ObservableCollection<FormFieldValueViewType>();
        private ObservableCollection<FormFieldValueViewType> formFieldsNotMandatory = new ObservableCollection<FormFieldValueViewType>();
        protected bool isSaved;

        /// <summary>
        /// All lookup details with their English values, read once the master data is loaded.
        /// </summary>
        public static List<LookupDetail> lookupDetails;
        #endregion

        #region Constructor
        protected ArfBaseViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService, ILocalDataProvider localDataProvider)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _localDataProvider = localDataProvider;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Local id of the crash record the form pages work on; shared by all of them.
        /// </summary>
        public static long CrashRecordId { get; set; }

        /// <summary>
        /// Help text of each form field, by form field id.
        /// </summary>
        public static IDictionary<long, string> FormFieldDescriptionDictionary { get; set; }

        public bool IsEditMode
        {
            get => isEditMode;
            set => SetProperty(ref isEditMode, value);
        }

        public string MainTitle { get; set; }

        public ICommand CancelCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand SaveViewCommand { get; set; }
        public ICommand ShowMoreDetailsCommand { get; set; }
        public ICommand ShowWarningOnBackCommand { get; set; }

        /// <summary>
        /// The fields are bound again only while this is true.
        /// </summary>
        public bool RefreshData { get; set; } = true;

        /// <summary>
        /// JSON of the bound fields as last bound or saved.
        /// </summary>
        public string SavedFormFieldDetails { get; set; }

        public ResponseDto<ArfSaveResultType> SavedRecord { get; set; }

        /// <summary>
        /// Field name to form field id, handed to every DynamicControl.
        /// </summary>
        public IDictionary<string, long> LookupsDictionary
        {
            get => lookupsDictionary;
            set => SetProperty(ref lookupsDictionary, value);
        }

        public ObservableCollection<FormFieldValueViewType> FormFieldsMandatory
        {
            get => formFieldsMandatory;
            set => SetProperty(ref formFieldsMandatory, value);
        }

        public ObservableCollection<FormFieldValueViewType> FormFieldsNotMandatory
        {
            get => formFieldsNotMandatory;
            set => SetProperty(ref formFieldsNotMandatory, value);
        }

        /// <summary>
        /// Parent form field id to its child (cascading) form field id.
        /// </summary>
        public IDictionary<long, long> ParentChildPairs { get; set; } = new Dictionary<long, long>();

        public bool ShowAlertOnExit => !AreFormFieldsEqual(SavedFormFieldDetails, GetBindedFormFields());
        #endregion

        #region Field lists
        /// <summary>
        /// Splits the fields into the mandatory and the other list, in form order; with
        /// takeSnapshot the result becomes the saved state. Returns true when no field is mandatory.
        /// </summary>
        public bool BindFormFields(List<FormFieldValueViewType> fields, bool takeSnapshot)
        {
            FormFieldsMandatory = new ObservableCollection<FormFieldValueViewType>(fields.Where(f => f.IsMandatory).OrderBy(f => f.Order));
            FormFieldsNotMandatory = new ObservableCollection<FormFieldValueViewType>(fields.Where(f => !f.IsMandatory).OrderBy(f => f.Order));
            if (takeSnapshot)
            {
                SavedFormFieldDetails = JsonConvert.SerializeObject(GetBindedFormFields().OrderBy(x => x.Order));
            }
            return FormFieldsMandatory.Count == 0;
        }

        public List<FormFieldValueViewType> GetBindedFormFields()
        {
            return (FormFieldsMandatory ?? new ObservableCollection<FormFieldValueViewType>())
                .Concat(FormFieldsNotMandatory ?? new ObservableCollection<FormFieldValueViewType>()).ToList();
        }

        public bool AreFormFieldsEqual(string savedFormFields, List<FormFieldValueViewType> formFields)
        {
            return JsonConvert.SerializeObject(formFields.OrderBy(x => x.Order)) == savedFormFields;
        }

        /// <summary>
        /// Puts back the fields as last bound or saved; true when there was a saved state.
        /// </summary>
        public Task<bool> CancelChanges()
        {
            if (string.IsNullOrEmpty(SavedFormFieldDetails))
            {
                return Task.FromResult(false);
            }
            BindFormFields(JsonConvert.DeserializeObject<List<FormFieldValueViewType>>(SavedFormFieldDetails), true);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Applies the dependent-field rules to the changed values and creates both lists anew, so
        /// the rows are rendered again.
        /// </summary>
        private void RefreshFormFields()
        {
            SetInitialFieldVisibility(GetBindedFormFields());
            FormFieldsMandatory = new ObservableCollection<FormFieldValueViewType>(FormFieldsMandatory);
            FormFieldsNotMandatory = new ObservableCollection<FormFieldValueViewType>(FormFieldsNotMandatory);
        }
        #endregion

        #region Field set-up
        public void SetChildFormFieldAndLookupMasterId(List<FormField> childFormFields, IEnumerable<FormFieldValueViewType> fields)
        {
            foreach (var field in fields)
            {
                var formField = childFormFields.FirstOrDefault(f => f.Id == field.FormFieldId);
                if (formField != null)
                {
                    field.ChildFormFieldId = formField.ChildFormFieldId;
                    field.ChildLookupMasterId = formField.ChildLookupMasterId;
                    field.HasChildFormField = true;
                    ParentChildPairs[field.FormFieldId] = formField.ChildFormFieldId;
                }
            }
        }

        /// <summary>
        /// Gives each lookup field the details of its lookup master; a child field only those that
        /// depend on its parent's value. Loads the lookup details and field help texts on first use.
        /// </summary>
        public void SetLookupDetails(List<LookupDetail> allLookupDetails, IEnumerable<FormFieldValueViewType> fields)
        {
            if (allLookupDetails == null || allLookupDetails.Count == 0)
            {
                allLookupDetails = lookupDetails = _localDataProvider.GetAllLookupDetailsWithChildren();
            }
            if (FormFieldDescriptionDictionary == null || FormFieldDescriptionDictionary.Count == 0)
            {
                FormFieldDescriptionDictionary = _localDataProvider.GetAllFormFieldDescription();
            }
            var fieldList = fields.ToList();
            foreach (var field in fieldList.Where(f => f.FieldLookupId > 0))
            {
                var parent = fieldList.FirstOrDefault(p => p.HasChildFormField && p.ChildFormFieldId == field.FormFieldId);
                if (parent != null)
                {
                    long.TryParse(parent.Value, out long parentValue);
                    field.LookupDetails = allLookupDetails.Where(l => l.DependentLookupDetailId == parentValue).ToList();
                }
                else
                {
                    field.LookupDetails = allLookupDetails.Where(l => l.LookupMasterId == field.FieldLookupId).ToList();
                }
            }
        }

        public void SetAutoPopulateAPIRoute(List<FormField> autoPopulateFormFields, IEnumerable<FormFieldValueViewType> fields)
        {
            foreach (var field in fields)
            {
                var formField = autoPopulateFormFields.FirstOrDefault(f => f.Id == field.FormFieldId);
                if (formField != null)
                {
                    field.ApiRoute = formField.ApiRoute;
                }
            }
        }

        /// <summary>
        /// Applies the dependent-field rules: a child field follows the rule that matches its
        /// parent's value, else it takes the opposite of what its rules show.
        /// </summary>
        public IEnumerable<FormFieldValueViewType> SetInitialFieldVisibility(IEnumerable<FormFieldValueViewType> fields)
        {
            var fieldList = fields.ToList();
            var rules = _localDataProvider.GetDependentFormFieldVisibilty();
            foreach (var field in fieldList)
            {
                if (rules.Any(r => r.ParentFormFieldId == field.FormFieldId))
                {
                    field.HasVisibleDependentChildFormField = true;
                }
                var childRules = rules.Where(r => r.ChildFormFieldId == field.FormFieldId).ToList();
                if (childRules.Count > 0)
                {
                    var matchingRule = childRules.FirstOrDefault(r => fieldList.Any(p => p.FormFieldId == r.ParentFormFieldId && p.Value == r.LookupDetailId.ToString()));
                    field.IsVisible = matchingRule != null ? matchingRule.IsVisible : !childRules.Any(r => r.IsVisible);
                }
            }
            return fieldList;
        }
        #endregion

        #region Messages from the form controls
        public void SubscribeEvents()
        {
            MessagingCenter.Subscribe<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD", (sender, arg) => AutoPopulateChildFormField(arg));
            MessagingCenter.Subscribe<object, FormFieldValueViewType>(this, "EVENT_AUTOPOPULATE_FIELDS", async (sender, arg) => await AutoPopulateFormFields(arg));
            MessagingCenter.Subscribe<object, DependentFormFieldsVisibility>(this, "EVENT_REBIND_FORM_FIELD_VISIBILITY", (sender, arg) => RefreshFormFields());
            MessagingCenter.Subscribe<object, KeyValuePair<long, long>>(this, "EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS", (sender, arg) => RebindChildLookupDetails(arg));
        }

        public void UnsubscribeEvents()
        {
            MessagingCenter.Unsubscribe<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD");
            MessagingCenter.Unsubscribe<object, FormFieldValueViewType>(this, "EVENT_AUTOPOPULATE_FIELDS");
            MessagingCenter.Unsubscribe<object, DependentFormFieldsVisibility>(this, "EVENT_REBIND_FORM_FIELD_VISIBILITY");
            MessagingCenter.Unsubscribe<object, KeyValuePair<long, long>>(this, "EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS");
        }

        /// <summary>
        /// Writes the stored child values for the parent's new value (key: parent form field id).
        /// </summary>
        private void AutoPopulateChildFormField(KeyValuePair<long, string> parentValue)
        {
            var fields = GetBindedFormFields();
            var childValues = _localDataProvider.GetAllAutoPopulateFormFieldDetails()
                .Where(a => a.ParentFormFieldId == parentValue.Key && a.ParentValue == parentValue.Value).ToList();
            var changed = false;
            foreach (var childValue in childValues)
            {
                var child = fields.FirstOrDefault(f => f.FormFieldId == childValue.ChildFormFieldId);
                if (child != null && child.Value != childValue.ChildValue)
                {
                    child.Value = childValue.ChildValue;
                    changed = true;
                }
            }
            if (changed)
            {
                RefreshFormFields();
            }
        }

        /// <summary>
        /// Asks the server for the values that follow from the field, when online.
        /// </summary>
        private async Task AutoPopulateFormFields(FormFieldValueViewType field)
        {
            try
            {
                if (connectivity == null || !connectivity.IsConnected)
                {
                    return;
                }
                var response = await _remoteService.AutoPopulateFormFields(field);
                var populatedFields = response?.Data?.AutoPopulatedFields;
                if (response?.Status != ResponseStatus.Success || populatedFields == null)
                {
                    return;
                }
                var fields = GetBindedFormFields();
                foreach (var populatedField in populatedFields)
                {
                    var target = fields.FirstOrDefault(f => f.FormFieldId == populatedField.Id);
                    if (target != null)
                    {
                        target.Value = populatedField.Value;
                    }
                }
                RefreshFormFields();
            }
            catch (Exception ex)
            {
                _Logger?.Error("Error at AutoPopulateFormFields.\nError Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Gives the child of a cascading lookup the details that depend on the parent's new
        /// value (key: parent form field id, value: chosen lookup detail id).
        /// </summary>
        private void RebindChildLookupDetails(KeyValuePair<long, long> parentValue)
        {
            if (!ParentChildPairs.TryGetValue(parentValue.Key, out long childFormFieldId))
            {
                return;
            }
            var child = GetBindedFormFields().FirstOrDefault(f => f.FormFieldId == childFormFieldId);
            if (child != null)
            {
                child.LookupDetails = (lookupDetails ?? new List<LookupDetail>()).Where(l => l.DependentLookupDetailId == parentValue.Value).ToList();
                if (!child.LookupDetails.Any(l => l.Id.ToString() == child.Value))
                {
                    child.Value = null;
                }
                RefreshFormFields();
            }
        }
        #endregion
    }
}
