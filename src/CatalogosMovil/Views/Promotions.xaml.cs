/*
 * Shows promotion categories as banner images with carousels of promotion images, drawn from
 * locally stored promotions when any exist, or else fetched online when the device has internet.
 * Paint reads the SQLite copy and paintOnline reads a JSON token from PromotionsService; both
 * build a scroll view that becomes the header of a fresh pull-to-refresh ListView, which then
 * replaces the page content on the main thread. OnAppearing first follows a notification link to a
 * promotion's details, then paints once, guarded by _pintado. The online view offers a download
 * button that runs Validations to store promotions locally and then rebuilds the shell.
 */
using AppNoti;
using CatalogosMovil.Components;
using CatalogosMovil.Helpers;
using CatalogosMovil.Models;
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using UserSettings = CatalogosMovil.Models.UserSetting;


namespace CatalogosMovil.Views
{
    public partial class Promotions : ContentPage
    {
        SqliteServicePromotions _sqliteServicePromotions = new SqliteServicePromotions();
        SqliteServiceSettings _settings = new SqliteServiceSettings();
        SqliteServiceUpdates _sqliteServiceUpdates = new SqliteServiceUpdates();
        SqliteService _sqliteService = new SqliteService();
        Label cargando = new Label();
        string APP_KEY = new HelperFunctions().APP_KEY;
        /// <summary>
        /// Replaced with a new instance on every repaint, so the refresh commands always act on the
        /// list currently on screen.
        /// </summary>
        ListView listView = new ListView();
        /// <summary>
        /// Promotion id from a notification; it is only used together with a _layout of
        /// "promotions" and is cleared after the first appearance.
        /// </summary>
        int _id;
        string _layout;
        /// <summary>
        /// True once a paint has been started, so later appearances keep the current content
        /// instead of rebuilding it.
        /// </summary>
        bool _pintado = false;
        /// <summary>
        /// Both defaults mean no notification link, so a plain construction opens the list without
        /// navigating.
        /// </summary>
        public Promotions(int id = 0, string layout = "")
        {
            InitializeComponent();
            _id = id;
            _layout = layout;
            Visual = VisualMarker.Default;
            Title = "Promociones";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            //notificaciones
            if (_id != 0 && _layout == "promotions")
            {
                await Shell.Current.GoToAsync($"promotiondetails?id={_id}");
            }

            // Cleared so that returning to this page does not open the same promotion again.
            _id = 0;

            if (!_pintado)
            {
                // Stored promotions win over the network, so the page works offline once a
                // download has been done; with neither stored data nor internet nothing is painted
                // and _pintado stays false, so the next appearance tries again.
                if (_sqliteServicePromotions.GetAll().Count() != 0)
                {
                    await Task.Run(() => Paint());
                    _pintado = true;
                }


                else if (Connectivity.NetworkAccess == NetworkAccess.Internet )
                {
                    await Task.Run(() => paintOnline());
                    _pintado = true;
                }
            }
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Promotions are downloaded only when GetCatalogsVersions returns something. "Version"
        /// must parse as an integer, otherwise Convert.ToInt32 throws before the download starts.
        /// A request that fails gets an alert.
        /// </summary>
        public void Validations()
        {
            CatalogService catalogService = new CatalogService();
            PromotionsService promotionsService = new PromotionsService();
            try
            {
                var catalogsVersions = catalogService.GetCatalogsVersions();
                if (catalogsVersions != null)
                {
                    var version = _sqliteService.GetVersion();
                    var serverVersion = Convert.ToInt32(catalogsVersions["Version"].ToString());
                    cargando.VerticalOptions = LayoutOptions.CenterAndExpand;
                    cargando.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    cargando.Text = "Cargando";
                    promotionsService.DownloadPromotions(cargando);
                }
            }
            catch (System.Net.WebException)
            {
                UserDialogs.Instance.Alert("Ha ocurrido un error, por favor intentelo mas tarde.");
            }
        }

        public async void Paint()
        {
            // A new list per call, so a repaint never reuses a list whose refresh state or header
            // belongs to an earlier paint.
            listView = new ListView();
			var user = _settings.GetSetting("Login");
            var categorias = _sqliteServicePromotions.GetAll();
            ScrollView scrollView = new ScrollView();
            scrollView.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryBackground");
            StackLayout stackLayout = new StackLayout();

            StackLayout generalStack = new StackLayout();
            CarouselComponent carouselComponent = new CarouselComponent();

            // A missing Login setting counts as logged out; only Status 1 counts as logged in.
            bool isLogin = user != null ? user.Status == 1: false;

            if (categorias.Count() != 0)
            {
                

                foreach (var categoria in categorias)
                {
                  


                    // Categories without promotions get no banner at all.
                    if (categoria.Promotions.Count > 0)
                    {
                        var category = new StackLayout();
                        category.SetDynamicResource(VisualElement.BackgroundColorProperty, "backgroundColor");
                        category.Padding = new Thickness(0, 0, 0, 50);
                        var imageBanner = new Image();
                       

                        int aspect = 6; 

                        double width = 0;

                        // Paint runs on a worker thread from Task.Run, so the display size is read
                        // through the dispatcher on the UI thread before it is used.
                        await Dispatcher.DispatchAsync(() =>
                        {
                            width = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
                        });

                        // Width is in device-independent units: 2160 px at density 3 gives 720,
                        // which takes the wide banner with aspect 8 and a height of 90; 1080 px at
                        // density 2.75 gives about 392.7, which takes the mobile banner with
                        // aspect 6 and a height of about 65.5.
                        if (width >= 700)
                        {
                            aspect = 8;
                            imageBanner.Source = categoria.UrlBanner != null ? categoria.UrlBanner.ToString() : "https://cdn.example/uploads/banners/promociones.webp";
                        }
                        else
                        {
                            aspect = 6;
                            imageBanner.Source = categoria.UrlBannerMobile != null ? categoria.UrlBannerMobile.ToString() : "https://cdn.example/uploads/banners/promociones.webp";

                        }

                        imageBanner.WidthRequest = width;
                        imageBanner.HeightRequest = width / aspect;
                        imageBanner.Aspect = Aspect.Fill;

                        category.Children.Add(imageBanner);

                        List<string> promotions = new List<string>();

                        // Logged-in users get every promotion; otherwise the Public flag decides
                        // which image URLs go into the carousel.
                        foreach (var promotion in categoria.Promotions)
                        {
                            if (isLogin)
                            {
                                promotions.Add(promotion.LocalUrl);
                            } else { 

                                if (!promotion.Public)
                                {
                                    promotions.Add(promotion.LocalUrl);
                                }
                            }
                        }

                        // A category whose promotions were all filtered out is left off the page,
                        // banner included.
                        if (promotions.Count > 0)
                        {
                            var carousel = carouselComponent.CreateCarousel(promotions);
                            category.Children.Add(carousel);
                            stackLayout.Children.Add(category);
                        }

                        
                    }
                }


                generalStack.Children.Add(stackLayout);
                scrollView.Content = generalStack;
            }



            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.IsPullToRefreshEnabled = true;
            listView.IsRefreshing = false;
            // On refresh the promotions are downloaded again on a worker thread, then Paint
            // rebuilds the whole page, which also replaces this list and so clears its spinner.
            listView.RefreshCommand = new Command(async () =>
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Run(() => Validations());
                    Paint();
                }
                else
                {
                    // Without internet nothing is rebuilt, so the spinner has to be stopped here
                    // by hand.
                    listView.IsRefreshing = false;
                    UserDialogs.Instance.Alert("No tiene conexión a internet.", "Sin internet", "Ok", null);
                }
            });

