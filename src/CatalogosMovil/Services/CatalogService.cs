/*
 * Keeps the local SQLite catalog store in step with the remote catalog API. ProcessApiAsync
 * downloads the full catalog list, deletes files and rows for catalogs the server no longer lists,
 * downloads each cover image, and inserts or flags each catalog based on stored version, download
 * state and whether the caller is login. GeneratePagesAsync takes one catalog that is already
 * stored, fetches its pages, builds Page records with local paths and a layout string, and writes
 * them onto that row. GetCatalogsVersions returns the raw parsed catalog response. Offline, the
 * two async methods do nothing and GetCatalogsVersions returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;

using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Linq;
using Microsoft.Maui.Controls;
using System.Diagnostics;

namespace CatalogosMovil.Services
{
    class CatalogService
    {
        /// <summary>
        /// The key is read once per service instance and sent as the X-App-API-Key header on every
        /// request in this class. Each instance also creates its own SQLite service and helper.
        /// </summary>
        private string APP_KEY = new Helpers.HelperFunctions().APP_KEY;
        private SqliteService _sqliteService = new SqliteService();
        private Helpers.HelperFunctions helpers = new Helpers.HelperFunctions();
        /// <summary>
        /// Blocks the caller on a synchronous download of the catalog endpoint with an extra query
        /// parameter. The parsed root is returned as it is, and nothing here catches network or
        /// JSON errors, so they reach the caller.
        /// </summary>
        public JToken GetCatalogsVersions()
        {
            System.Diagnostics.Debug.WriteLine("GetCatalogsVersions");
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            Debug.WriteLine("connection: " + connectivity.NetworkAccess.ToString());
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                using (var webClient = new System.Net.WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("X-App-API-Key", APP_KEY);
                    string result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/catalog?x=1"));                    
                    // Whatever the server returns, object or array, becomes element 0 of a
                    // one-element array, so the method hands back that value unchanged.
                    var jsonArray = JArray.Parse("[" + result + "]");
                    return jsonArray[0];
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Fetches one catalog by id and rebuilds its page list and layout string, then writes them
        /// onto the catalog row already stored under that id. If the response contains "Object not
        /// found", nothing is changed.
        /// </summary>
        public async Task GeneratePagesAsync(int id)
        {
            //request for all pages
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                using (HttpClient webClient = new HttpClient())
                {
                    var listPages = new List<CatalogosMovil.Models.Page>();
                    // iter counts pages in the order the server lists them, so the first page's
                    // local file is named "<folder>-0", the next "<folder>-1", and so on, whatever
                    // each page's Order value is.
                    int iter = 0;
                    //Added ApiKey to webclient Headers
                    webClient.DefaultRequestHeaders.Add("X-App-API-Key", APP_KEY);
                    string result = await webClient.GetStringAsync("https://catalogs-api.example/api2/Catalog/GetCatalogById?id=" + id.ToString());
                    // The stored row is loaded before the response is checked. When pages are
                    // found, Pages and PagesLayouts are assigned on it, so a stored row for this
                    // id is expected.
                    var saved_catalog = _sqliteService.GetById(id);
                    if (!result.Contains("Object not found"))
                    {
                        var response = JArray.Parse(result);
                        // The response is read as an array, and the entry whose Id, compared as a
                        // string, equals the requested id is taken.
                        var catalogRequested = response.Where(x => (string)x.SelectToken("Id") == id.ToString()).FirstOrDefault();
                        // The folder name is the catalog name with its spaces removed, so "Spring
                        // Sale" gives "SpringSale". Each page's path is then built under
                        // "SpringSale/Pages".
                        var folderName = catalogRequested["Name"].ToString().Replace(" ", "");
                        
                        //create list of pages for catalog
                        foreach (var page in catalogRequested["Pages"])
                        {
                            var localPage = helpers.GetLocalPath(folderName + "-" + iter.ToString(), folderName + "/Pages");                            
                            listPages.Add(new CatalogosMovil.Models.Page()
                            {
                                Id = System.Convert.ToInt32(page["Id"].ToString()),
                                Order = System.Convert.ToInt32(page["Order"].ToString()),
                                PageUrl = page["PageUrl"].ToString(),
                                LocalUrl = localPage,
                                CatalogId = System.Convert.ToInt32(page["CatalogId"].ToString()),
                                LayoutId = System.Convert.ToInt32(page["PageLayoutId"].ToString())
                            });
                            iter++;
                        }                        
                        saved_catalog.Pages = listPages;
                        var layoutString = "";
                        // A catalog already marked Descargado gets its layout from
                        // GeneratePageActu, which is given only the catalog id. Otherwise
                        // GeneratePageNew builds the layout from the server's raw page array.
                        if (saved_catalog.Descargado == true)
                        {
                            layoutString = helpers.GeneratePageActu(saved_catalog.Id);
                        }
                        else
                        {
                            layoutString = await helpers.GeneratePageNew(catalogRequested["Pages"]);
                        }

                        saved_catalog.PagesLayouts = layoutString;
                        // The row, now carrying the new Pages list and PagesLayouts string, is
                        // written back through InsertAsync.
                        await _sqliteService.InsertAsync(saved_catalog);
                    }
                }
            }
        }
        /// <summary>
        /// _origen equal to "login" makes every server catalog get written. Any other value touches
        /// only catalogs whose server Version is greater than the stored one.
        /// </summary>
        public async Task ProcessApiAsync(string _origen, Label catalogos)
        {
            System.Diagnostics.Debug.WriteLine("ProcessApiAsync");
            var connectivity = Microsoft.Maui.Networking.Connectivity.Current;
            if (connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                using (var webClient = new System.Net.WebClient())
                {
                    //Add encoding for special chars
                    webClient.Encoding = Encoding.UTF8;
                    //Added ApiKey to webclient Headers
                    webClient.Headers.Add("X-App-API-Key", APP_KEY);
                    // A synchronous download. Exceptions from it, or from parsing below, are not
                    // caught and reach the awaiting caller.
                    string result = webClient.DownloadString(new Uri("https://catalogs-api.example/api2/catalog"));
                    
                    // A body containing "Object not found" is treated as the server having no
                    // catalogs. The else branch then wipes all local catalog files and data.
                    if (!result.Contains("Object not found"))
                    {
                        var jsonArray = JArray.Parse(result);                        
                        var serverIds = "";
                        int iteratorJSON = 0;
                        var serverIdList = new List<int>();
                        var dbCatalogs = _sqliteService.GetAll();
                        foreach (var obj in jsonArray)
                        {
                            // The separator is left off after the last element, so server ids 3, 7
                            // and 9 build "3,7,9" with no trailing comma.
                            var separatorToken = ((jsonArray.Count - 1) != iteratorJSON) ? "," : "";
                            serverIds = serverIds + obj["Id"]?.ToString() + separatorToken;
                            serverIdList.Add(System.Convert.ToInt32(obj["Id"].ToString()));
                            iteratorJSON++;
                        }

                        //delete files of catalog to delete
                        var listCatToDelete = dbCatalogs.Where(x => !serverIdList.Contains(x.Id)).ToList();
                        helpers.DeleteFiles(listCatToDelete);
                        //delete catalog in db
                        _sqliteService.DeleteCatalog(serverIds);

                        // Each server entry becomes a new Catalog with Descargado and Actualizable
                        // false, and its cover image is downloaded on every pass, whatever its
                        // version.
                        int i = 0;
                        while (i <= jsonArray.Count - 1)
                        {
                            var catalog = new CatalogosMovil.Models.Catalog();
                            var folderName = jsonArray[i]["Name"].ToString().Replace(" ", "");
                            var localPathCarat = helpers.GetLocalPath(folderName + "-caratula", folderName);

                            // The whole response is first searched for "ShareLink". Even when that
                            // text is present, an entry with a missing or empty value still gets
                            // "".
                            if (result.Contains("ShareLink"))
                            {
                                if (jsonArray[i]["ShareLink"] != null && jsonArray[i]["ShareLink"].ToString() != "")
                                {
                                    catalog.ShareLink = jsonArray[i]["ShareLink"].ToString();
                                }
                                else
                                {
                                    catalog.ShareLink = "";
                                }
                            }
                            else
                            {
                                catalog.ShareLink = "";
                            }

                            catalog.Id = System.Convert.ToInt32(jsonArray[i]["Id"].ToString());
                            catalog.Name = jsonArray[i]["Name"].ToString();
                            catalog.NumberPages = System.Convert.ToInt32(jsonArray[i]["NumberPages"].ToString());
                            catalog.Order = System.Convert.ToInt32(jsonArray[i]["Order"].ToString());
                            catalog.Version = System.Convert.ToInt32(jsonArray[i]["Version"].ToString());
                            catalog.CaratulaUrl = jsonArray[i]["CaratulaUrl"].ToString();
                            catalog.LocalUrl = localPathCarat;
                            catalog.Descargado = false;
                            catalog.Actualizable = false;

                            helpers.DownloadImages(jsonArray[i]["CaratulaUrl"].ToString(), localPathCarat);

                            // The stored version is compared with the server's. A stored 2 against
                            // a server 3 enters the update branch below. 3 against 3 without login
                            // writes nothing for this catalog, and the existing row is left as it
                            // is.
                            var currentVersion = _sqliteService.GetCatalogVersion(catalog.Id);
                            var downloadedVersion = System.Convert.ToInt32(jsonArray[i]["Version"].ToString());

                            // When a row already exists, its download flag, pages and layout are
                            // copied onto the new object, so the local download state carries over
                            // into whichever insert follows.
                            if (_sqliteService.VerifyCatalogExist(catalog.Id) != 0)
                            {
                                var catalogGotten = _sqliteService.GetById(catalog.Id);
                                catalog.Descargado = catalogGotten.Descargado;
                                catalog.Pages = catalogGotten.Pages;
                                catalog.PagesLayouts = catalogGotten.PagesLayouts;
                            }
                            if (currentVersion < downloadedVersion || _origen == "login")
                            {
                                // A stored version of 0, a catalog not yet downloaded, or a login
                                // call takes the rewrite path. A downloaded catalog with a newer
                                // server version outside login only gets flagged as updatable.
                                if (currentVersion == 0 || !catalog.Descargado || _origen == "login")
                                {
                                    // Outside login, the old pages and row are deleted and the
                                    // catalog is inserted fresh with an empty layout. Any
                                    // downloaded content therefore has to be fetched again through
                                    // GeneratePagesAsync.
                                    if (_origen != "login")
                                    {
                                        _sqliteService.DeletePages(catalog.Id);

                                        _sqliteService.DeleteCatalog(catalog.Id);

                                        catalog.PagesLayouts = "";
                                        await _sqliteService.InsertAsync(catalog);
                                    }
                                    else
                                    {
                                        // On login, a downloaded catalog keeps a layout
                                        // regenerated from its id. One that was not downloaded is
                                        // stored with an empty layout.
                                        if (catalog.Descargado)
                                        {
                                            catalog.PagesLayouts = helpers.GeneratePageActu(catalog.Id);
                                        }
                                        else
                                        {
                                            catalog.PagesLayouts = "";
                                        }
                                        await _sqliteService.InsertAsync(catalog);
                                    }
                                }
                                else
                                {
                                    // The copied Pages and PagesLayouts are kept, so the
                                    // downloaded content stays usable while the row records that a
                                    // newer version exists.
                                    catalog.Actualizable = true;
                                    await _sqliteService.InsertAsync(catalog);
                                }
                            }                            
                            i++;
                        }
                    }
                    else
                    {
                        //Elminiar todos los archivos y db
                        var catalogsToDelete = _sqliteService.GetAll().ToList();
                        //delete files of catalog to delete
                        helpers.DeleteFiles(catalogsToDelete);
                        _sqliteService.TruncateDB();
                    }
                }
            }

        }
    }
}
