using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Naxam.Mapbox;
using Naxam.Mapbox.Annotations;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// One route risk on the map with its details; edit opens the form on it and delete removes it.
    /// </summary>
    public class RouteRiskPreviewViewModel : BaseViewModel
    {
        private readonly ILocalDataProvider _localDataProvider;
        private readonly IImaapPersistence _imaapMobilePersistence;
        private readonly long _routeRiskDataId;
        private RouteRiskDataRecord _routeRiskData;
        private string _lat;
        private string _long;
        private long _id;
        private string _assignedRoad;
        private string _feature;
        private LatLng _centerLocation;

        public string Lat { get => _lat; set => SetProperty(ref _lat, value); }

        public string Long { get => _long; set => SetProperty(ref _long, value); }

        /// <summary>
        /// The server's id; 0 while the risk is not uploaded.
        /// </summary>
        public long Id { get => _id; set => SetProperty(ref _id, value); }

        public string AssignedRoad { get => _assignedRoad; set => SetProperty(ref _assignedRoad, value); }

        /// <summary>
        /// What the add form shows as Feature: the name of the feature's category.
        /// </summary>
        public string Feature { get => _feature; set => SetProperty(ref _feature, value); }

        public LatLng CenterLocation { get => _centerLocation; set => SetProperty(ref _centerLocation, value); }

        public ObservableCollection<Annotation> Annotations { get; } = new ObservableCollection<Annotation>();

        public ICommand EditRouteRiskCommand { get; }

        public ICommand DeleteRouteRiskCommand { get; }

        /// <summary>
        /// Shows the local record <paramref name="routeRiskDataId"/> (its PrimaryKeyId), or, with id
        /// 0, <paramref name="routeRiskData"/> as fetched for the map.
        /// </summary>
        public RouteRiskPreviewViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, ILocalDataProvider localDataProvider, IImaapPersistence imaapMobilePersistence, long routeRiskDataId, RouteRiskDataRecord routeRiskData = null)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _localDataProvider = localDataProvider;
            _imaapMobilePersistence = imaapMobilePersistence;
            _routeRiskDataId = routeRiskDataId;
            _routeRiskData = routeRiskData;
            EditRouteRiskCommand = new Command(() =>
                uiService.GetCurrentNavigation(true).PushAsync(new AddRouteRiskFeaturePage(GetLocalRecord().PrimaryKeyId)));
            DeleteRouteRiskCommand = new Command(async () => await DeleteRouteRisk());
        }

        public void SetRouteRiskDataDetails()
        {
            try
            {
                // A risk fetched for the map has only the server's id; its local copy, if any, is
                // the one shown, so that edits made on the device appear.
                var record = _routeRiskDataId > 0
                    ? _localDataProvider.GetRouteRiskDataRecordById(_routeRiskDataId)
                    : _localDataProvider.GetRouteRiskDataRecords().FirstOrDefault(r => r.Id > 0 && r.Id == _routeRiskData?.Id) ?? _routeRiskData;
                if (record == null)
                {
                    return;
                }

                _routeRiskData = record;
                var master = Store.RouteRiskMasters.FirstOrDefault(m => m.RouteRiskFeatureId == record.MasterId);
                Lat = record.Lat;
                Long = record.Long;
                Id = record.Id;
                AssignedRoad = record.Description;
                Feature = master?.RouteRiskFeatureCategoryViewType?.RouteRiskFeatureCategoryNames?.FirstOrDefault()?.Name;
                CenterLocation = new LatLng(Convert.ToDouble(record.Lat), Convert.ToDouble(record.Long));
                var pin = new SymbolAnnotation
                {
                    Coordinates = CenterLocation,
                    IconImage = (ImageSource)(master?.Icon != null ? master.IconFileName : "pin.png")
                };
                uiService.RunAnonymousMethod(() =>
                {
                    Annotations.Clear();
                    Annotations.Add(pin);
                });
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at SetRouteRiskDataDetails.\nMessage : " + ex.Message + "\nStack Trace : " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The record as kept on the device; a risk only fetched for the map is stored first.
        /// </summary>
        private RouteRiskDataRecord GetLocalRecord()
        {
            if (_routeRiskData.PrimaryKeyId == 0)
            {
                _localDataProvider.SaveRouteRiskFeatureRecord(_routeRiskData);
            }

            return _routeRiskData;
        }

        /// <summary>
        /// Marks the risk removed and saves it: on the server when online, else it is deleted on
        /// the device (never uploaded) or queued for the next sync.
        /// </summary>
        private async Task DeleteRouteRisk()
        {
            if (!await uiService.GetRootPage().DisplayAlert(ImaapMobile.DeleteConfirmationTitle, ImaapMobile.DeleteConfirmationMessage, "Yes", "No"))
            {
                return;
            }

            try
            {
                IsBusy = true;
                var record = GetLocalRecord();
                record.IsRemoved = true;
                _localDataProvider.SaveRouteRiskFeatureRecord(record);
                await _imaapMobilePersistence.SaveRouteRiskData(record, true);
                await uiService.GetCurrentNavigation(true).PopAsync();
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at DeleteRouteRisk.\nMessage : " + ex.Message + "\nStack Trace : " + ex.StackTrace);
            }

            IsBusy = false;
        }
    }
}
