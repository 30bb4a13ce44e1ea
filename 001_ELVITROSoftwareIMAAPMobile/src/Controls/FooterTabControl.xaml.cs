/*
 * Shows a footer tab bar that highlights the tab for the current page and navigates when a tab
 * frame is tapped. The bindable ActivePage drives the highlight: InActiveControls resets every tab
 * to its plain look, and UpdateFooterTab then marks the one active tab. Any later change to
 * ActivePage re-runs that step through OnPropertyChanged. On a tap, the frame's binding context is
 * compared against the Page names, and the page is swapped only if that tab isn't already active.
 */
#pragma warning disable 1591

namespace ELVITRO.Software.IMAAPMobile.Controls
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
    using System.Threading.Tasks;
    using ELVITRO.Software.IMAAPMobile.Services;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FooterTabControl : StackLayout
    {
        /// <summary>
        /// The tab of the page the footer sits on.
        /// </summary>
        public enum Page
        {
            None,
            Home,
            NewCrash,
            CrashRecords
        }

        IUIThreadService uiService = new UIThreadService();
        /// <summary>
        /// Defaults to None, so no tab is highlighted until a binding sets a page.
        /// </summary>
        public static readonly BindableProperty ActivePageProperty = BindableProperty.Create(nameof(ActivePage), typeof(Page), typeof(FooterTabControl), Page.None, BindingMode.OneWay);
        public Page ActivePage { get => (Page)GetValue(ActivePageProperty); set => SetValue(ActivePageProperty, value); }

        /// <summary>
        /// Hex colour given to the active tab's frame background.
        /// </summary>
        private readonly string bgColor = "3f405e";
        public FooterTabControl()
        {
            InitializeComponent();
            InActiveControls();
            // In the constructor ActivePage still holds its default None, so this highlights
            // nothing; the highlight comes from the later property change.
            UpdateFooterTab();
            newCrashFrameInactive.IsEnabled = true;
        }

        private void UpdateFooterTab()
        {
            switch (ActivePage)
            {
                case Page.None:
                    break;
                case Page.Home:
                    InActiveControls();
                    homeFrame.BackgroundColor = Color.FromHex(bgColor);
                    homeLabel.IsVisible = true;
                    break;
                case Page.NewCrash:
                    InActiveControls();
                    // The new-crash tab shows as active by hiding its inactive frame rather than
                    // by recolouring.
                    newCrashFrameInactive.IsVisible = false;
                    break;
                case Page.CrashRecords:
                    InActiveControls();
                    crashFrame.BackgroundColor = Color.FromHex(bgColor);
                    crashLabel.IsVisible = true;
                    break;
            }
        }

        private void InActiveControls()
        {
            // Runs before each highlight, so only one tab stays marked when ActivePage moves
            // between pages.
            crashFrame.BackgroundColor = homeFrame.BackgroundColor = Color.Transparent;
            newCrashFrameInactive.IsVisible = true;
            crashLabel.IsVisible = homeLabel.IsVisible = false;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ActivePageProperty.PropertyName)
                UpdateFooterTab();
        }

        public void Navigate(Object sender, EventArgs e)
        {
            var frame = sender as Frame;
            // The tapped frame's BindingContext must be a string equal to a Page name, for example
            // "Home", for any branch to match.
            string bindingContext = (string)frame.BindingContext;
            if (bindingContext.Equals(Page.Home.ToString()) && ActivePage != Page.Home)
            {
                App.ClickAnimationEffect(sender as Frame);
                uiService.ResetAndGetMasterDetailPage(new Dashboard());
            }
            else if (bindingContext.Equals(Page.NewCrash.ToString()) && ActivePage != Page.NewCrash)
            {
                loader.IsVisible = true;
                // The page choice runs off the UI thread, so ShowLoader routes its control changes
                // back through the UI service.
                Task.Run(() => {
                    ShowLoader();
                    if (Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString()))
                    {
                        uiService.SetAsRootPage(new ReportIncidentPage(0L));
                        ShowLoader(false);
                    }
                    else
                        uiService.SetAsRootPage(new CrashPrimaryPage(0L));
                });
            }
            else if (bindingContext.Equals(Page.CrashRecords.ToString()) && ActivePage != Page.CrashRecords)
            {
                App.ClickAnimationEffect(sender as Frame);
                uiService.ResetAndGetMasterDetailPage(new CrashRecordsPage());
            }
        }
        private void ShowLoader(bool isActive = true)
        {
            uiService.RunAnonymousMethod(async () =>
            {
                if (isActive)
                {
                    // Opacity is set first so the fade always starts from a known value.
                    btnAdd.Opacity = 1;
                    btnAdd.IsEnabled = false;
                    await btnAdd.FadeTo(0);
                    loader.IsEnabled = loader.IsRunning = loader.IsVisible = true;
                }
                else
                {
                    // Reverses the active case: the button fades back in and the loader stops.
                    btnAdd.Opacity = 0;
                    btnAdd.IsEnabled = true;
                    await btnAdd.FadeTo(1);
                    loader.IsEnabled = loader.IsRunning = loader.IsVisible = false;
                }
            });
        }
    }
}

#pragma warning restore 1591
