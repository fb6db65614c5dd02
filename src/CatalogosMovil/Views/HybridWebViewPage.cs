/*
 * Displays one catalog in a HybridWebView and titles the page with that catalog's name, read from
 * the SQLite service. While the page is shown, it sends "allowLandScapePortrait". When the page is
 * left, it sends "preventLandScape".
 */
using Raltezo.Views.WebViews;
using HybridWebView = Raltezo.Views.WebViews.HybridWebView;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace CatalogosMovil.Views;

public class HybridWebViewPage : ContentPage
{
    SqliteService _sqlService = new SqliteService();
	int id;
	public HybridWebViewPage(int catalogId)
	{
		// The same catalogId is passed to HybridWebView below, so the title and the web content
		// refer to the same catalog.
		var catalog = _sqlService.GetById(catalogId);
        On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
        Title = catalog.Name;
        id = catalogId;
		Content = new HybridWebView(catalogId);
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Permite la rotación del dispositivo
        MessagingCenter.Send(this, "allowLandScapePortrait");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Solo permite vertical
        MessagingCenter.Send(this, "preventLandScape");
    }

}
