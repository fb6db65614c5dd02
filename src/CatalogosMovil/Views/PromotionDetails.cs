/*
 * Shows one promotion as a header image with a close icon, a bold title, and a scrollable bulleted
 * list of detail descriptions. Each time the page appears, it looks the promotion up in local
 * SQLite storage by id. If the promotion is stored, Paint builds the view from that record.
 * Otherwise, when internet is available, PaintOnline builds the same layout from the server's
 * JSON; without internet, a centered offline message replaces the content. Both builders finish by
 * swapping the page Content on the main thread.
 */
using AppNoti;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Newtonsoft.Json.Linq;
using System;
using Color = Microsoft.Maui.Graphics.Color;
using ScrollView = Microsoft.Maui.Controls.ScrollView;

namespace CatalogosMovil.Views;

/// <summary>
/// Shell navigation fills _id from the "id" query parameter after construction, replacing the
/// constructor value. _categoryId has no query mapping and keeps whatever the constructor set.
/// </summary>
[QueryProperty(nameof(_id), "id")]
public class PromotionDetails : ContentPage
{
    public int _id { get; set; }
    public int _categoryId { get; set; }
    SqliteServicePromotions _sqliteServicePromotions = new SqliteServicePromotions();

    /// <summary>
    /// Both ids default to 0, so a page built without arguments relies on the query parameter for
    /// _id.
    /// </summary>
    public PromotionDetails(int id = 0, int categoryId = 0)
    {
        _id = id;
        _categoryId = categoryId;
    }

