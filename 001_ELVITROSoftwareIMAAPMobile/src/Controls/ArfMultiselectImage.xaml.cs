/*
 * Displays a multi-select field of vehicle-part lookups whose bound Value is a comma-separated
 * string of lookup Ids. Tapping the field opens a VehicleDamageCIControl popup with the current
 * InternalValue selection and a per-instance message name. The popup's reply arrives through
 * MessagingCenter, is mapped back to Ids, and is written both to the binding context's Value and
 * to this control's Value. Every change of Value is handled in OnPropertyChanged, which rebuilds
 * the selected internal values, the summary text and the IsSelected flags of ItemSource. A
 * dropdown list over ItemSource offers a second path: its selection is converted to Ids and
 * written back the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using Xamarin.Forms;
using Xamarin.Forms.MultiSelectListView;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfMultiselectImage : ContentView
    {
        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(MultiSelectObservableCollection<LookupDetail>), typeof(ArfMultiselectImage), new MultiSelectObservableCollection<LookupDetail>(), BindingMode.OneWay);

        public static readonly BindableProperty TitleProperty =
           BindableProperty.Create(nameof(Title), typeof(string), typeof(ArfMultiselectImage), string.Empty, BindingMode.OneTime);

        public static readonly BindableProperty DescriptionProperty =
             BindableProperty.Create(nameof(Description), typeof(string), typeof(ArfMultiselectImage), string.Empty, BindingMode.OneTime);

        public static readonly BindableProperty IsReadOnlyProperty =
          BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ArfMultiselectImage), false, BindingMode.OneWay);

        public static readonly BindableProperty BackgroundShadeProperty =
         BindableProperty.Create(nameof(BackgroundShade), typeof(Color), typeof(ArfMultiselectImage), Color.FromHex("181a2b"), BindingMode.OneTime);

        /// <summary>
        /// Holds the comma-separated lookup Ids, with an empty string as the default; TwoWay
        /// binding lets selections made here flow back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
           BindableProperty.Create(nameof(Value), typeof(object), typeof(ArfMultiselectImage), string.Empty, BindingMode.TwoWay);

        /// <summary>
        /// Largest entry count shown by name; above it the summary shows only a count.
        /// </summary>
        public static readonly BindableProperty MaxItemsDisplayProperty =
         BindableProperty.Create(nameof(MaxItemsDisplay), typeof(int), typeof(ArfMultiselectImage), 2, BindingMode.OneWay);

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public MultiSelectObservableCollection<LookupDetail> ItemSource
        {
            get { return (MultiSelectObservableCollection<LookupDetail>)GetValue(ItemSourceProperty); }
            set { SetValue(ItemSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool HasChildField { get; set; }

        public bool HasVisibleDependentChildField { get; set; }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                SetValue(DescriptionProperty, value);
        
                // Only hides the description element; a later non-empty value does not show it
                // again here.
                if (string.IsNullOrEmpty(value))
                    description.IsVisible = false;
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

        public int MaxItemsDisplay
        {
            get { return (int)GetValue(MaxItemsDisplayProperty); }
            set { SetValue(MaxItemsDisplayProperty, value); }
        }

        public long FormFieldId { get; set; }

        private string unfocusedColor = "7f8086";
		private string focusedColor = "73b8ff";

        /// <summary>
        /// The constructor subscribes under this GUID and OnTapped passes it to the popup, so each
        /// instance listens on its own message name.
        /// </summary>
        string subscriberName;

        /// <summary>
        /// InternalValue strings of the current selection, rebuilt from Value and handed to the
        /// popup.
        /// </summary>
        List<string> selectedVehicleParts = new List<string>();

        /// <summary>
        /// Used to translate between Ids and InternalValue strings and to read display names.
        /// </summary>
        List<LookupDetail> vehiclePartLookups;

        public ArfMultiselectImage(List<LookupDetail> vehiclePartLookups)
        {
            InitializeComponent();

           
            this.vehiclePartLookups = vehiclePartLookups;
            subscriberName = Guid.NewGuid().ToString();
            MessagingCenter.Subscribe<VehicleDamageCIControl, List<string>>(this, subscriberName, (sender, arg) =>
            {
                var values = string.Empty;
                // Maps each returned InternalValue to its lookup Id and joins them with commas.
                // For example, parts with Ids 12 and 15 give "12,15,", and the trailing comma is
                // then cut to give "12,15".
                arg.ForEach(x => { values += vehiclePartLookups.FirstOrDefault(y => y.InternalValue == x).Id + ","; });
                if (values.Length > 0)
                    values = values.Remove(values.Length - 1);
                (BindingContext as FormFieldValueViewType).Value = values;
                // When the new string differs from the current one, setting Value triggers
                // OnPropertyChanged, which refreshes the summary text and the list selection.
                this.Value = values;
            });

           
        }

        /// <summary>
        /// Removes the subscription under the same per-instance name when the object is finalized.
        /// </summary>
        ~ArfMultiselectImage()
        {
            MessagingCenter.Unsubscribe<VehicleDamageCIControl, List<string>>(this, subscriberName);
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if(propertyName == ValueProperty.PropertyName)
            {
                // Rebuilt from scratch on every Value change, so removed Ids do not linger.
                selectedVehicleParts.Clear();
                var value = (string)Value ?? string.Empty;
                // Splitting an empty string yields one empty entry, hence the empty check below;
                // an empty field binds null, read as empty.
                // The length still counts such entries in the MaxItemsDisplay tests.
                var arrValues = value.Split(new[] { ',' });
                inputAlias.Text = string.Empty;
                var lookups = new List<LookupDetail>();
                foreach (var partId in arrValues)
                {
                    if (!string.IsNullOrEmpty(partId))
                    {
                        lookups.Add(vehiclePartLookups.FirstOrDefault(x => x.Id.ToString().Trim() == partId));
                        // Stores the InternalValue that the popup works with.
                        selectedVehicleParts.Add(vehiclePartLookups.FirstOrDefault(x => x.Id.ToString() == partId).InternalValue);
                        // Names are appended only when the entry count fits MaxItemsDisplay, using
                        // the LookupValue whose LanguageId is 1.
                        if(arrValues.Length <= MaxItemsDisplay)
                            inputAlias.Text += vehiclePartLookups.FirstOrDefault(x => x.Id.ToString() == partId).LookupDetailValues.FirstOrDefault(x => x.LanguageId == 1).LookupValue + ", ";
                    }
                }
                // Drops the trailing ", " left by the loop, so "Door, Hood, " becomes "Door,
                // Hood".
                if (inputAlias.Text.Length > 0)
                    inputAlias.Text = inputAlias.Text.Remove(inputAlias.Text.Length - 2, 2);
                // With MaxItemsDisplay 2, Value "3,7,9" gives three entries, so the text becomes
                // "3 " followed by the localized MultiselectItemsName.
                if (arrValues.Length > MaxItemsDisplay)
                    inputAlias.Text = arrValues.Length + " " + ImaapMobile.MultiselectItemsName;

                // Keeps the dropdown list's selection in step with Value by matching each item's
                // Id as text.
                foreach (var item in ItemSource)
                    item.IsSelected = arrValues.Contains(item.Data.Id.ToString());
            }
            else if (propertyName == BackgroundShadeProperty.PropertyName)
                inputRow.BackgroundColor = BackgroundShade;
            else if (propertyName == ItemSourceProperty.PropertyName)
                lvFormFields.ItemsSource = ItemSource;
            else if (propertyName == IsReadOnlyProperty.PropertyName)
                inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
            else if (propertyName == TitleProperty.PropertyName)
                title.Text = Title;
            else if (propertyName == AutomationIdProperty.PropertyName)
            {
                // Passes the control's AutomationId on to the inner entry and the list.
                inputAlias.AutomationId = lvFormFields.AutomationId = base.AutomationId;
            }
        }

        void OnDescriptionTapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new DescriptionDialogControl { FormFieldName = Title, Description = Description });
        }

        /// <summary>
        /// Highlights the title and border while the field has focus.
        /// </summary>
        private void OnFocusChanged(object sender, FocusEventArgs e)
        {
            title.TextColor = Color.FromHex(focusedColor);
            statusBorder.Color = Color.FromHex(focusedColor);
        }

        /// <summary>
        /// Restores the title and border colors when focus leaves.
        /// </summary>
        private void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            title.TextColor = Color.FromHex(unfocusedColor);
            statusBorder.Color = Color.FromHex("393b52");
        }

        /// <summary>
        /// Opens the popup with the current selection and this instance's message name; its result
        /// returns through the subscription made in the constructor.
        /// </summary>
        async void OnTapped(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PushAsync(new VehicleDamageCIControl(selectedVehicleParts, subscriberName) { AutomationId = base.AutomationId });
        }

        void OnDropdownTapped(object sender, EventArgs e)
        {
            // The list height is the row count times RowHeight, capped at 300. For example, 10
            // items at a row height of 44 give 440, which is shown as 300.
            lvFormFields.HeightRequest = Math.Min(ItemSource.Count * lvFormFields.RowHeight, 300);
            lvFormFields.IsVisible = !lvFormFields.IsVisible;
        }

        private void OnMultiselectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                // Converts the dropdown selection to the Id string and writes it to the binding
                // context's Value and to Value, as the popup path does.
                Value = (BindingContext as FormFieldValueViewType).Value = ItemSource.SelectedItems.ConvertBackLookupsToIds();
            }
        }
    }
}
