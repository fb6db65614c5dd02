/*
 * Implements IMessages by making a short-duration toast with the given text and showing it.
 */
using CatalogosMovil.Interfaces;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace CatalogosMovilMaui.Platforms.Android.Dependency;

internal class Messages : IMessages
{
    public void ShortAlert(string message)
    {
        Toast.Make(message, ToastDuration.Short).Show();
    }
}