    /// <summary>
    /// The source is chosen again on every appearance, so returning to the page rebuilds the whole
    /// layout.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (_sqliteServicePromotions.GetPromotionById(_id) != null)
        {
            Paint();
        }
        else
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                PaintOnline();
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var offlineLabel = new Label { Text = "Sin conexión, por favor conectese a internet.", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
                    Content = offlineLabel;
                });
            }
        }
    }

    /// <summary>
    /// Mirrors Paint, but reads Name, ImageUrl and the Description of each PromotionsDetails entry
    /// from the JSON returned by getPromoDetail for _id and _categoryId. That request runs before
    /// any view is built.
    /// </summary>
    public void PaintOnline()
    {
        PromotionsService _promotionsService = new PromotionsService();
        JToken promo = _promotionsService.getPromoDetail(_id, _categoryId);
        // Keeps the iOS navigation bar title in its compact form rather than the large-title
        // style.
        On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
        Title = promo["Name"].ToString();

        var svvContent = new ScrollView();
        var stkMaster = new StackLayout();
        var txtTitle = new Label();

        //Encabezado imagen
        var grdEncabezado = new Grid { RowDefinitions = { new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) } } };
        var imgClose = new Image { HeightRequest = 15, WidthRequest = 15, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 15, 10, 0), Source = "close.png" };
        var tapClose = new TapGestureRecognizer();
        // Tapping the close icon pops this page off the navigation stack.
        tapClose.Tapped += async (s, e) => { await Navigation.PopAsync(); };
        imgClose.GestureRecognizers.Add(tapClose);
        txtTitle.SetDynamicResource(StyleProperty, "LabelNormalStyle");
        Image imgProducto = new Image();
        StackLayout layoutEncabezado = new StackLayout();
        // Dynamic resources are resolved by key from the app resources at runtime and update if
        // the resource under that key changes.
        SetDynamicResource(BackgroundColorProperty, "TirdBackground");
        svvContent.SetDynamicResource(BackgroundColorProperty, "TirdBackground");
        imgProducto.Source = promo["ImageUrl"].ToString();
        // The height keeps a 1.41 width-to-height ratio based on the page width at build time. For
        // example, a width of 390 gives a height of about 276.6.
        imgProducto.HeightRequest = Width / 1.41;
        imgProducto.BackgroundColor = Colors.White;

        txtTitle.Text = promo["Name"].ToString();
        txtTitle.FontAttributes = FontAttributes.Bold;
        txtTitle.FontSize = 25;
        txtTitle.Margin = new Thickness(30, 10, 30, 15);
        grdEncabezado.Children.Add(imgProducto);
        grdEncabezado.Children.Add(imgClose);
        layoutEncabezado.SetDynamicResource(BackgroundColorProperty, "backgroundColor");
        layoutEncabezado.Children.Add(grdEncabezado);
        layoutEncabezado.Children.Add(txtTitle);
        stkMaster.Children.Add(layoutEncabezado);

        //Descripcion
        var stkPromoDetails = new StackLayout();

        // Each detail entry becomes one padded, bulleted row. An empty array leaves the scroll
        // area empty.
        foreach (JToken item in promo["PromotionsDetails"])
        {
            var layout = new StackLayout();
            var txtDetailDescription = new Label();
            txtDetailDescription.SetDynamicResource(StyleProperty, "LabelNormalStyle");
            layout.SetDynamicResource(BackgroundColorProperty, "backgroundColor");
            layout.Padding = new Thickness(30, 15, 30, 15);
            // The 1-unit spacing leaves a thin gap between rows. The scroll view's TirdBackground
            // shows through the gap and separates the backgroundColor rows.
            stkPromoDetails.Spacing = 1;
            txtDetailDescription.Text = "• " + $"{item["Description"].ToString()}";
            layout.Children.Add(txtDetailDescription);
            stkPromoDetails.Children.Add(layout);
        }
        svvContent.Content = stkPromoDetails;
        stkMaster.Children.Add(svvContent);
        // The finished tree is queued onto the UI thread and replaces whatever Content the page
        // had before.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Content = stkMaster;
        });
    }

    /// <summary>
    /// The offline counterpart of PaintOnline fetches the promotion from SQLite again by _id and
    /// builds an identical layout. Bullets come from its PromotionDetails collection.
    /// </summary>
    public void Paint()
    {
        Promotion promo = _sqliteServicePromotions.GetPromotionById(_id);
        On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Never);
        Title = promo.Name;

        var svvContent = new ScrollView();
        var stkMaster = new StackLayout();
        var txtTitle = new Label();

        //Encabezado imagen
        var grdEncabezado = new Grid { RowDefinitions = { new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) } } };
        var imgClose = new Image { HeightRequest = 15, WidthRequest = 15, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 15, 10, 0), Source = "close.png" };
        var tapClose = new TapGestureRecognizer();
        tapClose.Tapped += async (s, e) => { await Navigation.PopAsync(); };
        imgClose.GestureRecognizers.Add(tapClose);
        txtTitle.SetDynamicResource(StyleProperty, "LabelNormalStyle");
        Image imgProducto = new Image();
        StackLayout layoutEncabezado = new StackLayout();
        SetDynamicResource(BackgroundColorProperty, "TirdBackground");
        svvContent.SetDynamicResource(BackgroundColorProperty, "TirdBackground");
        // FromFile loads the picture from the local path saved with the promotion, so this view
        // needs no network.
        imgProducto.Source = ImageSource.FromFile(promo.LocalUrl);
        imgProducto.HeightRequest = Width / 1.41;
        imgProducto.BackgroundColor = Colors.White;

        txtTitle.Text = promo.Name;
        txtTitle.FontAttributes = FontAttributes.Bold;
        txtTitle.FontSize = 25;
        txtTitle.Margin = new Thickness(30, 10, 30, 15);
        grdEncabezado.Children.Add(imgProducto);
        grdEncabezado.Children.Add(imgClose);
        layoutEncabezado.SetDynamicResource(BackgroundColorProperty, "backgroundColor");
        layoutEncabezado.Children.Add(grdEncabezado);
        layoutEncabezado.Children.Add(txtTitle);
        stkMaster.Children.Add(layoutEncabezado);

        //Descripcion
        var stkPromoDetails = new StackLayout();

        foreach (var item in promo.PromotionDetails)
        {
            var layout = new StackLayout();
            var txtDetailDescription = new Label();
            txtDetailDescription.SetDynamicResource(StyleProperty, "LabelNormalStyle");
            layout.SetDynamicResource(BackgroundColorProperty, "backgroundColor");
            layout.Padding = new Thickness(30, 15, 30, 15);
            stkPromoDetails.Spacing = 1;
            txtDetailDescription.Text = "• " + $"{item.Description}";
            layout.Children.Add(txtDetailDescription);
            stkPromoDetails.Children.Add(layout);
        }
        svvContent.Content = stkPromoDetails;
        stkMaster.Children.Add(svvContent);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Content = stkMaster;
        });
    }
}
