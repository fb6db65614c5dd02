/*
 * Calls the remote catalog API for the logged-in user. Credentials come from the settings table
 * (the Login, User and Password settings), and the app key comes from HelperFunctions.
 * GetUserToken posts the credentials to the auth endpoint and extracts access_token. The other
 * calls send a token in X-User-Access-Token together with X-App-API-Key. UpdatePhotoProfileAsync
 * fetches its own fresh token before it posts the avatar URL.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace CatalogosMovil.Services
{
    class UserService
    {
        /// <summary>
        /// Logs in only when a "Login" setting exists with Status 1; otherwise no request is made
        /// and an empty string is returned.
        /// </summary>
        public string GetUserToken()
        {


            var helperFunctions = new HelperFunctions();
            var APP_KEY = helperFunctions.APP_KEY;

            var sqliteSettings = new SqliteServiceSettings();

            using (var webClient = new WebClient())
            {
                var loginStatus = sqliteSettings.GetSetting("Login");
                if ((loginStatus != null) && (loginStatus.Status == 1))
                {



                    webClient.Headers.Remove("X-App-API-Key");
                    webClient.Headers.Add("X-App-API-Key", APP_KEY);

                    var user = sqliteSettings.GetSettingText("User");
                    var password = sqliteSettings.GetSettingText("Password");

                    var values = new System.Collections.Specialized.NameValueCollection { { "user", user ?? "" }, { "password", password ?? "" } };

                    var respBytes = webClient.UploadValues("https://catalog-api.example/api2/Auth", "POST", values);

                    var response = System.Text.Encoding.UTF8.GetString(respBytes);

                    // Wrapping the response in brackets lets JArray.Parse read a single JSON
                    // object as a one-element array. Element 0 is that object, and its
                    // access_token is converted to a string.
                    return System.Convert.ToString(JArray.Parse("[" + response + "]")[0]["access_token"]);
                }
            }
            return "";
        }

        /// <summary>
        /// Posts the stored credentials to the same auth endpoint as GetUserToken, but also sends
        /// the given token. It returns the whole response object instead of only access_token, and
        /// it does not check the Login setting.
        /// </summary>
        public JToken GetUserInfo(string USER_KEY)
        {
            var helperFunctions = new HelperFunctions();
            var APP_KEY = helperFunctions.APP_KEY;

            var sqliteSettings = new SqliteServiceSettings();



            using (var webClient = new WebClient())
            {
                webClient.Headers.Remove("X-App-API-Key");
                webClient.Headers.Remove("X-User-Access-Token");

                webClient.Encoding = System.Text.Encoding.UTF8;

                webClient.Headers.Add("X-App-API-Key", APP_KEY);
                webClient.Headers.Add("X-User-Access-Token", USER_KEY);

                var user = sqliteSettings.GetSettingText("User");
                var password = sqliteSettings.GetSettingText("Password");

                string json = System.Text.Encoding.UTF8.GetString(webClient.UploadValues("https://catalog-api.example/api2/Auth", "POST", new System.Collections.Specialized.NameValueCollection { { "user", user ?? "" }, { "password", password ?? "" } }));

                return JArray.Parse("[" + json + "]")[0];
            }
        }

        /// <summary>
        /// Downloads the pending-payment orders report with a GET request, authenticated by the app
        /// key and the given token, and returns the parsed response object.
        /// </summary>
        public JToken GetPendingsOrders(string USER_KEY)
        {
            var helperFunctions = new HelperFunctions();
            var APP_KEY = helperFunctions.APP_KEY;

            using (var webClient = new WebClient())
            {
                webClient.Headers.Remove("X-App-API-Key");
                webClient.Headers.Remove("X-User-Access-Token");
                webClient.Headers.Add("X-App-API-Key", APP_KEY);
                webClient.Headers.Add("X-User-Access-Token", USER_KEY);

                string json = webClient.DownloadString(new Uri("https://catalog-api.example/api2/Report?name=PedidosPendientesPago&filter=strJson"));

                return JArray.Parse("[" + json + "]")[0];
            }
        }

        /// <summary>
        /// Each call first performs a full login through GetUserToken; when login is off, an empty
        /// token is sent in the header. The avatar URL is escaped into the query string and the
        /// body is an empty form. EnsureSuccessStatusCode throws HttpRequestException for any
        /// non-success status.
        /// </summary>
        public async Task UpdatePhotoProfileAsync(string urlImage)
        {
            var USER_KEY = GetUserToken();

            var helperFunctions = new HelperFunctions();
            var APP_KEY = helperFunctions.APP_KEY;
            using (var webClient = new System.Net.Http.HttpClient())
            {
                webClient.DefaultRequestHeaders.Remove("X-App-API-Key");
                webClient.DefaultRequestHeaders.Remove("X-User-Access-Token");
                webClient.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
                webClient.DefaultRequestHeaders.Add("X-User-Access-Token", USER_KEY);

                var resp = await webClient.PostAsync("https://catalog-api.example/api2/Profile/SetUrlAvatar?url_avatar=" + Uri.EscapeDataString(urlImage), new FormUrlEncodedContent(new Dictionary<string, string>()));
                resp.EnsureSuccessStatusCode();

            }
        }
    }
}
