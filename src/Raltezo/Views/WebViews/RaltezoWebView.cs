/*
 * Opens the site's login page, but only when the device is online and a saved Login setting has
 * Status 1. Otherwise no source is set and the view stays blank.
 */
using CatalogosMovil.Extends;
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Networking;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Raltezo.Views.WebViews;

public class RaltezoWebView : CustomWebView
{
    private const string URL_BASE = "https://catalogs.example/login";

    private SqliteServiceSettings UserSettings = new SqliteServiceSettings();
    private string APP_KEY = new HelperFunctions().APP_KEY;

    public RaltezoWebView()
    {
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            var setting = UserSettings.GetSetting("Login");
            if (setting != null)
            {
                if (setting.Status == 1)
                {
                    Source = URL_BASE;
                    CurrentUrl = URL_BASE;
                    VerticalOptions = LayoutOptions.FillAndExpand;
                    HorizontalOptions = LayoutOptions.FillAndExpand;
                }
            }
        }
        // Runs in every case: pinch zoom stays on and the zoom buttons stay hidden, even when no
        // page was loaded.
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetDisplayZoomControls(Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetEnableZoomControls(On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(), true), false);
    }
}
