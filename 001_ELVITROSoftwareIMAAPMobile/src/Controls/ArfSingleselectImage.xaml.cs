/*
 * Presents a single-choice field for a vehicle part, picked either from a dropdown list or from a
 * damage-picture popup, and holds the choice in the two-way Value property as the part's lookup Id
 * text. The constructor subscribes to messages under a fresh GUID name, and OnTapped hands that
 * name and the current selection to VehicleDamageCIControl, so messages sent under it set Value.
 * Each handler here that sets Value also writes the same Id into the BindingContext, which must be
 * a FormFieldValueViewType. OnPropertyChanged then rebuilds the state from Value: the part's
 * InternalValue for the popup, its display text, and the IsSelected flags in ItemSource.
 */
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services.Models.Crash;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfSingleselectImage : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty = BindableProperty.Create(nameof(ItemSource), typeof(MultiSelectObservableCollection<LookupDetail>), typeof(ArfSingleselectImage), defaultValue: new MultiSelectObservableCollection<LookupDetail>(), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ArfSingleselectImage), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneTime);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(ArfSingleselectImage), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneTime);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ArfSingleselectImage), defaultValue: false, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty BackgroundShadeProperty = BindableProperty.Create(nameof(BackgroundShade), typeof(Color), typeof(ArfSingleselectImage), defaultValue: Color.FromHex("181a2b"), defaultBindingMode: BindingMode.OneTime);
        /// <summary>
        /// Two-way, so a pick made in this control flows back to the bound source. The empty-string
        /// default matches the string cast in OnPropertyChanged, which treats empty as "nothing
        /// selected".
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ArfSingleselectImage), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty GlobalFormDataProperty = BindableProperty.Create(nameof(GlobalFormData), typeof(ReturnStringFunc), typeof(ArfSingleselectImage), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public MultiSelectObservableCollection<LookupDetail> ItemSource
        {
            get { return (MultiSelectObservableCollection<LookupDetail>)GetValue(ItemSourceProperty); }
            set
            {
                SetValue(ItemSourceProperty, value);
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }


        public ReturnStringFunc GlobalFormData
        {
            get { return (ReturnStringFunc)GetValue(GlobalFormDataProperty); }
            set { SetValue(GlobalFormDataProperty, value); }
        }

        public bool HasChildField { get; set; }
        public bool HasVisibleDependentChildField { get; set; }

        /// <summary>
        /// Lookup table that turns an Id string into the part's InternalValue and display text. It
        /// is also used to map popup replies back to Ids.
        /// </summary>
        private List<LookupDetail> vehiclePartLookups;

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                SetValue(DescriptionProperty, value);
                // This runs only when the value is assigned through this property. A binding that
                // sets DescriptionProperty directly leaves the label's visibility unchanged.
                if (string.IsNullOrEmpty(value)) description.IsVisible = false;
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public Color BackgroundShade
        {
            get { return (Color)GetValue(BackgroundShadeProperty); }
            set { SetValue(BackgroundShadeProperty, value); }
        }

        public long FormFieldId { get; set; }

        private readonly string unfocusedColor = "7f8086";
        private readonly string focusedColor = "73b8ff";
        /// <summary>
        /// A unique message name per instance, so each control reacts only to replies meant for it
        /// and not to those for other controls.
        /// </summary>
        private string subscriberName;
        /// <summary>
        /// Holds the InternalValues of the current choice, at most one entry. It is rebuilt on
        /// every Value change and handed to the popup as its preselection.
        /// </summary>
        private List<string> selectedVehicleParts = new List<string>();
        
        public ArfSingleselectImage(List<LookupDetail> vehiclePartLookups)
        {
            InitializeComponent();
            this.vehiclePartLookups = vehiclePartLookups;
            subscriberName = Guid.NewGuid().ToString();
            MessagingCenter.Subscribe<VehicleDamageCIControl, List<string>>(this, subscriberName, (sender, arg) =>
            {
                string selectedPart = string.Empty;
                // The result is the Id of the lookup whose InternalValue equals the first string
                // in the list. An empty list leaves selectedPart empty, which clears the
                // selection.
                arg.ForEach(x => selectedPart = vehiclePartLookups.FirstOrDefault(y => y.InternalValue == arg?.FirstOrDefault()).Id.ToString());
                (BindingContext as FormFieldValueViewType).Value = selectedPart;
                Value = selectedPart;
            });
        }

        ~ArfSingleselectImage()
        {
            // Removes the subscription made in the constructor under the same name.
            MessagingCenter.Unsubscribe<VehicleDamageCIControl, List<string>>(this, subscriberName);
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ValueProperty.PropertyName)
            {
                // The state is rebuilt from scratch, so an empty or unknown Value leaves no stale
                // part, alias text or selection behind.
                selectedVehicleParts.Clear();
                var partId = (string)Value;
                inputAlias.Text = string.Empty;
                LookupDetail selectedPart = new LookupDetail();
                if (!string.IsNullOrEmpty(partId))
                {
                    // The part whose Id text matches Value supplies the popup selection and the
                    // alias text. The alias is the LookupValue entry with LanguageId 1.
                    var v = vehiclePartLookups.FirstOrDefault(x => x.Id.ToString().Trim() == partId);
                    selectedVehicleParts.Add(vehiclePartLookups.FirstOrDefault(x => x.Id.ToString() == partId).InternalValue);
                    inputAlias.Text = vehiclePartLookups.FirstOrDefault(x => x.Id.ToString() == partId).LookupDetailValues.FirstOrDefault(x => x.LanguageId == 1).LookupValue;

                }
                // Marks only the item whose Id text equals Value. For example, with Value "7",
                // only the item with Id 7 gets IsSelected true, and an empty Value unselects all
                // items.
                foreach (var item in ItemSource)
                {
                    item.IsSelected = partId == item.Data.Id.ToString(); ;
                }

            }
            else if (propertyName == BackgroundShadeProperty.PropertyName)
            {
                inputRow.BackgroundColor = BackgroundShade;
                return;
            }
            else if (propertyName == ItemSourceProperty.PropertyName)
            {
                lvFormFields.ItemsSource = ItemSource;
                return;
            }
            else if (propertyName == IsReadOnlyProperty.PropertyName)
            {
                // Darkens the row on each IsReadOnly change, whatever the new value. For example,
                // a luminosity of 0.5 becomes 0.42.
                inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
                return;
            }
            else if (propertyName == TitleProperty.PropertyName)
            {
                title.Text = Title;
                return;
            }
            else if (propertyName == AutomationIdProperty.PropertyName)
            {
                // Passes the control's AutomationId on to the inner text field and list, so UI
                // tests can find them.
                inputAlias.AutomationId = lvFormFields.AutomationId = AutomationId;
            }
        }

        private void OnDescriptionTapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new DescriptionDialogControl() { FormFieldName = Title, Description = Description });
        }
        void OnFocusChanged(object sender, FocusEventArgs e)
        {
            // On focus, the title and the border take the highlight colour.
            title.TextColor = Color.FromHex(focusedColor);
            statusBorder.Color = Color.FromHex(focusedColor);

        }
        void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            // On unfocus, the title returns to unfocusedColor, while the border takes its own
            // fixed shade.
            title.TextColor = Color.FromHex(unfocusedColor);
            statusBorder.Color = Color.FromHex("393b52");

        }


        private async void OnTapped(object sender, EventArgs e)
        {

            // The popup gets the current InternalValues as its preselection, plus this control's
            // message name. Replies sent under that name reach the constructor's handler.
            await PopupNavigation.Instance.PushAsync(new VehicleDamageCIControl(selectedVehicleParts, subscriberName)
            {
                IsMultiselect = false,
                AutomationId = AutomationId


            });
        }

        private void OnDropdownTapped(object sender, EventArgs e)
        {
            // Caps the list height at 300. For example, 4 rows of height 60 give 240, but 10 rows
            // give 600 and are clamped to 300.
            lvFormFields.HeightRequest = Math.Min(ItemSource.Count * lvFormFields.RowHeight, 300);
            // Each tap toggles the list between shown and hidden.
            lvFormFields.IsVisible = !lvFormFields.IsVisible;
        }

        private void OnMultiselectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to a change of the "SelectedItem" property. The converted selection then
            // goes to both Value and the BindingContext's Value.
            if (e.PropertyName == "SelectedItem")
            {
                Value = (BindingContext as FormFieldValueViewType).Value = ItemSource.SelectedItems.ConvertBackLookupsToIds();
            }
        }

        private void lvFormFields_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            if ((e.SelectedItem as SelectableItem<LookupDetail>)?.Data is LookupDetail lookup)
            {
                // Enforces a single choice: the tapped item's Id is marked selected and every
                // other item is cleared.
                foreach (var item in ItemSource)
                {
                    if (item.Data.Id == lookup.Id)
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;

                    }
                }
                // Value gets the same Id text, and its change then updates the alias text and the
                // popup selection in OnPropertyChanged.
                Value = (BindingContext as FormFieldValueViewType).Value = lookup.Id.ToString();


            }

        }
    }
}
