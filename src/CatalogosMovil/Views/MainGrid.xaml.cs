/*
 * Builds the catalog home page as a two-column grid of catalog covers read from the local SQLite
 * store, each with a tap, download/update and share action. When the page appears it may first
 * open one catalog in the viewer. It then compares the server's catalog version with the stored
 * one, lets CatalogService import data when the server is newer, and paints the grid only while
 * the painted flag is false. Downloading a catalog loads its pages and saves every page image
 * under the documents folder. It then builds an HTML string of image and product-link blocks for
 * the web view and writes the catalog back as downloaded. The shared SqliteService, the painted
 * flag and the stack field connect these steps.
 */
using System.Collections;
using System.Net;
using System.Text;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using File = System.IO.File;
using Path = System.IO.Path;
using Page = CatalogosMovil.Models.Page;
using System.Data.Common;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui;

namespace CatalogosMovil.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainGrid : ContentPage
{
	RefreshView _refreshView;
	/// <summary>
	/// Shared store used by validation, painting, tap handlers and downloads; every catalog read in
	/// this page goes through it.
	/// </summary>
	SqliteService _sqliteService = new SqliteService();
	/// <summary>
	/// Settings store that GeneratePage reads for the login session and the saved account and
	/// password values.
	/// </summary>
	SqliteServiceSettings _sqliteSettings = new SqliteServiceSettings();

    /// <summary>
    /// Catalog to open directly on the first appearance; OnAppearing resets it to 0 so later
    /// appearances do not reopen it.
    /// </summary>
    private int _id;
	/// <summary>
	/// True once Paint has built the content; ValidationsAsync clears it after importing a newer
	/// server version so the next appearance repaints.
	/// </summary>
	private bool _pintado;
	/// <summary>
	/// Used by the cover tap handler and DescargarAsync; ValidationsAsync creates its own instance
	/// instead.
	/// </summary>
	private CatalogService catalogService = new CatalogService();
	ListView listView = new ListView();
	/// <summary>
	/// Sent as the X-App-API-Key header by ActualizarAsync and GeneratePage.
	/// </summary>
	private String APP_KEY = new HelperFunctions().APP_KEY;
	/// <summary>
	/// Label handed to ProcessApiAsync during a version import, configured in ValidationsAsync just
	/// before the call.
	/// </summary>
	Label cargando = new Label();

    private string _layout;

    /// <summary>
    /// Root layout rebuilt by every Paint call; the refresh command assigns it as page content
    /// after repainting, so it must hold the latest layout.
    /// </summary>
    Microsoft.Maui.Controls.StackLayout stack;

    /// <summary>
    /// With the defaults (id 0, empty layout) no catalog is opened when the page first appears.
    /// </summary>
    public MainGrid(int id = 0, string layout = "")
	{
        _id = id;
        _layout = layout;
		this.Visual = VisualMarker.Default;

		// Bound as a dynamic resource so the background follows the current value of the
		// backgroundColor resource.
		this.SetDynamicResource(BackgroundColorProperty, "backgroundColor");
        this.Title = "Catálogos";
	
		InitializeComponent();
	}

    /// <summary>
    /// Order matters: optional direct open, then version check, then paint. Awaiting validation
    /// before painting lets a newer server version be imported before the grid is built.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The direct open needs both a non-zero id and the layout value "catalogs".
        if (_id != 0 && _layout == "catalogs")
        {
            await Navigation.PushAsync(new HybridWebViewPage(_id));

        }
        _id = 0;
        // Validation runs on a thread-pool thread so the network and database calls do not block
        // the UI thread.
        await Task.Run(() =>
        {
            return ValidationsAsync();
        });

