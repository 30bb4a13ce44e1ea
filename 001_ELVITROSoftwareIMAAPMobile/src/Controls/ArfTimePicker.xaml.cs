/*
 * Shows a titled time entry whose text in inputAlias mirrors the picker named input, formatted
 * with an application time-format setting that is loaded once and cached for all instances.
 * Tapping the control focuses the picker, and focus changes recolor the title and border. Losing
 * focus broadcasts the bound form field's id with the current Value through MessagingCenter. The
 * Title, Description, IsReadOnly and BackgroundShade setters also update child views, which
 * happens only when the CLR setter runs, not when a binding writes the bindable property directly.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArfTimePicker : ContentView
    {
        #region Properties
        /// <summary>
        /// Shared by every instance. An empty string means the setting has not been read yet.
        /// </summary>
        private static string timeFormat = string.Empty;
        /// <summary>
        /// Typed as object, but OnUnFocusedChanged casts it to string, so a non-string value throws
        /// there.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(object), typeof(ArfTimePicker), string.Empty, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(ArfTimePicker), string.Empty, BindingMode.OneTime);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create("Description", typeof(string), typeof(ArfTimePicker), string.Empty, BindingMode.OneTime);
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ArfTimePicker), false, BindingMode.OneWay);
        public static readonly BindableProperty BackgroundShadeProperty = BindableProperty.Create("BackgroundShade", typeof(Color), typeof(ArfTimePicker), Color.FromHex("181a2b"), BindingMode.OneTime);

        private string unfocusedColor = "7f8086";
        private string focusedColor = "73b8ff";

        private static string TimeFormat
        {
            get
            {
                if (string.IsNullOrEmpty(timeFormat))
                {
                    // Blocks synchronously on the database call, and a null result falls back to
                    // "HH:mm". A stored empty string is kept as is, so the cache stays empty and
                    // the database is queried again on each read.
                    timeFormat = App.Database.GetApplicationSettingByKey("APP_TIME_FORMAT").GetAwaiter().GetResult() ?? "HH:mm";
                }

                return timeFormat;
            }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                title.Text = Title;
                inputAlias.AutomationId = AutomationId;
            }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set
            {
                SetValue(DescriptionProperty, value);
                if (string.IsNullOrEmpty(value))
                {
                    description.IsVisible = false;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
                input.IsEnabled = !IsReadOnly;
                inputRow.BackgroundColor = inputRow.BackgroundColor.AddLuminosity(-0.08);
                input.TextColor = Color.Gray;
            }
        }

        public Color BackgroundShade
        {
            get { return (Color)GetValue(BackgroundShadeProperty); }
            set
            {
                SetValue(BackgroundShadeProperty, value);
                inputRow.BackgroundColor = BackgroundShade;
            }
        }
        #endregion

        #region Constructors
        public ArfTimePicker()
        {
            InitializeComponent();
        }

        ~ArfTimePicker()
        {
            input.PropertyChanged -= OnTimePickerPropertyChanged;
        }
        #endregion

        #region Events
        private void OnClicked(object sender, EventArgs e)
        {
            input.Focus();
        }

        private void OnDescriptionTapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PushAsync(new DescriptionDialogControl()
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

        /// <summary>
        /// The border reverts to its own fixed colour rather than unfocusedColor, which only the
        /// title uses.
        /// </summary>
        private void OnUnFocusedChanged(object sender, FocusEventArgs e)
        {
            title.TextColor = Color.FromHex(unfocusedColor);
            statusBorder.Color = Color.FromHex("393b52");

            // BindingContext must be a FormFieldValueViewType, or this cast throws before the
            // message is sent.
            FormFieldValueViewType formField = (FormFieldValueViewType)BindingContext;
            // Subscribers get the field id and the displayed value, so dependent fields can fill
            // themselves from this one.
            MessagingCenter.Send<object, KeyValuePair<long, string>>(this, "EVENT_AUTOPOPULATE_CHILD_FORM_FIELD",
                            new KeyValuePair<long, string>(formField.FormFieldId, (string)Value));
        }

        private void OnTimePickerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property notifications from the picker, such as focus or layout changes, are
            // ignored.
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName)
            {
                // The time is truncated to whole minutes. For example, 14:05:40 has TotalMinutes
                // 845.67, which becomes 845 before ToMinuteString formats it with TimeFormat.
                long? minutes = (long)input.Time.TotalMinutes;
                inputAlias.Text = minutes.ToMinuteString(TimeFormat);
            }
        }

        #endregion
    }
}
