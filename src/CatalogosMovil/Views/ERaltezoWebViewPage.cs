using Controls.UserDialogs.Maui;
using Raltezo.Views.WebViews;
using CatalogosMovil.Services.Sqlite;
using Microsoft.Maui.Devices;
using System;
using System.Threading.Tasks;

namespace CatalogosMovil.Views;

public class ERaltezoWebViewPage : ContentPage
{
	StackLayout stack = new StackLayout();//aqui creo el stack que me usaré en adelante
	private Button buttonReturn;
	private eRaltezoWebView webView;
	SqliteServiceSettings UserSettings = new SqliteServiceSettings();
	private bool goToApp;

	public ERaltezoWebViewPage()
	{
		NavigationPage.SetHasNavigationBar(this, false);

		var fontFamily = "";

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            fontFamily = "FontAwesome5Free-Solid";
        }
        else
        {
            fontFamily = "FontAwesome5Solid.otf#Regular";
        }

		webView = new eRaltezoWebView();
        webView.Navigating += WebView_Navigating;
        webView.Navigated += WebView_Navigated;
		webView.SizeChanged += WebView_SizeChanged; //cuando cambie el tamaño me ejecuta el metodo AdaptarPosicionamiento mas abajo
		buttonReturn = new Button
		{
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Start,
			Text = "\uf060",
			FontFamily = fontFamily,
			FontSize = 20,
            HeightRequest = 40,
            WidthRequest = 40,
			BorderColor = Colors.Gray,
			IsVisible = false
		};
        buttonReturn.SetDynamicResource(StyleProperty, "TransparentButtonStyle");
        buttonReturn.Clicked += OnRegresarClicked;

		var mainLayout = new AbsoluteLayout
		{
			VerticalOptions = LayoutOptions.FillAndExpand,
		};
		mainLayout.Children.Add(webView);
		mainLayout.Children.Add(buttonReturn);

		stack = new StackLayout { Orientation = StackOrientation.Vertical, VerticalOptions = LayoutOptions.FillAndExpand };
		stack.Children.Add(mainLayout);


