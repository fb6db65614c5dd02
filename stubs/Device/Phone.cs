// The phone stand-in (stands in for the Android phone): it starts the app, does the platform's part
// (pages shown and left, taps, typing, lists, web views, dialogs) and runs the user's commands.
using System.Globalization;
using System.Reflection;
using System.Text;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Behaviors;
using Controls.UserDialogs.Maui;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;

namespace Device;

public class Phone
{
    public static Phone Current { get; private set; }
    static readonly object gate = new();

    UiThread ui;
    Application app;
    Window window;
    Page shown, shownRoot;
    object failed;
    Screen screen;
    string statusBar;
    int stuck;
    readonly List<string> notes = new();
    readonly List<Dialog> dialogs = new();  // open dialogs waiting for the user, oldest first
    WebEngine web;

    /// <summary>A dialog on screen: its text, its buttons (the cancel one last) and what choosing one does.</summary>
    internal sealed record Dialog(string Text, string[] Buttons, Action<string> Choose)
    {
        public override string ToString() => $"{Text} [{string.Join("/", Buttons)}]";
    }

    public const string Help = @"commands, one a line:
  tap N|text          tap element N, or the button / tappable element / row showing text
  type N|placeholder text   type into an entry (replacing its text)
  send N|placeholder  press the keyboard's enter key (Completed) in an entry
  menu title          choose a Shell menu item or tab
  go route            Shell navigation to route
  open PageClass      push a new page of that class
  back                the back button
  pull                pull to refresh
  row N|text          tap row N of the list on screen
  web url             the web view on screen navigates to url
  ok | cancel         answer the open dialog
  offline | online    switch the connection
  theme dark|light    switch the phone's theme
  android version     the Android version the phone reports (14, or e.g. 8.1.0)
  notify              a push notification is tapped
  wait seconds        wait, then show the screen
  help | quit";

    /// <summary>The page on screen.</summary>
    public Page CurrentPage => shown;
    public Application App => app;
    public bool Online => Essentials.Network.Online;

    /// <summary>Starts the phone and the app on it (once per process: later calls return the same phone).
    /// The phone starts online or not, in the light or dark theme.</summary>
    public static Phone Start(bool online = true, AppTheme theme = AppTheme.Light)
    {
        lock (gate)
        {
            if (Current != null) return Current;
            Current = new Phone();
            Essentials.Network.Online = online;
            Essentials.AppAndDevice.Theme = theme;
            Current.Boot();
            return Current;
        }
    }

    void Boot()
    {
        ui = new UiThread { Error = e => Note("error: " + Describe(e)) };
        web = new WebEngine(this);
        Essentials.Install(this, ui);
        UserDialogs.Shown += Note;
        Toast.Shown += t => Note("toast: " + t);
        FirebaseMessaging.Shown += t => Note("push topics: " + t);
        MessagingCenter.Subscribe<Page>(this, "allowLandScapePortrait", _ => Note("rotation: allowed"));
        MessagingCenter.Subscribe<Page>(this, "preventLandScape", _ => Note("rotation: portrait only"));
        ui.Invoke(() =>
        {
            var maui = CatalogosMovilMaui.MauiProgram.CreateMauiApp();
            app = (Application)maui.Services.GetRequiredService<IApplication>();
            var context = new MauiContext(maui.Services);
            app.Handler = new Host(context);
            window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            window.Handler = new Host(context);
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return Sync();
        });
    }

    public void Note(string line)
    {
        lock (notes) notes.Add(Screen.OneLine(line));
    }

    /// <summary>Runs one command, waits until the app has settled, and returns the screen and what the
    /// phone showed meanwhile.</summary>
    public string Run(string command)
    {
        lock (gate) return RunOne(command);
    }

