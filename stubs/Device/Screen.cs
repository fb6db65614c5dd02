// The phone stand-in (stands in for the Android phone): the screen as text. It walks the page on screen
// and numbers each element a user could read or touch; commands refer to them by number or text.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;

namespace Device;

sealed class Screen
{
    /// <summary>One numbered element: what it is, what it shows, and for a row its list and item.</summary>
    public sealed record Item(Element Element, string Text, object List = null, object Data = null, int Index = -1);

    public readonly List<Item> Items = new();
    readonly StringBuilder text = new();

    // Views made from an items view's template, kept per items view while its ItemsSource stays the same.
    static readonly ConditionalWeakTable<ItemsView, Tuple<IEnumerable, Dictionary<object, View>>> cells = new();

    public override string ToString() => text.ToString();

    public static Screen Of(Page page, Page root, Func<WebView, string> address)
    {
        var s = new Screen { address = address };
        if (page == null) { s.text.AppendLine("(no page)"); return s; }
        s.text.AppendLine($"== {page.Title} ({page.GetType().Name}) ==");
        if (root is Shell shell) s.text.AppendLine("menu: " + Menu(shell));
        var stack = page.Navigation.NavigationStack.Where(p => p != null && p != page).Select(p => string.IsNullOrEmpty(p.Title) ? p.GetType().Name : p.Title).ToList();
        if (stack.Count > 0) s.text.AppendLine("back to: " + string.Join(" < ", Enumerable.Reverse(stack)));
        if (page is Shell) s.text.AppendLine("(no page shown)");
        else s.Walk(page);
        return s;
    }

    Func<WebView, string> address;

    /// <summary>The Shell's flyout: visible items, a flyout item's visible tabs in brackets.</summary>
    public static string Menu(Shell shell) => string.Join(", ", shell.Items.Where(Shown).Select(item =>
    {
        var tabs = item.Items.Where(Shown).SelectMany(sec => sec.Items.Where(Shown).Select(c => c.Title)).ToList();
        return item is FlyoutItem && tabs.Count > 0 ? $"{item.Title}({string.Join(", ", tabs)})" : item.Title;
    }));

    public static bool Shown(BaseShellItem i) => i.IsVisible && Shell.GetFlyoutItemIsVisible(i)
        && (i is not ShellGroupItem g || (g is ShellItem si ? si.Items.Any(Shown) : ((ShellSection)g).Items.Any(Shown)));

    void Add(Element e, string what, object list = null, object data = null, int index = -1)
    {
        what = OneLine(System.Text.RegularExpressions.Regex.Replace(what, @"\p{Co}", m => $"<icon {(int)m.Value[0]:x4}>"));
        Items.Add(new Item(e, what, list, data, index));
        text.AppendLine($"[{Items.Count}] {what}{(Tappable(e) ? " (tap)" : "")}");
    }

