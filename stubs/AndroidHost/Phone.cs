// Stands in for the phone and its user: starts the app's MainActivity as Android does, draws
// what is on the screen as text, and does what a user does (tap, type, pick, back, answer a
// dialog, open a notification) and what arrives from outside (push messages, the install
// referrer, a scanned code, a picked photo, a position).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using CarouselView.FormsPlugin.Abstractions;
using CyvaLix.Droid;
using FFImageLoading.Forms;
using Gcm.Client;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Messaging;
using Syncfusion.SfCalendar.XForms;
using Syncfusion.SfRating.XForms;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace AndroidHost
{
    /// <summary>
    /// The phone the app runs on, driven by text: Start, Screen, Do, WaitFor, Quit.
    /// </summary>
    public class Phone
    {
        const string InstallReferrerAction = "com.android.vending.INSTALL_REFERRER";

        /// <summary>The dialogs seen open, in the order they appeared; the last is on top.</summary>
        readonly List<PlatformDialog> _dialogs = new List<PlatformDialog>();
        readonly int _messagingAtStart;
        int _shownSinceCommand;
        int _pushes;

        Phone()
        {
            _shownSinceCommand = DialogStandIn.Shown.Count;
            _messagingAtStart = MessagingStandIn.Log.Count;
        }

        /// <summary>
        /// Starts the app afresh, as Android does when the user launches it: MainActivity is
        /// created on the main thread with an intent holding these extras. Throws if OnCreate
        /// crashed.
        /// </summary>
        public static Phone Start(IDictionary<string, string> extras = null)
        {
            PlatformStandIn.Reset();
            DialogStandIn.Clear();
            // A fresh process: the app's static install referrer starts unset again.
            CyvaLix.Models.InstallReferrerValue.referrer_global = "notyet";
            var phone = new Phone();
            var intent = new Intent(AndroidSystem.ApplicationContext, typeof(MainActivity));
            if (extras != null)
                foreach (var extra in extras)
                    intent.PutExtra(extra.Key, extra.Value);
            AndroidSystem.StartActivity(intent);
            AndroidSystem.Run(() => { });
            var crash = AndroidSystem.Crashes.FirstOrDefault();
            if (crash != null)
                throw new InvalidOperationException("The app crashed on start: " + crash);
            return phone;
        }

        /// <summary>What the screen shows now, as text.</summary>
        public string Screen()
        {
            return AndroidSystem.Run(() => Draw(Look()));
        }

        /// <summary>Runs one command (see the host's README) on the main thread.</summary>
        public void Do(string command)
        {
            command = (command ?? string.Empty).Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();
            AndroidSystem.Run(() =>
            {
                _shownSinceCommand = DialogStandIn.Shown.Count;
                Execute(verb, rest);
            });
        }

        /// <summary>Waits until the screen contains the text and returns that screen; throws
        /// TimeoutException with the last screen when it does not appear in time.</summary>
        public string WaitFor(string text, int seconds = 15)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var screen = Screen();
                if (screen.Contains(text))
                    return screen;
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("\"" + text + "\" did not appear within " + seconds + " s. The screen:\n" + screen);
                Thread.Sleep(100);
            }
        }

        /// <summary>Closes the app, as swiping it away does.</summary>
        public void Quit()
        {
            AndroidSystem.Run(() => AndroidSystem.CurrentActivity?.Finish());
        }

        void Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    Type(rest);
                    break;
                case "pick":
                    Pick(rest);
                    break;
                case "toggle":
                    Toggle(rest);
                    break;
                case "row":
                    TapNumbered("row", rest);
                    break;
                case "back":
                    RunningActivity().OnBackPressed();
                    break;
                case "menu":
                    Menu();
                    break;
                case "answer":
                    TopDialog().Answer(rest);
                    break;
                case "cancel":
                    TopDialog().Cancel();
                    break;
                case "push":
                    Push(rest);
                    break;
                case "notification":
                    AndroidSystem.OpenNotification(Number(rest) - 1);
                    break;
                case "referrer":
                    AndroidSystem.SendBroadcast(new Intent(InstallReferrerAction).PutExtra("referrer", rest));
                    break;
                case "scan":
                    Scan(rest);
                    break;
                case "photo":
                    MediaStandIn.NextPhotoPath = rest.Length == 0 ? null : Path.GetFullPath(rest);
                    break;
                case "position":
                    Position(rest);
                    break;
                case "pin":
                    TapNumbered("pin", rest);
                    break;
                case "refresh":
                    Refresh();
                    break;
                case "swipe":
                    Swipe(rest);
                    break;
                case "rate":
                    Rate(rest);
                    break;
                case "day":
                    Day(rest);
                    break;
                case "quit":
                    AndroidSystem.CurrentActivity?.Finish();
                    break;
                default:
                    throw new ArgumentException("Unknown command \"" + verb + "\".");
            }
        }

        // ----- commands -----

        void Tap(string name)
        {
            var screen = Look();
            var targets = new List<(string Name, Action Tap)>();
            targets.AddRange(screen.Toolbar.Select(t => (ToolbarName(t), (Action)(() => ((IMenuItemController)t).Activate()))));
            if (screen.Tabs != null)
                targets.AddRange(screen.Tabs.Children.Select(c => (TabName(c), (Action)(() => screen.Tabs.CurrentPage = c))));
            targets.AddRange(screen.Items.Where(i => i.Tap != null && i.Name != null).Select(i => (i.Name, i.Tap)));
            Find(targets, t => t.Name, name, "nothing to tap named").Tap();
        }

        void Type(string rest)
        {
            var (name, text) = Assignment(rest);
            var field = Find(Look().Items.Where(i => i.Kind == "entry" || i.Kind == "editor" || i.Kind == "search"), i => i.Name, name, "no field named");
            switch (field.Element)
            {
                case Entry entry:
                    // Unlike typing on a device, the whole text is set at once, so TextChanged
                    // fires once rather than once per key. Completed is always raised, as if
                    // return had been pressed.
                    Focus(entry, true);
                    entry.Text = text;
                    entry.SendCompleted();
                    Focus(entry, false);
                    break;
                case Editor editor:
                    Focus(editor, true);
                    editor.Text = text;
                    editor.SendCompleted();
                    Focus(editor, false);
                    break;
                case SearchBar search:
                    // The search bar gets no focus events, and the search button is pressed at
                    // once, which a user who only types would not do.
                    search.Text = text;
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    break;
                case EntryCell cell:
                    // An entry cell only gets its text; no Completed event is raised, unlike
                    // pressing return on a device.
                    cell.Text = text;
                    break;
            }
        }

        void Pick(string rest)
        {
            var (name, text) = Assignment(rest);
            var picker = (Picker)Find(Look().Items.Where(i => i.Kind == "picker"), i => i.Name, name, "no picker named").Element;
            var index = IndexOf(picker.Items, i => i, text);
            if (index < 0)
                throw new ArgumentException("The picker has no item \"" + text + "\"; it has: " + string.Join(", ", picker.Items));
            picker.SelectedIndex = index;
        }

        void Toggle(string name)
        {
            var item = Find(Look().Items.Where(i => i.Kind == "switch"), i => i.Name, name, "no switch named");
            if (item.Element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (item.Element is SwitchCell cell)
                cell.On = !cell.On;
        }

        /// <summary>Taps the row or pin of that number.</summary>
        void TapNumbered(string kind, string rest)
        {
            var number = Number(rest);
            var item = Look().Items.FirstOrDefault(i => i.Kind == kind && i.Row == number);
            if (item == null)
                throw new ArgumentException("No " + kind + " " + number + " on the screen.");
            item.Tap();
        }

        void Menu()
        {
            var page = Root(RunningActivity().Application);
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            if (!(page is FlyoutPage flyout))
                throw new InvalidOperationException("This screen has no side menu.");
            flyout.IsPresented = true;
        }

        PlatformDialog TopDialog()
        {
            Look();
            return _dialogs.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
        }

        void Push(string rest)
        {
            var parts = rest.Split('|');
            if (parts.Length < 3)
                throw new ArgumentException("push <title>|<message>|<action>[|<notificationId>]");
            var intent = new Intent(GcmClient.MessageAction)
                .PutExtra("title", parts[0].Trim())
                .PutExtra("message", parts[1].Trim())
                .PutExtra("action", parts[2].Trim())
                .PutExtra("notificationId", parts.Length > 3 ? parts[3].Trim() : (++_pushes).ToString(CultureInfo.InvariantCulture));
            AndroidSystem.SendBroadcast(intent);
        }

        void Scan(string text)
        {
            var scanner = PlatformStandIn.VisiblePages().OfType<ZXingScannerPage>().LastOrDefault();
            if (scanner == null)
                throw new InvalidOperationException("No scanner page is open.");
            if (!scanner.Scan(text))
                throw new InvalidOperationException("The scanner is not scanning.");
        }

        void Position(string rest)
        {
            var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new ArgumentException("position <latitude> <longitude>");
            GeolocatorStandIn.Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
            GeolocatorStandIn.Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
        }

        void Refresh()
        {
            OnScreen<ListView>("No list on the screen can be pulled to refresh.", l => l.IsPullToRefreshEnabled).BeginRefresh();
        }

        void Swipe(string direction)
        {
            var carousel = OnScreen<CarouselViewControl>("No carousel on the screen.");
            var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
            var step = direction.Trim().ToLowerInvariant() == "left" ? 1 : direction.Trim().ToLowerInvariant() == "right" ? -1 : 0;
            if (step == 0)
                throw new ArgumentException("swipe left | right");
            var position = carousel.Position + step;
            if (position >= 0 && position < count)
                carousel.Position = position;
        }

        void Rate(string rest)
        {
            OnScreen<SfRating>("No rating on the screen.").Value = double.Parse(rest.Trim(), CultureInfo.InvariantCulture);
        }

        void Day(string rest)
        {
            OnScreen<SfCalendar>("No calendar on the screen.").SelectDate(DateTime.ParseExact(rest.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture));
        }

        // ----- looking at the screen -----

        /// <summary>What is on the screen: the app's pages and the views of the page in front.</summary>
        sealed class Seen
        {
            public Application App;
            public Page Leaf;
            public Page TitlePage;
            public TabbedPage Tabs;
            public readonly List<ToolbarItem> Toolbar = new List<ToolbarItem>();
            public readonly List<Item> Items = new List<Item>();
        }

        /// <summary>A thing on the page: a line of the drawing and what the commands can do with it.</summary>
        sealed class Item
        {
            public string Kind;
            public string Line;
            public string Name;
            public string Inline;
            public Element Element;
            public Action Tap;
            public int Row;
            public bool InRow;
        }

        /// <summary>State of one walk over a page's views.</summary>
        sealed class Walk
        {
            public readonly List<Item> Items = new List<Item>();
            public string LastLabel;
            /// <summary>The row (horizontal stack) of the last label: labels side by side name a field together.</summary>
            public Element LastLabelRow;
            /// <summary>Texts of the last input-transparent view: they name an empty tap layer laid over it.</summary>
            public string Beneath;
            public Action RowTap;
            public bool InRow;
            public int Rows;
            public int Pins;
        }

        Seen Look()
        {
            var look = new Seen();
            var activity = PlatformStandIn.Activity;
            look.App = activity?.Application;
            var page = Root(look.App);
            var path = new List<Page>();
            while (page != null)
            {
                path.Add(page);
                if (page is FlyoutPage flyout)
                    page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is NavigationPage navigation)
                {
                    look.TitlePage = navigation.CurrentPage;
                    page = navigation.CurrentPage;
                }
                else if (page is TabbedPage tabbed)
                {
                    look.Tabs = tabbed;
                    page = tabbed.CurrentPage;
                }
                else if (page is IPageContainer<Page> container)
                    page = container.CurrentPage;
                else
                    break;
            }
            look.Leaf = path.LastOrDefault();
            if (look.TitlePage == null || !path.Contains(look.TitlePage))
                look.TitlePage = look.Leaf;
            foreach (var p in path)
                look.Toolbar.AddRange(p.ToolbarItems);
            if (look.Leaf != null)
            {
                var walk = new Walk();
                WalkChildren(look.Leaf, walk);
                look.Items.AddRange(walk.Items);
            }
            var open = PlatformStandIn.Dialogs.Concat(DialogStandIn.Open).ToList();
            _dialogs.RemoveAll(d => !open.Contains(d));
            _dialogs.AddRange(open.Where(d => !_dialogs.Contains(d)));
            return look;
        }

        static Page Root(Application app)
        {
            var main = app?.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        void WalkChildren(Element element, Walk walk)
        {
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is Grid)
                children = children.OrderBy(c => c is BindableObject b ? Grid.GetRow(b) : 0).ThenBy(c => c is BindableObject b ? Grid.GetColumn(b) : 0).ToList();
            foreach (var child in children.ToList())
                if (!(child is Page) && !(child is Cell))
                    WalkElement(child, walk);
        }

        void WalkElement(Element element, Walk walk)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var view = element as View;
            var taps = view?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
            // Every tap recognizer of the view fires, including those that need two or more taps;
            // one tap on a device fires only those with NumberOfTapsRequired 1.
            Action tap = taps.Count > 0 ? () => { foreach (var t in taps) t.SendTapped(view); } : walk.RowTap;
            if (element is ContentView passThrough && passThrough.InputTransparent && taps.Count == 0)
            {
                // Taps pass through this view, so what it shows cannot be tapped itself.
                var under = new Walk { InRow = walk.InRow };
                WalkChildren(passThrough, under);
                walk.Items.AddRange(under.Items);
                walk.Beneath = string.Join(" | ", under.Items.Select(i => i.Inline).Where(i => !string.IsNullOrEmpty(i)));
                return;
            }
            switch (element)
            {
                case Label label:
                    var text = Clean(label.FormattedText?.ToString() ?? label.Text);
                    if (text.Length == 0 || (taps.Count == 0 && Regex.IsMatch(text, "^(<[0-9a-f]{4}> ?)+$")))
                        return;
                    Add(walk, taps.Count > 0 ? "tap" : "label", taps.Count > 0 ? "(tap) " + text : text, text, text, label, tap);
                    var labelRow = label.Parent is StackLayout stack && stack.Orientation == StackOrientation.Horizontal ? stack : null;
                    walk.LastLabel = labelRow != null && labelRow == walk.LastLabelRow ? walk.LastLabel + " " + text : text;
                    walk.LastLabelRow = labelRow;
                    return;
                case Entry entry:
                    AddField(walk, "entry", entry, entry.Placeholder, entry.IsPassword ? Mask(entry.Text) : entry.Text, entry.Text);
                    return;
                case Editor editor:
                    AddField(walk, "editor", editor, editor.Placeholder, Clean(editor.Text), Clean(editor.Text));
                    return;
                case SearchBar search:
                    AddField(walk, "search", search, search.Placeholder, search.Text, search.Text);
                    return;
                case Button button:
                    var buttonName = !string.IsNullOrEmpty(button.Text) ? Clean(button.Text) : SourceName(button.ImageSource);
                    Action click = () =>
                    {
                        // Tapping a disabled button throws here, whereas on a device the tap is
                        // simply ignored.
                        if (!button.IsEnabled)
                            throw new InvalidOperationException("The button \"" + buttonName + "\" is disabled.");
                        button.SendClicked();
                    };
                    Add(walk, "button", "[button " + buttonName + (button.IsEnabled ? "" : " (disabled)") + "]", "[" + buttonName + "]", buttonName, button, click);
                    return;
                case Switch toggle:
                    var switchName = walk.LastLabel ?? "switch";
                    Add(walk, "switch", "switch " + switchName + " = " + (toggle.IsToggled ? "on" : "off"), "[" + (toggle.IsToggled ? "on" : "off") + "]", switchName, toggle, null);
                    return;
                case Picker picker:
                    var pickerName = FieldName(picker.Title, walk);
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    Add(walk, "picker", "picker " + pickerName + " = " + selected, "[" + pickerName + ": " + selected + "]", pickerName, picker, null);
                    return;
                case Image image:
                    AddImage(walk, SourceName(image.Source), image, taps, tap);
                    return;
                case CachedImage cached:
                    AddImage(walk, SourceName(cached.Source), cached, taps, tap);
                    return;
                case ListView list:
                    WalkList(list, walk);
                    return;
                case TableView table:
                    WalkTable(table, walk);
                    return;
                case WebView web:
                    var content = web.Source is HtmlWebViewSource html ? Clean(Regex.Replace(Regex.Replace(html.Html ?? "", "<(style|script)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase),
                        "<img[^>]*?\\bsrc=\"([^\"]*)\"[^>]*>|<[^>]*>", m => m.Groups[1].Success ? " [image " + m.Groups[1].Value + "] " : " ", RegexOptions.IgnoreCase))
                        : web.Source is UrlWebViewSource url ? url.Url : "";
                    if (content.Length > 300)
                        content = content.Substring(0, 300) + "...";
                    Add(walk, "web", "web: " + content, content, null, web, null);
                    return;
                case Xamarin.Forms.GoogleMaps.Map map:
                    Add(walk, "map", "map" + (map.Region != null ? " at " + Coordinates(map.Region.Center) : ""), "[map]", null, map, null);
                    foreach (var pin in map.Pins.ToList())
                    {
                        var number = ++walk.Pins;
                        var item = Add(walk, "pin", "pin " + number + ": " + pin.Label + " " + Coordinates(pin.Position), pin.Label, pin.Label, map, () => map.SendPinClicked(pin));
                        item.Row = number;
                    }
                    foreach (var line in map.Polylines)
                        Add(walk, "shape", "line: " + string.Join(" - ", line.Positions.Select(Coordinates)), null, null, map, null);
                    foreach (var area in map.Polygons)
                        Add(walk, "shape", "area: " + string.Join(" - ", area.Positions.Select(Coordinates)), null, null, map, null);
                    foreach (var circle in map.Circles)
                        Add(walk, "shape", "circle: " + Coordinates(circle.Center) + " radius " + circle.Radius.Meters.ToString("0.#", CultureInfo.InvariantCulture) + " m", null, null, map, null);
                    return;
                case SfRating rating:
                    Add(walk, "rating", "rating = " + rating.Value.ToString(CultureInfo.InvariantCulture) + " of " + rating.ItemCount, "[rating " + rating.Value.ToString(CultureInfo.InvariantCulture) + "]", null, rating, null);
                    return;
                case SfCalendar calendar:
                    var days = (calendar.DataSource ?? new CalendarEventCollection()).Select(e => e.StartTime.Date).Distinct().OrderBy(d => d).Select(d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                    Add(walk, "calendar", "calendar: events on " + string.Join(", ", days) + (calendar.SelectedDate != null ? "; selected " + calendar.SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ""),
                        "[calendar]", null, calendar, null);
                    return;
                case CarouselViewControl carousel:
                    var count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
                    Add(walk, "carousel", "carousel: item " + (carousel.Position + 1) + " of " + count, "[carousel]", null, carousel, null);
                    break;
            }
            if (view != null && taps.Count > 0)
            {
                var inner = new Walk { InRow = true };
                WalkChildren(view, inner);
                var text = string.Join(" | ", inner.Items.Select(i => i.Inline).Where(i => !string.IsNullOrEmpty(i)));
                if (text.Length == 0)
                    text = ImageText(ImageNames(view));
                // An empty tap layer laid over images in its grid cell is named by those images.
                if (text.Length == 0 && view.Parent is Grid cellGrid)
                    text = ImageText(cellGrid.Children.Where(c => c != view && Grid.GetRow(c) == Grid.GetRow(view) && Grid.GetColumn(c) == Grid.GetColumn(view))
                        .SelectMany(ImageNames));
                var inline = text;
                if (text.Length == 0 && !string.IsNullOrEmpty(walk.Beneath))
                    (text, inline, walk.Beneath) = (walk.Beneath, null, null);
                Add(walk, "tap", "(tap) " + text, inline, text, view, tap);
                return;
            }
            WalkChildren(element, walk);
        }

        /// <summary>A text field, named by its placeholder or else the label before it.</summary>
        void AddField(Walk walk, string kind, View field, string placeholder, string shown, string inline)
        {
            var name = FieldName(placeholder, walk);
            Add(walk, kind, kind + " " + name + " = \"" + shown + "\"" + Hint(name, placeholder), "[" + name + ": " + inline + "]", name, field, null);
        }

        void AddImage(Walk walk, string source, View view, List<TapGestureRecognizer> taps, Action tap)
        {
            var name = "[image " + source + "]";
            if (taps.Count > 0)
                Add(walk, "tap", "(tap) " + name, name, source, view, tap);
            else if (walk.InRow && walk.RowTap != null)
                Add(walk, "image", null, null, source, view, tap);
            else if (!walk.InRow)
                Add(walk, "image", name, name, source, view, null);
        }

        /// <summary>The sources of the visible images in a view.</summary>
        static IEnumerable<string> ImageNames(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            if (element is Image image)
                yield return SourceName(image.Source);
            else if (element is CachedImage cached)
                yield return SourceName(cached.Source);
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var name in ImageNames(child))
                    yield return name;
        }

        static string ImageText(IEnumerable<string> names) => string.Join(" | ", names.Select(n => "[image " + n + "]"));

        void WalkList(ListView list, Walk walk)
        {
            Add(walk, "list", list.IsRefreshing ? "(refreshing)" : null, null, null, list, null);
            if (list.Header is View header)
                WalkElement(header, walk);
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < cells.Count; g++)
                {
                    var group = cells.GetGroup(g);
                    if (group.HeaderContent != null)
                        Add(walk, "label", "  -- " + RowText(group.HeaderContent, new Walk()) + " --", null, null, group.HeaderContent, null);
                    for (var i = 0; i < group.Count; i++)
                    {
                        var (gi, ii) = (g, i);
                        AddRow(walk, group[i], () => list.NotifyRowTapped(gi, ii, group[ii]));
                    }
                }
            }
            else
            {
                for (var i = 0; i < cells.Count; i++)
                {
                    var index = i;
                    AddRow(walk, cells[i], () => list.NotifyRowTapped(index, cells[index]));
                }
            }
            if (list.Footer is View footer)
                WalkElement(footer, walk);
        }

        void WalkTable(TableView table, Walk walk)
        {
            var model = ((ITableViewController)table).Model;
            var sections = table.Root.ToList();
            for (var s = 0; s < sections.Count; s++)
            {
                if (!string.IsNullOrEmpty(sections[s].Title))
                    Add(walk, "label", "  -- " + sections[s].Title + " --", sections[s].Title, null, table, null);
                for (var r = 0; r < sections[s].Count; r++)
                {
                    var (si, ri) = (s, r);
                    AddRow(walk, sections[s][r], () => model.RowSelected(si, ri));
                }
            }
        }

        void AddRow(Walk walk, Cell cell, Action tap)
        {
            // A disabled row throws when tapped, whereas on a device it cannot be selected and
            // nothing happens.
            if (!cell.IsEnabled)
                tap = () => throw new InvalidOperationException("The row is disabled.");
            var number = ++walk.Rows;
            var row = new Walk { InRow = true, RowTap = tap, Rows = walk.Rows, Pins = walk.Pins };
            var text = RowText(cell, row);
            var item = Add(walk, "row", "  " + number + ". " + text, text, text, cell, tap);
            item.Row = number;
            foreach (var inner in row.Items)
            {
                inner.InRow = true;
                walk.Items.Add(inner);
            }
        }

        string RowText(Cell cell, Walk row)
        {
            switch (cell)
            {
                case SwitchCell switchCell:
                    row.Items.Add(new Item { Kind = "switch", Name = Clean(switchCell.Text), Element = switchCell });
                    return Clean(switchCell.Text) + " [" + (switchCell.On ? "on" : "off") + "]";
                case EntryCell entryCell:
                    var name = FieldName(!string.IsNullOrEmpty(entryCell.Label) ? entryCell.Label : entryCell.Placeholder, row);
                    row.Items.Add(new Item { Kind = "entry", Name = name, Element = entryCell });
                    return name + ": " + entryCell.Text;
                case TextCell textCell:
                    return Clean(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + Clean(textCell.Detail));
                case ViewCell viewCell when viewCell.View != null:
                    WalkElement(viewCell.View, row);
                    var text = string.Join(" | ", row.Items.Select(i => i.Inline).Where(i => !string.IsNullOrEmpty(i)));
                    // A row of images only is named by its images.
                    return text.Length > 0 ? text : ImageText(ImageNames(viewCell.View));
                default:
                    return "";
            }
        }

        Item Add(Walk walk, string kind, string line, string inline, string name, Element element, Action tap)
        {
            var item = new Item { Kind = kind, Line = line, Inline = inline, Name = name, Element = element, Tap = tap, InRow = walk.InRow };
            walk.Items.Add(item);
            return item;
        }

        string Draw(Seen look)
        {
            var text = new StringBuilder();
            if (look.App?.MainPage == null)
                text.AppendLine("(the app is not running)");
            else
            {
                text.AppendLine("Page: " + Describe(look.App.MainPage));
                var modals = look.App.MainPage.Navigation.ModalStack;
                if (modals.Count > 0)
                    text.AppendLine("Modal: " + string.Join(" > ", modals.Select(Describe)));
                if (look.Tabs != null)
                    text.AppendLine("Tabs: " + TabList(look.Tabs));
                text.AppendLine("Title: " + look.TitlePage?.Title);
                if (look.Toolbar.Count > 0)
                    text.AppendLine("Toolbar: " + string.Join(" ", look.Toolbar.Select(t => "[" + ToolbarName(t) + "]")));
                text.AppendLine("--");
                foreach (var item in look.Items.Where(i => !i.InRow && i.Line != null))
                    text.AppendLine(item.Line);
                text.AppendLine("--");
            }
            foreach (var dialog in _dialogs)
                text.AppendLine(DrawDialog(dialog));
            var loading = DialogStandIn.LoadingText;
            if (loading != null)
                text.AppendLine("loading: " + loading);
            foreach (var shown in DialogStandIn.Shown.Skip(_shownSinceCommand))
                text.AppendLine("shown: " + shown);
            foreach (var uri in PlatformStandIn.OpenedUris)
                text.AppendLine("opened: " + uri);
            foreach (var entry in MessagingStandIn.Log.Skip(_messagingAtStart))
                text.AppendLine("messaging: " + entry);
            var notifications = AndroidSystem.Notifications;
            for (var i = 0; i < notifications.Count; i++)
                text.AppendLine("notification " + (i + 1) + ": " + notifications[i].Notification.ContentTitle + " - " + notifications[i].Notification.ContentText);
            foreach (var crash in AndroidSystem.Crashes)
                text.AppendLine("crash: " + crash.Split('\n')[0]);
            return text.ToString();
        }

        static string DrawDialog(PlatformDialog dialog)
        {
            return "dialog (" + dialog.Kind + ")" + (string.IsNullOrEmpty(dialog.Title) ? "" : " \"" + Clean(dialog.Title) + "\"") + ":"
                + (string.IsNullOrEmpty(dialog.Message) ? "" : " " + Clean(dialog.Message))
                + string.Concat(dialog.Options.Select(o => " [" + o + "]"));
        }

        static string Describe(Page page)
        {
            switch (page)
            {
                case null:
                    return "(none)";
                case NavigationPage navigation:
                    return "Navigation[" + string.Join(" > ", navigation.Navigation.NavigationStack.Select(Describe)) + "]";
                case FlyoutPage flyout:
                    return Name(flyout) + (flyout.IsPresented ? " {menu: " + Describe(flyout.Flyout) + "}" : "") + " > " + Describe(flyout.Detail);
                case TabbedPage tabbed:
                    return Name(tabbed) + " {tabs: " + TabList(tabbed) + "}"
                        + (tabbed.CurrentPage is NavigationPage ? " > " + Describe(tabbed.CurrentPage) : "");
                default:
                    return Name(page);
            }
        }

        static string Name(Page page)
        {
            return page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\"");
        }

        /// <summary>The tabs' names, the current one in brackets.</summary>
        static string TabList(TabbedPage tabbed)
        {
            return string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "[" + TabName(c) + "]" : TabName(c)));
        }

        static string TabName(Page page)
        {
            return !string.IsNullOrEmpty(page.Title) ? page.Title : SourceName(page.IconImageSource);
        }

        static string ToolbarName(ToolbarItem item)
        {
            return !string.IsNullOrEmpty(item.Text) ? item.Text : SourceName(item.IconImageSource);
        }

        static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case null:
                    return "";
                default:
                    return source.GetType().Name;
            }
        }

        static string Coordinates(Xamarin.Forms.GoogleMaps.Position position)
        {
            return "(" + position.Latitude.ToString("0.#####", CultureInfo.InvariantCulture) + ", " + position.Longitude.ToString("0.#####", CultureInfo.InvariantCulture) + ")";
        }

        static string FieldName(string own, Walk walk)
        {
            return !string.IsNullOrEmpty(own) ? Clean(own) : walk.LastLabel ?? "";
        }

        static string Hint(string name, string placeholder)
        {
            return string.IsNullOrEmpty(placeholder) || placeholder == name ? "" : " (placeholder: " + placeholder + ")";
        }

        static string Mask(string text)
        {
            return new string('*', text?.Length ?? 0);
        }

        /// <summary>One line of text; icon-font glyphs (private use characters) shown as &lt;f004&gt;
        /// (a label of glyphs only is drawn only when it can be tapped).</summary>
        static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            var line = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                    line.Append('<').Append(((int)c).ToString("x4")).Append('>');
                else
                    line.Append(c == '\n' || c == '\r' || c == '\t' ? ' ' : c);
            }
            return Regex.Replace(line.ToString(), " {2,}", " ").Trim();
        }

        // ----- helpers of the commands -----

        /// <summary>The first view of that type on the screen (that fits); throws with the message when there is none.</summary>
        T OnScreen<T>(string error, Func<T, bool> fits = null) where T : Element
        {
            return Look().Items.Select(i => i.Element).OfType<T>().FirstOrDefault(e => fits == null || fits(e))
                ?? throw new InvalidOperationException(error);
        }

        FormsAppCompatActivity RunningActivity()
        {
            return PlatformStandIn.Activity ?? throw new InvalidOperationException("The app is not running.");
        }

        /// <summary>The first whose name is the text (case ignored), else the first whose name contains it.</summary>
        static T Find<T>(IEnumerable<T> candidates, Func<T, string> name, string text, string error)
        {
            var list = candidates.ToList();
            var index = IndexOf(list, name, text);
            if (index < 0)
                throw new ArgumentException(error + " \"" + text + "\" on the screen.");
            return list[index];
        }

        /// <summary>Index of the one <see cref="Find"/> picks; -1 when there is none.</summary>
        static int IndexOf<T>(IList<T> candidates, Func<T, string> name, string text)
        {
            var wanted = text.Trim();
            for (var i = 0; i < candidates.Count; i++)
                if (string.Equals(name(candidates[i])?.Trim(), wanted, StringComparison.OrdinalIgnoreCase))
                    return i;
            for (var i = 0; i < candidates.Count; i++)
                if (name(candidates[i])?.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            return -1;
        }

        static (string, string) Assignment(string rest)
        {
            var equals = rest.IndexOf('=');
            if (equals < 0)
                throw new ArgumentException("Expected <field> = <text>.");
            var value = rest.Substring(equals + 1);
            if (value.StartsWith(" "))
                value = value.Substring(1);
            return (rest.Substring(0, equals).Trim(), value);
        }

        static int Number(string text)
        {
            if (!int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
                throw new ArgumentException("Expected a number, got \"" + text + "\".");
            return number;
        }

        /// <summary>Gives or takes the keyboard focus, as touching the field and leaving it do.</summary>
        static void Focus(VisualElement element, bool focused)
        {
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }
    }
}
