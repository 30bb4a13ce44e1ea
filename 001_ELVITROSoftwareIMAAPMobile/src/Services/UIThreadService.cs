/*
 * Moves page navigation, alerts, popups and snackbars onto the Xamarin.Forms main thread. Most
 * methods that change pages go through RunAnonymousMethod, which queues the work and returns
 * before it runs, so the change may not have happened when a call returns. The methods read or
 * replace the shared Application.Current.MainPage and App.RootPage. Some assume the main page is a
 * MasterDetailPage whose Detail is a NavigationPage. Each NavigationPage that is created or found
 * gets the same bar background colour.
 */
using System;
using System.Threading.Tasks;
using SelviVik.Xamarin.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Forms;
using XF.Material.Forms.UI.Dialogs;
using XF.Material.Forms.UI.Dialogs.Configurations;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    public class UIThreadService : IUIThreadService
    {
        public bool HasRequestedAppUpdate { get; set; }

        /// <summary>
        /// Queues the action and returns at once; an exception thrown by the action surfaces on the
        /// main thread, not to the caller.
        /// </summary>
        public void RunAnonymousMethod(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        /// <summary>
        /// Unlike RunAnonymousMethod, the returned task completes only after the action has run on
        /// the main thread, so awaiting it puts later work after the UI change.
        /// </summary>
        public Task OnUIThreadAsync(Action action)
        {
            return Device.InvokeOnMainThreadAsync(action);
        }

        /// <summary>
        /// Replaces the whole navigation tree, discarding any master-detail layout and back stack.
        /// </summary>
        public void SetAsRootPage(Page page)
        {
            RunAnonymousMethod(() => {
                Application.Current.MainPage = new NavigationPage(page)
                {
                    BarBackgroundColor = Color.FromHex("242538")
                };
            });
        }

        /// <summary>
        /// The alert task is not awaited, so this method returns before the user dismisses the
        /// alert.
        /// </summary>
        public void ShowNormalAlert(string title, string message, Page mainPage)
        {
            RunAnonymousMethod(() => {
                mainPage.DisplayAlert(title, message, ImaapMobile.OkText);
            });
        }
        /// <summary>
        /// Runs on the caller's thread, unlike the other alert method. It returns true when the
        /// accept button is pressed and false for cancel.
        /// </summary>
        public async Task<bool> ShowInteractiveAlert(string title, string message, string accept, string cancel, Page mainPage)
        {

            return await mainPage.DisplayAlert(title, message, accept, cancel);
        }

        public void PushPage(Page page, INavigation navigation)
        {
            RunAnonymousMethod(async () => {
                await navigation.PushAsync(page);
            });
        }

        /// <summary>
        /// Requires MainPage to be a MasterDetailPage; otherwise the as-cast gives null and reading
        /// Detail throws on the main thread. The PushAsync task is not awaited.
        /// </summary>
        public void PushPageToBasePage(Page page)
        {
            RunAnonymousMethod(() =>
            {
                var masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                var navigationPage = masterDetailPage.Detail;
                navigationPage.Navigation.PushAsync(page);
            });
        }


        public Page GetRootPage()
        {
            return Application.Current.MainPage;
        }

        public void ResetAndGetMasterDetailPage(Page page)
        {
            // Decides from App.RootPage rather than Application.Current.MainPage; the two are
            // compared only inside the queued action.
            var currentPage = App.RootPage;
            if (currentPage is MasterDetailPage master)
            {
                if (master.Detail is NavigationPage)
                {
                    RunAnonymousMethod(() =>
                    {
                        // If another page, such as the one set by SetUnauthorizedPage, has
                        // replaced the main page, a fresh MainPage is built around page and
                        // becomes both RootPage and MainPage. Otherwise only the detail of the
                        // existing root is swapped.
                        if (!(Application.Current.MainPage is MasterDetailPage))
                        {
                            App.RootPage = new MainPage(page);
                            Application.Current.MainPage = App.RootPage;
                        }
                        else
                        {
                            master.Detail = new NavigationPage(page)
                            {
                                BarBackgroundColor = Color.FromHex("242538")
                            };
                            
                        }
                       
                    });
                    return;
                }
            }
            else
            {
                // With no root page yet, a MainPage with no starting page is created synchronously
                // on the calling thread, and page is not used. A non-null root that is not a
                // MasterDetailPage is left unchanged, as is one whose Detail is not a
                // NavigationPage.
                if (App.RootPage == null)
                {
                    App.RootPage = new MainPage(null);
                    Application.Current.MainPage = App.RootPage; 
                }
            }
        }

        public async Task Delay(int milliseconds = 100) {
            await Task.Delay(milliseconds);
        
        }

        public void SetMainPage(Page page)
        {
            RunAnonymousMethod(() => {
                Application.Current.MainPage = page;
            });
        }


        /// <summary>
        /// Awaited on the caller's thread against the root page's modal stack, unlike the popup
        /// overload below, which is queued to the main thread.
        /// </summary>
        public async Task PushModal(Page page)
        {
            await GetRootPage().Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Any exception from the snackbar is swallowed and written to the console, so the returned
        /// task always completes without error.
        /// </summary>
        public async Task ShowSnackbar(string message, int duration = 5000)
        {
            try
            {
                await MaterialDialog.Instance.SnackbarAsync(message: message,
                     actionButtonText: ImaapMobile.Ok,
                     msDuration: duration,
                     configuration: new MaterialSnackbarConfiguration { TintColor = Color.FromHex("ea5b18") }
                       );

            }
            catch
            {
                System.Console.WriteLine("Multiple snackbar called simultaneously");
            }

        }

        /// <summary>
        /// Returns the stack of the NavigationPage, or the detail stack of a master-detail page, or
        /// null for any other main page. The detail is cast to NavigationPage, so a master-detail
        /// page with another detail type throws InvalidCastException. The bar is also recoloured as
        /// a side effect.
        /// </summary>
        public INavigation GetCurrentNavigation(bool fromRoot = true)
        {
            if (Application.Current.MainPage is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = Color.FromHex("242538");
                return navigationPage.Navigation;
            }
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
            {
                ((NavigationPage)masterDetailPage.Detail).BarBackgroundColor = Color.FromHex("242538");
                return masterDetailPage.Detail.Navigation;
            }

            return null;
        }

        /// <summary>
        /// Pops the top Rg.Plugins.Popup page without waiting for the pop to finish.
        /// </summary>
        public void CloseModal(bool showAnimation = true)
        {
            RunAnonymousMethod(() => {
                PopupNavigation.Instance.PopAsync(showAnimation);
            });
        }

        public void PushModal(PopupPage page, bool animate = true) {
            RunAnonymousMethod(() => {
                PopupNavigation.Instance.PushAsync(page, true);
            });
           
        }

        /// <summary>
        /// Sets the page directly as the main page, not inside a NavigationPage, so it has no
        /// navigation bar or back stack.
        /// </summary>
        public void SetUnauthorizedPage()
        {
            SetMainPage(new AccessDeniedPage());
        }
    }
}