            // The whole category stack sits in the header; the list has no items of its own and
            // only supplies pull-to-refresh.
            listView.Header = scrollView;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Content is set from the main thread because Paint may run on a worker thread; it
                // is cleared first so the new list replaces the old one.
                Content = null;
                Content = listView;
            });
        }

        /// <summary>
        /// Uses the same order as OnAppearing, stored data first and then the network, but paints
        /// on the calling thread and leaves _pintado unchanged.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (_sqliteServicePromotions.GetAll().Count() != 0)
            {
                Paint();
            } else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                paintOnline();
            } else {
                UserDialogs.Instance.Alert("No tiene conexión a internet.", "Sin internet", "Ok", null);
            }
        }

        public async void paintOnline()
        {
            listView = new ListView();
            var _promotionsService = new PromotionsService();
            JToken promotions;
            try
            {
                // getPromos is the only call guarded here; a failure leaves the current content as
                // it is.
                promotions = _promotionsService.getPromos();
            }
            catch (System.Net.WebException)
            {
                // A request that fails gets an alert, and the page keeps what it shows.
                UserDialogs.Instance.Alert("Ha ocurrido un error, por favor intentelo mas tarde.");
                return;
            }
            var user = _settings.GetSetting("Login");

            bool isLogin = user != null ? user.Status == 1 : false;

            ScrollView scrollView = new ScrollView();
            scrollView.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryBackground");
            StackLayout stackLayout = new StackLayout();

            StackLayout generalStack = new StackLayout();
            CarouselComponent carouselComponent = new CarouselComponent();

            if (promotions.Count() != 0)
            {



                foreach (var categoria in promotions)
                {


                

                    // The JSON mirrors the stored model: PromotionsApp holds the promotions,
                    // BannerUrl and BannerUrlMobile the banners, and ImageUrl and Publica each
                    // promotion's image and flag.
                    if (categoria["PromotionsApp"].Count() > 0)
                    {
                        var category = new StackLayout();
                        category.Padding = new Thickness(0, 0, 0, 50);
                        var imageBanner = new Image();

                       
                        int aspect = 6;

                        double width = 0;

                        // Same width and aspect rule as in Paint, read on the UI thread for the
                        // same reason.
                        await Dispatcher.DispatchAsync(() =>
                        {
                            width = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
                        });

                        if (width >= 700)
                        {
                            aspect = 8;
                            imageBanner.Source = categoria["BannerUrl"] != null ? categoria["BannerUrl"].ToString() : "https://cdn.example/uploads/banners/promociones.webp";
                        }
                        else
                        {
                            aspect = 6;
                            imageBanner.Source = categoria["BannerUrlMobile"] != null ? categoria["BannerUrlMobile"].ToString() : "https://cdn.example/uploads/banners/promociones.webp";

                        }

                        imageBanner.WidthRequest = width;
                        imageBanner.HeightRequest = width / aspect;
                        imageBanner.Aspect = Aspect.Fill;
                        category.Children.Add(imageBanner);

                        List<string> promotionList = new List<string>();

                        foreach (var promotion in categoria["PromotionsApp"])
                        {
                            if (isLogin)
                            {
                                promotionList.Add(promotion["ImageUrl"].ToString());
                            } else
                            {
                                // Convert.ToBoolean accepts only "True" or "False" in any letter
                                // case, so any other Publica text throws FormatException here.
                                if(!Convert.ToBoolean(promotion["Publica"].ToString())) 
                                {
                                    promotionList.Add(promotion["ImageUrl"].ToString());
                                }
                            }
                        }

                        if (promotionList.Count > 0)
                        {
                            var carousel = carouselComponent.CreateCarousel(promotionList);
                            category.Children.Add(carousel);
                            stackLayout.Children.Add(category);
                        }
                    }
                }

                // A banner offering the download, shown only when the server returned at least one
                // category.
                Frame simulatedToast = new Frame();

                StackLayout horizontalLayout = new StackLayout();
                horizontalLayout.Orientation = StackOrientation.Horizontal;

                horizontalLayout.Children.Add(new Label { Text = "Descarga nuestras promociones para verlas en todo momento.", VerticalTextAlignment = TextAlignment.Center, TextColor = Colors.Black, HorizontalOptions = LayoutOptions.StartAndExpand, MaxLines = 3, LineBreakMode = LineBreakMode.TailTruncation});
                var button = new Button { Text = "Descargar", VerticalOptions= LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };

                // After the download the app goes to the main tab, clears _pintado so the next
                // appearance paints again, installs a new AppShell, and then opens the Promotions
                // tab, which now finds stored data and uses Paint.
                button.Clicked += async (s, e) =>
                {
                    await Task.Run(() => Validations());
                    await Shell.Current.GoToAsync($"//tabbar/MainGrid");
                    _pintado = false;

                    App.Current.MainPage = new AppShell(false, false);

                    await Shell.Current.GoToAsync($"//tabbar/Promotions");
                };


                horizontalLayout.Children.Add(button);

                simulatedToast.BackgroundColor = Colors.White;
                simulatedToast.Content = horizontalLayout;

                generalStack.Children.Add(simulatedToast);
                generalStack.Children.Add(stackLayout);
                scrollView.Content = generalStack;
            }


            listView.SeparatorVisibility = SeparatorVisibility.None;
            listView.IsPullToRefreshEnabled = true;
            listView.IsRefreshing = false;
            
            // Refresh only fetches online data again; it does not store it, so the page stays
            // online-only until the download button is used.
            listView.RefreshCommand = new Command(async () =>
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    await Task.Run(() => paintOnline());
                }
                else
                {
                    listView.IsRefreshing = false;
                    UserDialogs.Instance.Alert("No tiene conexión a internet.", "Sin internet", "Ok", null);
                }
            });

            
            listView.Header = scrollView;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Unlike Paint, the old content is replaced directly without being cleared first.
                Content = listView;
            });

        }

    }
}
