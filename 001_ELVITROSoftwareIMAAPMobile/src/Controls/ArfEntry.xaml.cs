/*
 * A labelled text-entry control that copies its bindable properties into named XAML children
 * (input, title, inputRow, statusBorder) from OnPropertyChanged. Gaining focus recolors the title
 * and border. Losing focus restores the colors and caps numeric vehicle and casualty counts
 * against app settings. It then broadcasts the field id and text through MessagingCenter so other
 * fields can autopopulate. Tapping the description opens a popup dialog, and BindingContext is
 * cast to FormFieldValueViewType when focus is lost.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfEntry : ContentView
    {
		#region Fields and Properties

		/// <summary>
		/// Points to the inner input Entry, assigned in the constructor, so callers can reach the
		/// native entry directly.
		/// </summary>
		public Entry BaseEntry { get; set; }

		/// <summary>
		/// Typed as object with an empty-string default, but only string values reach the entry,
		/// because OnPropertyChanged converts with "as string".
		/// </summary>
		public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(ArfEntry), string.Empty, BindingMode.TwoWay);
		public object Value
		{
			get => GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(ArfEntry), string.Empty, BindingMode.OneTime);
		public string Title
		{
			get => (string)GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		public static readonly BindableProperty InputTypeProperty = BindableProperty.Create("InputType", typeof(Keyboard), typeof(ArfEntry), Keyboard.Default, BindingMode.OneTime);
		public Keyboard InputType
		{
			get => (Keyboard)GetValue(InputTypeProperty);
			set => SetValue(InputTypeProperty, value);
		}

		public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(ArfEntry), string.Empty, BindingMode.OneTime);
		public string Description
		{
			get => (string)GetValue(DescriptionProperty);
			set
			{
				SetValue(DescriptionProperty, value);
				// Only this CLR setter hides the label, and it never makes it visible again.
				if (string.IsNullOrEmpty(value))
					description.IsVisible = false;
			}
		}

		/// <summary>
		/// A plain property separate from BindingContext; validation and the ApiRoute check read
		/// this one.
		/// </summary>
		public FormFieldValueViewType FormFieldValueViewType { get; set; }

		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ArfEntry), false, BindingMode.OneWay);
		public bool IsReadOnly
		{
			get => (bool)GetValue(IsReadOnlyProperty);
			set => SetValue(IsReadOnlyProperty, value);
		}

		public static readonly BindableProperty BackgroundShadeProperty = BindableProperty.Create("BackgroundShade", typeof(Color), typeof(ArfEntry), Color.FromHex("181a2b"), BindingMode.OneTime);
		public Color BackgroundShade
		{
			get => (Color)GetValue(BackgroundShadeProperty);
			set => SetValue(BackgroundShadeProperty, value);
		}

		public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(ArfEntry), false, BindingMode.OneWay);
		public bool IsFocused
		{
			get => (bool)GetValue(IsFocusedProperty);
			set => SetValue(IsFocusedProperty, value);
		}

		private string unfocusedColor = "7f8086";
		/// <summary>
		/// Hex colors for the title and border; the unfocused border uses its own literal in
		/// OnUnFocusedChanged.
		/// </summary>
		private string focusedColor = "73b8ff";

		#endregion

		public ArfEntry ()
		{
            InitializeComponent();
            // Assigned after InitializeComponent, because the XAML-created input exists only from
            // then on.
            BaseEntry = input;
        }

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == ValueProperty.PropertyName)
				input.Text = Value as string;
			else if (propertyName == InputTypeProperty.PropertyName)
				input.Keyboard = InputType;
			else if (propertyName == BackgroundShadeProperty.PropertyName)
				inputRow.BackgroundColor = BackgroundShade;
			else if (propertyName == IsReadOnlyProperty.PropertyName)
			{
				input.IsReadOnly = IsReadOnly;
				// Runs on every IsReadOnly change whichever the new value, so two changes darken
				// the row by 0.16 in total.
				inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
				input.TextColor = Color.Gray;
			}
			else if (propertyName == TitleProperty.PropertyName)
				title.Text = Title;
			else if (propertyName == AutomationIdProperty.PropertyName)
				input.AutomationId = AutomationId;
		}

		private void OnDescriptionTapped(object sender, EventArgs e)
		{
			// Not awaited; the dialog shows the field title and its description.
			PopupNavigation.Instance.PushAsync(new DescriptionDialogControl
			{
				FormFieldName = Title,
				Description = Description
			});
		}

		private void OnFocusChanged(object sender, FocusEventArgs e)
		{
			title.TextColor = Color.FromHex(focusedColor);
			statusBorder.Color = Color.FromHex(focusedColor);
        }

        private void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
			title.TextColor = Color.FromHex(unfocusedColor);
			statusBorder.Color = Color.FromHex("393b52");

			// Runs before the broadcasts so listeners receive the capped text rather than the
			// typed one.
			ApplyFieldSpecificValidationLogic(input.Text);

			// The id comes from a direct cast of BindingContext, not from the
			// FormFieldValueViewType property.
			MessagingCenter.Send(this as object, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD", new KeyValuePair<long, string>(((FormFieldValueViewType)this.BindingContext).FormFieldId, input.Text));

			if (!string.IsNullOrEmpty(FormFieldValueViewType?.ApiRoute))
				MessagingCenter.Send(this as object, "EVENT_AUTOPOPULATE_FIELDS", FormFieldValueViewType);
		}

		private void ApplyFieldSpecificValidationLogic(string value)
		{
			// If MAX_NO_OF_VEHICLES is 10 and the user types 25, both the entry text and the bound
			// Value become "10" and the casualty check is skipped; text that does not parse as a
			// long is left unchanged.
			if (Store.FromFormFieldInternalName("NumberOfVehicles") == FormFieldValueViewType.FormFieldId && long.TryParse(value, out long valueToNumber))
				if (Store.FromAppSettingKey("MAX_NO_OF_VEHICLES") < valueToNumber)
				{
                    input.Text = (this.BindingContext as FormFieldValueViewType).Value = Store.FromAppSettingKey("MAX_NO_OF_VEHICLES").ToString();
					return;
				}
            // The same cap for the casualties field, using MAX_NO_OF_CASUALTIES.
            if (Store.FromFormFieldInternalName("NumberOfCasualties") == FormFieldValueViewType.FormFieldId && long.TryParse(value, out long valueToNumber2))
                if (Store.FromAppSettingKey("MAX_NO_OF_CASUALTIES") < valueToNumber2)
                    input.Text = (this.BindingContext as FormFieldValueViewType).Value = Store.FromAppSettingKey("MAX_NO_OF_CASUALTIES").ToString();
        }
    }
}