    public static bool Tappable(Element e) => e is View v && v is not Button && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    void Walk(Element e)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        switch (e)
        {
            case Label l:
                var t = LabelText(l);
                if (!string.IsNullOrWhiteSpace(t)) Add(l, "label: " + t);
                return;
            case Button b: Add(b, "button: " + b.Text + (b.IsEnabled ? "" : " (disabled)")); return;
            case ImageButton ib: Add(ib, "image button: " + Source(ib.Source)); return;
            case InputView iv and (Entry or Editor):
                Add(iv, $"{(iv is Entry ? "entry" : "editor")}: {iv.Placeholder} = \"{(iv is Entry { IsPassword: true } ? new string('*', iv.Text?.Length ?? 0) : iv.Text)}\"");
                return;
            case Image i:
                var src = Source(i.Source);
                if (src != "") Add(i, "image: " + src);
                return;
            case WebView w: Add(w, "web: " + address(w)); return;
            case Switch sw: Add(sw, "switch: " + (sw.IsToggled ? "on" : "off")); return;
            case CheckBox cb: Add(cb, "check box: " + (cb.IsChecked ? "checked" : "unchecked")); return;
            case ActivityIndicator { IsRunning: true } a: Add(a, "busy"); return;
            case ListView lv: WalkList(lv); return;
            case ItemsView iv: WalkItems(iv); return;
        }
        foreach (var child in ((IVisualTreeElement)e).GetVisualChildren()) Walk(child as Element);
    }

    void WalkList(ListView lv)
    {
        Walk(lv.Header as View);
        var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
        for (int i = 0; i < rows.Count; i++)
        {
            var cell = rows[i];
            var texts = cell switch
            {
                ViewCell vc => Texts(vc.View),
                ImageCell ic => new[] { ic.Text, ic.Detail, Source(ic.ImageSource) },
                TextCell tc => new[] { tc.Text, tc.Detail },
                _ => new[] { cell.BindingContext?.ToString() },
            };
            Add(cell, $"row {i + 1}: " + Join(texts), lv, cell.BindingContext, i);
        }
        Walk(lv.Footer as View);
    }

    void WalkItems(ItemsView iv)
    {
        var items = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        if (items.Count == 0)
        {
            if (iv.EmptyView is View ev) Walk(ev);
            else if (iv.EmptyView != null) Add(iv, "empty: " + iv.EmptyView);
            return;
        }
        var carousel = iv as CarouselView;
        // A view is made for every item here and kept while ItemsSource stays the same object. A
        // CollectionView on Android realises views only for the items near the visible area and
        // recycles them as the list scrolls, so this screen can list and touch items that the
        // phone would not have built yet.
        for (int i = 0; i < items.Count; i++)
        {
            var view = Cell(iv, items[i]);
            var name = carousel != null ? $"carousel {i + 1}/{items.Count}{(carousel.Position == i ? " (shown)" : "")}" : $"item {i + 1}";
            Add(view, name + ": " + Join(Texts(view)), iv, items[i], i);
        }
    }

    /// <summary>The view an items view shows for item, made from its template as the platform would.</summary>
    public static View Cell(ItemsView iv, object item)
    {
        if (!cells.TryGetValue(iv, out var made) || !ReferenceEquals(made.Item1, iv.ItemsSource))
        {
            made = Tuple.Create(iv.ItemsSource, new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
            cells.AddOrUpdate(iv, made);
        }
        if (made.Item2.TryGetValue(item, out var view)) return view;
        var template = iv.ItemTemplate is DataTemplateSelector sel ? sel.SelectTemplate(item, iv) : iv.ItemTemplate;
        view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
        view.BindingContext = item;
        view.Parent = iv;
        return made.Item2[item] = view;
    }

    /// <summary>What a part of the screen shows, as text pieces.</summary>
    public string[] Texts(Element root)
    {
        var s = new Screen { address = address };
        s.Walk(root);
        return s.Items.Select(i => i.Text[(i.Text.IndexOf(": ") + 2)..]).ToArray();
    }

    static string Join(IEnumerable<string> texts) => string.Join(" | ", texts.Where(t => !string.IsNullOrWhiteSpace(t)));

    public static string LabelText(Label l) =>
        l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text;

    public static string Source(ImageSource s) => s switch
    {
        FileImageSource f => Home(f.File ?? ""),
        UriImageSource u => u.Uri?.ToString() ?? "",
        FontImageSource g => "glyph " + g.Glyph,
        StreamImageSource => "(picture)",
        null => "",
        _ => s.ToString(),
    };

    /// <summary>Text on one line: line breaks become spaces.</summary>
    public static string OneLine(string s) => System.Text.RegularExpressions.Regex.Replace(s ?? "", @"[ \t]*[\r\n]+[ \t]*", " ");

    /// <summary>A path in the phone's home folder is shown as ~/...</summary>
    public static string Home(string path)
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        return home.Length > 1 && path.StartsWith(home + "/") ? "~" + path[home.Length..] : path;
    }
}
