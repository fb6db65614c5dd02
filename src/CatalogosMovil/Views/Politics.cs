/*
 * Opens the site policies page outside the app, using Browser on Android 13 or later and Launcher
 * otherwise. It then replaces the application's main page with a new AppShell built with both
 * arguments false.
 */
using AppNoti;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using System;
using Color = Microsoft.Maui.Graphics.Color;

namespace CatalogosMovil.Views;

public class Politics : ContentPage
{
    public Politics()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            if (DeviceInfo.Version.Major >= 13)
                _ = Browser.OpenAsync(new Uri("https://tienda.example/politicas-del-sitio/"), BrowserLaunchMode.SystemPreferred);
            else
                _ = Launcher.OpenAsync(new Uri("https://tienda.example/politicas-del-sitio/"));
        }
        else
            _ = Launcher.OpenAsync(new Uri("https://tienda.example/politicas-del-sitio/"));

        Application.Current.MainPage = new AppShell(false, false);
    }

}
