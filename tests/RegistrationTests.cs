using System;
using System.Linq;
using System.Threading.Tasks;
using Host;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Registering the device with an organisation, and the refresh of its settings on start.
    /// </summary>
    public class RegistrationTests : Harness
    {
        [Fact]
        public void Registration_stores_the_organisations_addresses_and_opens_sign_in() => StandIn.Run(async () =>
        {
            StartServer();
            await Launch();

            await Do(() => Screen.Type("Your Organisation Email Id", "jane@example.org"));
            await Do(() => Screen.Tap("Register"));
            // Appeared keeps every page shown, so the check holds even if the login page has
            // already been replaced.
            await Until(() => Appeared.Any(page => page is LoginPage));

            var stored = App.Database.GetTenantRegistrationData();
            Assert.Equal(Base + "crash", stored.CrashApiUrl);
            Assert.Equal(Base + "id/", Store.Config.IDServerUrl);
            // The organisation's name comes from the server's registration answer.
            Assert.Equal("Demo Roads Authority", Store.StringConstants["OrganisationName"]);
        });

        [Fact]
        public void An_unknown_email_shows_the_servers_message_and_stores_nothing() => StandIn.Run(async () =>
        {
            StartServer();
            await Launch();

            await Do(() => Screen.Type("Your Organisation Email Id", "joe@unknown.net"));
            await Do(() => Screen.Tap("Register"));
            await Until(() => StandIn.Dialogs.Count > 0);

            // Dialogs are recorded as kind, title and message.
            Assert.Equal("alert: Alert | No organisation is registered for that e-mail address or registration key.", Assert.Single(StandIn.Dialogs));
            Assert.Null(App.Database.GetTenantRegistrationData());
            Assert.IsType<RegistrationScreen>(Screen.CurrentPage);
        });

        [Fact]
        public void Settings_changed_on_the_server_are_taken_on_the_next_start_and_sign_in_is_asked_again() => StandIn.Run(async () =>
        {
            StartServer();
            Registered();
            OnDevice(db =>
            {
                var config = db.GetTenantRegistrationData();
                // Backdating below the server's date makes the server's settings the newer ones,
                // as the last assertion shows.
                config.DateTime = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                db.SaveTenantData(config);
                // The token is good for an hour, so only the settings update can send the app back
                // to sign-in.
                db.SetAuthResponse(Token(TimeSpan.FromHours(1)));
            });
            // Accepting every alert also accepts the Update prompt.
            StandIn.AnswerAlert = a => true;

            await Launch();
            await Until(() => Appeared.Any(page => page is LoginPage));

            Assert.Contains(StandIn.Dialogs, d => d.StartsWith("alert: Update"));
            Assert.Equal(new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc), App.Database.GetTenantRegistrationData().DateTime.ToUniversalTime());
        });
    }
}