    string RunOne(string command)
    {
        command = (command ?? "").Trim();
        var word = command.Split(' ', 2)[0].ToLowerInvariant();
        var arg = command.Length > word.Length ? command[(word.Length + 1)..].Trim() : "";
        int mark;
        lock (notes) mark = notes.Count;
        if (word == "help") return Help + "\n";
        if (word == "quit") return "bye";
        try
        {
            if (word == "wait") Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg == "" ? "1" : arg, CultureInfo.InvariantCulture)));
            else if (word != "") ui.Invoke(() => { Do(word, arg); return 0; });
        }
        catch (Exception e) { Note("error: " + Describe(e)); }
        Settle();
        var text = ui.Invoke(() =>
        {
            screen = Screen.Of(shown, shownRoot, Address);
            var s = screen.ToString();
            if (UserDialogs.LoadingText is string l) s += "loading: " + l + "\n";
            lock (dialogs) foreach (var d in dialogs) s += Screen.OneLine("dialog: " + d) + "\n";
            var bar = StatusBar();
            if (bar != statusBar) Note(statusBar = bar);
            return s;
        });
        lock (notes)
        {
            var meanwhile = notes.Skip(mark).ToList();
            return meanwhile.Count == 0 ? text : text + "-- meanwhile:\n" + string.Join("\n", meanwhile) + "\n";
        }
    }

    /// <summary>Waits until the UI thread has been idle for a while and no app work it awaits is pending
    /// (other than work waiting for the user to answer a dialog); at most 20 s.</summary>
    void Settle()
    {
        var start = Environment.TickCount64;
        long since = start;
        int last = -1;
        while (Environment.TickCount64 - start < 20000)
        {
            Thread.Sleep(50);
            if (!ui.IdleFor(300)) continue;
            if (ui.Invoke(Sync)) continue;
            int ops = ui.Operations, open;
            lock (dialogs) open = dialogs.Count;
            stuck = Math.Min(stuck, Math.Max(0, ops - open));
            if (ops <= open + stuck) return;
            if (ops != last) { last = ops; since = Environment.TickCount64; }
            else if (Environment.TickCount64 - since > 8000)
            {
                stuck = ops - open;  // work that waits for something that never comes
                return;
            }
        }
    }

    // ---- pages shown and left ----

    /// <summary>Sends Appearing and Disappearing when the page on screen has changed; true if it had.</summary>
    bool Sync()
    {
        bool changed = false;
        for (int i = 0; i < 5; i++)
        {
            var root = window.Page;
            var page = Shown(root);
            if (window.Page != root) continue;  // the page made a new main page while it was created
            if (page == shown && root == shownRoot) break;
            changed = true;
            var (oldPage, oldRoot) = (shown, shownRoot);
            (shown, shownRoot) = (page, root);
            if (oldPage != null && oldPage != page) Send(oldPage, false);
            if (oldRoot != null && oldRoot != root && oldRoot != oldPage) Send(oldRoot, false);
            if (root != null && root != page) Send(root, true);
            if (page != null) Send(page, true);
        }
        return changed;
    }

    void Send(Page page, bool appearing)
    {
        try
        {
            if (appearing) ((IPageController)page).SendAppearing();
            else ((IPageController)page).SendDisappearing();
        }
        catch (Exception e) { Note("error: " + Describe(e)); }
    }

    /// <summary>The page the user sees in root: a modal page, a pushed page, or the Shell's current content.</summary>
    Page Shown(Page root)
    {
        if (root == null) return null;
        var modal = root.Navigation.ModalStack;
        var p = modal.Count > 0 ? modal[^1] : root;
        while (true)
        {
            switch (p)
            {
                case Shell s:
                    var sec = s.CurrentItem?.CurrentItem;
                    if (sec == null) return s;
                    if (sec.Stack.Count > 1) return sec.Stack[^1];
                    var content = sec.CurrentItem;
                    if (content == null || content == failed) return s;
                    try { return ((IShellContentController)content).GetOrCreateContent() ?? s; }
                    catch (Exception e)
                    {
                        failed = content;
                        Note("error: " + Describe(e));
                        return s;
                    }
                case NavigationPage n when n.CurrentPage != null: p = n.CurrentPage; break;
                case FlyoutPage f when f.Detail != null: p = f.Detail; break;
                case TabbedPage t when t.CurrentPage != null: p = t.CurrentPage; break;
                default: return p;
            }
        }
    }

    string StatusBar()
    {
        var b = shown?.Behaviors.OfType<StatusBarBehavior>().LastOrDefault() ?? shownRoot?.Behaviors.OfType<StatusBarBehavior>().LastOrDefault();
        if (b == null) return statusBar;
        var c = b.StatusBarColor ?? Colors.Transparent;
        c.ToRgba(out byte r, out byte g, out byte bl, out byte a);
        return $"status bar: #{r:X2}{g:X2}{bl:X2} {b.StatusBarStyle}";
    }

    // ---- commands ----

    void Do(string word, string arg)
    {
        screen ??= Screen.Of(shown, shownRoot, Address);
        Dialog open;
        lock (dialogs) open = dialogs.FirstOrDefault();
        if (open != null && word is "tap" or "type" or "send" or "menu" or "go" or "open" or "back" or "pull" or "row" or "web")
        {
            // A dialog is modal: its buttons can be tapped, and back cancels it.
            var button = word == "back" ? open.Buttons[^1] : open.Buttons.FirstOrDefault(b => word == "tap" && Plain(b) == Plain(arg));
            if (button != null) Choose(open, button);
            else Note($"a dialog is open ({open.Text}): ok, cancel or tap one of its buttons");
            return;
        }
        switch (word)
        {
            case "tap": Tap(arg); break;
            case "type": TypeText(arg); break;
            case "send": ((IEntryController)Input(arg, out _)).SendCompleted(); break;
            case "menu": Menu(arg); break;
            case "go": Async(() => Shell.Current.GoToAsync(arg)); break;
            case "open": Open(arg); break;
            case "back": Back(); break;
            case "pull": Pull(); break;
            case "row": Row(arg); break;
            case "web": Web(arg); break;
            case "ok": case "cancel": Answer(word == "ok"); break;
            case "offline": case "online":
                Essentials.Network.Switch(word == "online");
                Note("connection: " + Connectivity.NetworkAccess);
                break;
            case "theme": Theme(arg); break;
            case "android":
                Essentials.AppAndDevice.VersionString = arg;
                Note("android: " + DeviceInfo.VersionString);
                break;
            case "notify": Notify(); break;
            default: Note($"unknown command '{word}' (help lists them)"); break;
        }
    }

    /// <summary>Runs app work the command started; its failure is shown, and the phone waits for it.</summary>
    internal async void Async(Func<Task> work)
    {
        try { await work(); }
        catch (Exception e) { Note("error: " + Describe(e)); }
    }

    /// <summary>Element N of the screen last shown, or the element showing the text now.</summary>
    Screen.Item Find(string what, Func<Screen.Item, bool> kind = null)
    {
        if (int.TryParse(what, out int n))
            return n >= 1 && n <= screen.Items.Count ? screen.Items[n - 1] : throw new ArgumentException($"no element {n} on screen");
        screen = Screen.Of(shown, shownRoot, Address);
        var key = Plain(what);
        // An exact match before a partial one; among them, what reacts to a tap first.
        return screen.Items.Where(kind ?? (_ => true))
            .Select(i => (i, rank: (Plain(i.Text[(i.Text.IndexOf(": ") + 2)..]) == key ? 0 : Plain(i.Text).Contains(key) ? 2 : 9)
                + (i.Element is Button or ImageButton or Cell || i.List != null || Screen.Tappable(i.Element) ? 0 : 1)))
            .Where(x => x.rank < 9).OrderBy(x => x.rank).Select(x => x.i).FirstOrDefault()
            ?? throw new ArgumentException($"nothing showing '{what}' on screen");
    }

    /// <summary>Text compared without case and accents.</summary>
    static string Plain(string s) => new string((s ?? "").Normalize(NormalizationForm.FormD)
        .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).ToLowerInvariant().Trim();

    void Tap(string what)
    {
        var item = Find(what);
        var e = item.Element;
        if (e is VisualElement { IsEnabled: false }) { Note("tap: disabled"); return; }
        switch (e)
        {
            // Only Clicked is raised here. A tap on an Android button also raises Pressed and
            // Released around it, so a page that listens to those events sees nothing from this
            // command.
            case Button or ImageButton: ((IButtonController)e).SendClicked(); return;
            case Switch s: s.IsToggled = !s.IsToggled; return;
            case CheckBox c: c.IsChecked = !c.IsChecked; return;
            case Cell: TapRow(item); return;
        }
        for (var x = e; x != null && x is not Page; x = x.Parent)
        {
            if (x is not View v) continue;
            var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0) continue;
            var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var t in taps) send.Invoke(t, new object[] { v, null });
            return;
        }
        if (item.List != null) { TapRow(item); return; }
        Note("tap: nothing happens");
    }

    void Row(string what)
    {
        if (int.TryParse(what, out int n))
        {
            var rows = Screen.Of(shown, shownRoot, Address).Items.Where(i => i.List != null).ToList();
            var list = rows.FirstOrDefault()?.List;
            var row = rows.Where(r => r.List == list).ElementAtOrDefault(n - 1) ?? throw new ArgumentException($"no row {n}");
            TapRow(row);
        }
        else TapRow(Find(what, i => i.List != null));
    }

    void TapRow(Screen.Item row)
    {
        switch (row.List)
        {
            case ListView lv: ((IListViewController)lv).NotifyRowTapped(row.Index, (Cell)row.Element); break;
            case CarouselView cv: cv.Position = row.Index; break;
            case SelectableItemsView sv when sv.SelectionMode != SelectionMode.None: sv.SelectedItem = row.Data; break;
            default: Note("tap: nothing happens"); break;
        }
    }

    void TypeText(string arg)
    {
        var input = Input(arg, out var text);
        input.Text = text;
    }

    /// <summary>The entry named by number or placeholder at the start of arg; the rest is the text.</summary>
    InputView Input(string arg, out string rest)
    {
        var fresh = Screen.Of(shown, shownRoot, Address);
        var inputs = fresh.Items.Where(i => i.Element is Entry or Editor).ToList();
        var parts = arg.Split(' ', 2);
        rest = parts.Length > 1 ? parts[1] : "";
        if (int.TryParse(parts[0], out int n) && n >= 1 && n <= screen.Items.Count && screen.Items[n - 1].Element is InputView byNumber)
            return byNumber;
        screen = fresh;
        var key = Plain(arg);
        foreach (var i in inputs.OrderByDescending(i => ((InputView)i.Element).Placeholder?.Length ?? 0))
        {
            var p = Plain(((InputView)i.Element).Placeholder);
            if (p == "" || !(key == p || key.StartsWith(p + " "))) continue;
            var words = ((InputView)i.Element).Placeholder.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
            var all = arg.Split(' ', words + 1, StringSplitOptions.RemoveEmptyEntries);
            rest = all.Length > words ? all[words] : "";
            return (InputView)i.Element;
        }
        if (inputs.Count == 1) { rest = arg; return (InputView)inputs[0].Element; }
        throw new ArgumentException(inputs.Count == 0 ? "no entry on screen" : $"which entry? say its number or placeholder");
    }

    void Menu(string title)
    {
        if (window.Page is not Shell shell) throw new InvalidOperationException("no menu on this screen");
        var key = Plain(title);
        var all = shell.Items.Cast<BaseShellItem>()
            .Concat(shell.Items.SelectMany(i => i.Items.SelectMany(s => s.Items.Cast<BaseShellItem>().Prepend(s))))
            .Where(Screen.Shown).ToList();
        var target = all.FirstOrDefault(i => Plain(i.Title) == key) ?? all.FirstOrDefault(i => Plain(i.Title).StartsWith(key))
            ?? throw new ArgumentException($"no menu item '{title}'");
        shell.FlyoutIsPresented = false;
        Async(() => ((IShellController)shell).OnFlyoutItemSelectedAsync(target));
    }

    void Open(string name)
    {
        var asm = typeof(CatalogosMovilMaui.MauiProgram).Assembly;
        var type = asm.GetType("CatalogosMovil.Views." + name)
            ?? asm.GetTypes().FirstOrDefault(t => t.Name == name && typeof(Page).IsAssignableFrom(t))
            ?? throw new ArgumentException($"no page class '{name}'");
        var page = (Page)Activator.CreateInstance(type, type.GetConstructors()[0].GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
        var nav = window.Page is Shell s ? s.Navigation : window.Page.Navigation;
        Async(() => nav.PushAsync(page));
    }

    void Back()
    {
        var root = window.Page;
        if (root.Navigation.ModalStack.Count > 0) { Async(() => root.Navigation.PopModalAsync()); return; }
        if (shown != null && shown != root && shown.SendBackButtonPressed()) return;
        var nav = root is Shell s ? s.Navigation : (root as NavigationPage)?.Navigation;
        if (nav != null && nav.NavigationStack.Count > 1) Async(() => nav.PopAsync());
        else Note("back: the app goes to the background");
    }

    void Pull()
    {
        Element found = null;
        void Look(Element e)
        {
            if (found != null || e is VisualElement { IsVisible: false }) return;
            if (e is RefreshView or ListView { IsPullToRefreshEnabled: true }) { found = e; return; }
            if (e is ListView lv) Look(lv.Header as Element);
            foreach (var c in ((IVisualTreeElement)e).GetVisualChildren()) Look(c as Element);
        }
        Look(shown);
        switch (found)
        {
            case RefreshView rv: rv.IsRefreshing = true; break;
            case ListView lv: ((IListViewController)lv).SendRefreshing(); break;
            default: Note("pull: nothing to refresh here"); break;
        }
    }

    void Web(string url)
    {
        var w = Screen.Of(shown, shownRoot, Address).Items.Select(i => i.Element).OfType<WebView>().FirstOrDefault()
            ?? throw new InvalidOperationException("no web view on screen");
        Async(() => web.Navigate(w, url, WebNavigationEvent.NewPage));
    }

    string Address(WebView w) => web.Address(w);

    // ---- dialogs ----

    /// <summary>A page's alert or action sheet: shown, and answered by ok, cancel or tapping a button.</summary>
    public Task<string> Ask(string kind, string title, string message, string destruction, string cancel, params string[] buttons)
    {
        var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var all = (buttons ?? Array.Empty<string>()).Prepend(destruction).Append(cancel).Where(b => b != null).ToArray();
        Open(new Dialog($"{kind}: {title}{(message != null ? ": " + message : "")}", all.Length > 0 ? all : new[] { "OK" },
            b => answer.TrySetResult(b == "OK" && all.Length == 0 ? null : b)), answer.Task);
        return answer.Task;
    }

    /// <summary>Shows d until task (its answer) completes.</summary>
    internal void Open(Dialog d, Task task)
    {
        lock (dialogs) dialogs.Add(d);
        task.ContinueWith(_ => { lock (dialogs) dialogs.Remove(d); }, TaskContinuationOptions.ExecuteSynchronously);
    }

    void Choose(Dialog d, string button)
    {
        lock (dialogs) dialogs.Remove(d);
        d.Choose(button);
    }

    void Answer(bool ok)
    {
        Dialog d;
        lock (dialogs) d = dialogs.FirstOrDefault();
        if (d == null && !UserDialogs.Answer(ok)) Note("no dialog open");
        else if (d != null) Choose(d, ok ? d.Buttons[0] : d.Buttons[^1]);
    }

    // ---- the phone's own events ----

    void Theme(string arg)
    {
        var theme = Plain(arg) switch { "dark" => AppTheme.Dark, "light" => AppTheme.Light, _ => throw new ArgumentException("theme dark|light") };
        Essentials.AppAndDevice.Theme = theme;
        ((IApplication)app).ThemeChanged();
        Note("theme: " + app.RequestedTheme);
    }

    /// <summary>What the app's Android head does when a push notification is tapped.</summary>
    void Notify()
    {
        Note("notification tapped");
        WeakReferenceMessenger.Default.Send(new Raltezo.NotificationTappedMessage());
    }

    /// <summary>The platform side of the application and its window: it only carries the app's services.</summary>
    sealed class Host : IElementHandler
    {
        public Host(IMauiContext context) => MauiContext = context;
        public IMauiContext MauiContext { get; private set; }
        /// <summary>
        /// No platform view stands behind the app or its window: PlatformView is always null, and
        /// UpdateValue and Invoke ignore their arguments and do nothing, whereas a MAUI element
        /// handler maps each property and command onto its native control through its mappers.
        /// </summary>
        public object PlatformView => null;
        public IElement VirtualView { get; private set; }
        public void SetMauiContext(IMauiContext context) => MauiContext = context;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }

    internal static string Describe(Exception e)
    {
        while (e is TargetInvocationException { InnerException: { } inner }) e = inner;
        return $"{e.GetType().Name}: {e.Message}" + (Environment.GetEnvironmentVariable("PHONE_TRACE") != null ? "\n" + e.StackTrace : "");
    }
}
