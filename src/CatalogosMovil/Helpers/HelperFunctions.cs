/*
 * Gathers UI helpers for a catalog viewer: opening a chat or a phone call from a number,
 * downloading page images into a Documents subfolder, deleting catalog folders, and building the
 * HTML body of a catalog. The three page builders share one flow. With internet, they read the
 * "Login" setting, optionally trade the stored user and password for an access token, then fetch
 * each page's hotspot layout and turn it into image markup with product links; offline, they emit
 * bare images. GeneratePageNew works on JSON page tokens over HttpClient, while GeneratePage and
 * GeneratePageActu load the catalog from SQLite and differ only in using PageUrl or LocalUrl.
 */
using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace CatalogosMovil.Helpers
{
    internal class HelperFunctions
    {
        /// <summary>
        /// Holds stored catalogs; GeneratePage and GeneratePageActu read their pages through
        /// GetById. Each HelperFunctions instance creates its own service.
        /// </summary>
        private SqliteService _sqliteService = new();
        /// <summary>
        /// Source of the "Login" setting, whose Status chooses public or account links, and of the
        /// stored "User" and "Password" texts posted for a token.
        /// </summary>
        private SqliteServiceSettings _sqliteServiceSettings = new();

        /// <summary>
        /// Sent as the X-App-API-Key header on the requests made by the three page builders.
        /// </summary>
        public string APP_KEY { get; set; } = "YOUR_APP_API_KEY";
        public string ESTAFETA_SUSCRIBER_ID { get; set; } = "YOUR_ESTAFETA_SUSCRIBER_ID";
        public string ESTAFETA_LOGIN { get; set; } = "YOUR_ESTAFETA_LOGIN";
        public string ESTAFETA_PASSWORD { get; set; } = "YOUR_ESTAFETA_PASSWORD";
        public string DHL_SITE_ID { get; set; } = "YOUR_DHL_SITE_ID";
        public string DHL_PASSWORD { get; set; } = "YOUR_DHL_PASSWORD";

        /// <summary>
        /// Wired as an event handler, so sender must be the tapped Label. The cast and the digit
        /// filter run inside the lambda, which executes within OpenContactAsync's try. A non-Label
        /// sender therefore ends in the generic alert. Null Text makes Where throw
        /// ArgumentNullException, which shows the number-format alert. Example: "+52 (55)
        /// 1234-5678" becomes phone=525512345678.
        /// </summary>
        public async void OpenWhatsApp(object sender, EventArgs e)
        {
            // The tapped label's number, digits only, as the dialler is given it.
            await OpenContactAsync(() => Launcher.OpenAsync(new Uri("whatsapp://send?phone=" + new string(((Label)sender).Text.Where(char.IsDigit).ToArray()))));
        }
        /// <summary>
        /// The number is handed to PhoneDialer.Open without filtering; the synchronous call is
        /// wrapped in a completed Task so it goes through the same error handling.
        /// </summary>
        public async Task PlacePhoneCallAsync(string number)
        {
            await OpenContactAsync(() => { PhoneDialer.Open(number); return Task.CompletedTask; });
        }

        /// <summary>
        /// Runs the given launcher action and turns any failure into a Spanish alert instead of an
        /// exception, so callers never see an error. The message depends on the exception type:
        /// null number, unsupported feature, or anything else.
        /// </summary>
        private async Task OpenContactAsync(Func<Task> open)
        {
            try
            {
                await open();
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
                await UserDialogs.Instance.AlertAsync("Formato del numero erroneo.", "Error", "OK");
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                await UserDialogs.Instance.AlertAsync($"No soportado en este teléfono.", "Error", "OK");
            }
            catch (Exception ex)
            {
                // Other error has occurred.
                await UserDialogs.Instance.AlertAsync($"Ocurrio un error inesperado, inentelo mas tarde.", "Error", "OK");
            }
        }

        /// <summary>
        /// For each catalog, removes the folder holding its LocalUrl file, with all of its
        /// contents. Example: "/data/docs/cat5/p1.jpg" splits into "", "data", "docs", "cat5" and
        /// "p1.jpg"; the loop keeps indexes 1 to 3, giving "/data/docs/cat5/".
        /// </summary>
        public void DeleteFiles(List<Catalog> catalogs)
        {
            foreach (var catalog in catalogs)
            {
                // The rebuilt path is always rooted at "/", whatever LocalUrl begins with.
                string url = "/";
                var pathParts = catalog.LocalUrl.Split('/');
                // Index 0 is skipped because a path starting with "/" splits to an empty first
                // part, and the last index is skipped because it is the file name.
                for (int i = 1; i <= pathParts.Length - 2; i++)
                {
                    url += pathParts[i] + "/";
                }
                // Recursive delete. A folder that is already gone, for example one removed by an
                // earlier catalog with the same folder, makes this throw and stops the loop.
                Directory.Delete(url, true);
            }
        }

        /// <summary>
        /// Blocking download that writes the response body to localPath. The target folder must
        /// already exist; a path from GetLocalPath meets that.
        /// </summary>
        public void DownloadImages(string url, string localPath)
        {
            using var client = new WebClient();
            Uri uri = new Uri(url);
            // WebHeaderCollection.Add parses this "Name: value" string into a User-Agent header.
            client.Headers.Add("User-Agent: Other");
            client.DownloadFile(uri, localPath);
        }
        /// <summary>
        /// Creates Documents/folder if it is missing and returns the .jpg path inside it, without
        /// touching the file itself. Example: name "p3" and folder "cat5" give
        /// "&lt;Documents&gt;/cat5/p3.jpg".
        /// </summary>
        public string GetLocalPath(string name, string folder)
        {
            var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The folder is joined with "/" by hand, so folder may itself contain "/" to nest
            // subfolders; CreateDirectory creates every missing level.
            var localPath = documents + "/" + folder;
            if (Directory.Exists(localPath) == false)
                Directory.CreateDirectory(localPath);

            var filename = name + ".jpg";
            return Path.Combine(localPath, filename);
        }

        /// <summary>
        /// Async builder over a JSON array of pages. Each item must have Id, PageLayoutId and
        /// PageUrl, and PageLayoutId must be an integer string or Convert.ToInt32 throws. Returns
        /// the concatenated page divs, or "" when pages is empty.
        /// </summary>
        public async Task<string> GeneratePageNew(JToken pages)
        {
            using (var webClient = new HttpClient())
            {
                // page accumulates the HTML for all pages in order; token stays "" unless the
                // account branch fills it.
                string page = "";
                string token = "";
                var base_url = "";
                // Removing before adding keeps exactly one API key header, even if one is already
                // present.
                webClient.DefaultRequestHeaders.Remove("X-App-API-Key");
                webClient.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
                
                // Connectivity is checked once. A connection lost mid-loop surfaces as an
                // exception from the HTTP calls rather than as a switch to the offline markup.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var setting = _sqliteServiceSettings.GetSetting("Login");

                    // A missing Login setting, or Status 0, means public product links with an
                    // empty token; any other Status means account links carrying a freshly
                    // requested token.
                    if (setting != null)
                    {
                        if (setting.Status == 0)
                        {
                            base_url = $"https://store.example/producto/";
                        }
                        else
                        {
                            base_url = $"https://store.example/comercio/acceso-producto/";
                            // The ?? "" keeps both form fields present when a stored setting is
                            // missing.
                            var user = _sqliteServiceSettings.GetSettingText("User") ?? "";
                            var password = _sqliteServiceSettings.GetSettingText("Password") ?? "";

                            var queryString = new Dictionary<string, string> { { "user", user }, { "password", password } };

                            var formContent = new FormUrlEncodedContent(queryString);
                            var webRequest = await webClient.PostAsync("https://store.example/api2/Auth", formContent);
                            var json = await webRequest.Content.ReadAsStringAsync();
                            // The reply is wrapped in brackets so a single JSON object parses as a
                            // one-element array and can be read at index 0. A reply without
                            // access_token leaves token empty, because the missing key yields null
                            // and Convert.ToString of null gives "".
                            var jarray = JArray.Parse($"[{json}]");
                            token = Convert.ToString(jarray[0]["access_token"]);
                        }
                    }
                    else
                    {
                        base_url = $"https://store.example/producto/";
                    }

                    // Each page costs one layout request, made before the layout check, so layout
                    // 1 pages are still requested.
                    foreach (var item in pages)
                    {
                        // Hotspot counter; it restarts at 1 for each page, so caption classes are
                        // numbered per page.
                        var sec = 1;
                        var stringJarr = await webClient.GetStringAsync(new Uri($"https://store.example/api2/PageLayouts?id={item["Id"]}"));
                        // Layout 1, or a layout reply containing the text "null" anywhere, falls
                        // through to the plain image with an empty anchor. Layout numbers outside
                        // 1 to 7 match no case below and add nothing for that page.
                        if (Convert.ToInt32(item["PageLayoutId"].ToString()) != 1 && !stringJarr.Contains("null"))
                        {
                            var jArray = JArray.Parse(stringJarr);

                            // Layouts 2 to 6 differ only in the caption class prefix: h2, h3, h4,
                            // v2 and v3.
                            switch (Convert.ToInt32(item["PageLayoutId"].ToString()))
                            {

                                case 2:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />";

                                    foreach (var subitem in jArray)
                                    {
                                        // Links take the form base_url +
                                        // Slug/ProductId/TypeId/token. Example: Slug "silla",
                                        // ProductId 12 and TypeId 3 with no token give
                                        // ".../producto/silla/12/3/" with caption class sec-h2-1;
                                        // the next hotspot gets sec-h2-2.
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 3:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 4:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h4-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 5:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 6:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 7:
                                    // Layout 7 links the whole page to the first hotspot only,
                                    // with the fixed class sec-1. Further hotspots are ignored,
                                    // and an empty array makes jArray[0] throw.
                                    page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" />" +
                                                  $"<a href=\"{base_url}{jArray[0]["Slug"].ToString()}/{jArray[0]["ProductId"].ToString()}/{jArray[0]["TypeId"].ToString()}/{token}\">" +
                                                  $"<figcaption class=\"sec-1\"></figcaption></a></div>";

                                    break;
                            }

                        }
                        else
                        {
                            // The empty anchor keeps the same zoom structure as linked pages while
                            // offering nothing to tap.
                            page = page + $"<div class=\"zoom\"><img src=\"{item["PageUrl"].ToString()}\" alt=\"Image\" class=\"ios media\" /><a></a></div>";
                        }
                    }
                }
                else
                {
                    // Offline markup drops the zoom and media classes and all anchors, so pages
                    // show as images with no links.
                    foreach (var item in pages)
                    {
                        page = page + $"<div><img src=\"{item["PageUrl"]}\" alt=\"Image\" class=\"ios\"/><figcaption></figcaption></div>";
                    }
                }
                // The result is a fragment of divs with no surrounding html or body element.
                return page;
            }
        }


        /// <summary>
        /// Synchronous counterpart of GeneratePageNew for a stored catalog. Pages come from
        /// GetById, and Id, LayoutId and PageUrl are typed properties, so no integer parsing is
        /// needed. Each network call blocks the calling thread.
        /// </summary>
        public string GeneratePage(int catalogId)
        {
            using (WebClient webClient = new WebClient())
            {
                string page = "";
                // UTF-8 is set so DownloadString decodes the layout JSON as UTF-8 text.
                webClient.Encoding = Encoding.UTF8;
                var token = "";
                // The catalog's Pages list drives both the online and the offline loop.
                var catalog = _sqliteService.GetById(catalogId);
                var base_url = "";
                webClient.Headers.Remove("X-App-API-Key");
                webClient.Headers.Add("X-App-API-Key", APP_KEY);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var setting = _sqliteServiceSettings.GetSetting("Login");

                    if (setting != null)
                    {
                        if (setting.Status == 0)
                        {
                            base_url = $"https://store.example/producto/";
                        }
                        else
                        {
                            base_url = $"https://store.example/comercio/acceso-producto/";
                            var user = _sqliteServiceSettings.GetSettingText("User") ?? "";
                            var password = _sqliteServiceSettings.GetSettingText("Password") ?? "";

                            var webData = new NameValueCollection { { "user", user }, { "password", password } };

                            // UploadValues posts user and password as a form-encoded body and
                            // returns raw bytes, which are decoded as UTF-8 next.
                            var response = webClient.UploadValues("https://store.example/api2/Auth", "POST", webData);
                            string responseInString = Encoding.UTF8.GetString(response);

                            JArray jArray = JArray.Parse($"[{responseInString}]");
                            // As in GeneratePageNew, the bracket wrap lets a single object be read
                            // as element 0.
                            token = Convert.ToString(jArray[0]["access_token"]);
                        }
                    }
                    else
                    {
                        base_url = $"https://store.example/producto/";
                    }

                    // Same per-page flow as GeneratePageNew: one layout request per page, an
                    // unlinked image for layout 1 or a reply containing "null", and nothing at all
                    // for unknown layouts.
                    foreach (var item in catalog.Pages)
                    {
                        var sec = 1;
                        var stringJarr = webClient.DownloadString(new Uri($"https://store.example/api2/PageLayouts?id={item.Id}"));
                        // The "null" test runs on the raw reply text, so a hotspot with any null
                        // field sends the whole page to the unlinked branch.
                        if (item.LayoutId != 1 && !stringJarr.Contains("null"))
                        {
                            var jArray = JArray.Parse(stringJarr);

                            switch (item.LayoutId)
                            {

                                case 2:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />";

                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 3:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 4:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h4-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 5:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 6:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 7:
                                    // Only the first hotspot is linked, as in GeneratePageNew.
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" />" +
                                                  $"<a href=\"{base_url}{jArray[0]["Slug"].ToString()}/{jArray[0]["ProductId"].ToString()}/{jArray[0]["TypeId"].ToString()}/{token}\">" +
                                                  $"<figcaption class=\"sec-1\"></figcaption></a></div>";

                                    break;
                            }

                        }
                        else
                        {
                            page = page + $"<div class=\"zoom\"><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios media\" /><a></a></div>";
                        }
                    }
                }
                else
                {
                    // Offline, no setting or layout lookups run; only each page's stored PageUrl
                    // is used.
                    foreach (var item in catalog.Pages)
                    {
                        page = page + $"<div><img src=\"{item.PageUrl}\" alt=\"Image\" class=\"ios\"/><figcaption></figcaption></div>";
                    }
                }
                return page;
            }
        }
        /// <summary>
        /// Same flow as GeneratePage, but every img src, online and offline, is the page's
        /// LocalUrl. Images therefore come from downloaded files, while links and tokens are still
        /// built from the server's replies.
        /// </summary>
        public string GeneratePageActu(int catalogId)
        {
            using (WebClient webClient = new WebClient())
            {
                string page = "";
                webClient.Encoding = Encoding.UTF8;
                var token = "";
                var catalog = _sqliteService.GetById(catalogId);
                var base_url = "";
                webClient.Headers.Remove("X-App-API-Key");
                webClient.Headers.Add("X-App-API-Key", APP_KEY);
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var setting = _sqliteServiceSettings.GetSetting("Login");

                    if (setting != null)
                    {
                        if (setting.Status == 0)
                        {
                            base_url = $"https://store.example/producto/";
                        }
                        else
                        {
                            base_url = $"https://store.example/comercio/acceso-producto/";
                            var user = _sqliteServiceSettings.GetSettingText("User") ?? "";
                            var password = _sqliteServiceSettings.GetSettingText("Password") ?? "";

                            var webData = new NameValueCollection { { "user", user }, { "password", password } };

                            var response2 = webClient.UploadValues("https://store.example/api2/Auth", "POST", webData);
                            string responseInString = Encoding.UTF8.GetString(response2);

                            JArray jArray = JArray.Parse($"[{responseInString}]");
                            token = Convert.ToString(jArray[0]["access_token"]);
                        }
                    }
                    else
                    {
                        base_url = $"https://store.example/producto/";
                    }

                    foreach (var item in catalog.Pages)
                    {
                        var sec = 1;
                        // Hotspot layouts are always fetched from the server, even though the
                        // image itself is local.
                        var stringJarr = webClient.DownloadString(new Uri($"https://store.example/api2/PageLayouts?id={item.Id}"));
                        if (item.LayoutId != 1 && !stringJarr.Contains("null"))
                        {
                            var jArray = JArray.Parse(stringJarr);

                            switch (item.LayoutId)
                            {

                                case 2:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />";

                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 3:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 4:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-h4-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 5:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v2-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 6:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />";
                                    foreach (var subitem in jArray)
                                    {
                                        page = page + $"<a href=\"{base_url}{subitem["Slug"].ToString()}/{subitem["ProductId"].ToString()}/{subitem["TypeId"].ToString()}/{token}\">" +
                                                      $"<figcaption class=\"sec-v3-{sec}\"></figcaption></a>";
                                        sec++;
                                    }
                                    page = page + "</div>";
                                    break;
                                case 7:
                                    page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" />" +
                                                  $"<a href=\"{base_url}{jArray[0]["Slug"].ToString()}/{jArray[0]["ProductId"].ToString()}/{jArray[0]["TypeId"].ToString()}/{token}\">" +
                                                  $"<figcaption class=\"sec-1\"></figcaption></a></div>";

                                    break;
                            }

                        }
                        else
                        {
                            page = page + $"<div class=\"zoom\"><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios media\" /><a></a></div>";
                        }
                    }
                }
                else
                {
                    foreach (var item in catalog.Pages)
                    {
                        // This branch makes no network call; it depends only on each page's
                        // LocalUrl.
                        page = page + $"<div><img src=\"{item.LocalUrl}\" alt=\"Image\" class=\"ios\"/><figcaption></figcaption></div>";
                    }
                }
                return page;
            }
        }
    }
}
