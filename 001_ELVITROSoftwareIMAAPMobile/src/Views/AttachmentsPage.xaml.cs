using System;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentsPage : ContentPage
	{
		/// <summary>
		/// crashId defaults to 0 and previewMode to false. Both go to the view model, and
		/// previewMode also picks the page title.
		/// </summary>
		public AttachmentsPage(long crashId = 0, bool previewMode = false)
		{
			InitializeComponent();
			// Templates are assigned after InitializeComponent, since the list views only exist
			// once the XAML has loaded.
			PhotosListView.ItemTemplate = CreatePhotoTemplate();
			VideosListView.ItemTemplate = CreateVideoItemTemplate();
			SelectedPhotosListView.ItemTemplate = CreateSelectedPhotoTemplate();
			VideoListView.ItemTemplate = CreateSelectedVideoTemplate();
			SketchListView.ItemTemplate = CreateSketchItemTemplate();
			BindingContext = new AttachmentsViewModel(App.UIThreadService, App.GetConnectivity, Serilog.Log.Logger, MessagingCenter.Instance, App.RemoteService, App.ImaapMobilePersistence, App.Database, crashId, previewMode);

			if (previewMode)
			{
				// The ?? "" fallback keeps Title non-null if the resource lookup returns null.
				Title = ImaapMobile.ManageAttachments ?? "";
			}
			else
			{
				Title = ImaapMobile.AddAttachments ?? "";
			}

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on a thread-pool thread so the database work does not block appearing. The view
			// model's OnAppearing runs only after CheckAndLoadArfMasterData completes.
			Task.Run(async () =>
			{
				await App.Database.CheckAndLoadArfMasterData();

				(this.BindingContext as AttachmentsViewModel).OnAppearing();
			});
		}
	}
}
