using Xamarin.Forms;
using ELVITRO.Software.IMAAPMobile.Models;
namespace ELVITRO.Software.IMAAPMobile {
	
	public partial class CrashPreviewPage : global::Xamarin.Forms.ContentPage {
		
		/// <summary>
		/// Builds a template showing one vehicle's number, plate and type stacked vertically.
		/// </summary>
		private static DataTemplate CreateVehicleTemplate() {
			// The factory runs for each view created, so every item gets its own labels.
			return new DataTemplate(() => {
				var vehicleNumberLabel = new Label();
				// Paths resolve against each item's BindingContext; nameof follows property
				// renames.
				vehicleNumberLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehicleNumber));
				
				var vehiclePlateNumberLabel = new Label();
				vehiclePlateNumberLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehiclePlateNumber));
				
				var vehicleTypeLabel = new Label();
				vehicleTypeLabel.SetBinding(Label.TextProperty, nameof(VehiclesViewType.VehicleType));
				
				var layout = new StackLayout {
					Children = {
						vehicleNumberLabel,
						vehiclePlateNumberLabel,
						vehicleTypeLabel
					}
				};
				// While IsAllVehicleDataAvailable is false, the whole stack is hidden.
				layout.SetBinding(VisualElement.IsVisibleProperty, nameof(VehiclesViewType.IsAllVehicleDataAvailable));
				return layout;
			});
		}
	}
}
