/*
 * Passes its UI-thread, connectivity, logging, messaging and remote services to BaseViewModel and
 * exposes a LoginCommand that only the class itself can assign.
 */
using System.Windows.Input;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    public class UnAuthorizedViewModel : BaseViewModel
    {
        public ICommand LoginCommand { get; private set; }

        /// <summary>
        /// Adds no setup of its own beyond the base constructor.
        /// </summary>
        public UnAuthorizedViewModel(IUIThreadService uiService,
            IConnectivity connectivity,
            ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService) : base(uiService, connectivity, logger,
            messagingCenter, remoteService)
        {
        }
    }
}
