/*
 * Wraps a picker of LookupDetail items in a titled, bordered field and relays selection changes to
 * other form fields. Every bindable property's change callback funnels into the OnPropertyChanged
 * override, which pushes the new value onto the named child elements (input, inputRow, title,
 * inputAlias). A pick in input flows back through OnItemChanged into the two-way SelectedItem,
 * which re-enters OnPropertyChanged to refresh the alias text. When the field loses focus with a
 * selection whose Id differs from lastSelectedItemId, MessagingCenter messages keyed by
 * FormFieldId go out, and lastSelectedItemId then takes the current Id. Taps on the description or
 * validation areas open a popup dialog.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfPicker : ContentView
    {
        /// <summary>
        /// The change callback hands the property name to OnPropertyChanged, which assigns the list
        /// to input.ItemsSource.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
         BindableProperty.Create(
             propertyName: "ItemsSource",
             returnType: typeof(List<LookupDetail>),
             declaringType: typeof(ArfPicker),
             propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged(ItemsSourceProperty.PropertyName));

        public List<LookupDetail> ItemsSource
        {
            get
            {
                return (List<LookupDetail>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Two-way by default, so a selection made in input through OnItemChanged flows back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                propertyName: "SelectedItem",
                returnType: typeof(LookupDetail),
                declaringType: typeof(ArfPicker),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged(SelectedItemProperty.PropertyName));

        public LookupDetail SelectedItem
        {
            get
            {
                return (LookupDetail)GetValue(SelectedItemProperty);
            }
            set
            {
                SetValue(SelectedItemProperty, value);
            }
        }

        /// <summary>
        /// Each ArfPicker keeps its own value. It holds the Id that was current before the most
        /// recent change in this instance, or the Id last sent when the field lost focus.
        /// </summary>
        private long lastSelectedItemId { get; set; } = 0;

        /// <summary>
        /// Write-only, with no bindable backing: the value is forwarded straight to input and not
        /// kept here.
        /// </summary>
        public BindingBase ItemDisplayBinding
        {
            set { input.ItemDisplayBinding = value; }
        }

        public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(ArfPicker),
            propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged(TitleProperty.PropertyName));

        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// When true, losing focus with a changed selection also sends
        /// EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS.
        /// </summary>
        public bool HasChildField { get; set; }

        /// <summary>
        /// When true, losing focus with a changed selection also sends
        /// EVENT_REBIND_FORM_FIELD_VISIBILITY.
        /// </summary>
        public bool HasVisibleDependentChildField { get; set; }

        public static readonly BindableProperty DescriptionProperty =
        BindableProperty.Create(
            propertyName: "Description",
            returnType: typeof(string),
            declaringType: typeof(ArfPicker),
            propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged("Description"));

        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            // The hiding below runs only through this setter; a value applied by a binding goes
            // through SetValue directly and skips it.
            set
            {
                SetValue(DescriptionProperty, value);

                if (String.IsNullOrEmpty(value))
                {
                    description.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// OneWayToSource, so a value set on this control is pushed to the bound source rather than
        /// read from it.
        /// </summary>
        public static readonly BindableProperty ValidationDescriptionProperty =
        BindableProperty.Create(
            propertyName: "ValidationDescription",
            returnType: typeof(string),
            declaringType: typeof(ArfPicker),
            defaultBindingMode: BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged("ValidationDescription"));

        public string ValidationDescription
        {
            get
            {
                return (string)GetValue(ValidationDescriptionProperty);
            }
            set
            {
                SetValue(ValidationDescriptionProperty, value);
            }
        }

        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create(
                propertyName: "IsReadOnly",
                returnType: typeof(bool),
                declaringType: typeof(ArfPicker),
                propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged(IsReadOnlyProperty.PropertyName));

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public static readonly BindableProperty BackgroundShadeProperty =
            BindableProperty.Create(
                propertyName: "BackgroundShade",
                returnType: typeof(Color),
                declaringType: typeof(ArfPicker),
                propertyChanged: (b, o, n) => ((ArfPicker)b).OnPropertyChanged(BackgroundShadeProperty.PropertyName));

        public Color BackgroundShade
        {
            get
            {
                return (Color)GetValue(BackgroundShadeProperty);
            }
            set
            {
                SetValue(BackgroundShadeProperty, value);
            }
        }

        /// <summary>
        /// Key sent with every message from OnUnFocusedChanged so receivers know which field
        /// changed.
        /// </summary>
        public long FormFieldId { get; set; }

        /// <summary>
        /// Hex strings without a leading '#'; Color.FromHex accepts both forms.
        /// </summary>
        private string unfocusedColor = "7f8086";

        private string focusedColor = "73b8ff";

        public ArfPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Base handling runs first, then the changed property's name picks which child element is
        /// updated; names not listed fall through with nothing extra done.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == BackgroundShadeProperty.PropertyName)
            {
                inputRow.BackgroundColor = BackgroundShade;
            }
            else if (propertyName == ItemsSourceProperty.PropertyName)
            {
                input.ItemsSource = ItemsSource;
            }
            else if (propertyName == IsReadOnlyProperty.PropertyName)
            {
                input.IsEnabled = !IsReadOnly;
                // Runs on every IsReadOnly change, whether true or false, and compounds: two
                // changes lower luminosity by 0.16 in total. A later BackgroundShade change
                // overwrites this colour.
                inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
                input.TextColor = Color.Gray;
            }
            else if (propertyName == TitleProperty.PropertyName)
            {
                title.Text = Title;
            }
            else if (propertyName == SelectedItemProperty.PropertyName)
            {
                input.SelectedItem = SelectedItem;
                // Shows the first entry's LookupValue, so a selected item needs at least one
                // LookupDetailValues entry; a null SelectedItem clears the text.
                inputAlias.Text = SelectedItem?.LookupDetailValues[0].LookupValue;
            }
            else if (propertyName == AutomationIdProperty.PropertyName)
            {
                input.AutomationId = this.AutomationId;
            }
        }

        private void OnItemChanged(object sender, EventArgs e)
        {
            // Saves the outgoing Id, or 0 when nothing was selected, before the new pick replaces
            // it. Example: Id 5 selected, user picks 7, so this stores 5 and the unfocus check
            // sees 5 != 7.
            lastSelectedItemId = SelectedItem?.Id ?? 0;
            // Setting SelectedItem re-enters OnPropertyChanged, which writes the same item back to
            // input and refreshes inputAlias.
            this.SelectedItem = input.SelectedItem as LookupDetail;
        }

        private void OnClicked(object sender, EventArgs e)
        {
            // A read-only field has input disabled, so tapping it does not open the picker.
            if (input.IsEnabled)
            {
                input.Focus();
            }
        }

        private void OnDescriptionTapped(object sender, EventArgs e)
        {
            // Fire-and-forget: the push is not awaited and is animated.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DescriptionDialogControl
            {
                FormFieldName = this.Title,
                Description = this.Description
            }, true);
        }

        private void OnValidationTapped(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DescriptionDialogControl
            {
                FormFieldName = "Validation Error",
                Description = this.ValidationDescription
            }, true);
        }

        private void OnFocusChanged(object sender, FocusEventArgs e)
        {
            title.TextColor = Color.FromHex(focusedColor);
            statusBorder.Color = Color.FromHex(focusedColor);
        }

        private void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            title.TextColor = Color.FromHex(unfocusedColor);
            // The unfocused border uses its own fixed colour, not unfocusedColor.
            statusBorder.Color = Color.FromHex("393b52");

            // Messages go out only when an item is selected and its Id differs from the stored
            // one, so focusing and leaving without a change sends nothing.
            if (this.SelectedItem != null
                && lastSelectedItemId != this.SelectedItem?.Id)
            {
                // Sent whatever the flags say; the payload pairs FormFieldId with the selected Id
                // as a string, read from input rather than from SelectedItem.
                MessagingCenter.Send<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD", new KeyValuePair<long, string>(this.FormFieldId, (input.SelectedItem as LookupDetail)?.Id.ToString()));

                if (HasVisibleDependentChildField)
                {
                    // Carries the chosen Id and this field's Id so receivers can decide which
                    // dependent fields to show.
                    var dependentFormFieldsVisibility = new DependentFormFieldsVisibility()
                    {
                        LookupDetailId = this.SelectedItem.Id,
                        ParentFormFieldId = this.FormFieldId
                    };

                    MessagingCenter.Send<object, DependentFormFieldsVisibility>(this, "EVENT_REBIND_FORM_FIELD_VISIBILITY", dependentFormFieldsVisibility);
                }

                if (HasChildField && lastSelectedItemId != this.SelectedItem.Id)
                {
                    MessagingCenter.Send<object, KeyValuePair<long, long>>(this, "EVENT_REBIND_CHILD_FORM_FIELD_LOOKUPDETAILS", new KeyValuePair<long, long>(this.FormFieldId, this.SelectedItem.Id));
                }

                // Recording the Id here means a later unfocus with the same selection is skipped
                // by the check above.
                lastSelectedItemId = this.SelectedItem.Id;
            }
        }
    }
}
