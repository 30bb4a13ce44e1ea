/*
 * Builds in code the item template for mandatory form fields: a margined stack holding one
 * mandatory DynamicControl bound to the field item, with lookups from mandatoryFieldsRepeater's
 * context and styling from page or application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Controls;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class CasualtyPage : ContentPage
    {
        #region #Xaml built entities
        DataTemplate CreateMandatoryFieldTemplate()
        {
            // The factory runs for each realized item, so every field gets its own layout and
            // control.
            return new DataTemplate(() =>
            {
                StackLayout mandatoryFields = new StackLayout
                {
                    Margin = (Thickness)FindStaticResource("verticalMargin")
                };
                mandatoryFields.SetBinding(VisualElement.IsVisibleProperty, nameof(FormFieldValueViewType.IsVisible));

                DynamicControl mandatoryField = new DynamicControl
                {
                    IsMandatory = true
                };
                mandatoryField.SetBinding(DynamicControl.IsValidProperty, nameof(FormFieldValueViewType.IsValid));
                mandatoryField.SetBinding(DynamicControl.ValueProperty, nameof(FormFieldValueViewType.Value));
                // Hands the field item itself to the control as its context.
                mandatoryField.SetBinding(BindableObject.BindingContextProperty, ".");
                mandatoryField.BackgroundShade = (Color)FindStaticResource("fieldShade");
                // Every control reads the same dictionary from the repeater's binding context
                // rather than from its field item.
                mandatoryField.SetBinding(DynamicControl.LookupsDictionaryProperty,
                    new Binding("BindingContext.LookupsDictionary", source: mandatoryFieldsRepeater));

                mandatoryFields.Children.Add(mandatoryField);
                return mandatoryFields;
            });
        }

        object FindStaticResource(string key)
        {
            // A page key overrides the application one; the null check covers pages without their
            // own resources.
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value;
            return Application.Current.Resources[key];
        }
        #endregion #Xaml built entities
    }
}
