/*
 * Opens the web "Mi Red" section for a logged-in user, with the whole flow inside the constructor.
 * When connected and the "Login" setting has Status 1, it sends the saved user and password with
 * an API-key header to the Auth endpoint. It then takes access_token from the reply and appends it
 * to the base URL, which opens in a browser or through the launcher. Each failure path shows an
 * alert on a background task instead: no internet, a WebException, or a status other than 1. A
 * missing "Login" setting ends silently. The flow matches MiNegocio except for the title and base
 * URL.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using CommunityToolkit.Maui.Alerts;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace CatalogosMovil.Views;

public class MiRed : ContentPage
{
    private SqliteServiceSettings UserSettings = new SqliteServiceSettings();
    /// <summary>
    /// The access token is concatenated after the final slash as the last path segment.
    /// </summary>
    private const string URL_BASE = "https://www.tienda.example/comercio/acceso-url/miredgeneral/";
    /// <summary>
    /// Taken from a fresh HelperFunctions instance when the page is constructed.
    /// </summary>
    private string APP_KEY = new HelperFunctions().APP_KEY;

    public MiRed()
	{
	    this.Title = "Mi Red";
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            using (WebClient client = new WebClient())
            {
                CatalogosMovil.Models.UserSetting login = UserSettings.GetSetting("Login");
                if (login != null)
                {
                    if (login.Status == 1)
                    {
                        // Remove followed by Add keeps the API-key header to a single value.
                        client.Headers.Remove("X-App-API-Key");
                        client.Headers.Add("X-App-API-Key", APP_KEY);
                        string user = UserSettings.GetSettingText("User");
                        string password = UserSettings.GetSettingText("Password");
                        NameValueCollection valuePairs = new NameValueCollection { { "user", user }, { "password", password } };
                        byte[] result;
                        try
                        {
                            // Runs synchronously inside the constructor; network failures and
                            // error statuses surface as WebException.
                            result = client.UploadValues("https://tienda.example/api2/Auth", "POST", valuePairs);
                        }
                        catch (WebException)
                        {
                            // The alert is not awaited, so the constructor returns at once and no
                            // URL is opened.
                            Task.Run(async () =>
                            {
                                await UserDialogs.Instance.AlertAsync("Conectese a internet y vuelva a intentarlo", "Sin conexión", "Ok");
                            });
                            return;
                        }
                        string response = Encoding.UTF8.GetString(result);
                        // Bracket wrapping lets JArray.Parse read a single object reply, and
                        // element 0 holds the token. A reply without access_token yields an empty
                        // string, so only the base URL would open.
                        string token = Convert.ToString(JArray.Parse("[" + response + "]")[0]["access_token"]);

                        // Android 13 and later open through Browser in system-preferred mode;
                        // older Android and other platforms use Launcher.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            if (DeviceInfo.Version.Major >= 13)
                            {
                                Browser.OpenAsync(URL_BASE + token, BrowserLaunchMode.SystemPreferred);
                            }
                            else
                            {
                                Launcher.OpenAsync(new Uri(URL_BASE + token));
                            }
                        }
                        else
                        {
                            Launcher.OpenAsync(new Uri(URL_BASE + token));
                        }
                    }
                    else
                    {
                        // Reached when a "Login" setting is stored but its Status is not 1.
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
            // Shown when there is no internet access; no request is attempted.
            Task.Run(async () =>
            {
                await UserDialogs.Instance.AlertAsync("Conectese a internet y vuelva a intentarlo", "Sin conexión", "Ok");
            });
        }
    }
}