        // Example: the first appearance paints; returning from the viewer skips painting unless
        // ValidationsAsync has just cleared the flag.
        if (!_pintado)
        {
            // Paint runs off the UI thread and assigns the page content on the main thread itself.
            await Task.Run(() => Paint());
            // Dismisses any loading dialog left open by validation or a cover tap.
            UserDialogs.Instance.HideHud();
            _pintado = true;
        }
    }

    /// <summary>
    /// Refreshes local catalog data only when the server version is strictly greater than the
    /// stored one. Example: local 3, server 5 imports data, stores 5 and clears the painted flag;
    /// local 5, server 5 does nothing. A null response or a server version of 0 skips the check.
    /// </summary>
    public async Task ValidationsAsync()
    {
        CatalogService catalogService = new CatalogService();
        PromotionsService promotionsService = new PromotionsService();

        var catalogVersion = catalogService.GetCatalogsVersions();

        if (catalogVersion != null)
        {
            var localVersion = _sqliteService.GetVersion();
            // Convert.ToInt32 throws if the Version field is not numeric, and the exception
            // propagates to OnAppearing.
            var serverVersion = Convert.ToInt32(catalogVersion["Version"].ToString());

            if (serverVersion != 0)
            {
                if (localVersion < serverVersion)
                {
                    cargando.VerticalOptions = LayoutOptions.CenterAndExpand;
                    cargando.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    cargando.Text = "Cargando";
                    await catalogService.ProcessApiAsync("", cargando);

                    // The new version is stored only after ProcessApiAsync completes. If the
                    // import throws, the old version remains and the next appearance tries again.
                    _sqliteService.AddVersion(serverVersion);

                    _pintado = false;
                }
            }
        }
    }

    protected override async void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// Runs DescargarAsync on a thread-pool thread and turns any exception into false. On failure
    /// it shows the error text in a loading dialog and hides it at once; the caller then shows an
    /// alert.
    /// </summary>
    async Task<bool> Button_Clicked(int id)
    {
        try
        {
            await Task.Run(() => DescargarAsync(id));
            return true;
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.ShowLoading("Error al descargar el catalogo favor de reintetarlo mas tarde");
            UserDialogs.Instance.HideHud();
            return false;
        }
    }

    /// <summary>
    /// Reads all catalogs, sorts them by Order and places one frame per catalog in a two-column
    /// grid. A new stack, grid and ListView are created on every call, and the page content is set
    /// on the main thread at the end.
    /// </summary>
    public void Paint()
    {
        int x = 0;

        var data = _sqliteService.GetAll();
        IList<Catalog> list = new List<Catalog>(data);
        list = list.OrderBy(x => x.Order).ToList();

        ScrollView scrollView = new ScrollView();

        stack = new StackLayout();
        Grid grid = new Grid();

        listView = new ListView();

        grid.Padding = 10;
        grid.ColumnSpacing = 6;
        grid.RowSpacing = 6;

        // index is the grid column (0 or 1) and x is the grid row.
        int index = 0;

        if (list.Count() != 0)
        {
            foreach (var item in list)
            {
                StackLayout stk = new StackLayout();
                Frame frame = new Frame();

                Image image = new Image();

                image.Source = ImageSource.FromFile(item.LocalUrl);
                // The cover height follows the page width; for a width of 360 it is 200.
                image.HeightRequest = Width / 1.8;

                image.Margin = new Thickness(5, 0, 5, 0);

                TapGestureRecognizer gestureClicked = new TapGestureRecognizer();
                // The handler reads Descargado from a fresh database record. Pages, Actualizable
                // and PagesLayouts come from the item captured when the grid was painted.
                gestureClicked.Tapped += async (s, e) =>
                {
                    var current = Connectivity.NetworkAccess;
                    var catalogDb = _sqliteService.GetById(item.Id);

                    if (current == NetworkAccess.Internet || catalogDb.Descargado == true)
                    {
                        await Task.Run(() =>
                        {
                            UserDialogs.Instance.ShowLoading("Cargando");
                        });

                        // Pages are regenerated when the catalog has none, is marked updatable, or
                        // has no layout HTML yet.
                        if (item.Pages.Count() <= 0 || item.Actualizable == true || item.PagesLayouts == "")
                        {
                            await catalogService.GeneratePagesAsync(item.Id);
                        };

                        await Navigation.PushAsync(new HybridWebViewPage(item.Id));

                        UserDialogs.Instance.HideHud();
                    }
                    else if ((item.Pages.Count() > 0 || item.PagesLayouts != "") && DeviceInfo.Platform != DevicePlatform.iOS)
                    {
                        UserDialogs.Instance.Alert("Este catálogo no esta disponible para ver sin internet, veras unicamente tus archivos temporales. Para el mejor funcionamiento te recomendamos activar el internet o descargar el catalogo.", "Catálogo temporal");
                        await Navigation.PushAsync(new HybridWebViewPage(item.Id));
                    }
                    else
                    {
                        UserDialogs.Instance.Alert("Este catálogo no esta disponible para ver sin conexión, conéctese y vuelva a intentarlo. También puede descargarlo cuando haya internet para visualizarlo en todo momento.", "Catálogo no disponible");
                    }
                };
                Grid TextGrid = new Grid();

                image.GestureRecognizers.Add(gestureClicked);

                Label textLabel = new Label();

                textLabel.SetDynamicResource(Label.StyleProperty, "LabelNormalStyle");

                textLabel.Text = item.Name;
                textLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
                textLabel.VerticalTextAlignment = TextAlignment.Center;

                textLabel.HorizontalTextAlignment = TextAlignment.Center;
                textLabel.VerticalOptions = LayoutOptions.Center;

                StackLayout stackTitle = new StackLayout();
                stackTitle.Orientation = StackOrientation.Horizontal;

                // Sets the same property again, so the final style of the title is LabelGray.
                textLabel.SetDynamicResource(Label.StyleProperty, "LabelGray");

                stackTitle.Children.Add(textLabel);
                stackTitle.HorizontalOptions = LayoutOptions.Center;
                stackTitle.VerticalOptions = LayoutOptions.Center;

                Image downloadButton = new Image
                {
                    HeightRequest = 35,
                    WidthRequest = 35,
                };

                downloadButton.HorizontalOptions = LayoutOptions.Start;
                downloadButton.VerticalOptions = LayoutOptions.Start;
                downloadButton.Margin = new Thickness(0, 8, 0, 0);

                Image shareButton = new Image
                {
                    HeightRequest = 30,
                    WidthRequest = 30,
                    Source = "share_icon.png",
                };

                shareButton.HorizontalOptions = LayoutOptions.End;
                shareButton.VerticalOptions = LayoutOptions.Start;
                shareButton.Margin = new Thickness(0, 8, 0, 0);

                TapGestureRecognizer clickButtonAction = new TapGestureRecognizer();
                TapGestureRecognizer clickShareAction = new TapGestureRecognizer();

                stackTitle.HeightRequest = 45;
                // Shares the catalog's own link when it is non-empty, otherwise the app's store
                // page for the current platform.
                clickShareAction.Tapped += async (s, e) =>
                {
                    string link = "";

                    if (item.ShareLink != "")
                    {
                        link = item.ShareLink;
                    }
                    else if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        link = "https://apps.apple.com/us/app/catalogos/id0000000000?l=es&ls=1";
                    }
                    else
                    {
                        link = "https://play.google.com/store/apps/details?id=com.example.Catalogos";
                    }
                    await ShareUri(link, "Compartir enlace");
                };

                shareButton.GestureRecognizers.Add(clickShareAction);

                Button Actualizar = new Button();
                Actualizar.Margin = new Thickness(0, 0, 0, -16);

                // There are three states. A catalog that is not downloaded shows the download
                // icon. One that is downloaded and updatable shows the update icon. Any other
                // catalog has no icon and the button is disabled.
                if (item.Descargado == false)
                {
                    downloadButton.Source = "download.png";

                    clickButtonAction.Tapped += async (s, e) =>
                    {
                        // Offline taps stop here, before any permission check or confirmation.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            UserDialogs.Instance.Alert("Conéctese a una red y vuelva a intentarlo, se recomienda descargar por Wifi para evitar cargos.", "Red no disponible", "Ok");
                            return;
                        }
                        else
                        {
                            // Storage permission is requested only when its status is Denied, and
                            // the download continues whatever the request returns.
                            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                            if (status == PermissionStatus.Denied)
                            {
                                await Permissions.RequestAsync<Permissions.StorageWrite>();
                            }
                            var confirmResponse = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                            {
                                Message = "¿Descargar este catálogo? La descarga consumirá datos, se recomienda hacerlo cuando este en una red Wifi para evitar cargos.",
                                OkText = "Sí",
                                CancelText = "Cancelar"
                            });
                            if (confirmResponse)
                            {
                                // On success the icon is cleared and the button disabled so the
                                // same tap cannot start another download; the grid itself is not
                                // repainted.
                                if (await Button_Clicked(item.Id))
                                {
                                    downloadButton.Source = "";
                                    downloadButton.IsEnabled = false;

                                }
                                else
                                {
                                    UserDialogs.Instance.Alert("Ocurrió  un error descargando el catálogo.", "Error", "Ok");
                                }
                            };
                        };
                    };
                    downloadButton.GestureRecognizers.Add(clickButtonAction);
                }
                else if (item.Actualizable)
                {
                    downloadButton.Source = "update.png";

                    clickButtonAction.Tapped += async (s, e) =>
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            var confirmResponse = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                            {
                                Message = "¿Actualizar este catálogo? La descarga consumirá datos, se recomienda hacerlo cuando este en una red Wifi para evitar cargos.",
                                OkText = "Sí",
                                CancelText = "Cancelar"
                            });
                            if (confirmResponse)
                            {
                                // The update path runs the same DescargarAsync through
                                // Button_Clicked_Update, which puts the exception text in its
                                // error dialog.
                                if (await Button_Clicked_Update(item.Id))
                                {
                                    downloadButton.Source = "";
                                    downloadButton.IsEnabled = false;

                                }
                                else
                                {
                                    UserDialogs.Instance.Alert("Ocurrió un error descargando el catálogo.", "Error", "Ok");
                                }
                            };
                        }
                        else
                        {
                            UserDialogs.Instance.Alert("Conéctese a una red y vuelva a intentarlo, se recomienda descargar por Wifi para evitar cargos.", "Red no disponible", "Ok");
                        }
                    };

                    downloadButton.GestureRecognizers.Add(clickButtonAction);
                }
                else
                {
                    downloadButton.Source = "";
                    downloadButton.IsEnabled = false;
                };

                // One grid cell overlays the cover, the download button at the top left and the
                // share button at the top right.
                Grid backGround = new Grid();

                backGround.Margin = new Thickness(0, 0, 0, 0);

                backGround.Children.Add(image);
                backGround.Children.Add(downloadButton);
                backGround.Children.Add(shareButton);

                stk.Children.Add(backGround);
                stk.Children.Add(stackTitle);

                // Wraps after two columns. Catalogs 1 and 2 go to row 0, and catalog 3 resets
                // index to 0 and moves x to row 1.
                if (index == 2)
                {
                    ++x;
                    index = 0;
                }

                // A row definition is added for each catalog, all with equal star height.
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(.2, GridUnitType.Star) });

                frame.Content = stk;
                frame.SetDynamicResource(BackgroundColorProperty, "SecondaryBackground");
                frame.Padding = 0;
                frame.CornerRadius = 0;

                // Grid.Add takes the column first and then the row.
                grid.Add(frame, index, x);

                ++index;
            }

            this.listView.Visual = VisualMarker.Default;

            scrollView.Content = grid;
        }
        else
        {
            // With no catalogs, the message depends on whether the device currently has internet
            // access.
            Label label = new Label();

            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalOptions = LayoutOptions.CenterAndExpand;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                label.Text = "No hay catalogos disponibles en este momento.";
            }
            else
            {
                label.Text = "Conectate a internet y recarga esta pagina para ver los catálogos disponibles.";
            }

            scrollView.Content = label;
        }

        // The ListView has no items; it carries the scroll view as its header and provides
        // pull-to-refresh.
        listView.SeparatorVisibility = SeparatorVisibility.None;
        listView.IsPullToRefreshEnabled = true;
        listView.IsRefreshing = false;
        // A pull-to-refresh runs the version check and repaints, then shows the newly built stack.
        listView.RefreshCommand = new Command(async () =>
        {

            await Task.Run(() => ValidationsAsync());

            await Task.Run(() => Paint());

            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.Content = stack;
            });
        });

        listView.Header = scrollView;

        SqliteServiceUpdates sqliteServiceUpdates = new SqliteServiceUpdates();

        var action = sqliteServiceUpdates.Select(1);

        stack.Children.Add(listView);

        // Content is assigned on the main thread because Paint usually runs on a thread-pool
        // thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.Content = stack;
        });
    }

    async Task<bool> Button_Clicked_Update(int id)
    {
        try
        {
            await Task.Run(() => DescargarAsync(id));
            return true;
        }
        catch (Exception ex)
        {
            UserDialogs.Instance.ShowLoading("Error: " + ex);
            UserDialogs.Instance.HideHud();
            return false;
        }
    }

    /// <summary>
    /// For an updatable catalog, it first deletes the stored pages and the page folder. It then
    /// regenerates the pages, downloads every page image to its LocalUrl, builds the layout HTML
    /// and saves the catalog as downloaded and not updatable. Progress reads 1/12 through 12/12 for
    /// a 12-page catalog, updated after each file.
    /// </summary>
    public async Task DescargarAsync(int id)
    {
        UserDialogs.Instance.ShowLoading("Cargando");

        // GetById must return a catalog; every later step reads from it.
        var catalog = _sqliteService.GetById(id);

        if (catalog.Actualizable == true)
        {
            //Eliminar Paginas de bd
            _sqliteService.DeletePages(catalog.Id);

            //Eliminar Archivos al actualizar
            DeleteFiles(catalog);

        }

        //Pedir Datos de paginas
        if (catalog.Pages.Count() == 0 || catalog.Actualizable == true)
        {
            await catalogService.GeneratePagesAsync(id);
        }

        //Get catalogo con update

        catalog = _sqliteService.GetById(id);

        //Descarga de imagenes
        var number = 1;
        // Uses the catalog re-read above, so the loop sees the pages stored by GeneratePagesAsync.
        foreach (var page in catalog.Pages)
        {
            DownloadImages(page.PageUrl, page.LocalUrl);
            UserDialogs.Instance.Loading("Descargando: " + number + "/" + catalog.Pages.Count);
            number++;
        }

        // GeneratePage reads the catalog from the database again by id. The flags are set only
        // after all images and the HTML are done, so an exception earlier leaves Descargado
        // unchanged.
        catalog.PagesLayouts = GeneratePage(catalog.Id);
        catalog.Descargado = true;
        catalog.Actualizable = false;
        await _sqliteService.InsertAsync(catalog);

        UserDialogs.Instance.HideHud();
    }

    /// <summary>
    /// Fetches the full catalog list from the server. Unless the response contains "Object not
    /// found", it removes this catalog's pages, files and record, then rebuilds its pages from the
    /// matching entry. The catalog is saved with empty PagesLayouts after every page image has been
    /// downloaded.
    /// </summary>
    public async Task ActualizarAsync(int id)
    {
        UserDialogs.Instance.ShowLoading("Cargando");

        var catalog = _sqliteService.GetById(id);

        using (var webClient = new WebClient())
        {
            webClient.Encoding = Encoding.UTF8;
            webClient.Headers.Add("X-App-API-Key", APP_KEY);

            var getPagesCount = webClient.DownloadString(new Uri("https://catalogs.example/api2/catalog"));

            //Si no trae nada es porque no hay catalogos para actualizar
            if (!getPagesCount.Contains("Object not found"))
            {
                // The response is parsed as a JSON array of catalogs, each with a Pages array.
                JArray jsonArray = JArray.Parse(getPagesCount);

                _sqliteService.DeletePages(catalog.Id);
                DeleteFiles(catalog);
                _sqliteService.DeleteCatalog(catalog.Id);

                for (int i = 0; i <= jsonArray.Count - 1; i++)
                {
                    if (Convert.ToInt32(jsonArray[i]["Id"]) == catalog.Id)
                    {
                        // Spaces are removed to form folder and file names: "Mi Catalogo" page 3
                        // becomes MiCatalogo-3.jpg in the MiCatalogo/Pages folder.
                        var nameCatalog = jsonArray[i]["Name"].ToString().Replace(" ", "");
                        var page = 1;
                        List<Page> pages = new List<Page>();

                        foreach (var newPage in jsonArray[i]["Pages"])
                        {
                            var localPath = GetLocalPath(nameCatalog + "-" + page, nameCatalog + "/" + "Pages");

                            pages.Add(new Page()
                            {
                                Id = Convert.ToInt32(newPage["Id"].ToString()),
                                Order = Convert.ToInt32(newPage["Order"].ToString()),
                                PageUrl = newPage["PageUrl"].ToString(),
                                LocalUrl = localPath,
                                CatalogId = Convert.ToInt32(newPage["CatalogId"].ToString()),
                                LayoutId = Convert.ToInt32(newPage["PageLayoutId"].ToString()),
                            });

                            DownloadImages(newPage["PageUrl"].ToString(), localPath);
                            page++;
                        }

                        catalog.Pages = pages;
                        catalog.Actualizable = false;
                        catalog.Descargado = true;

                        catalog.PagesLayouts = "";
                        await _sqliteService.InsertAsync(catalog);
                    }
                }
            }
        }
        UserDialogs.Instance.HideHud();
    }

    /// <summary>
    /// Rebuilds the directory of the catalog's LocalUrl by dropping the first and last path
    /// segments, then recursively deletes its Pages subfolder. Example: "/a/b/Cat/cover.jpg" gives
    /// "/a/b/Cat/", and "/a/b/Cat//Pages" is deleted. Directory.Delete throws if that folder does
    /// not exist.
    /// </summary>
    public void DeleteFiles(Catalog catalog)
    {
        string[] pathParts = catalog.LocalUrl.Split('/');

        string path = "/";

        // Starts at segment 1 because an absolute path beginning with '/' splits into an empty
        // first segment.
        for (int i = 1; i <= pathParts.Length - 2; i++)
        {
            path = path + pathParts[i] + "/";
        }

        Directory.Delete(path + "/" + "Pages", true);
    }

    //Generar Local Path
    public string GetLocalPath(string name, string folder)
    {
        // The folder lives under the user's documents folder. CreateDirectory also creates any
        // missing parent folders.
        string folderPath = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/" + folder;
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
        string imageName = name + ".jpg";
        // The file name always ends in .jpg, whatever format was downloaded.
        return Path.Combine(folderPath, imageName);
    }

    //Descargar archivo
    public void DownloadImages(string url, string localPath)
    {
        // Blocking download that writes to localPath. Network errors throw and propagate to
        // DescargarAsync, and from there to the catch in Button_Clicked.
        using (WebClient webClient = new WebClient())
        {
            // The Uri constructor throws for a relative or malformed url.
            Uri uri = new Uri(url);

            webClient.DownloadFile(uri, localPath);
        }
    }

    /// <summary>
    /// Opens the platform share sheet with the link and a title.
    /// </summary>
    public async Task ShareUri(string uri, string title)
    {
        await Share.RequestAsync(new ShareTextRequest
        {
            Uri = uri,
            Title = title
        });
    }

    //Genera una pagina para mostrar en el web view
    public string GeneratePage(int catalogId)
    {
        // Builds the HTML that the web view shows for a catalog. When online, it chooses the
        // product link base from the login session, gets a token for logged-in users, and fetches
        // each page's hot spots. Each page image is then wrapped with links whose CSS classes
        // encode the layout and position. When offline, it emits plain image blocks with no links.
        using (var webClient = new WebClient())
        {
            var html = "";
            // Placeholder only; each page overwrites it with its own LayoutId.
            var layout = 2;
            webClient.Encoding = System.Text.Encoding.UTF8;
            var token = "";
            //Get pages catalog
            var catalog = _sqliteService.GetById(catalogId);
            //Asignar link de producto

            var link = "";

            // Removing the header first leaves exactly one API key value on the client.
            webClient.Headers.Remove("X-App-API-Key");
            webClient.Headers.Add("X-App-API-Key", APP_KEY);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // With no session, or a session with status 0, the public product link is used
                // with an empty token; any other status uses the second link plus a token.
                var session = _sqliteSettings.GetSetting("Login");

                if (session != null)
                {
                    if (session.Status == 0)
                    {
                        link = @"https://catalogs.example/producto/";
                    }
                    else
                    {
                        link = @"https://catalogs.example/comercio/acceso-producto/";
                        //Get Token
                        var account = _sqliteSettings.GetSettingText("User");
                        var password = _sqliteSettings.GetSettingText("Password");

                        System.Collections.Specialized.NameValueCollection parameters = new System.Collections.Specialized.NameValueCollection { { "user", account ?? "" }, { "password", password ?? "" } };

                        // Posts the saved account and password as form values; a missing setting
                        // is sent as an empty string. The JSON object response is wrapped in
                        // brackets so it parses as a one-element array, and access_token is read
                        // from that element.
                        byte[] responseToken = webClient.UploadValues("https://catalogs.example/api2/Auth", "POST", parameters);
                        var responseString = Encoding.UTF8.GetString(responseToken);
                        JArray jsonToken = JArray.Parse("[" + responseString + "]");
                        token = Convert.ToString(jsonToken[0]["access_token"]);
                    }
                }
                else
                {
                    link = @"https://catalogs.example/producto/";
                }

                foreach (var item in catalog.Pages)
                {
                    // count restarts at 1 for each page, so the class suffixes number the hot
                    // spots within one page: sec-h2-1, sec-h2-2 and so on.
                    var count = 1;

                    // One request per page, so a 20-page catalog makes 20 layout requests.
                    var stringPageLayouts = webClient.DownloadString(new Uri("https://catalogs.example/api2/PageLayouts?id=" + item.Id));

                    // Layout 1, or a response that contains the text "null" anywhere, produces a
                    // plain image block with an empty anchor.
                    if (item.LayoutId != 1 && !stringPageLayouts.Contains("null"))
                    {
                        JArray jsonPageLayouts = JArray.Parse(stringPageLayouts);

                        layout = item.LayoutId;

                        // Cases 2 to 6 differ only in the class prefix: sec-h2, sec-h3, sec-h4,
                        // sec-v2, sec-v3. Case 7 uses the first entry with class sec-1, and any
                        // other layout id adds nothing for that page.
                        switch (layout)
                        {
                            case 2:
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" />";

                                foreach (var newPagesLayout in jsonPageLayouts)
                                {
                                    // The link is the base plus Slug/ProductId/TypeId/token. With
                                    // slug "x", product 10, type 2 and an empty token it ends in
                                    // "x/10/2/".
                                    html = html + @"<a href=""" + link + newPagesLayout["Slug"].ToString() + "/" + newPagesLayout["ProductId"].ToString() + "/" + newPagesLayout["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-h2-" + count + @"""></figcaption></a>";
                                    count++;
                                }
                                html += "</div>";
                                break;
                            case 3:
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" />";

                                foreach (var newPagesLayout in jsonPageLayouts)
                                {
                                    html = html + @"<a href=""" + link + newPagesLayout["Slug"].ToString() + "/" + newPagesLayout["ProductId"].ToString() + "/" + newPagesLayout["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-h3-" + count + @"""></figcaption></a>";
                                    count++;
                                }
                                html += "</div>";
                                break;
                            case 4:
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" />";

                                foreach (var newPagesLayout in jsonPageLayouts)
                                {
                                    html = html + @"<a href=""" + link + newPagesLayout["Slug"].ToString() + "/" + newPagesLayout["ProductId"].ToString() + "/" + newPagesLayout["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-h4-" + count + @"""></figcaption></a>";
                                    count++;
                                }
                                html += "</div>";
                                break;
                            case 5:
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" />";

                                foreach (var newPagesLayout in jsonPageLayouts)
                                {
                                    html = html + @"<a href=""" + link + newPagesLayout["Slug"].ToString() + "/" + newPagesLayout["ProductId"].ToString() + "/" + newPagesLayout["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-v2-" + count + @"""></figcaption></a>";
                                    count++;
                                }

                                html += "</div>";
                                break;
                            case 6:
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" />";

                                foreach (var newPagesLayout in jsonPageLayouts)
                                {
                                    html = html + @"<a href=""" + link + newPagesLayout["Slug"].ToString() + "/" + newPagesLayout["ProductId"].ToString() + "/" + newPagesLayout["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-v3-" + count + @"""></figcaption></a>";
                                    count++;
                                }

                                html += "</div>";
                                break;
                            case 7:
                                //Jalar solo el primer registro
                                html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" /><a href=""" + link + jsonPageLayouts[0]["Slug"].ToString() + "/" + jsonPageLayouts[0]["ProductId"].ToString() + "/" + jsonPageLayouts[0]["TypeId"].ToString() + "/" + token + @"""><figcaption class=""sec-1""></figcaption></a></div>";
                                break;
                        }
                    }
                    else
                    {
                        html = html + @"<div class=""zoom""><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios media"" /><a></a></div>";
                    }
                }
            }
            else
            {
                // The offline markup has no zoom class and no product links, only the local image
                // and an empty caption.
                foreach (var item in catalog.Pages)
                {
                    html = html + @"<div><img src=""" + item.LocalUrl + @""" alt=""Image"" class=""ios""/><figcaption></figcaption></div>";
                }
            }

            // The concatenated blocks are returned in page order; DescargarAsync stores them in
            // PagesLayouts.
            return html;
        }
    }
}
