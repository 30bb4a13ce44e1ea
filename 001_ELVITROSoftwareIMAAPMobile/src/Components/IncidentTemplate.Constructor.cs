/*
 * Partial code-behind for a compiled XAML content view that can be shown or hidden conditionally.
 */
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models.ViewTypes;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Components

{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IncidentTemplate : ContentView, IConditionalView
	{
		/// <summary>
		/// Loads the compiled XAML, so its child elements exist before anything else touches them.
		/// </summary>
		public IncidentTemplate() =>
			InitializeComponent();
	}
}
