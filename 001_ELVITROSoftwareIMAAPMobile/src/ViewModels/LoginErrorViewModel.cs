/*
 * Gives the user two ways off the sign-in error page. LoginCommand needs both a network connection
 * and a non-null answer from the remote service's identity-server check; only then does it replace
 * the main page with a new LoginPage. If either check fails, or the call throws, the user stays on
 * this page and sees no message; an exception is only logged. OfflineLoginCommand makes no network
 * call: it goes ahead only when the auth service allows an offline login, and it loads the saved
 * component privileges before opening the Dashboard.
 */
using System;
using System.Windows.Input;
using ELVITRO.Software.IMAAPMobile.Services;
using SelviVik.Xamarin;
using SelviVik.Xamarin.Services;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// The page shown when sign-in cannot be reached: try again, or work offline after an earlier
    /// sign-in.
    /// </summary>
    public class LoginErrorViewModel : BaseViewModel
    {
        private readonly IAuthService _authService;

        public LoginErrorViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService, IAuthService authService)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _authService = authService;
            LoginCommand = new Command(async () =>
            {
                // IsBusy stays set across the awaited check and is cleared in finally, even when
                // the call throws.
                IsBusy = true;
                try
                {
                    // Any answer from the identity server's discovery document means it is up.
                    if (connectivity.IsConnected && await remoteService.IsIDServiceAvailable() != null)
                    {
                        uiService.SetMainPage(new LoginPage(false));
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error(ex, "Identity server not reachable");
                }
                finally
                {
                    IsBusy = false;
                }
            });
            OfflineLoginCommand = new Command(() =>
            {
                if (_authService.IsValidForOfflineLogin())
                {
                    // Store.Components is filled from the local database before the Dashboard is
                    // built. When offline login is refused, nothing at all happens.
                    Store.Components = App.Database.GetComponentPrivileges();
                    uiService.ResetAndGetMasterDetailPage(new Dashboard());
                }
            });
        }

        public ICommand LoginCommand { get; }

        public ICommand OfflineLoginCommand { get; }
    }
}
