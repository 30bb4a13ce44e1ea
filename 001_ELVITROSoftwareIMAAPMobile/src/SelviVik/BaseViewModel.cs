/*
 * Gives view models property-change notification: SetProperty stores a new value in a backing
 * field and raises PropertyChanged under the calling property's name only when the value differs,
 * as IsBusy and Title do. The constructor stores the five services once in readonly fields for
 * subclasses, and the UI-thread service is also reached through four alias properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ELVITRO.Software.IMAAPMobile.Services;
using Serilog;
using Xamarin.Forms;

namespace SelviVik.Xamarin.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification, the busy flag and the title, and the
    /// services every screen uses. The UI-thread service is reached under several names.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        protected readonly IUIThreadService uiService;
        protected readonly IConnectivity connectivity;
        protected readonly ILogger _Logger;
        protected readonly IMessagingCenter messagingCenter;
        protected readonly IRemoteService _remoteService;

        protected BaseViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService)
        {
            this.uiService = uiService;
            this.connectivity = connectivity;
            _Logger = logger;
            this.messagingCenter = messagingCenter;
            _remoteService = remoteService;
        }

        /// <summary>
        /// RootPage, CrossUtility, ThreadHelper and MobileNavigation all return the same uiService
        /// instance, so a call through any of them reaches the one service.
        /// </summary>
        protected IUIThreadService RootPage => uiService;
        protected IUIThreadService CrossUtility => uiService;
        protected IUIThreadService ThreadHelper => uiService;
        protected IUIThreadService MobileNavigation => uiService;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        private string title;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // EqualityComparer<T>.Default uses the type's Equals, so setting Title to an equal
            // string returns false and raises nothing; a changed value is assigned before
            // notifying, so handlers read the new value.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raising is skipped while nothing is subscribed; a null name from a direct call
            // reaches handlers as is.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
