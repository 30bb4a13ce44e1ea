/*
 * Builds the row template for mandatory form fields. Each row is a stack that is shown only when
 * the item's IsVisible is true, and it holds a DynamicControl flagged as mandatory, with its
 * validity and value bound to the item. Margin and shade resources are looked up on the page
 * first, then on the application.
 */
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
    public partial class CrashSecondaryPage : ContentPage
    {
        private DataTemplate CreateMandatoryFieldTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Margin = (Thickness)FindStaticResource("verticalMargin")
                };
                container.SetBinding(VisualElement.IsVisibleProperty, nameof(FormFieldValueViewType.IsVisible));

                var fieldControl = new DynamicControl();
                fieldControl.SetValue(DynamicControl.IsMandatoryProperty, true);
                fieldControl.SetBinding(DynamicControl.IsValidProperty, nameof(FormFieldValueViewType.IsValid));
                fieldControl.SetBinding(DynamicControl.ValueProperty, nameof(FormFieldValueViewType.Value));
                // Binding "." hands the whole row item to the control as its own context.
                fieldControl.SetBinding(BindableObject.BindingContextProperty, ".");
                fieldControl.BackgroundShade = (Color)FindStaticResource("fieldShade");
                // Every row reads lookups from the repeater's binding context rather than from the
                // field item.
                fieldControl.SetBinding(DynamicControl.LookupsDictionaryProperty,
                    new Binding("BindingContext.LookupsDictionary", source: mandatoryFieldsRepeater));

                container.Children.Add(fieldControl);
                return container;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources win, and only a miss here falls back to the application's resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current?.Resources[key];
        }
    }
}