		Content = stack;
	}

    private void WebView_Navigated(object? sender, WebNavigatedEventArgs e)
    {
        if (goToApp == false)
        {
            UserDialogs.Instance.HideHud();
        }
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

    protected override bool OnBackButtonPressed()
	{
		base.OnBackButtonPressed();

		// Web history is consumed first, so hardware back steps through store pages before leaving
		// the page.
		if (webView.CanGoBack)
		{
			webView.GoBack(); // Navega hacia atrás en el WebView
			return true; // Indica que hemos manejado el evento de retroceso
		}

		base.OnBackButtonPressed(); // Si no hay historial en el WebView, realiza el comportamiento predeterminado de retroceso
        // Without web history the press is left to the system, which closes the page.
        return false;
    }

    private void WebView_SizeChanged(object sender, EventArgs e)
	{
		AdaptarPosicionamiento();
	}

	private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
	{
        // Reset on every navigation; only the sign-in, registration and app-scheme URLs set it,
        // and while it is set the Navigated handler leaves the indicator on screen.
        goToApp = false;

        var currentSource = (UrlWebViewSource)webView.Source;

        // While the current page is an order or payment step (including the bank page), any
        // request leaving the store domain returns early, before the host filter below can cancel
        // it, so payment redirects keep working.
        if (currentSource.Url.Contains("raltezo.example/comercio/order") || currentSource.Url.Contains("raltezo.example/comercio/credit_payment_3") || currentSource.Url.Contains("raltezo.example/comercio/validando-pago-3D") || currentSource.Url.Contains("via.banorte.com")) 
		{
			if (e.Url.Contains("raltezo.example") == false)
			{
				return;
			}
		}
		


		//evita que se abran otras paginas, dado que no queremos que las redireccione a otro navegador, queremos que se queden en la pagina actual
		string navigatorAboutBlank = "about:blank"; 
		// Fragment links on the store and about:blank loads are let through untouched and never show
		// the loading indicator.
		if ((e.Url.Contains("#") && e.Url.StartsWith("https://raltezo.example/", StringComparison.OrdinalIgnoreCase)) || e.Url.StartsWith(navigatorAboutBlank, StringComparison.OrdinalIgnoreCase))
		{
			return;
		}

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
			//estamos ocultando este dialogo en la funcion NavigatingPage para el caso de android, porque no se cierra automaticamente al cargar pagina como pasa en iOS. entonces le damos un hideLoading y como entraria en un bucle entonces preferimos omitirlo por completo para android y solo aplicar para ios.
            await Task.Run(() =>
            {
                UserDialogs.Instance.ShowLoading("Cargando");
                return;
            });
        }

		string baseUrl = "https://raltezo.example/comercio";
        string baseUrlCatalogos = "https://raltezo.example/comercio/catalogos/";
        string baseUrlLogin = "https://raltezo.example/comercio/login";
		string baseUrlInscription = "https://raltezo.example/afiliate-a-raltezo";
		string baseUrlApp = "raltezo://com.catalogos.app";

        if (e.Url == baseUrlLogin)
        {
            goToApp = true;
        }

        if (e.Url == baseUrlInscription)
        {
            goToApp = true;
        }

		// The app scheme is always cancelled inside the web view; confirming only leaves goToApp
		// set, and cancelling hides the indicator on iOS.
		if (e.Url == baseUrlApp)
		{
			e.Cancel = true;
			goToApp = true;
			var answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
			{
				Message = "Al salir de la seccion su bolsa se eliminara, ¿Desea salir?.",
				OkText = "Sí",
				CancelText = "Cancelar"
			});

			if (answer == false)
			{
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					await Task.Run(() =>
					{
						UserDialogs.Instance.HideHud();
						return;
					});
				}
			}
		}

        // Catalog pages are checked first because they also start with the store base URL and
        // would otherwise fall through silently.
        if (e.Url.StartsWith(baseUrlCatalogos, StringComparison.OrdinalIgnoreCase))
		{
			buttonReturn.IsVisible = true;
		}


        else if (!e.Url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase))//es diferente a esas ligas
		{
			/////en esta parte validamos todos las rutas a paginas donde solo nos permitiran navegar desde la aplicacion, principalmente estoy pensando en videos de youtube o algunas paginas donde no se requiera mucha interactividad. o no existan formularios, pagos ni nada relevante para el usuario.
			
			if (!(e.Url.StartsWith("https://www.youtube.com", StringComparison.OrdinalIgnoreCase) 
			|| e.Url.StartsWith("https://www.yumpu.com", StringComparison.OrdinalIgnoreCase) 
			|| e.Url == baseUrlApp
			|| e.Url == baseUrlInscription))
			{
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					await Task.Run(() =>
					{
						UserDialogs.Instance.HideHud();
						return;
					});
				}
				e.Cancel = true;
			}
		
		}
	}

	private void OnRegresarClicked(object sender, EventArgs e)
	{
		// Verificar si se puede volver atrás en el historial de navegación
		if (webView.CanGoBack)
		{
			// Volver atrás en el historial de navegación
			webView.GoBack();

			// Hidden after one step back; it reappears only when a catalog URL is navigated to
			// again.
			buttonReturn.IsVisible = false;
        }
	}

	/// <summary>
	/// Places the return button over the web view as proportional coordinates, re-run on every size
	/// change so rotation moves it.
	/// </summary>
	private void AdaptarPosicionamiento()
    {
        var screenSize = DeviceDisplay.MainDisplayInfo;
        var orientation = screenSize.Orientation;
        var anchoWeb = webView.Width;
        var altoWeb = webView.Height;

        double relX = 0;
        double relY = 0;
        double relH = 0;

        // Widths of 992 and up are treated as tablets with a small fixed offset; above 1280 the
        // horizontal offset grows to 0.06.
        if (anchoWeb >= 992)//si es una tablet
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
               stack.Padding = new Thickness(0, 25, 0, 0);
            }
            if (orientation == DisplayOrientation.Landscape)
            {
                relX = 0;
                relY = 0.01;
                relH = 45;
            }
            else
            {
                relX = 0.01;
                relY = 0.01;
                relH = 45;
            }

            if (anchoWeb > 1280)
            {
                relX = 0.06; //padding para cuando sea una iPad Pro
            }
        }
        else
        {
            double tamOriginalXs = 54;
            // Reduces to 54 / width, so at a width of 400 the button sits at proportional X 0.135;
            // the ratio shrinks as the view widens.
            relX = tamOriginalXs * 100 / anchoWeb / 100;
            relY = 0;
            if (orientation == DisplayOrientation.Landscape)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    if (DeviceInfo.Idiom == DeviceIdiom.Phone)
					{
                        var move = 0;
                        if (anchoWeb> 900)
                        {
                            move = 105;
                        }else { move = 90; }
                        // Fixed offset turned into a ratio: 90 at a width of 800 gives 0.1125, and
                        // 105 is used once the width passes 900.
                        relX = move * 100 / anchoWeb / 100; //es para que podamos ir tipo editando la posicion del padding de la pagina web para el caso del iphone o ipad. 
                        relY = 0;
                        // Top padding is only set on iOS; Android keeps whatever the stack already
                        // has.
                        stack.Padding = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
						stack.Padding = new Thickness(0, 25, 0, 0);
					}
                }
                //y se queda tal cual el de android, ya lo checamos..
            }
            else
            {
				if (DeviceInfo.Platform == DevicePlatform.iOS)
				{
					if (DeviceInfo.Idiom == DeviceIdiom.Phone)
					{
						stack.Padding = new Thickness(0, 60, 0, 0);
					}
					else
					{
						stack.Padding = new Thickness(0, 25, 0, 0);
					}
				}
			}
        }

        // PositionProportional makes relX and relY fractions of the layout while the button keeps
        // its own size.
        AbsoluteLayout.SetLayoutBounds(buttonReturn, new Rect(relX, relY, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        AbsoluteLayout.SetLayoutFlags(buttonReturn, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional);
    }
}
