/*
 * Builds a flipbook page for one stored catalog as inline HTML. It reads the catalog and its saved
 * page markup from SQLite. When the device is online and signed in, it fetches a fresh access
 * token and swaps it into that markup's links. The HTML is then assembled: a downloaded catalog
 * embeds each page image from local storage as base64, otherwise the saved markup is inserted, and
 * local asset scripts drive the flipbook.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using static Raltezo.Views.WebViews.HybridWebView;

namespace Raltezo.Views.WebViews;

public class HybridWebView : WebView
{
    SqliteService _sqliteService;
    private string APP_KEY;

    private SqliteServiceSettings _sqliteServiceSettings;

    public HybridWebView(int catalogId)
    {
        _sqliteService = new SqliteService();
        APP_KEY = new HelperFunctions().APP_KEY;
        _sqliteServiceSettings = new SqliteServiceSettings();

        var catalog = _sqliteService.GetById(catalogId);
        string page = _sqliteService.GetPage(catalogId);

        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            using (var client = new WebClient())
            {
                // The sign-in request is sent only for a saved Login setting with Status 1;
                // otherwise the stored markup is used as is.
                var setting = _sqliteServiceSettings.GetSetting("Login");

                if (setting != null)
                {
                    if (setting.Status == 1)
                    {
                        // Remove before Add keeps a single X-App-API-Key value on the request.
                        client.Headers.Remove("X-App-API-Key");
                        client.Headers.Add("X-App-API-Key", APP_KEY);
                        var User = _sqliteServiceSettings.GetSettingText("User");
                        var Password = _sqliteServiceSettings.GetSettingText("Password");
                        // Missing credentials are sent as empty strings rather than as omitted
                        // fields.
                        var parameters = new NameValueCollection
                        {
                            { "user", User ?? "" }, { "password", Password ?? "" }
                        };
                        try
                        {
                            var responsebytes = client.UploadValues("https://catalogs.example/api2/Auth", "POST", parameters);
                            var responsebody = Encoding.UTF8.GetString(responsebytes);

                            // Wrapping the body in brackets lets a single JSON object parse as a
                            // one-element array, so the token is read from element 0.
                            JArray array = JArray.Parse($"[{responsebody}]");
                            var Token = Convert.ToString(array[0]["access_token"]);

                            // Matches a slash, exactly 32 word characters and a closing double
                            // quote. For example, /0123456789abcdef0123456789abcdef" becomes
                            // /{Token}". Every such segment in the markup gets the new token.
                            var pattern = new Regex(@"\/\w{32}""");
                            page = pattern.Replace(page, $"/{Token}\"");
                        }
                        catch (WebException)
                        {
                            // A sign-in that fails is taken as no connection: the catalog keeps the links it was stored with.
                        }
                    }


                }

            }
        }

        // These asset URLs point into the app's bundled assets folder. They are inserted unquoted
        // into src and href, which relies on them containing no spaces.
        string loader = "file:///android_asset/css/loader.css";
        string jquery = "file:///android_asset/js/jquery.min.1.7.js";
        string modernizr = "file:///android_asset/js/modernizr.2.5.3.min.js";
        string hash = "file:///android_asset/lib/hash.js";
        string touchSwipe = "file:///android_asset/js/jquery.touchSwipe.min.js";
        string flipbookScripts = "file:///android_asset/js/flipbookScripts.js";

        string html =
            $"<!doctype html>" +
            $"<head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\">" +
            $"<link rel=\"stylesheet\" href={loader}></head>" +
            $"<body>" +
                $"<div class=\"lds-spinner\"><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div><div></div></div>" +
                $"<div id=\"canvas\">" +
                    $"<div class=\"magazine-viewport\" id=\"tororor\">" +
                        $"<div class=\"container\">" +
                            $"<div class=\"magazine\" id=\"maga\">";

        // Downloaded catalogs ignore the saved markup, so the token swap above only affects the
        // else branch.
        if (catalog.Descargado)
        {
            foreach (var page_file in catalog.Pages)
            {
                // Each page file is read whole into memory and embedded as a JPEG data URI, so the
                // HTML grows by about four thirds of the total image size.
                string base64 = Convert.ToBase64String(File.ReadAllBytes(page_file.LocalUrl));
                html = html +
                    $"<div class='zoom'>" +
                        $"<img src='data:image/jpg;base64,{base64}' alt='Image' class='ios media' />" +
                        $"<a></a>" +
                    $"</div>";
            }
        }
        else
        {
            html += page;
        }
        // Closes the magazine, container and viewport divs, adds the slider tooltip, then closes
        // the canvas div. jQuery loads before touchSwipe, which is a jQuery plugin, and before the
        // flipbook scripts.
        html = html +
                            $"</div>" +
                        $"</div>" +
                    $"</div>" +
                    $"<div id=\"slider-container\" class=\"tooltip\">" +
                    $"<span class=\"tooltiptext\"></span>" +
                    $"</div>" +
                $"</div>" +
            $"<script type=\"text/javascript\" src={jquery}></script>" +
            $"<script type=\"text/javascript\" src={modernizr}></script>" +
            $"<script type=\"text/javascript\" src={hash}></script>" +
            $"<script type=\"text/javascript\" src={touchSwipe}></script>" +
            $"<script type=\"text/javascript\" src={flipbookScripts}></script>" +
            $"</body></html>";

        HtmlWebViewSource htmlWebViewSource = new HtmlWebViewSource();
        htmlWebViewSource.Html = html;
        // Asigna la fuente al WebView
        Source = htmlWebViewSource;
        // Enables pinch zoom and hides the on-screen zoom buttons, whether or not the sign-in took
        // place.
        Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetDisplayZoomControls(Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView.SetEnableZoomControls(On<Microsoft.Maui.Controls.PlatformConfiguration.Android>(), true), false);
    }

    public interface IBaseUrl
    {
        string Get();
    }
}
