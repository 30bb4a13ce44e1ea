/*
 * Builds the item template that shows each mandatory form field on the vehicle page. Each item is
 * wrapped in a margined StackLayout whose visibility follows the item's IsVisible. The item is
 * rendered as a DynamicControl flagged mandatory, with two-way state bound to the item. Styling
 * values come from FindStaticResource, which looks in page resources before application resources.
 */
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class VehiclePage : ContentPage
    {
        public VehiclePage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateMandatoryFieldTemplate()
        {
            // The factory runs once per repeated item, so each field gets its own container and
            // control.
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Margin = (Thickness)FindStaticResource("verticalMargin")
                };
                container.SetBinding(VisualElement.IsVisibleProperty, nameof(FormFieldValueViewType.IsVisible));

                var field = new DynamicControl();
                field.SetValue(DynamicControl.IsMandatoryProperty, true);
                field.SetBinding(DynamicControl.IsValidProperty, nameof(FormFieldValueViewType.IsValid));
                field.SetBinding(DynamicControl.ValueProperty, nameof(FormFieldValueViewType.Value));
                // "." hands the whole field item to the control as its binding context.
                field.SetBinding(BindableObject.BindingContextProperty, ".");
                field.BackgroundShade = (Color)FindStaticResource("fieldShade");
                // Lookups are read from the repeater's BindingContext, not from the field item.
                field.SetBinding(DynamicControl.LookupsDictionaryProperty,
                    new Binding("BindingContext.LookupsDictionary", source: mandatoryFieldsRepeater));

                container.Children.Add(field);
                return container;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary holds the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
