// Xamarin.Forms platform stand-in for this project: it plays the part a phone's platform (Forms.Init and the renderers)
// plays, so the app runs off a phone, in the host program and in the tests: platform services, a one-thread main loop,
// dialogs, IsPlatformEnabled, focus, Appearing/Disappearing on navigation, and the web view's browser part.
#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>A dialog the app opened (alert, sheet or prompt) that waits for the user.</summary>
    public sealed class Dialog
    {
        internal readonly Action<string> Reply;

        internal Dialog(string kind, string title, string message, string cancel, IEnumerable<string> buttons, Action<string> reply)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Cancel = cancel;
            Buttons = buttons.Where(b => b != null).ToList();
            Reply = reply;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string Cancel { get; }
        public IReadOnlyList<string> Buttons { get; }

        public override string ToString() => $"{Kind}: {Title} | {Message ?? string.Join(", ", Buttons)}";
    }

    public static class StandIn
    {
        public static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 360, 640);

        /// <summary>Every dialog the app opened since Init, as "alert: Title | Message".</summary>
        public static List<string> Dialogs { get; } = new List<string>();

        /// <summary>Dialogs waiting for the user (those whose Answer function is null), oldest first.</summary>
        public static List<Dialog> Pending { get; } = new List<Dialog>();

        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Answer each dialog at once (tests); set to null to leave it pending until Answer (the program).</summary>
        public static Func<AlertArguments, bool> AnswerAlert;
        public static Func<ActionSheetArguments, string> AnswerSheet;
        public static Func<PromptArguments, string> AnswerPrompt;

        /// <summary>The web view's answer to EvaluateJavaScriptAsync(script); null by default.</summary>
        public static Func<string, string> AnswerJavaScript;

        /// <summary>The open popup pages, bottom to top, and how to close the top one (Init points them at the
        /// Rg.Plugins.Popup stand-in; the popups are shown over the page and found by Screen).</summary>
        public static Func<IEnumerable<Page>> Popups;
        public static Func<Task> PopPopup;

        public static Application App { get; private set; }

        internal static MainLoop Loop = new MainLoop();
        static readonly object Subscriber = new object();
        static readonly Dictionary<WebView, string> WebUrls = new Dictionary<WebView, string>();
        static readonly Dictionary<WebView, int> WebLoads = new Dictionary<WebView, int>();
        static List<Page> shown = new List<Page>();
        static Page[] popupsSeen = new Page[0];
        static CookieContainer cookies = new CookieContainer();
        static VisualElement focused;

        /// <summary>Clears all static state and installs the platform (instead of Forms.Init), and a fresh device.</summary>
        public static void Init(string platform = Device.Android)
        {
            Loop = new MainLoop();
            App = null;
            shown = new List<Page>();
            popupsSeen = new Page[0];
            cookies = new CookieContainer();
            focused = null;
            Dialogs.Clear();
            Pending.Clear();
            OpenedUris.Clear();
            WebUrls.Clear();
            WebLoads.Clear();
            AnswerAlert = a => false;
            AnswerSheet = s => s.Cancel;
            AnswerPrompt = p => null;
            AnswerJavaScript = s => null;
            Application.ClearCurrent();
            Device.PlatformServices = new Services(platform);
            // Loaded before DependencyService looks for services: it holds the loader of XAML style sheets.
            AppDomain.CurrentDomain.Load(typeof(Xamarin.Forms.Xaml.Extensions).Assembly.GetName());
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Resources());
            DependencyService.RegisterSingleton<IDeserializer>(new MemoryProperties());
            DependencyService.RegisterSingleton<ELVITRO.Software.IMAAPMobile.Interfaces.IPermissionService>(new PermissionService());
            DependencyService.RegisterSingleton<ELVITRO.Software.IMAAPMobile.Interfaces.IAttachmentLoader>(new AttachmentViewer());
            AttachmentViewer.Opened.Clear();
            StandInDevice.Reset();
            while (PopupNavigation.Instance.PopupStack.Count > 0) // left open by an earlier run
                PopupNavigation.Instance.PopAsync();
            Popups = () => PopupNavigation.Instance.PopupStack;
            PopPopup = () => PopupNavigation.Instance.PopAsync();

            MessagingCenter.Unsubscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, a) => Open(
                new Dialog("alert", a.Title, a.Message, a.Cancel, new[] { a.Accept, a.Cancel }, b => a.SetResult(b != null && b == a.Accept)),
                AnswerAlert == null ? null : (Action)(() => a.SetResult(AnswerAlert(a)))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, a) => Open(
                new Dialog("sheet", a.Title, null, a.Cancel, new[] { a.Destruction }.Concat(a.Buttons ?? new string[0]).Concat(new[] { a.Cancel }), a.SetResult),
                AnswerSheet == null ? null : (Action)(() => a.SetResult(AnswerSheet(a)))));
            MessagingCenter.Subscribe<Page, PromptArguments>(Subscriber, Page.PromptSignalName, (page, a) => Open(
                new Dialog("prompt", a.Title, a.Message, a.Cancel, new[] { a.Accept, a.Cancel },
                    b => a.SetResult(b == a.Cancel ? null : b == a.Accept ? a.InitialValue ?? string.Empty : b)),
                AnswerPrompt == null ? null : (Action)(() => a.SetResult(AnswerPrompt(a)))));
        }

        static void Open(Dialog dialog, Action answerNow)
        {
            Dialogs.Add(dialog.ToString());
            if (answerNow != null)
                Loop.Enqueue(answerNow); // the user answers a moment later, as on a phone
            else
                Pending.Add(dialog);
        }

        /// <summary>Answers the newest pending dialog with one of its buttons (a prompt: with the text typed and accepted).</summary>
        public static void Answer(string text)
        {
            var dialog = Pending.LastOrDefault() ?? throw new ScreenException("No dialog is open.");
            var button = dialog.Buttons.FirstOrDefault(b => string.Equals(b.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (button == null && dialog.Kind != "prompt")
                throw new ScreenException($"The {dialog.Kind} has no button \"{text}\"; it has: {string.Join(", ", dialog.Buttons)}");
            Pending.Remove(dialog);
            dialog.Reply(button ?? text);
        }

        /// <summary>Sends start to the app and shows its MainPage; from then on follows its navigation.</summary>
        public static void Start(Application app)
        {
            App = app;
            app.DescendantAdded += (s, e) => Attach(e.Element);
            app.ModalPushed += (s, e) => { AttachTree(e.Modal); Refresh(); };
            app.ModalPopped += (s, e) => Refresh();
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    AttachTree(app.MainPage);
                    Refresh();
                }
            };
            AttachTree(app.MainPage);
            app.SendStart();
            Refresh();
        }

        /// <summary>The pages now on screen, outermost first: the top modal page (or MainPage), the pages it holds, popups.</summary>
        public static IReadOnlyList<Page> Shown => shown;

        /// <summary>Sends Disappearing to pages that left the screen and Appearing to pages that came on it, and lays out.</summary>
        public static void Refresh()
        {
            if (App == null)
                return;
            var modals = App.MainPage?.Navigation.ModalStack;
            var top = modals?.Count > 0 ? modals.Last() : App.MainPage;
            var now = new List<Page>();
            Collect(top, now);
            popupsSeen = Popups?.Invoke()?.ToArray() ?? new Page[0];
            foreach (var popup in popupsSeen)
            {
                AttachTree(popup);
                Collect(popup, now);
            }

            var before = shown;
            shown = now;
            foreach (var page in before.Where(p => !now.Contains(p)).Reverse())
                page.SendDisappearing();
            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                if (shown.Contains(page)) // an Appearing handler may have navigated on
                    page.SendAppearing();
            }

            foreach (var page in now.Where(p => p == top || p.Parent == null || p.Parent is Application))
            {
                if (page.Bounds != ScreenBounds)
                    page.Layout(ScreenBounds);
                else
                    page.ForceLayout();
            }
        }

        /// <summary>Refreshes when a popup was opened or closed since the last look.</summary>
        internal static void CheckPopups()
        {
            if (App != null && !(Popups?.Invoke() ?? Enumerable.Empty<Page>()).SequenceEqual(popupsSeen))
                Refresh();
        }

        static void Collect(Page page, List<Page> into)
        {
            if (page == null)
                return;
            into.Add(page);
            if (page is FlyoutPage flyout)
            {
                Collect(flyout.Flyout, into);
                Collect(flyout.Detail, into);
            }
            else if (page is IPageContainer<Page> container)
                Collect(container.CurrentPage, into);
        }

        static void AttachTree(Element element)
        {
            if (element == null)
                return;
            Attach(element);
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                AttachTree(child);
        }

        /// <summary>What a renderer does when it is created for an element.</summary>
        static void Attach(Element element)
        {
            if (!(element is VisualElement visual) || visual.IsPlatformEnabled)
                return;
            visual.IsPlatformEnabled = true;
            visual.FocusChangeRequested += OnFocusChangeRequested;
            if (element is NavigationPage || element is FlyoutPage || element is TabbedPage)
            {
                element.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout")
                        Refresh();
                };
            }

            if (element is WebView web)
            {
                web.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        Browse(web);
                };
                ((IWebViewController)web).EvaluateJavaScriptRequested += script => Task.FromResult(AnswerJavaScript?.Invoke(script));
                Browse(web);
            }
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var element = (VisualElement)sender;
            if (args.Focus && focused != element)
                focused?.Unfocus();
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
            focused = args.Focus ? element : focused == element ? null : focused;
            args.Result = true;
        }

        /// <summary>The URL the web view is at (null before it loaded anything).</summary>
        public static string UrlOf(WebView web) => WebUrls.TryGetValue(web, out var url) ? url : null;

        /// <summary>The browser: follows a local URL hop by hop, raising Navigating for each and Navigated at the end.</summary>
        static async void Browse(WebView web)
        {
            if (!(web.Source is UrlWebViewSource source) || string.IsNullOrEmpty(source.Url))
                return;
            var load = WebLoads[web] = (WebLoads.TryGetValue(web, out var n) ? n : 0) + 1;
            var url = source.Url;
            using (var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = web.Cookies ?? cookies }))
            {
                for (var hop = 0; hop < 20; hop++)
                {
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                    web.SendNavigating(navigating);
                    if (navigating.Cancel || WebLoads[web] != load)
                        return;
                    WebUrls[web] = url;
                    var result = WebNavigationResult.Failure;
                    if (IsLocal(url))
                    {
                        try
                        {
                            var response = await http.GetAsync(url);
                            if (WebLoads[web] != load)
                                return;
                            var status = (int)response.StatusCode;
                            if (status >= 300 && status < 400 && response.Headers.Location != null)
                            {
                                url = new Uri(new Uri(url), response.Headers.Location).AbsoluteUri;
                                continue;
                            }

                            result = WebNavigationResult.Success;
                        }
                        catch (HttpRequestException)
                        {
                        }
                    }

                    web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
                    return;
                }
            }
        }

        internal static bool IsLocal(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https")
            && (uri.Host == "127.0.0.1" || uri.Host == "localhost");

        /// <summary>Makes this thread the main thread and pumps it until the body and the work it set going are done.</summary>
        public static void Run(Func<Task> body, TimeSpan? timeout = null)
        {
            var loop = Loop;
            var saved = SynchronizationContext.Current;
            loop.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(loop);
            try
            {
                Task task = null;
                loop.Enqueue(() => task = BodyThenIdle(body));
                var limit = timeout ?? TimeSpan.FromSeconds(30);
                var watch = Stopwatch.StartNew();
                while (task == null || !task.IsCompleted)
                {
                    if (limit != Timeout.InfiniteTimeSpan && watch.Elapsed > limit)
                        throw new TimeoutException($"StandIn.Run did not finish in {limit.TotalSeconds} s: {loop.Count} queued, {loop.Operations} async handlers running, {Pending.Count} dialogs pending.");
                    if (loop.TryTake(100, out var work))
                    {
                        work();
                        CheckPopups();
                    }
                }

                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
                loop.Thread = null;
            }
        }

        static async Task BodyThenIdle(Func<Task> body)
        {
            await body();
            await Idle();
        }

        /// <summary>Waits (on the main loop) until queued work and async handlers are done, or only wait for the user;
        /// false if that did not happen within max (default 30 s).</summary>
        public static async Task<bool> Idle(TimeSpan? max = null)
        {
            var watch = Stopwatch.StartNew();
            var quiet = 0;
            while (watch.Elapsed < (max ?? TimeSpan.FromSeconds(30)))
            {
                if (Loop.Count > 0)
                {
                    quiet = 0;
                    await Task.Yield();
                    continue;
                }

                if (Loop.Operations > 0 && Pending.Count == 0)
                    quiet = 0;
                else if (++quiet >= 3)
                    return true;
                await Task.Delay(5);
            }

            return false;
        }
    }

    /// <summary>The main thread's queue, and the SynchronizationContext that sends awaits back to it.</summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly Queue<Action> queue = new Queue<Action>();
        public Thread Thread;
        public int Operations;

        public int Count
        {
            get { lock (queue) return queue.Count; }
        }

        public void Enqueue(Action work)
        {
            lock (queue)
            {
                queue.Enqueue(work);
                Monitor.Pulse(queue);
            }
        }

        public bool TryTake(int milliseconds, out Action work)
        {
            lock (queue)
            {
                if (queue.Count == 0)
                    Monitor.Wait(queue, milliseconds);
                work = queue.Count > 0 ? queue.Dequeue() : null;
                return work != null;
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }

            error?.Throw();
        }

        public override void OperationStarted() => Interlocked.Increment(ref Operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref Operations);

        public override SynchronizationContext CreateCopy() => this;
    }

    sealed class Services : IPlatformServices
    {
        public Services(string platform) => RuntimePlatform = platform;

        public string RuntimePlatform { get; }

        public bool IsInvokeRequired => Thread.CurrentThread != StandIn.Loop.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => StandIn.Loop.Enqueue(action);

        public Ticker CreateTicker() => new InstantTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (!StandIn.IsLocal(uri.AbsoluteUri))
                return null; // this machine reaches no other host
            using (var http = new HttpClient())
                return new MemoryStream(await http.GetByteArrayAsync(uri));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new NoCache();

        public void OpenUriAction(Uri uri) => StandIn.OpenedUris.Add(uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Arm(StandIn.Loop, interval, callback);

        static void Arm(MainLoop loop, TimeSpan interval, Func<bool> callback) =>
            Task.Delay(interval).ContinueWith(
                _ => loop.Enqueue(() => { if (callback()) Arm(loop, interval, callback); }), TaskScheduler.Default);

        public void QuitApplication()
        {
        }

        /// <summary>A crude text measure: 0.55 em a character, 1.4 em a line, wrapped to the width given.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            switch (view)
            {
                case Label l: text = l.FormattedText?.ToString() ?? l.Text; break;
                case Button b: text = b.Text; break;
                case Entry e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; break;
                case Editor e: text = string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text; break;
                case SearchBar s: text = string.IsNullOrEmpty(s.Text) ? s.Placeholder : s.Text; break;
                case Picker p: text = p.SelectedItem?.ToString() ?? p.Title; break;
                case DatePicker d: text = d.Date.ToString(d.Format); break;
                case TimePicker t: text = t.Time.ToString(); break;
                default: return new SizeRequest(new Size(40, 40));
            }

            var em = view.GetValue(Label.FontSizeProperty) is double size && size > 0 ? size : 14;
            double width = (text ?? string.Empty).Length * 0.55 * em, height = 1.4 * em;
            if (widthConstraint > 0 && width > widthConstraint && !double.IsInfinity(widthConstraint))
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }

            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>The image cache UriImageSource opens when first used: it keeps nothing (there are no image renderers here).</summary>
    sealed class NoCache : IIsolatedStorageFile
    {
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
    }

    /// <summary>Runs animations to their end at once, in 16 ms steps.</summary>
    sealed class InstantTicker : Ticker
    {
        bool on;

        protected override void EnableTimer()
        {
            if (on)
                return;
            on = true;
            for (var step = 0; on && step < 100000; step++)
                SendSignals(16);
            on = false;
        }

        protected override void DisableTimer() => on = false;
    }

    sealed class Info : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(StandIn.ScreenBounds.Width, StandIn.ScreenBounds.Height);

        public override double ScalingFactor => 3;
    }

    sealed class Resources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 16);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }

    sealed class MemoryProperties : IDeserializer
    {
        IDictionary<string, object> saved = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            saved = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }
}
