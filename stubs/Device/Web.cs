// The phone stand-in (stands in for the Android phone): its web engine. A web view shows its address;
// navigating raises Navigating and, unless cancelled, loads the page (only for its cookies) and raises
// Navigated; JavaScript the app runs is shown, not executed; back steps through the view's history.
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.Webkit;

namespace Device;

sealed class WebEngine
{
    sealed class State
    {
        public string Address;
        public readonly List<string> History = new();
    }

    readonly Phone phone;
    readonly ConditionalWeakTable<WebView, State> states = new();
    static readonly HttpClient http = new(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(5) };

    public WebEngine(Phone phone) => this.phone = phone;

    State Of(WebView w)
    {
        if (states.TryGetValue(w, out var st)) return st;
        st = new State();
        states.Add(w, st);
        var c = (IWebViewController)w;
        c.EvaluateJavaScriptRequested += script => { phone.Note("js: " + script); return Task.FromResult("null"); };
        c.GoBackRequested += (_, _) =>
        {
            if (st.History.Count == 0) return;
            var back = st.History[^1];
            st.History.RemoveAt(st.History.Count - 1);
            phone.Async(() => Navigate(w, back, WebNavigationEvent.Back));
        };
        w.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(WebView.Source)) st.Address = null; };
        return st;
    }

    /// <summary>What the web view shows: the page it went to, else its source.</summary>
    public string Address(WebView w)
    {
        var st = Of(w);
        var shown = st.Address ?? w.Source switch
        {
            UrlWebViewSource u => u.Url,
            HtmlWebViewSource h => Html(h.Html),
            null => "(blank)",
            var s => s.ToString(),
        };
        var cookies = Uri.TryCreate(shown, UriKind.Absolute, out _) ? CookieManager.Instance.GetCookie(shown) : null;
        return cookies == null ? shown : $"{shown} (cookies: {cookies})";
    }

    static string Html(string html)
    {
        var links = Regex.Matches(html ?? "", "href=[\"']([^\"']*)[\"']").Select(m => m.Groups[1].Value).ToList();
        return $"html page, {html?.Length ?? 0} characters, {links.Count} links"
            + (links.Count > 0 ? ": " + string.Join(" ", links.Take(3)) + (links.Count > 3 ? " ..." : "") : "");
    }

    public async Task Navigate(WebView w, string url, WebNavigationEvent how)
    {
        var st = Of(w);
        var c = (IWebViewController)w;
        var source = new UrlWebViewSource { Url = url };
        var going = new WebNavigatingEventArgs(how, source, url);
        c.SendNavigating(going);
        if (going.Cancel)
        {
            phone.Note("web: cancelled " + url);
            return;
        }
        await Load(url);
        var from = st.Address ?? (w.Source as UrlWebViewSource)?.Url;
        if (how == WebNavigationEvent.NewPage && from != null) st.History.Add(from);
        st.Address = url;
        c.CanGoBack = st.History.Count > 0;
        c.SendNavigated(new WebNavigatedEventArgs(how, source, url, WebNavigationResult.Success));
    }

    /// <summary>Loads the page through the network, only to keep the cookies the site sets.</summary>
    static async Task Load(string url)
    {
        if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase) || Connectivity.NetworkAccess != NetworkAccess.Internet) return;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (CookieManager.Instance.GetCookie(url) is string cookies) request.Headers.Add("Cookie", cookies);
            using var response = await http.SendAsync(request).ConfigureAwait(false);
            if (response.Headers.TryGetValues("Set-Cookie", out var set))
                foreach (var cookie in set) CookieManager.Instance.SetCookie(url, cookie);
        }
        catch (Exception) { }  // a site that does not answer shows no page, as on the phone
    }
}
