/*
 * Opens the web quick-order page for a signed-in user, all from the constructor. It checks for
 * internet, reads the login state and the stored credentials from the SQLite settings, and posts
 * them to an auth endpoint. The access token from the response is then used to launch an external
 * browser or launcher at the order page. Failure paths show an alert dialog, and the page's own
 * Content is never set.
 */
using AppNoti;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using Controls.UserDialogs.Maui;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Color = Microsoft.Maui.Graphics.Color;

namespace CatalogosMovil.Views;
public class PedidoRapido : ContentPage
{
    /// <summary>
    /// The access token is appended directly to this base to form the address opened outside the
    /// app.
    /// </summary>
    private const string URL_BASE = "https://www.tienda.example/comercio/acceso-url/pedidorapido/";
    SqliteServiceSettings UserSettings = new SqliteServiceSettings();
    /// <summary>
    /// Sent as the X-App-API-Key header on the auth request.
    /// </summary>
    string APP_KEY = new HelperFunctions().APP_KEY;

    public PedidoRapido()
    {
        Title = "Pedido Rápido";
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            using (WebClient client = new WebClient())
            {
                // When no Login setting exists, nothing further happens and no alert is shown.
                // Only a Status of 1 counts as signed in.
                UserSetting UserSettingLogin = UserSettings.GetSetting("Login");
                if (UserSettingLogin != null)
                {
                    if (UserSettingLogin.Status == 1)
                    {
                        // Removing before adding keeps a single header value instead of appending
                        // a second one.
                        client.Headers.Remove("X-App-API-Key");
                        client.Headers.Add("X-App-API-Key", APP_KEY);

                        string User = UserSettings.GetSettingText("User");
                        string Password = UserSettings.GetSettingText("Password");

                        // Missing stored values are sent as empty strings, so the form post always
                        // carries both fields.
                        NameValueCollection nvc = new NameValueCollection { { "user", User ?? string.Empty }, { "password", Password ?? string.Empty } };
                        string URL_FINAL = "https://tienda.example/api2/Auth";
                        byte[] result;
                        try
                        {
                            // This is a synchronous form-encoded POST, so construction blocks
                            // until the server answers or throws.
                            result = client.UploadValues(URL_FINAL, "POST", nvc);
                        }
                        catch (WebException)
                        {
                            // The alert runs on a background task so the constructor does not
                            // await it. Returning skips the token parse and the browser launch.
                            Task.Run(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync("Conectese a internet y vuelva a intentarlo", "Sin conexión", "Ok");
                            });
                            return;
                        }

                        string response = Encoding.UTF8.GetString(result);
                        // The response is a single JSON object. Wrapping it in brackets parses it
                        // as a one-element array, so json[0] reaches access_token.
                        JArray json = JArray.Parse("[" + response + "]");
                        string token = Convert.ToString(json[0]["access_token"]);

                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // Android 13 and later opens through Browser in system-preferred mode.
                            // Older Android versions and other platforms hand the URI to Launcher.
                            if (DeviceInfo.Version.Major >= 13)
                            {
                                _ = Browser.OpenAsync(URL_BASE + token, BrowserLaunchMode.SystemPreferred);
                            }
                            else
                            {
                                _ = Launcher.OpenAsync(new Uri(URL_BASE + token));
                            }
                        }
                        else
                        {
                            _ = Launcher.OpenAsync(new Uri(URL_BASE + token));
                        }
                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            await UserDialogs.Instance.AlertAsync("Debe tener una sesión iniciada en la App", "Inicie sesión", "Ok");
                        });
                    }
                }
            }
        }
        else
        {
            Task.Run(async () =>
            {
                await UserDialogs.Instance.AlertAsync("Conectese a internet y vuelva a intentarlo", "Sin conexión", "Ok");
            });
        }



    }

}
