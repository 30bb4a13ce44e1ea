/*
 * Connects the page's map, feature picker and name entry to properties on its binding context by
 * string path, and builds a template that draws a white, shadowed, black-bordered frame labelled
 * "Incident Location".
 */
using Naxam.Controls.Forms;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile
{
    public partial class AddRouteRiskFeaturePage : ContentPage
    {
        /// <summary>
        /// Paths resolve against the BindingContext, so renaming a view-model property without
        /// updating its string here leaves that binding empty at runtime, with no exception.
        /// </summary>
        private void ApplyBindings()
        {
            Map.SetBinding(MapView.CenterProperty, "CenterLocation");
            Map.SetBinding(MapView.AnnotationsProperty, "Annotations");
            Map.SetBinding(MapView.ZoomLevelProperty, "ZoomLevel");
            Map.SetBinding(MapView.DidTapOnMapCommandProperty, "DidTapOnMapCommand");

            routeRiskFeaturePicker.SetBinding(Picker.ItemsSourceProperty, "RouteRiskFeatures");
            routeRiskFeaturePicker.SetBinding(Picker.SelectedItemProperty, "SelectedRouteRiskFeature");

            featureText.SetBinding(Entry.TextProperty, "FeatureName");
        }

        private static DataTemplate CreateIncidentLocationTemplate()
        {
            // The factory lambda runs each time the template is instantiated, so every use gets
            // its own new Label and Frame.
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Text = "Incident Location",
                    TextColor = Color.Black
                };

                return new Frame
                {
                    Padding = new Thickness(24),
                    HasShadow = true,
                    CornerRadius = 5f,
                    BorderColor = Color.Black,
                    BackgroundColor = Color.White,
                    Content = label
                };
            });
        }
	}
}
