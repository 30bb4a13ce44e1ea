/*
 * Builds the item template for optional form fields: each item becomes a margined stack, shown per
 * the item's IsVisible, holding a shaded DynamicControl bound to the item's Value.
 */
using ELVITRO.Software.IMAAPMobile.Controls;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class CasualtyPage : ContentPage
    {
        private DataTemplate CreateNonMandatoryFieldTemplate()
        {
            // The factory runs for each templated item, so every item gets its own layout and
            // control.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Margin = (Thickness)FindStaticResource("verticalMargin")
                };
                layout.SetBinding(VisualElement.IsVisibleProperty, nameof(FormFieldValueViewType.IsVisible));

                var control = new DynamicControl();
                control.SetBinding(DynamicControl.ValueProperty, nameof(FormFieldValueViewType.Value));
                // The control's context is the whole item, not one property of it.
                control.SetBinding(BindableObject.BindingContextProperty, ".");
                control.BackgroundShade = (Color)FindStaticResource("fieldShade");
                // Lookups come from the nonMandatoryFields element's context, because the
                // control's own context is the item.
                control.SetBinding(DynamicControl.LookupsDictionaryProperty,
                    new Binding("BindingContext.LookupsDictionary", source: nonMandatoryFields));

                layout.Children.Add(control);
                return layout;
            });
        }
    }
}
