/*
 * A Xamarin.Forms form-field control that wraps an Entry with a title, a description label and a
 * status border. Values set on its bindable properties reach the child views declared in XAML
 * through OnPropertyChanged, which matches on property name. Focus handlers recolor the title and
 * border. On unfocus, the typed text is written back into the two-way Value and broadcast through
 * MessagingCenter together with the field id taken from BindingContext. Tapping the description
 * opens it in a popup dialog.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfDurationEntry : ContentView
    {
        /// <summary>
        /// Two-way binding lets the text committed on unfocus flow back to the bound source; the
        /// default is an empty string.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ArfEntry), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ArfEntry), string.Empty, BindingMode.OneTime);
        public static readonly BindableProperty InputTypeProperty = BindableProperty.Create(nameof(InputType), typeof(Keyboard), typeof(ArfEntry), Keyboard.Default, BindingMode.OneTime);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(ArfEntry), string.Empty, BindingMode.OneTime);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(nameof(IsReadOnly), typeof(bool), typeof(ArfEntry), false, BindingMode.OneWay);
        public static readonly BindableProperty BackgroundShadeProperty = BindableProperty.Create(nameof(BackgroundShade), typeof(Color), typeof(ArfEntry), Color.FromHex("181a2b"), BindingMode.OneTime);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(ArfEntry), false, BindingMode.OneWay);

        /// <summary>
        /// Assigned in the constructor, so it gives callers direct access to the inner Entry from
        /// the XAML.
        /// </summary>
        public Entry BaseEntry { get; set; }

        public object Value
        {
            get => GetValue(ValueProperty);
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        public Keyboard InputType
        {
            get => (Keyboard)GetValue(InputTypeProperty);
            set
            {
                SetValue(InputTypeProperty, value);
            }
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set
            {
                SetValue(DescriptionProperty, value);
                // A null or empty description hides the description view; nothing in this class
                // makes it visible again.
                if (string.IsNullOrEmpty(value))
                {
                    this.description.IsVisible = false;
                }
            }
        }
        public FormFieldValueViewType FormFieldValueViewType { get; set; }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                this.SetValue(IsReadOnlyProperty, value);
            }
        }

        public Color BackgroundShade
        {
            get => (Color)GetValue(BackgroundShadeProperty);
            set
            {
                SetValue(BackgroundShadeProperty, value);
            }
        }

        public bool IsFocused
        {
            get => (bool)GetValue(IsFocusedProperty);
            set
            {
                SetValue(IsFocusedProperty, value);
            }
        }

        /// <summary>
        /// Hex color strings are parsed with Color.FromHex on every focus change; the border uses
        /// its own separate literal when unfocused.
        /// </summary>
        private string unfocusedColor = "7f8086"; 

        private string focusedColor = "73b8ff";

        public ArfDurationEntry()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the named XAML elements such as input
            // are only created there.
            BaseEntry = this.input;
        }

        /// <summary>
        /// Only the properties checked below are copied to child views; Description and IsFocused
        /// changes are not handled here.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ValueProperty.PropertyName)
            {
                // The "as" cast turns any non-string Value into null, which leaves the entry
                // empty.
                this.input.Text = Value as string;
            }
            else if (propertyName == InputTypeProperty.PropertyName)
            {
                this.input.Keyboard = InputType;
            }
            else if (propertyName == BackgroundShadeProperty.PropertyName)
            {
                this.inputRow.BackgroundColor = BackgroundShade;
            }
            else if (propertyName == IsReadOnlyProperty.PropertyName)
            {
                this.input.IsReadOnly = this.IsReadOnly;
                // The darkening is relative to the row's current color, so each IsReadOnly change
                // lowers luminosity by a further 0.08, and a later BackgroundShade change replaces
                // it.
                this.inputRow.BackgroundColor = this.inputRow.BackgroundColor.AddLuminosity(-0.08);
                this.input.TextColor = Color.Gray;
            }
            else if (propertyName == TitleProperty.PropertyName)
            {
                this.title.Text = this.Title;
            }
            else if (propertyName == Xamarin.Forms.VisualElement.AutomationIdProperty.PropertyName)
            {
                // Copies the control's AutomationId onto the inner Entry so both carry the same
                // id.
                this.input.AutomationId = AutomationId;
            }
        }

        private void OnDescriptionTapped(object sender, EventArgs e)
        {
            // The push is not awaited and is animated; the dialog shows this field's title next to
            // its description.
            PopupNavigation.Instance.PushAsync(new DescriptionDialogControl
            {
                FormFieldName = this.Title,
                Description = this.Description
            }, true);
        }

        private void OnFocusChanged(object sender, FocusEventArgs e)
        {
            this.title.TextColor = Color.FromHex(focusedColor);
            statusBorder.Color = Color.FromHex(focusedColor);
        }
        private void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            this.title.TextColor = Color.FromHex(unfocusedColor);
            statusBorder.Color = Color.FromHex("393b52");
            // Setting Value raises OnPropertyChanged, which writes the same text back into
            // input.Text.
            Value = input.Text;
            // Subscribers registered for sender type object with this message key receive the pair
            // of FormFieldId from the FormFieldValueViewType BindingContext and the current text.
            MessagingCenter.Send<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD",
                new KeyValuePair<long, string>((this.BindingContext as FormFieldValueViewType).FormFieldId, input.Text));
        }
    }
}
