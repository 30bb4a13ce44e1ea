using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ELVITRO.Software.IMAAPMobile.Data;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.ViewModels;
using Host;
using IdentityModel.Client;
using ImaapServer;
using Microsoft.AspNetCore.Builder;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ELVITRO.Software.IMAAPMobile.Tests
{
    /// <summary>
    /// Runs the app as the host does, on a data folder of the test's own, against the server
    /// stand-in on the address of the app's settings.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        protected const string Base = "http://127.0.0.1:5080/";
        protected readonly string Folder;
        private WebApplication server;
        private int calls;
        private DateTime lastCall;

        /// <summary>
        /// Every page that appeared since the app started, in order.
        /// </summary>
        protected readonly List<Page> Appeared = new List<Page>();

        /// <summary>
        /// What the app logged in this test, shown when a wait fails.
        /// </summary>
        private static readonly List<string> Logged = new List<string>();

        protected Harness()
        {
            lock (Logged)
                Logged.Clear();
            Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Sink(new LogSink()).CreateLogger();
            StandIn.Init();
            Folder = TestData.NewFolder();
        }

        /// <summary>
        /// Starts the organisation's server; the given user is the one who signs in.
        /// </summary>
        protected void StartServer(string user = "admin")
        {
            server?.StopAsync().GetAwaiter().GetResult();
            server = ServerHost.Create(new[] { "--urls", Base.TrimEnd('/'), "--user", user });
            server.Use(async (context, next) =>
            {
                System.Threading.Interlocked.Increment(ref calls);
                try
                {
                    await next();
                }
                finally
                {
                    lastCall = DateTime.UtcNow;
                    System.Threading.Interlocked.Decrement(ref calls);
                }
            });
            server.StartAsync().GetAwaiter().GetResult();
        }

        protected T ServerState<T>() => (T)server.Services.GetService(typeof(T));

        /// <summary>
        /// Waits until the app has called the server for nothing for a second: the work its pages started in the
        /// background is done, as when a user closes the app a while after using it.
        /// </summary>
        protected async Task Settled() => await Until(Quiet);

        private bool Quiet() => calls == 0 && DateTime.UtcNow - lastCall > TimeSpan.FromSeconds(1);

        /// <summary>
        /// Puts data on the device as an earlier run left it.
        /// </summary>
        protected void OnDevice(Action<CrashDatabase> arrange)
        {
            var database = new CrashDatabase(Path.Combine(Folder, "iMaapCrashDB_3.17.db3"), null);
            arrange(database);
            database.CloseConnection();
        }

        /// <summary>
        /// The device as registration leaves it, with the organisation's addresses on this server.
        /// </summary>
        protected void Registered() => OnDevice(db => db.SaveTenantData(new ConfigurationData
        {
            CommonApiUrl = Base + "common/",
            CrashApiUrl = Base + "crash",
            IdServerUrl = Base + "id/",
            CollisionSketchUrl = Base + "sketch/",
            ImaapWebApplicationUrl = Base + "web/",
            MobileRedirectUrl = "https://app.example/AuthRedirect.html",
            EmailId = "jane@example.org",
            DateTime = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc)
        }));

        /// <summary>
        /// Starts the app on a registered device and waits until the sign-in has opened the main page.
        /// </summary>
        protected async Task<App> SignedIn()
        {
            Registered();
            var app = await Launch();
            await Until(() => app.MainPage is MainPage);
            return app;
        }

        /// <summary>
        /// A token from an earlier sign-in, expiring after the given time from now.
        /// </summary>
        protected static AuthorizeResponse Token(TimeSpan expiresIn)
        {
            string Part(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var exp = DateTimeOffset.UtcNow.Add(expiresIn).ToUnixTimeSeconds();
            var jwt = $"{Part("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Part($"{{\"sub\":\"admin\",\"name\":\"Ada Admin\",\"exp\":{exp}}}")}.";
            return new AuthorizeResponse($"https://app.example/AuthRedirect.html#access_token={jwt}&state=s");
        }

        /// <summary>
        /// Starts the app as the platform does and waits until it is idle.
        /// </summary>
        protected async Task<App> Launch()
        {
            var app = new App();
            app.PageAppearing += (sender, page) => Appeared.Add(page);
            StandIn.Start(app);
            await StandIn.Idle();
            return app;
        }

        /// <summary>
        /// Waits, while the app runs, for work it started in the background.
        /// </summary>
        protected static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 300 && !condition(); i++)
            {
                await Task.Delay(50);
                await StandIn.Idle();
            }

            Assert.True(condition(), Why());
        }

        /// <summary>
        /// Accepts the declaration of a new crash and waits until its primary page can go on. The primary page is
        /// built on a worker thread and listens for the declaration's answer only after showing it, so the answer
        /// waits until that page is on screen.
        /// </summary>
        protected static async Task Declare()
        {
            await Until(() => Screen.CurrentPage is DeclarationPage && Application.Current.MainPage is NavigationPage { CurrentPage: CrashPrimaryPage });
            await Do(() => Screen.Tap("Continue"));
            await Until(() => Screen.CurrentPage is CrashPrimaryPage page && ((CrashPrimaryViewModel)page.BindingContext).NextCommand.CanExecute(null));
        }

        /// <summary>
        /// The current page's view model has ended its work: a form page has bound its fields and taken their
        /// values as the saved ones, so input given from now on counts as a change.
        /// </summary>
        protected static bool Bound() => Screen.CurrentPage?.BindingContext is SelviVik.Xamarin.ViewModels.BaseViewModel model && !model.IsBusy;

        /// <summary>
        /// The current screen and the app's log, for a wait that failed.
        /// </summary>
        protected static string Why()
        {
            lock (Logged)
                return Screen.Describe() + "\n" + string.Join("\n", Logged);
        }

        private class LogSink : Serilog.Core.ILogEventSink
        {
            public void Emit(Serilog.Events.LogEvent logEvent)
            {
                lock (Logged)
                    Logged.Add(logEvent.RenderMessage());
            }
        }

        protected static async Task Do(Action action)
        {
            action();
            await StandIn.Idle();
        }

        protected static void Network(bool on) => StandInDevice.SetNetwork(on);

        /// <summary>
        /// Lets the app end the calls it still makes in the background before the server stops, so that none of its
        /// work reaches the next test through the app's shared state.
        /// </summary>
        public void Dispose()
        {
            if (server != null)
                StandIn.Run(async () =>
                {
                    for (var i = 0; i < 100 && !Quiet(); i++)
                        await Task.Delay(50);
                });
            server?.StopAsync().GetAwaiter().GetResult();
            server?.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
