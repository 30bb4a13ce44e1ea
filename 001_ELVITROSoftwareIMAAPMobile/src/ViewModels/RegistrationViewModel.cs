/*
 * Collects an e-mail and a registration key and posts them, with the current UTC time, to the
 * remote service under the tenant authorization key. On a successful reply that carries data, it
 * stores the returned configuration and restarts the app as a registered device, using the
 * registration data it has just saved. The commands share EmailId and TenantCode, and Cancel
 * clears both. A rejected reply shows the server's first message in an alert. An exception is
 * logged and shows a generic server-error alert instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Registers the device with an organisation by its e-mail or registration key, keeps the
    /// organisation's settings and goes on to sign-in.
    /// </summary>
    public class RegistrationViewModel : BaseViewModel
    {
        public RegistrationViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter,
            IRemoteService remoteService, IImaapPersistence imaapPersistence, ILocalDataProvider localDataProvider)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            RegisterTenant = new Command(async () => await Register());
            // The assignment is chained: TenantCode is set to empty first, then EmailId takes the
            // same value, so each property raises its own change notification.
            CancelCommand = new Command(() => EmailId = TenantCode = string.Empty);
        }

        public ICommand RegisterTenant { get; }

        public ICommand CancelCommand { get; }

        private string emailId;
        public string EmailId { get => emailId; set => SetProperty(ref emailId, value); }

        private string tenantCode;
        public string TenantCode { get => tenantCode; set => SetProperty(ref tenantCode, value); }

        private async Task Register()
        {
            IsBusy = true;
            try
            {
                // The anonymous object takes its member names from the expressions, so the request
                // carries EmailId, TenantCode and DateTime under those names.
                var request = new RequestDto<object> { Data = new { EmailId, TenantCode, DateTime = DateTime.UtcNow } };
                var response = await _remoteService.RegisterTenantDetails(request, "TenantRegisterationAuthorization", App.TenantAuthorizationKey());
                // A Success status with null Data is not accepted; it falls through to the alert
                // below, like any other status.
                if (response.Status == ResponseStatus.Success && response.Data != null)
                {
                    // The configuration is stored first because StartRegistered is given the
                    // registration data that is read back from App.Database right after.
                    App.StoreApplicationConfig(response.Data, EmailId, TenantCode);
                    // Goes on as a registered device starts: sign-in, or its error page.
                    ((App)Application.Current).StartRegistered(App.Database.GetTenantRegistrationData());
                    // Returning here skips the alert, but finally still clears IsBusy.
                    return;
                }

                // If the reply has no messages, FirstOrDefault gives null and the alert is shown
                // with a null message.
                uiService.ShowNormalAlert(ImaapMobile.AlertTitle, response.ResponseMessages.FirstOrDefault()?.MessageText, uiService.GetRootPage());
            }
            catch (Exception ex)
            {
                _Logger.Error(ex, "Registration failed");
                uiService.ShowNormalAlert(ImaapMobile.TitleServerError, ImaapMobile.Message_ServerError, uiService.GetRootPage());
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
