using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// The place search popup of the incident and route-risk forms: typed text is looked up
    /// through the map service, and the place picked is put on the form's map.
    /// </summary>
    public class IncidentLocationViewModel : BaseViewModel
    {
        private readonly IMapBoxService _mapBoxService;
        private CancellationTokenSource _cts;
        private string _locationText;

        public ObservableCollection<Feature> Locations { get; private set; } = new ObservableCollection<Feature>();

        /// <summary>
        /// Each change searches again once typing pauses; the answer to an older text is dropped.
        /// </summary>
        public string LocationText
        {
            get => _locationText;
            set
            {
                SetProperty(ref _locationText, value);
                SearchLocation(value);
            }
        }

        public ICommand ClosePopupCommand { get; }

        public IncidentLocationViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, IMapBoxService mapBoxService)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _mapBoxService = mapBoxService;
            ClosePopupCommand = new Command(() => uiService.CloseModal());
        }

        /// <summary>
        /// The forms' maps read the place's Center as [longitude, latitude].
        /// </summary>
        public void ShowSelectedLocationOnMap(Feature feature)
        {
            messagingCenter.Send<object, Feature>(this, App.EVENT_SHOW_LOCATION_ON_MAP, feature);
            uiService.CloseModal();
        }

        private async void SearchLocation(string text)
        {
            _cts?.Cancel();
            var cts = _cts = new CancellationTokenSource();
            try
            {
                await Task.Delay(300, cts.Token);
                var features = string.IsNullOrWhiteSpace(text) ? new List<Feature>() : await _mapBoxService.SearchLocation(text);
                if (!cts.IsCancellationRequested)
                {
                    uiService.RunAnonymousMethod(() =>
                    {
                        Locations = new ObservableCollection<Feature>(features ?? new List<Feature>());
                        OnPropertyChanged(nameof(Locations));
                    });
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at SearchLocation.\nMessage : " + ex.Message);
            }
        }
    }
}
