/*
 * Wraps an inner WebView in a reusable view that shows a loading indicator while pages load. The
 * bindable Source property forwards each new value to the inner WebView. The IsFullScreen property
 * collapses the grid's top row. Navigation events show the loader when a page starts loading and
 * hide it when loading ends. Outside code can attach its own handlers to the same WebView events.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ELVITRO.Software.IMAAPMobile.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomWebView : ContentView
    {
        #region bindable props

        /// <summary>
        /// Each new value is pushed straight into the inner WebView, so binding a new URL starts a
        /// navigation.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source),
            typeof(UrlWebViewSource),
      typeof(CustomWebView),
            default(UrlWebViewSource),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
                ((CustomWebView)bindable).webView.Source = (UrlWebViewSource)newValue);

        public UrlWebViewSource Source
        {
            get { return (UrlWebViewSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly BindableProperty IsFullScreenProperty = BindableProperty.Create(
            nameof(IsFullScreen),
            typeof(bool),
      typeof(CustomWebView),
            default(bool),
            BindingMode.TwoWay);

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }
        #endregion

        public CustomWebView()
        {
            InitializeComponent();
            // These handlers run alongside any handlers callers attach through the Subscribe
            // methods below.
            webView.Navigating += OnNavigating;
            webView.Navigated += OnNavigated;
        }

        ~CustomWebView()
        {
            webView.Navigating -= OnNavigating;
            webView.Navigated -= OnNavigated;
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs args)
        {
            ShowLoader(true);
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            ShowLoader(false);
        }

        /// <summary>
        /// The panel, the indicator's visibility and its running state all change together, so no
        /// spinner keeps animating inside a hidden panel.
        /// </summary>
        private void ShowLoader(bool value)
        {
            loaderPanel.IsVisible = value;
            loader.IsEnabled = value;
            loader.IsRunning = value;
            loader.IsVisible = value;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only a change to true is handled here: setting row 0's height to 0 gives the WebView
            // the whole grid.
            if (IsFullScreen && propertyName == IsFullScreenProperty.PropertyName)
            {
                viewGrid.RowDefinitions[0].Height = 0;
            }
        }

        private void GoToApp(object sender, EventArgs e)
        {
            App.UIThreadService.ResetAndGetMasterDetailPage(new Dashboard());
        }

        private void OnLoaderPanelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Half the width as the radius rounds the ends fully; a panel 60 units wide gets a
            // radius of 30.
            if (e.PropertyName == VisualElement.WidthProperty.PropertyName)
                loaderPanel.CornerRadius = (float)(loaderPanel.Width / 2);
         }

        public void SubscribeNavigating(EventHandler<WebNavigatingEventArgs> navigating)
        {
            webView.Navigating += navigating;
        }

        public void SubscribeNavigated(EventHandler<WebNavigatedEventArgs> navigated)
        {
            webView.Navigated += navigated;
        }

        /// <summary>
        /// Pass the same delegate instance that was subscribed, or nothing is removed.
        /// </summary>
        public void UnSubscribeNavigating(EventHandler<WebNavigatingEventArgs> navigating)
        {
            webView.Navigating -= navigating;
        }

        public void UnSubscribeNavigated(EventHandler<WebNavigatedEventArgs> navigated)
        {
            webView.Navigated -= navigated;
        }
    }
}
