/*
 * Saves the WebView cookies for a URL into app preferences and writes them back later. GetCookie
 * must run before LoadCookie has anything to restore. RemoveCookie ignores its url and clears
 * every cookie.
 */
using Android.Webkit;
using CatalogosMovil.Interfaces;
using Microsoft.Maui.Storage;
using CookieManager = Android.Webkit.CookieManager;

namespace CatalogosMovilMaui.Platforms.Android.Dependency;

internal class CookieService : ICookie
{
    public void RemoveCookie(string url)
    {
        CookieManager.Instance.RemoveAllCookies(default);
        CookieManager.Instance.Flush();
    }

    public void GetCookie (string url)
    {
        var Cookies = CookieManager.Instance.GetCookie(url);

        Preferences.Set("SavedCookies", Cookies);
    }

    public void LoadCookie (string url)
    {
        var SavedCookies = Preferences.Get("SavedCookies", (string)null);

        if (!string.IsNullOrEmpty(SavedCookies))
        {
            // The saved string has the 'a=1; b=2' header form, so each piece, once trimmed, is one
            // name=value pair.
            var cookies = SavedCookies.Split(";");

            foreach (var cookie in cookies)
            {
                CookieManager.Instance.SetCookie(url, cookie.Trim());
            }

            CookieManager.Instance.Flush();
        }
    }
}
