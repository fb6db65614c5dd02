/*
 * Signs in with the saved user and password, then opens the store access page with the returned
 * token in its URL. This happens only when the device is online and the saved Login setting has
 * Status 1. When offline, signed out or after a failed request, no source is set. Zoom
 * configuration is applied in every case.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Networking;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;

namespace Raltezo.Views.WebViews;

public class eRaltezoWebView : WebView
{
    private SqliteServiceSettings UserSettings;

    private string APP_KEY;

    private const string URL_BASE = "https://catalogs.example/comercio/acceso-app/";

    public eRaltezoWebView()
    {
        UserSettings = new SqliteServiceSettings();
        APP_KEY = new HelperFunctions().APP_KEY;
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            using (var client = new WebClient())
            {
                var setting = UserSettings.GetSetting("Login");
                if (setting != null)
                {
                    if (setting.Status == 1)
                    {
                        // Removing first leaves exactly one API key header on the request.
                        client.Headers.Remove("X-App-API-Key");
                        client.Headers.Add("X-App-API-Key", APP_KEY);
                        // Null settings become empty strings in the posted form.
                        var User = UserSettings.GetSettingText("User");
                        var Password = UserSettings.GetSettingText("Password");
                        var parameters = new NameValueCollection
                        {
                            { "user", User ?? "" }, { "password", Password ?? "" }
                        };
                        try
                        {
                            var responsebytes = client.UploadValues("https://catalogs.example/api2/Auth", "POST", parameters);
                            var responsebody = Encoding.UTF8.GetString(responsebytes);

                            // Brackets turn the single JSON object into a one-element array, from
                            // which access_token is read.
                            JArray array = JArray.Parse($"[{responsebody}]");
                            var Token = Convert.ToString(array[0]["access_token"]);

                            // The token is appended straight to the path: a token abc123 gives
                            // URL_BASE followed by abc123, ending in /acceso-app/abc123.
                            Source = new UrlWebViewSource
                            {
                                Url = $"{URL_BASE}{Token}"
                            };
                            HorizontalOptions = LayoutOptions.FillAndExpand;
                        }
                        catch (WebException)
                        {
                            // A sign-in that fails is taken as no connection: the view stays empty.
                        }
                    }


                }

            }
        }
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetDisplayZoomControls(Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetEnableZoomControls(On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(), true), false);
    }

    
}
