/*
 * Decides from the stored "Login" setting which tabs and menu items the shell shows, sets the
 * Android status bar from the app theme, and replaces that bar whenever a color message arrives
 * through the messenger. It can also jump to a start route, and a navigation handler raises a
 * static flag on the login page when the shop login route is targeted.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Services;
using CatalogosMovil;
using CatalogosMovil.Models;
using CatalogosMovil.Views;
using Raltezo;

using Newtonsoft.Json;
using Microsoft.Maui.Devices;
using CommunityToolkit.Mvvm.Messaging;

namespace AppNoti;

public partial class AppShell : Shell
{
    SqliteServiceSettings _sqlite = new SqliteServiceSettings();
    private UserSetting loginStatus = new UserSetting();

    string APP_KEY = new HelperFunctions().APP_KEY;

    SqliteService _sqliteService = new SqliteService();

    private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

    public AppShell(bool notification = false, bool goRaltezo = false)
    {
        InitializeComponent();
        Navigating += OnShellNavigating;

        // A status of 1 counts as logged in; a missing setting or any other status hides the
        // purchase, tracking, payment, logout and profile entries and keeps the login tab.
        loginStatus = _sqlite.GetSetting("Login");

        if (loginStatus != null && loginStatus.Status == 1)
        { 
            LoginTab.IsVisible = false;
        }
        else
        {
            CompraDraw.IsVisible = false;
            RastreaPedido.IsVisible = false;
            PagaPedido.IsVisible = false;
            Logout.IsVisible = false;
            CompraTab.IsVisible = false;
            PerfilTab.IsVisible = false;
        }

        WeakReferenceMessenger.Default.Register<ColorChangedMessage>(this, (r, m) =>
        {
            var blackColor = false;
            var color = m.Value;
            // Only pure white (1, 1, 1) gets dark status bar content so the icons stay readable;
            // any other color gets light content.
            if (color.Red == 1f && color.Green == 1f && color.Blue == 1f)
            {
                blackColor = true;
            }

            // Each message replaces the previous status bar behaviour.
            foreach (var old in Behaviors.OfType<CommunityToolkit.Maui.Behaviors.StatusBarBehavior>().ToList()) Behaviors.Remove(old);
            Behaviors.Add(new CommunityToolkit.Maui.Behaviors.StatusBarBehavior
            {
                StatusBarColor = color,
                StatusBarStyle = blackColor ? CommunityToolkit.Maui.Core.StatusBarStyle.DarkContent
            : CommunityToolkit.Maui.Core.StatusBarStyle.LightContent
            });
        });

        // Dark theme gives a black bar with light icons, any other theme a white bar with dark
        // icons; a later color message removes this behaviour.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            //colores status bar
            Behaviors.Add(new CommunityToolkit.Maui.Behaviors.StatusBarBehavior
            {
                StatusBarColor = Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? Colors.Black : Colors.White,
                StatusBarStyle = Microsoft.Maui.Controls.Application.Current.RequestedTheme == AppTheme.Dark ? CommunityToolkit.Maui.Core.StatusBarStyle.LightContent
            : CommunityToolkit.Maui.Core.StatusBarStyle.DarkContent
            });
        }

        // When both flags are true, only the Notifications route is requested.
        if (goRaltezo && !notification)
        {
            GoToAsync("//tabbar/RaltezoWebViewPage");
        }

        if (notification)
        {
            GoToAsync("//Notifications");
        }
    }

    private async void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        if (e.Target.Location.OriginalString.Contains("//tabbar/LoginShop"))
        {
            // The test is a substring match, so any target location containing this route sets the
            // flag.
            Login.goToComercio = true;
        }
    }
}
