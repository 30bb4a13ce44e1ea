/*
 * Each test sets up server and device state, launches the app and checks the page it lands on and
 * what App.Database holds afterwards. A full sign-in is checked by reading back the access token,
 * the user name, the component privileges and the lookup data. The offline tests clear the token
 * and cut the network, so the launch stops at LoginErrorPage, which offers Go Offline only after
 * an earlier sign-in. The sign-out test taps Logout and expects LoginPage after LogoutPage.
 */
using System;
using System.Linq;
using ELVITRO.Software.IMAAPMobile.Views;
using Host;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Sign-in through the identity server's web page, offline sign-in and sign-out.
    /// </summary>
    public class SignInTests : Harness
    {
        [Fact]
        public void Sign_in_stores_the_token_and_the_master_data_and_opens_the_dashboard() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            Registered();

            var app = await Launch();
            // Launch can return before the sign-in finishes, so the test waits for MainPage before
            // reading the store.
            await Until(() => app.MainPage is MainPage);

            Assert.True(App.AuthSvc.IsValid);
            Assert.True(App.Database.GetAuthResponse().AccessToken.Length > 0);
            Assert.Equal("Robin Reporter", App.Database.GetUserPrivilege().UserName);
            // Privileges are stored as strings, so the enum is compared by its name.
            Assert.Contains(ComponentPrivilege.RecordsListing.ToString(), App.Database.GetComponentPrivileges());
            Assert.NotEmpty(App.Database.GetAllLookupDetailsWithChildren());
            Assert.IsType<Dashboard>(((NavigationPage)((MainPage)app.MainPage).Detail).CurrentPage);
        });

        [Fact]
        public void A_user_without_a_role_gets_the_unauthorized_page() => StandIn.Run(async () =>
        {
            // The "guest" user is the one without a role, so the app lands on UnAuthorizedPage
            // instead of MainPage.
            StartServer("guest");
            Registered();

            var app = await Launch();
            await Until(() => app.MainPage is UnAuthorizedPage);
        });

        [Fact]
        public void Offline_the_dashboard_opens_from_an_earlier_sign_in() => StandIn.Run(async () =>
        {
            StartServer("reporter");
            var app = await SignedIn();
            // Waiting first lets the sign-in finish storing its data, so only the token is missing
            // on the next launch.
            await Settled();
            await App.AuthSvc.ClearToken();
            Network(false);

            app = await Launch();
            // The server cannot be reached with the network off and no token is left, so the
            // launch stops on the error page.
            Assert.IsType<LoginErrorPage>(app.MainPage);
            await Do(() => Screen.Tap("Go Offline"));

            Assert.IsType<Dashboard>(((NavigationPage)((MainPage)app.MainPage).Detail).CurrentPage);
        });

        [Fact]
        public void Offline_sign_in_is_not_offered_without_an_earlier_sign_in() => StandIn.Run(async () =>
        {
            Registered();
            Network(false);

            var app = await Launch();

            Assert.IsType<LoginErrorPage>(app.MainPage);
            // Without a stored earlier sign-in there is nothing to open offline, so the error page
            // must not show the button.
            Assert.DoesNotContain("Go Offline", Screen.Describe());
        });

        [Fact]
        public void Sign_out_ends_the_session_clears_the_token_and_asks_to_sign_in_again() => StandIn.Run(async () =>
        {
            StartServer();
            var app = await SignedIn();

            ((MainPage)app.MainPage).IsPresented = true;
            await Do(() => Screen.Tap("Logout"));
            // SkipWhile drops every page before the first LogoutPage. A LoginPage therefore counts
            // only if it appeared after the logout, not the one from the earlier sign-in.
            await Until(() => Appeared.SkipWhile(page => !(page is LogoutPage)).Any(page => page is LoginPage));

            // After sign-out the stored last auth response reads as the text "null".
            Assert.Equal("null", App.Database.GetLastAuthResponse());
        });
    }
}
