/*
 * A Xamarin.Forms labeled text-entry view that copies each of its bindable properties onto named
 * child controls (input, title, inputRow, statusBorder) as the property changes, all routed
 * through OnPropertyChanged. Focus and unfocus handlers recolor the title and border. Losing focus
 * also publishes the field id and current text over MessagingCenter, so the BindingContext must be
 * a FormFieldValueViewType. Tapping the description opens a popup showing the Title and
 * Description.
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
	public partial class ArfEditor : ContentView
	{
		/// <summary>
		/// Typed as object with a TwoWay binding. Only string values reach the entry text:
		/// OnPropertyChanged uses an "as string" cast, so any other type shows as null.
		/// </summary>
		public static readonly BindableProperty ValueProperty =
			BindableProperty.Create("Value", typeof(object), typeof(ArfEditor), string.Empty, BindingMode.TwoWay, null, null, null, null);

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof(string), typeof(ArfEditor), string.Empty, BindingMode.OneTime, null, null, null, null);

		public static readonly BindableProperty InputTypeProperty =
			BindableProperty.Create("InputType", typeof(Keyboard), typeof(ArfEditor), Keyboard.Default, BindingMode.OneTime, null, null, null, null);

		public static readonly BindableProperty DescriptionProperty =
			BindableProperty.Create("Description", typeof(string), typeof(ArfEditor), string.Empty, BindingMode.OneTime, null, null, null, null);

		public static readonly BindableProperty IsReadOnlyProperty =
			BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ArfEditor), false, BindingMode.OneWay, null, null, null, null);

		public static readonly BindableProperty BackgroundShadeProperty =
			BindableProperty.Create("BackgroundShade", typeof(Color), typeof(ArfEditor), Color.FromHex("181a2b"), BindingMode.OneTime, null, null, null, null);

		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public Keyboard InputType
		{
			get { return (Keyboard)GetValue(InputTypeProperty); }
			set { SetValue(InputTypeProperty, value); }
		}

		public string Description
		{
			get { return (string)GetValue(DescriptionProperty); }
			set
			{
				SetValue(DescriptionProperty, value);
				// Hides the description element when the new value is null or empty. This runs
				// only when the CLR setter is called, not when a binding calls SetValue directly.
				if (string.IsNullOrEmpty(value))
				{
					description.IsVisible = false;
				}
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

		/// <summary>
		/// Hex colors for the title text in the unfocused and focused states. Color.FromHex parses
		/// them on each focus change.
		/// </summary>
		private string unfocusedColor = "7f8086";
		private string focusedColor = "73b8ff";

		public ArfEditor()
		{
			InitializeComponent();
		}

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// Compares against each BindableProperty's PropertyName, so a property change only
			// touches its own child control.
			if (propertyName == ValueProperty.PropertyName)
			{
				input.Text = Value as string;
			}
			else if (propertyName == InputTypeProperty.PropertyName)
			{
				input.Keyboard = InputType;
			}
			else if (propertyName == BackgroundShadeProperty.PropertyName)
			{
				inputRow.BackgroundColor = BackgroundShade;
			}
			else if (propertyName == IsReadOnlyProperty.PropertyName)
			{
				input.IsReadOnly = IsReadOnly;
				inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
				input.TextColor = Color.Gray;
			}
			else if (propertyName == TitleProperty.PropertyName)
			{
				title.Text = Title;
			}
			else if (propertyName == AutomationIdProperty.PropertyName)
			{
				// Passes AutomationId on to the inner entry, so the id points to the input control
				// and not just the wrapper view.
				input.AutomationId = AutomationId;
			}
		}

		private void OnDescriptionTapped(object sender, EventArgs e)
		{
			PopupNavigation.Instance.PushAsync(new DescriptionDialogControl { FormFieldName = Title, Description = Description });
		}

		private void OnFocusChanged(object sender, FocusEventArgs e)
		{
			title.TextColor = Color.FromHex(focusedColor);
			statusBorder.Color = Color.FromHex(focusedColor);
		}

		private void OnUnFocusedChanged(object sender, FocusEventArgs e)
		{
			title.TextColor = Color.FromHex(unfocusedColor);
			// The unfocused border uses a fixed color of its own, not unfocusedColor.
			statusBorder.Color = Color.FromHex("393b52");

			// Throws InvalidCastException if the BindingContext is some other type. A null context
			// fails on the FormFieldId read.
			var formFieldItem = (FormFieldValueViewType)BindingContext;
			// Subscribers get the key FormFieldId paired with the text as it stands when focus is
			// lost.
			MessagingCenter.Send<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD", new KeyValuePair<long, string>(formFieldItem.FormFieldId, input.Text));
		}
	}
}
