/*
 * Each test sets the stored state (nothing, a registered device, or a registered device with a
 * token valid for an hour) and whether the identity server answers. It then checks the first page
 * the app shows.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// The first page follows the stored state as App.Initialise decides.
    /// </summary>
    public class StartTests : Harness
    {
        [Fact]
        public void A_new_device_opens_the_registration_screen() => StandIn.Run(async () =>
        {
            await Launch();

            Assert.IsType<RegistrationScreen>(Screen.CurrentPage);
            Assert.Contains("Registration Key", Screen.Describe());
        });

        [Fact]
        public void A_registered_device_without_a_token_opens_sign_in_when_the_identity_server_answers() => StandIn.Run(async () =>
        {
            StartServer();
            Registered();

            // The App is built directly, without Launch, and its MainPage is checked at once, so
            // the sign-in page must already be chosen when the constructor returns.
            var app = new App();

            Assert.IsType<LoginPage>(app.MainPage);
        });

        [Fact]
        public void A_registered_device_opens_the_error_page_when_the_identity_server_does_not_answer() => StandIn.Run(async () =>
        {
            // No server is started here, so the identity server does not answer.
            Registered();

            var app = await Launch();

            Assert.IsType<LoginErrorPage>(app.MainPage);
        });

        [Fact]
        public void A_valid_token_opens_the_dashboard() => StandIn.Run(async () =>
        {
            Registered();
            // The token is valid for one hour and the network is off, so the dashboard can only
            // come from the stored token.
            OnDevice(db => db.SetAuthResponse(Token(TimeSpan.FromHours(1))));
            Network(false);

            var app = await Launch();

            var main = Assert.IsType<MainPage>(app.MainPage);
            Assert.IsType<Dashboard>(((NavigationPage)main.Detail).CurrentPage);
        });
    }
}
