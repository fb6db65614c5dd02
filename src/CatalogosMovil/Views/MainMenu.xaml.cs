/*
 * Serves as a startup page that decides where the app goes next. On iOS, when catalogs are stored,
 * it empties the catalog and promotion tables if the first catalog's local path lies outside the
 * current Documents folder. It then runs ValidationsAsync, which downloads catalogs only when the
 * server version is newer. It reads the "Login" setting and replaces the whole main page with an
 * AppShell built from the notification flag and login state. HandleNotificationTapped affects that
 * shell only if it runs before OnAppearing builds it.
 */
using AppNoti;
using CatalogosMovil;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Views;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using System.Security.Policy;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace CatalogosMovil.Views;

public partial class MainMenu : ContentPage
{
    /// <summary>
    /// Set from the constructor argument or by HandleNotificationTapped, and passed as the first
    /// AppShell argument.
    /// </summary>
    bool _notification;
    /// <summary>
    /// Becomes true only when the stored "Login" setting has Status 1; nothing here sets it back to
    /// false.
    /// </summary>
    bool _goRaltezo;
	SqliteServiceSettings UserSettings = new SqliteServiceSettings();
    SqliteService _sqliteService = new SqliteService();
    SqliteServicePromotions _sqliteServicePromotions = new SqliteServicePromotions();
    public MainMenu(bool notification = false)
	{
        this.InitializeComponent();
        this._notification = notification;        
    }
    protected override async void OnAppearing()
    {        
        base.OnAppearing();
        var catalogs = _sqliteService.GetAll();
        if (DeviceInfo.Platform == DevicePlatform.iOS && catalogs.Count > 0)
        {
            // The stored path is compared by substring against the current Documents path; a
            // mismatch drops all cached catalogs and promotions before the version check runs.
            if (!catalogs[0].LocalUrl.Contains(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)))
            {
                _sqliteService.TruncateDB();
                _sqliteServicePromotions.TruncateDB();
            }
        }
        // Awaited, so the shell is built only after any catalog download has finished.
        await Task.Run(() => ValidationsAsync());
        UserSetting user = UserSettings.GetSetting("Login");
        if (user != null)
        {
            if (user.Status == 1)
            {
                _goRaltezo = true;
            }
        }
        
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // Runs on the UI thread, because the page tree can only be swapped there.
            Application.Current.MainPage = new AppShell(_notification, _goRaltezo);
        });
    }

    public async Task ValidationsAsync()
    {
        var _catalogService = new CatalogService();
        var _promotionsService = new PromotionsService();
        var json = _catalogService.GetCatalogsVersions();
        if (json != null)
        {
            int localVersion = _sqliteService.GetVersion();
            // A missing "Version" key or a non-numeric value throws here. Example: local 3 and
            // server 5 downloads and stores 5; server 0, or local 5 against server 5, skips the
            // download.
            int serverVersion = Convert.ToInt32(json["Version"].ToString());
            if (serverVersion != 0)
            {
                if (localVersion < serverVersion)
                {
                    var loadingLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Text = "Cargando"
                    };

                    // Gets an empty string and a label with the text "Cargando".
                    await _catalogService.ProcessApiAsync("", loadingLabel);
                    // Recorded only after ProcessApiAsync completes, so a download that throws
                    // leaves the old version in place.
                    _sqliteService.AddVersion(serverVersion);
                }
            }
        }
    }
    public void HandleNotificationTapped()
    {
        _notification = true;
    }

}
