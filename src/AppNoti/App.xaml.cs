/*
 * Starts the app: it applies a light or dark resource dictionary that matches the system theme,
 * and applies it again whenever that theme changes. It then shows the main menu, clears two stored
 * cookie preferences and waits for notification-tap messages, which it handles on the UI thread.
 */
using CatalogosMovil.Helpers;
using CatalogosMovil.Styles;
using CatalogosMovil.Views;
using Raltezo;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace AppNoti;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        // Set up theme change handling
        RequestedThemeChanged += OnRequestedThemeChanged;
        ApplyTheme(RequestedTheme);

        MainPage = new MainMenu(false);

        // Both cookie preferences are set to null on every launch, so no value stored by an
        // earlier run is read later.
        Preferences.Set("SavedCookies", null);
        Preferences.Set("cookies", null);

        WeakReferenceMessenger.Default.Register<App, NotificationTappedMessage>(this, (r, m) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // If the menu is already showing, it handles the tap itself; otherwise a new
                // MainMenu built with true replaces whatever page is current.
                if (MainPage is MainMenu mainMenu)
                {
                    mainMenu.HandleNotificationTapped();
                }
                else
                {
                    MainPage = new MainMenu(true);
                }
            });
        });
    }

    private void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        ApplyTheme(e.RequestedTheme);
    }

    /// <summary>
    /// Clearing MergedDictionaries removes every merged dictionary, not only the previous theme.
    /// The colour message goes out before the new dictionary is added.
    /// </summary>
    private void ApplyTheme(AppTheme theme)
    {
        // Remove the current theme
        Resources.MergedDictionaries.Clear();

        var currentTheme = theme == AppTheme.Dark ? (ResourceDictionary)new DarkTheme() : new WhiteTheme();

        // Unspecified gets the white colour, as it gets WhiteTheme above.
        if (theme != AppTheme.Dark)
        {
            WeakReferenceMessenger.Default.Send(new ColorChangedMessage(Color.FromRgb(255, 255, 255)));
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new ColorChangedMessage(Color.FromRgb(0, 0, 0)));
        }

        // Add the new theme
        Resources.MergedDictionaries.Add(currentTheme);
    }
}
