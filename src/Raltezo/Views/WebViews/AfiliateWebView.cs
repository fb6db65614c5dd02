/*
 * Chooses the start URL for the affiliate or login web page from the saved login state and loads
 * it, but only while the device has internet access. Offline, the view gets no source. Zoom is
 * configured either way.
 */
using CatalogosMovil.Extends;
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using System;
using Microsoft.Maui.Networking;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Raltezo.Views.WebViews;

public class AfiliateWebView : CustomWebView
{
    private const string URL_BASE_afiliate = "https://catalogs.example/afiliate-a-raltezo";
    private const string URL_BASE_login = "https://catalogs.example/login";

    private SqliteServiceSettings UserSettings = new SqliteServiceSettings();
    private string APP_KEY = new HelperFunctions().APP_KEY;

    public AfiliateWebView(typeWebView typeWebView)
    {
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            // Stays as the site root for any typeWebView value other than Afiliate or Login.
            string url = "https://catalogs.example";

            // A Login setting with Status 1 marks a signed-in user; a missing setting counts as
            // signed out.
            var setting = UserSettings.GetSetting("Login");
            switch (typeWebView)
            {
                case typeWebView.Afiliate:
                    if (setting != null)
                    {
                        if (setting.Status == 1)
                        {
                            // Quotes are backslash-escaped before going into the path, so a user
                            // ab'c yields afiliate-a-raltezo/ab\'c.
                            var user = UserSettings.GetSettingText("User").Replace("\'", "\\\'").Replace("\"", "\\\"");
                            url = $"https://catalogs.example/afiliate-a-raltezo/{user}";
                        }
                        else
                        {
                            url = URL_BASE_afiliate;
                        }
                    }
                    else
                    {
                        url = URL_BASE_afiliate;
                    }
                    break;
                case typeWebView.Login:
                    url = URL_BASE_login;
                    break;
            }
            Source = url;
            CurrentUrl = url;
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }
        // SetEnableZoomControls returns the Android platform configuration, which
        // SetDisplayZoomControls then updates: pinch zoom on, zoom buttons hidden.
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetDisplayZoomControls(Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetEnableZoomControls(On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(), true), false);
    }
}
