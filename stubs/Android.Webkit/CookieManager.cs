// Stands in for Android.Webkit.CookieManager of the .NET for Android bindings: the phone's web cookie store, kept per host.
namespace Android.Webkit;

public class CookieManager
{
    public static CookieManager Instance { get; } = new CookieManager();

    private readonly object _gate = new();
    // host -> cookie name -> value, in the order set.
    private readonly Dictionary<string, List<KeyValuePair<string, string>>> _hosts = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The cookies of url's host as "name=value; name2=value2", or null when it has none.</summary>
    public string GetCookie(string url)
    {
        var host = HostOf(url);
        lock (_gate)
        {
            if (host == null || !_hosts.TryGetValue(host, out var cookies) || cookies.Count == 0)
            {
                return null;
            }
            return string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value));
        }
    }

    /// <summary>Sets one cookie ("name=value", optionally followed by "; attributes") for url's host.
    /// Max-Age=0 (or less) removes it.</summary>
    public void SetCookie(string url, string value)
    {
        var host = HostOf(url);
        if (host == null || string.IsNullOrWhiteSpace(value))
        {
            return;
        }
        var parts = value.Split(';');
        var pair = parts[0].Trim();
        var eq = pair.IndexOf('=');
        var name = (eq < 0 ? pair : pair[..eq]).Trim();
        var cookieValue = eq < 0 ? "" : pair[(eq + 1)..].Trim();
        var expired = parts.Skip(1)
            .Select(p => p.Trim().Split('=', 2))
            .Any(a => a.Length == 2 && a[0].Trim().Equals("Max-Age", StringComparison.OrdinalIgnoreCase)
                      && int.TryParse(a[1].Trim(), out var age) && age <= 0);
        lock (_gate)
        {
            if (!_hosts.TryGetValue(host, out var cookies))
            {
                _hosts[host] = cookies = new List<KeyValuePair<string, string>>();
            }
            var at = cookies.FindIndex(c => c.Key == name);
            if (expired)
            {
                if (at >= 0)
                {
                    cookies.RemoveAt(at);
                }
            }
            else if (at >= 0)
            {
                cookies[at] = new KeyValuePair<string, string>(name, cookieValue);
            }
            else
            {
                cookies.Add(new KeyValuePair<string, string>(name, cookieValue));
            }
        }
    }

    /// <summary>Removes every cookie of every host; callback (if any) receives whether any were removed.</summary>
    public void RemoveAllCookies(IValueCallback callback)
    {
        bool removed;
        lock (_gate)
        {
            removed = _hosts.Values.Any(c => c.Count > 0);
            _hosts.Clear();
        }
        callback?.OnReceiveValue(removed);
    }

    /// <summary>Writes the store to lasting storage; this store lives in memory for the run, so there is nothing to write.</summary>
    public void Flush()
    {
    }

    private static string HostOf(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
        {
            return uri.Host;
        }
        return Uri.TryCreate("https://" + url.Trim(), UriKind.Absolute, out uri) ? uri.Host : null;
    }
}
