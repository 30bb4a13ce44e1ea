/*
 * Builds the row template for non-mandatory fields, where each item becomes a margined stack
 * holding one dynamic control bound to the item and to shared lookups.
 */
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
	public partial class VehiclePage : ContentPage
	{
		private DataTemplate LoadDataTemplate()
		{
			return new DataTemplate(() =>
			{
				var stackPanel = new StackLayout
				{
					Margin = (Thickness)FindStaticResource("verticalMargin"),
				};

				// Visibility is bound on the outer stack, so a hidden item also drops its margin.
				stackPanel.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");

				var dynamicControl = new Controls.DynamicControl
				{
					BackgroundShade = (Color)FindStaticResource("fieldShade"),
				};

				dynamicControl.SetBinding(Controls.DynamicControl.ValueProperty, "Value");
				dynamicControl.SetBinding(Controls.DynamicControl.BindingContextProperty, ".");
				// The source is the nonMandatoryFields element's BindingContext rather than the
				// item, so every row reads the same lookups dictionary.
				dynamicControl.SetBinding(Controls.DynamicControl.LookupsDictionaryProperty, new Binding("BindingContext.LookupsDictionary", source: nonMandatoryFields));

				stackPanel.Children.Add(dynamicControl);

				return stackPanel;
			});
		}
	}
}
