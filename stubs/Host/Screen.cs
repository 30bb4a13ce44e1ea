// Xamarin.Forms platform stand-in for this project: the screen. It reads what the pages on screen show, as text, and
// acts on it as a finger would (tap, type, pick, back, answer a dialog); used by the host program and the tests.
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    /// <summary>What the user asked for is not on screen or cannot be done there (not an error of the app).</summary>
    public sealed class ScreenException : Exception
    {
        public ScreenException(string message)
            : base(message)
        {
        }
    }

    public static class Screen
    {
        /// <summary>One thing the screen shows: its line, the text it is found by, and what a tap on it does.</summary>
        sealed class Item
        {
            public Element Element;
            public string Line;
            public string Text;
            public Action Tap;
            public bool InRow;
        }

        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realized =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>The page the user looks at: the top popup, else the top modal page (or MainPage), followed down
        /// through NavigationPage.CurrentPage, FlyoutPage.Detail and TabbedPage.CurrentPage.</summary>
        public static Page CurrentPage => Pages().LastOrDefault();

        /// <summary>The pages whose content is on screen: an open flyout (menu) first, then the current page.</summary>
        static List<Page> Pages()
        {
            StandIn.CheckPopups();
            var pages = new List<Page>();
            var popup = StandIn.Popups?.Invoke()?.LastOrDefault();
            var modals = StandIn.App?.MainPage?.Navigation.ModalStack;
            var page = popup ?? (modals?.Count > 0 ? modals.Last() : StandIn.App?.MainPage);
            while (page != null)
            {
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented)
                        pages.Add(Leaf(flyout.Flyout));
                    page = flyout.Detail;
                }
                else if (page is IPageContainer<Page> container && container.CurrentPage != null)
                    page = container.CurrentPage;
                else
                {
                    pages.Add(page);
                    break;
                }
            }

            return pages;
        }

        static Page Leaf(Page page) =>
            page is IPageContainer<Page> container && container.CurrentPage != null ? Leaf(container.CurrentPage) : page;

        /// <summary>What the screen shows, one thing a line: page title, texts, fields, buttons, list rows, dialogs.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            foreach (var page in Pages())
            {
                text.AppendLine($"== {page.Title} ({page.GetType().Name})");
                var items = Items(page);
                foreach (var item in items.Where(i => !i.InRow))
                    text.AppendLine(item.Line);
            }

            foreach (var dialog in StandIn.Pending)
            {
                text.AppendLine($"!! {dialog.Kind}: {dialog.Title}" + (dialog.Message == null ? string.Empty : $" | {dialog.Message}"));
                text.AppendLine("   " + string.Join(" ", dialog.Buttons.Select(b => $"[{b}]")));
            }

            return text.ToString();
        }

        /// <summary>Taps the thing showing this text: a button, a view with a tap gesture, a list row, a toolbar or
        /// swipe item; with a dialog open, the dialog's button.</summary>
        public static void Tap(string text)
        {
            if (StandIn.Pending.Count > 0)
            {
                StandIn.Answer(text);
                return;
            }

            // "Add #2": the second thing showing "Add", where the screen shows it more than once.
            var hash = text.LastIndexOf(" #", StringComparison.Ordinal);
            if (hash > 0 && int.TryParse(text.Substring(hash + 2), out var nth) && nth > 0)
                text = text.Substring(0, hash);
            else
                nth = 1;
            var items = AllItems().Where(i => i.Tap != null).ToList();
            var item = items.Where(i => Same(i.Text, text)).Skip(nth - 1).FirstOrDefault() ?? items.FirstOrDefault(i => Has(i.Text, text))
                ?? throw new ScreenException($"Nothing to tap shows \"{text}\".");
            if (item.Element is VisualElement visual && !visual.IsEnabled)
                throw new ScreenException($"\"{text}\" is disabled.");
            item.Tap();
        }

        /// <summary>Types into the entry or editor whose placeholder, or whose label just before it, is this text.</summary>
        public static void Type(string field, string text)
        {
            var input = (InputView)Field(field, e => e is InputView);
            if (!input.IsEnabled || input.IsReadOnly)
                throw new ScreenException($"\"{field}\" does not take input.");
            if (text.Length > input.MaxLength)
                text = text.Substring(0, input.MaxLength);
            input.Focus();
            input.Text = text;
            if (input is SearchBar search)
                search.OnSearchButtonPressed();
            input.Unfocus();
        }

        /// <summary>Picks a value in the picker (by title or label), or sets a date or time picker (by label).</summary>
        public static void Pick(string field, string value)
        {
            var picker = (View)Field(field, e => e is Picker || e is DatePicker || e is TimePicker);
            if (!picker.IsEnabled)
                throw new ScreenException($"\"{field}\" is disabled.");
            picker.Focus();
            switch (picker)
            {
                case Picker p:
                    var index = p.Items.ToList().FindIndex(i => Same(i, value));
                    if (index < 0)
                        index = p.Items.ToList().FindIndex(i => Has(i, value));
                    if (index < 0)
                        throw new ScreenException($"\"{field}\" has no \"{value}\"; it has: {string.Join(", ", p.Items)}");
                    p.SelectedIndex = index;
                    break;
                case DatePicker d:
                    d.Date = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                        ? day.Date : throw new ScreenException($"\"{value}\" is not a date (e.g. 2024-05-31).");
                    break;
                case TimePicker t:
                    t.Time = TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time)
                        ? time : throw new ScreenException($"\"{value}\" is not a time (e.g. 14:30).");
                    break;
            }

            picker.Unfocus();
        }

        /// <summary>Answers the open dialog with this button (a prompt: with this text).</summary>
        public static void Answer(string button) => StandIn.Answer(button);

        /// <summary>The map on screen (a finger taps it, taps a marker or moves the camera through its host calls).</summary>
        public static Naxam.Controls.Forms.MapView Map =>
            AllItems().Select(i => i.Element).OfType<Naxam.Controls.Forms.MapView>().FirstOrDefault() ?? throw new ScreenException("No map is on screen.");

        /// <summary>The drawing canvas on screen, or null.</summary>
        public static SKCanvasView Canvas => AllItems().Select(i => i.Element).OfType<SKCanvasView>().FirstOrDefault();

        /// <summary>A finger at this point of the screen: a canvas there takes it as a touch at that point of its own
        /// (pressed, then released); elsewhere the tap gesture of what is there, or of the nearest view holding it.</summary>
        public static void Touch(Point point)
        {
            var hit = HitTest(CurrentPage ?? throw new ScreenException("Nothing is on screen."), point);
            if (hit is SKCanvasView canvas)
            {
                var corner = OnScreen(canvas);
                var location = new SKPoint((float)(point.X - corner.X), (float)(point.Y - corner.Y));
                if (!canvas.SendTouch(SKTouchAction.Pressed, location))
                    throw new ScreenException("The canvas takes no touch.");
                canvas.SendTouch(SKTouchAction.Released, location);
                return;
            }

            (TapOf(hit as View) ?? throw new ScreenException($"Nothing at {point.X}, {point.Y} takes a tap; tap things by their text."))();
        }

        /// <summary>The topmost visible element holding the point (later children lie over earlier ones).</summary>
        static Element HitTest(Element element, Point point)
        {
            var child = ((IElementController)element).LogicalChildren.Reverse().OfType<View>()
                .FirstOrDefault(v => v.IsVisible && new Rectangle(OnScreen(v), v.Bounds.Size).Contains(point));
            return child == null ? element : HitTest(child, point);
        }

        /// <summary>Where a view's top left corner is on the screen.</summary>
        static Point OnScreen(VisualElement view)
        {
            var at = view.Bounds.Location;
            for (var parent = view.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
                at = at.Offset(parent.X - ((parent as ScrollView)?.ScrollX ?? 0), parent.Y - ((parent as ScrollView)?.ScrollY ?? 0));
            return at;
        }

        /// <summary>The back button: closes a dialog or popup, else goes to the top page (modal pages are popped if it
        /// does not handle it). False when nothing handled it (on a phone the app would close).</summary>
        public static bool Back()
        {
            if (StandIn.Pending.Count > 0)
            {
                StandIn.Answer(StandIn.Pending.Last().Cancel ?? StandIn.Pending.Last().Buttons.Last());
                return true;
            }

            var popup = StandIn.Popups?.Invoke()?.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                    StandIn.PopPopup?.Invoke();
                return true;
            }

            var app = StandIn.App;
            var modals = app?.MainPage?.Navigation.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals.Last().SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
                return true;
            }

            return app?.MainPage?.SendBackButtonPressed() ?? false;
        }

        static List<Item> AllItems()
        {
            var items = new List<Item>();
            foreach (var page in Pages())
                items.AddRange(Items(page));
            return items;
        }

        static Element Field(string field, Func<Element, bool> kind)
        {
            var items = AllItems();
            var found = items.FirstOrDefault(i => kind(i.Element) && Same(i.Text, field))?.Element;
            foreach (var match in new Func<string, string, bool>[] { Same, Has })
            {
                for (var i = 0; found == null && i < items.Count; i++)
                {
                    if (items[i].Element is Label && match(items[i].Text, field))
                        found = items.Skip(i + 1).FirstOrDefault(x => kind(x.Element))?.Element;
                }
            }

            return found ?? throw new ScreenException($"No field \"{field}\" is on screen.");
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Has(string a, string b) => a != null && a.IndexOf(b.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        static List<Item> Items(Page page)
        {
            var items = new List<Item>();
            for (Element p = page; p is Page owner; p = p.Parent)
            {
                foreach (var tool in owner.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text)))
                    items.Add(new Item { Element = tool, Line = $"toolbar [{tool.Text}]", Text = tool.Text, Tap = ((IMenuItemController)tool).Activate });
            }

            // The title bar: the page's title view, drawn by the platform's navigation bar.
            if (NavigationPage.GetTitleView(page) is View titleView)
                Walk(titleView, items, null);
            Walk(page, items, null);
            return items;
        }

        static void Add(List<Item> items, Element element, string line, string text, Action tap) =>
            items.Add(new Item { Element = element, Line = line, Text = text, Tap = tap });

        /// <summary>Reads an element and what it holds, in the order the screen shows it; rowTap is what a tap on a
        /// list row does, for things in that row that have no tap of their own.</summary>
        static void Walk(Element element, List<Item> items, Action rowTap)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var tap = TapOf(element as View) ?? rowTap;
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                        Add(items, label, tap != null && tap != rowTap ? $"<{text}>" : text, text, tap);
                    return;
                case Button button:
                    var caption = button.Text ?? FileOf(button.ImageSource); // a button showing only an image is found by its file
                    Add(items, button, $"[{caption}]" + (button.IsEnabled ? string.Empty : " (disabled)"), caption, button.SendClicked);
                    return;
                case ImageButton imageButton:
                    var file = FileOf(imageButton.Source);
                    Add(items, imageButton, $"[image {file}]", file, imageButton.SendClicked);
                    return;
                case Image image:
                    if (tap != null && tap != rowTap)
                        Add(items, image, $"<image {FileOf(image.Source)}>", FileOf(image.Source), tap);
                    return;
                case Entry entry:
                    Add(items, entry, $"entry \"{entry.Placeholder}\": {(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text)}", entry.Placeholder, tap);
                    return;
                case Editor editor:
                    Add(items, editor, $"editor \"{editor.Placeholder}\": {editor.Text}", editor.Placeholder, tap);
                    return;
                case SearchBar search:
                    Add(items, search, $"search \"{search.Placeholder}\": {search.Text}", search.Placeholder, tap);
                    return;
                case Picker picker:
                    var chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-";
                    Add(items, picker, $"picker \"{picker.Title}\": {chosen}", picker.Title, tap);
                    return;
                case DatePicker date:
                    Add(items, date, $"date: {date.Date.ToString(date.Format)}", null, tap);
                    return;
                case TimePicker time:
                    Add(items, time, $"time: {DateTime.Today.Add(time.Time).ToString(time.Format)}", null, tap);
                    return;
                case Switch toggle:
                    Add(items, toggle, $"switch: {(toggle.IsToggled ? "on" : "off")}", null, () => toggle.IsToggled = !toggle.IsToggled);
                    return;
                case CheckBox check:
                    Add(items, check, $"checkbox: [{(check.IsChecked ? "x" : " ")}]", null, () => check.IsChecked = !check.IsChecked);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add(items, busy, "(busy)", null, null);
                    return;
                case WebView web:
                    Add(items, web, $"web: {StandIn.UrlOf(web)}", null, null);
                    return;
                case Naxam.Controls.Forms.MapView map:
                    var markers = (map.Annotations ?? Enumerable.Empty<Naxam.Mapbox.Annotations.Annotation>()).OfType<Naxam.Mapbox.Annotations.SymbolAnnotation>()
                        .Select((m, i) => $"{i}: {m.IconImage} at {m.Coordinates}");
                    Add(items, map, $"map: centre {map.Center} zoom {map.ZoomLevel:0.#}; markers: {string.Join("; ", markers)}", "map", null);
                    return;
                case SKCanvasView canvas:
                    var corner = OnScreen(canvas);
                    Add(items, canvas, $"canvas {canvas.Width:0}x{canvas.Height:0} at {corner.X:0}, {corner.Y:0}", "canvas", null);
                    return;
                case ListView list:
                    Rows(list, items);
                    return;
                case ItemsView collection:
                    Rows(collection, items);
                    return;
                case SwipeView swipe:
                    Walk(swipe.Content, items, rowTap);
                    foreach (var side in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems })
                    {
                        foreach (var swipeItem in side?.OfType<SwipeItem>().Where(s => s.IsVisible) ?? Enumerable.Empty<SwipeItem>())
                            Add(items, swipeItem, $"swipe [{swipeItem.Text}]", swipeItem.Text, swipeItem.OnInvoked);
                    }

                    return;
            }

            var children = ((IElementController)element).LogicalChildren.ToList();
            foreach (var child in children.Where(c => !(element is AbsoluteLayout) || !Covered(c, children)))
                Walk(child, items, rowTap);
        }

        /// <summary>An AbsoluteLayout child hidden under a later, opaque sibling laid out on the same bounds.</summary>
        static bool Covered(Element child, List<Element> siblings) =>
            siblings.Skip(siblings.IndexOf(child) + 1).OfType<View>().Any(s => s.IsVisible && s.BackgroundColor.A >= 1
                && AbsoluteLayout.GetLayoutBounds(s) == AbsoluteLayout.GetLayoutBounds((View)child)
                && AbsoluteLayout.GetLayoutFlags(s) == AbsoluteLayout.GetLayoutFlags((View)child));

        static void Rows(ListView list, List<Item> items)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement != null)
                Walk(controller.HeaderElement, items, null);
            var groups = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (var i = 0; i < groups.Count; i++)
                {
                    var (index, cell) = (i, groups[i]);
                    Row(items, cell, () => list.NotifyRowTapped(index, cell));
                }
            }
            else
            {
                for (var g = 0; g < groups.Count; g++)
                {
                    var group = groups.GetGroup(g);
                    if (group.HeaderContent != null)
                        Row(items, group.HeaderContent, null, "# ");
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (groupIndex, index, cell) = (g, i, group[i]);
                        Row(items, cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }

            if (controller.FooterElement != null)
                Walk(controller.FooterElement, items, null);
        }

        /// <summary>A CollectionView or CarouselView: each item drawn from its template with the item as BindingContext.</summary>
        static void Rows(ItemsView view, List<Item> items)
        {
            var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (source.Count == 0 && view.EmptyView != null)
            {
                if (view.EmptyView is View empty)
                    Walk(empty, items, null);
                else
                    Add(items, view, view.EmptyView.ToString(), view.EmptyView.ToString(), null);
            }

            var realized = Realized.GetOrCreateValue(view);
            foreach (var entry in source)
            {
                if (!realized.TryGetValue(entry, out var content))
                {
                    var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(entry, view) : view.ItemTemplate;
                    content = template?.CreateContent() as View ?? new Label { Text = entry?.ToString() };
                    content.BindingContext = entry;
                    view.AddLogicalChild(content);
                    realized[entry] = content;
                }

                var item = entry;
                Row(items, content, () => Select(view as SelectableItemsView, item));
            }
        }

        static void Select(SelectableItemsView view, object item)
        {
            if (view == null || view.SelectionMode == SelectionMode.None)
                return;
            if (view.SelectionMode == SelectionMode.Single)
                view.SelectedItem = item;
            else if (!view.SelectedItems.Remove(item))
                view.SelectedItems.Add(item);
        }

        /// <summary>One list row: a line with the texts the row shows; the things in it stay findable.</summary>
        static void Row(List<Item> items, Element row, Action tap, string mark = "- ")
        {
            var inside = new List<Item>();
            switch (row)
            {
                case TextCell text:
                    Add(inside, text, text.Text, text.Text, tap);
                    if (!string.IsNullOrEmpty(text.Detail))
                        Add(inside, text, text.Detail, text.Detail, tap);
                    break;
                case SwitchCell toggle:
                    Add(inside, toggle, $"{toggle.Text}: {(toggle.On ? "on" : "off")}", toggle.Text, () => toggle.On = !toggle.On);
                    break;
                case EntryCell entry:
                    Add(inside, entry, $"{entry.Label}: {entry.Text}", entry.Label, tap);
                    break;
                case ViewCell cell:
                    if (cell.View != null)
                        Walk(cell.View, inside, tap);
                    break;
                default:
                    Walk(row, inside, tap);
                    break;
            }

            items.Add(new Item { Element = row, Line = mark + string.Join(" | ", inside.Select(i => i.Line)), Text = string.Join(" | ", inside.Select(i => i.Text)), Tap = tap });
            foreach (var item in inside)
            {
                item.InRow = true;
                items.Add(item);
            }
        }

        /// <summary>What tapping this view does: its own (or nearest enclosing) single-tap gesture.</summary>
        static Action TapOf(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                var gesture = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired <= 1);
                if (gesture != null)
                {
                    var target = v;
                    return () => gesture.SendTapped(target);
                }

                if (v is Button || v is ImageButton)
                    return null;
            }

            return null;
        }

        static string FileOf(ImageSource source) =>
            source is FileImageSource file ? file.File : source is UriImageSource uri ? uri.Uri?.ToString() : source?.ToString();
    }
}
