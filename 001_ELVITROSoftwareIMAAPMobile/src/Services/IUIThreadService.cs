using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// Contract for work that must run on the UI thread, such as navigation, alerts, modal pages
    /// and snackbars. View models call through this interface so they never touch Xamarin.Forms
    /// page state directly from a background thread.
    /// </summary>
    public interface IUIThreadService
    {
        /// <summary>
        /// Flag that records whether an app update has already been asked for during this run. It
        /// lets a prompt be shown only once per session. The interface itself does not reset the
        /// value; it keeps whatever was last assigned.
        /// </summary>
        bool HasRequestedAppUpdate { get; set; }
        /// <summary>
        /// this function runs the anonymous function passed in the UI thread
        /// </summary>
        /// <param name="action">Represents the function that needs to be invoked through this function.</param>
        void RunAnonymousMethod (System.Action action);

        /// <summary>
        /// this function runs the task anonymous function in the UI thread asynchronously.
        /// </summary>
        /// <param name="action">Reprresents the task function that needs to be invoked through this function.</param>
        /// <returns></returns>
        Task OnUIThreadAsync(System.Action action);

        /// <summary>
        /// Sets the current XAML Page as root which means the page with absolutely no header.
        /// </summary>
        /// <param name="page">Represents the page that needs to be set as root</param>
        void SetAsRootPage(Page page);

        /// <summary>
        /// Gets the root page.
        /// </summary>
        /// <returns>The root page.</returns>
        Page GetRootPage();

        /// <summary>
        /// Shows seh native momnile normal alert which you can use for information popups.
        /// </summary>
        /// <param name="title">Denotes the title that needs to be given in the Alert.</param>
        /// <param name="message">Denotes the message that needs to be given in the Alert.</param>
        /// <param name="mainPage">Denotes the current mainpage of the application.</param>
        void ShowNormalAlert(string title, string message, Page mainPage);

        /// <summary>
        /// Shows the native mobile interactive alert
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="accept"></param>
        /// <param name="cancel"></param>
        /// <param name="mainPage"></param>
        /// <returns></returns>
        Task<bool> ShowInteractiveAlert(string title, string message, string accept, string cancel, Page mainPage);

        /// <summary>
        /// Pushes a new xaml page to the existing navigation stack
        /// </summary>
        /// <param name="page">The parameter to be navigated</param>
        /// <param name="navigation">the curent navigation object</param>
        void PushPage(Page page, INavigation navigation);

        /// <summary>
        /// Pushes the page to base page, which would be the root page of the application 
        /// </summary>
        /// <param name="page">Page to be pushed to the base page of the application.</param>
        void PushPageToBasePage(Page page);

        /// <summary>
        /// this function resets the entire navigation stack and gets the master detail page. This would be called after a login
        /// operation to take the person to the logged in application.
        /// </summary>
        /// <param name="page">page contains the login page object.</param>
        void ResetAndGetMasterDetailPage(Page page);

        /// <summary>
        /// Awaitable pause that defaults to 100 milliseconds. Callers use it to give the UI time to
        /// settle between navigation steps.
        /// </summary>
        System.Threading.Tasks.Task Delay(int milliseconds = 100);

        /// <summary>
        /// this functions sets the open page as the current Main page
        /// </summary>
        /// <param name="page">this parameter contains the object of the page to be navigated</param>
        void SetMainPage(Page page);

        /// <summary>
        /// this function opens the page in an modal stack
        /// </summary>
        /// <param name="page">this paramter contains the page object that needs to be loaded in a modal popup</param>
        /// <returns></returns>
        Task PushModal(Page page);

        /// <summary>
        /// Shows the snackbar message.
        /// </summary>
        /// <param name="message">Message to be shown.</param>
        Task ShowSnackbar(string message, int duration = 5000);

        /// <summary>
        /// Returns the navigation object to push pages onto. By default it is taken from the root
        /// page. Passing false picks another source, which matters while a modal page is open,
        /// because a page pushed onto the root stack would then sit behind that modal.
        /// </summary>
        INavigation GetCurrentNavigation(bool fromRoot = true);
        /// <summary>
        /// Closes the top modal page. Animation is shown unless the caller passes false.
        /// </summary>
        void CloseModal(bool showAnimation = true);
        /// <summary>
        /// Overload that shows an Rg.Plugins.Popup page instead of a Xamarin.Forms modal. It
        /// returns void, so a caller cannot await the popup appearing.
        /// </summary>
        void PushModal(PopupPage page, bool animate = true);

        /// <summary>
        /// Moves the user to the page shown when a session is no longer authorised.
        /// </summary>
        void SetUnauthorizedPage();
    }
}
