/*
 * Downloads the promotion tree from the API, made of categories that hold promotions that hold
 * details, and mirrors it in the local promotions database. A loading dialog on the main thread
 * shows progress along the way. DownloadPromotions first gathers every id at all three levels into
 * comma lists for one delete call. It then rebuilds each category with its promotions and details,
 * downloads each promotion image and inserts the category. getPromos and getPromoDetail read the
 * same endpoint without storing anything, return the whole array or a single promotion, and show
 * an alert when offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using Newtonsoft.Json.Linq;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CatalogosMovil.Services
{
    class PromotionsService
    {
        private SqliteServicePromotions _sqliteServicePromotions = new SqliteServicePromotions();
        private string APP_KEY = new Helpers.HelperFunctions().APP_KEY;        
        private Helpers.HelperFunctions helpers = new Helpers.HelperFunctions();
        /// <summary>
        /// Does its work on the calling thread. Dialog calls are queued with
        /// BeginInvokeOnMainThread because MAUI UI has to be touched from the main thread. Offline,
        /// nothing is shown or downloaded.
        /// </summary>
        public void DownloadPromotions(Label catalogos)
        {
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                // The dialog is queued before the try, so once the try is entered the finally
                // block always has a dialog to hide.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Controls.UserDialogs.Maui.UserDialogs.Instance.ShowLoading("Cargando");
                });

                try
                {
                    using (var webClient = new System.Net.WebClient())
                    {
                        webClient.Encoding = Encoding.UTF8;
                        webClient.Headers.Add("X-App-API-Key", APP_KEY);
                        var result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/PromotionApp"));
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            Controls.UserDialogs.Maui.UserDialogs.Instance.Loading("Descargando promociones...");
                        });

                        // With "Object not found", no promotion data is deleted or inserted, and
                        // the finally block only hides the dialog.
                        if (!result.Contains("Object not found"))
                        {
                            var jsonArray = JArray.Parse(result);

                            var categoryIds = "";
                            var promotionIds = "";
                            var detailIds = "";
                            var categoryIdList = new List<int>();
                            var promotionIdList = new List<int>();
                            var detailIdList = new List<int>();

                            // Each id is appended with a trailing comma and the commas are trimmed
                            // later, so categories 1 and 4 build "1,4," and then "1,4". Promotion
                            // and detail ids from every category go into the same flat lists.
                            foreach (var obj in jsonArray)
                            {
                                categoryIds = categoryIds + obj["Id"]?.ToString() + ",";
                                categoryIdList.Add(System.Convert.ToInt32(obj["Id"].ToString()));

                                foreach (var item in obj["PromotionsApp"])
                                {
                                    promotionIds = promotionIds + item["Id"]?.ToString() + ",";
                                    promotionIdList.Add(System.Convert.ToInt32(item["Id"].ToString()));
                                    foreach (var detail in item["PromotionsDetails"])
                                    {
                                        detailIds = detailIds + detail["Id"]?.ToString() + ",";
                                        detailIdList.Add(System.Convert.ToInt32(detail["Id"].ToString()));
                                    }
                                }
                            }

                            // Trim(',') strips only leading and trailing commas. A level with no
                            // entries stays "".
                            categoryIds = categoryIds.Trim(',');
                            promotionIds = promotionIds.Trim(',');
                            detailIds = detailIds.Trim(',');

                            // One delete call is made before any insert, with ids ordered details,
                            // promotions, categories, so every id the server still lists is passed
                            // across all three levels.
                            _sqliteServicePromotions.DeleteCat(detailIds, promotionIds, categoryIds);

                            for (int i = 0; i <= jsonArray.Count - 1; i++)
                            {
                                var promoCategory = new PromotionCategory();
                                var promotions = new List<Promotion>();

                                promoCategory.Id = System.Convert.ToInt32(jsonArray[i]["Id"].ToString());
                                promoCategory.Name = jsonArray[i]["Name"].ToString();
                                promoCategory.Order = System.Convert.ToInt32(jsonArray[i]["Order"].ToString());
                                promoCategory.UrlBanner = jsonArray[i]["BannerUrl"].ToString();
                                promoCategory.UrlBannerMobile = jsonArray[i]["BannerUrlMobile"].ToString();
                                // promoCategory is a new object on each pass, so every queued
                                // lambda captures its own category's name even if it runs after
                                // the loop has moved on.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Controls.UserDialogs.Maui.UserDialogs.Instance.Loading("Descargando " + promoCategory.Name);
                                });

                                int j = 0;
                                foreach (var itemPromo in jsonArray[i]["PromotionsApp"])
                                {
                                    // The counter is copied before queuing, since j and i change
                                    // before the queued callback runs.
                                    var progress = "(" + j + "/" + jsonArray[i]["PromotionsApp"].Count() + ")";
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        Controls.UserDialogs.Maui.UserDialogs.Instance.Loading("Descargando " + promoCategory.Name + progress);
                                    });

                                    List<PromotionDetail> details = new List<PromotionDetail>();
                                    foreach (var detail in itemPromo["PromotionsDetails"])
                                    {
                                        details.Add(new PromotionDetail()
                                        {
                                            Id = System.Convert.ToInt32(detail["Id"].ToString()),
                                            Description = detail["Description"].ToString(),
                                            Order = System.Convert.ToInt32(detail["Order"].ToString()),
                                            PromotionId = System.Convert.ToInt32(detail["PromotionId"].ToString())
                                        });
                                    }

                                    var folderName = itemPromo["Name"].ToString().Replace(" ", "");
                                    var localPathPromo = helpers.GetLocalPath(folderName + "-promo", "Promos");

                                    // Public is parsed from the "Publica" field with
                                    // Convert.ToBoolean. A JSON boolean renders as "True" or
                                    // "False", which that call accepts. The image path goes in the
                                    // "Promos" folder, named after the promotion with its spaces
                                    // removed plus "-promo".
                                    promotions.Add(new Promotion()
                                    {
                                        Id = System.Convert.ToInt32(itemPromo["Id"].ToString()),
                                        Name = itemPromo["Name"].ToString(),
                                        ImageUrl = itemPromo["ImageUrl"].ToString(),
                                        Order = System.Convert.ToInt32(itemPromo["Order"].ToString()),
                                        PromotionDetails = details,
                                        Public = System.Convert.ToBoolean(itemPromo["Publica"].ToString()),
                                        LocalUrl = localPathPromo,
                                        PromotioncategoryId = promoCategory.Id
                                    });

                                    // The image download runs after the Promotion is added to the
                                    // list. j only advances the progress text.
                                    helpers.DownloadImages(itemPromo["ImageUrl"].ToString(), localPathPromo);
                                    j++;
                                }

                                promoCategory.Promotions = promotions;
                                // Each category goes to Insert in one call, with its promotions
                                // and their details nested inside it.
                                _sqliteServicePromotions.Insert(promoCategory);
                            }
                        }
                    }
                }
                finally
                {
                    // The loading dialog is hidden whether or not the download or parsing threw.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Controls.UserDialogs.Maui.UserDialogs.Instance.HideHud();
                    });
                }
            }
        }

        /// <summary>
        /// Request a la Api para obtener los json de las promociones
        /// </summary>
        /// <returns></returns>
        public JToken getPromos()
        {
            // Returns the parsed array. It returns null when the body contains "Object not found"
            // or when offline, and only the offline case shows an alert. Download and parse errors
            // are not caught here.
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                using (var webClient = new System.Net.WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("X-App-API-Key", APP_KEY);
                    var result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/PromotionApp"));
                    if (!result.Contains("Object not found"))
                    {
                        var jsonArray = JArray.Parse(result);

                        return jsonArray;
                    }
                }
            }
            else
            {
                Controls.UserDialogs.Maui.UserDialogs.Instance.Alert("Ha ocurrido un error, por favor intentelo mas tarde.");
            }

            return null;
        }

        /// <summary>
        /// Request a la Api para obtener los json de las promociones
        /// </summary>
        /// <returns></returns>
        public JToken getPromoDetail(int id, int categoryId)
        {
            // Downloads the full promotion array on every call and picks out one promotion from
            // it. It returns null offline or when the body contains "Object not found".
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                using (var webClient = new System.Net.WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("X-App-API-Key", APP_KEY);
                    var result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/PromotionApp"));
                    if (!result.Contains("Object not found"))
                    {
                        var jsonArray = JArray.Parse(result);
                        // Without a category id (route promotiondetails?id=) the category holding the promotion is used.
                        var categoryRequested = jsonArray.Where(x => categoryId == 0 ? x["PromotionsApp"].Any(p => (string)p.SelectToken("Id") == id.ToString()) : (string)x.SelectToken("Id") == categoryId.ToString()).FirstOrDefault();
                        // Ids are compared as strings. FirstOrDefault returns null when the chosen
                        // category has no promotion with this id.
                        var promotionRequested = categoryRequested["PromotionsApp"].Where(x => (string)x.SelectToken("Id") == id.ToString()).FirstOrDefault();

                        return promotionRequested;
                    }
                }
            }
            else
            {
                Controls.UserDialogs.Maui.UserDialogs.Instance.Alert("Ha ocurrido un error, por favor intentelo mas tarde.");
            }

            return null;
        }
    }
}
