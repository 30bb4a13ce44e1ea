/*
 * Shows a titled date field whose Value holds the chosen date as unix seconds in a string. Picking
 * a date writes Value, and a Value set from outside moves the picker. The help icon opens a dialog
 * with the Title and Description.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    /// <summary>
    /// Date field of the crash form: a title with its help icon over a date picker. Value is the
    /// date as a unix timestamp in seconds, as crash dates are stored.
    /// </summary>
    public class ArfDatePicker : ContentView
    {
        /// <summary>
        /// Value is typed object and starts as an empty string; it binds two-way so a picked date
        /// flows back to the bound field.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ArfDatePicker), string.Empty, BindingMode.TwoWay, propertyChanged: OnValueChanged);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ArfDatePicker), string.Empty, BindingMode.OneTime);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(ArfDatePicker), string.Empty, BindingMode.OneTime);

        private readonly Label title = new Label { FontSize = 12, TextColor = Color.FromHex("7f8086") };
        private readonly ImageButton description = new ImageButton { Source = "description.png", WidthRequest = 14, HeightRequest = 14 };
        /// <summary>
        /// MaximumDate is taken once, when the control is built, so dates after that moment can't
        /// be picked.
        /// </summary>
        private readonly DatePicker input = new DatePicker { BackgroundColor = Color.FromHex("181a2b"), HeightRequest = 44, MaximumDate = DateTime.Now };

        public ArfDatePicker()
        {
            // The dialog gets Title and Description as they are when the icon is tapped.
            description.Clicked += (sender, e) => PopupNavigation.Instance.PushAsync(new DescriptionDialogControl { FormFieldName = Title, Description = Description });
            // The new date is stored as text, which is the form OnValueChanged parses.
            input.DateSelected += (sender, e) => Value = e.NewDate.ToUnixTimeStamp().ToString();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 6, Children = { title, description } };
            Content = new StackLayout { Spacing = 3, Children = { header, input } };
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Only this CLR setter updates the label; a value applied through a binding or SetValue on
        /// TitleProperty does not reach the label.
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                title.Text = value;
            }
        }

        /// <summary>
        /// As with Title, the icon is hidden only when this setter runs with null or empty text.
        /// </summary>
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set
            {
                SetValue(DescriptionProperty, value);
                description.IsVisible = !string.IsNullOrEmpty(value);
            }
        }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A Value that is not a string of digits, such as null or "abc", leaves the picker's
            // date unchanged; a null conversion result falls back to today.
            if (long.TryParse(newValue as string, out long seconds))
            {
                ((ArfDatePicker)bindable).input.Date = seconds.UnixTimeStampToDateTime() ?? DateTime.Today;
            }
        }
    }
}
