/*
 * Builds a "pay your order" page entirely in code and fills it the first time the page appears.
 * OnAppearing shows a loading overlay and runs GetPays on a thread-pool thread. GetPays fetches
 * the user's pending orders with a stored token and the network service, or shows an offline retry
 * panel. It then adds payment-method cards whose texts come from locally stored settings. Finally
 * it swaps the finished ScrollView into Content on the main thread. The same GetPays also backs
 * the retry button, so each call rebuilds and replaces the whole page rather than patching it.
 */
using CatalogosMovil.Services;
using CatalogosMovil.Services.Sqlite;
using System.Security.Cryptography;
using CatalogosMovil.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Newtonsoft.Json.Linq;

using System.ComponentModel.Design;
using Controls.UserDialogs.Maui;
using Microsoft.Maui.Devices.Sensors;
using FFImageLoading.Maui;

namespace CatalogosMovil.Views;

public class Pedido : ContentPage
{
    /// <summary>
    /// Set after the first load finishes, so later appearances of the same page keep the content
    /// already built instead of fetching again. It is also set when that load hit the offline
    /// branch, so from then on only the retry button reloads.
    /// </summary>
    private bool _pintado = false;
    /// <summary>
    /// Local settings store that every card below reads through GetSettingText by key. A missing
    /// "codebar" value, compared with the empty string, hides the whole payment-methods section.
    /// </summary>
    SqliteServiceSettings settings = new SqliteServiceSettings();
    /// <summary>
    /// Only sets page chrome; Content stays empty until OnAppearing has run GetPays once.
    /// </summary>
    public Pedido()
	{
        Visual = VisualMarker.Default;
        BackgroundColor = Colors.White;
        Title = "Paga tu pedido";
    }

    /// <summary>
    /// The overlay is shown before the background work and hidden after it, and the flag is set
    /// only once GetPays has returned. Running GetPays through Task.Run keeps the token lookup, the
    /// order request and the settings reads off the UI thread while the overlay is visible.
    /// </summary>
    protected override async void OnAppearing()
    {
        

        if (!_pintado)
        {
            UserDialogs.Instance.ShowLoading("Cargando pedidos");
            await Task.Run(() =>
            {
                GetPays();
            });
            UserDialogs.Instance.HideHud();
            _pintado = true;
        }
    }

   /// <summary>
   /// Creates a fresh view tree on every call: a title, then one of three order states (order
   /// cards, "no pending orders", or an error alert), or an offline panel. Payment-method cards or
   /// a re-login hint follow. Because it builds everything locally and only assigns Content at the
   /// end, calling it again simply replaces the previous page.
   /// </summary>
   public void GetPays()
    {
        UserService userService = new UserService();
        HelperFunctions helperFunctions = new HelperFunctions();
        // Wraps the whole stack so a long list of orders plus the payment cards can scroll.
        ScrollView scrollView = new ScrollView();
       
        StackLayout layout = new StackLayout();
        layout.Children.Add(new Label
        {
            Text = "Pedidos Pendientes de Pago",
            FontSize = 25,
            TextColor = Color.FromArgb("7a2953"),
            Padding = 10
        });
        // Only NetworkAccess.Internet counts as online. Any other state, such as
        // ConstrainedInternet, Local or None, falls to the offline panel.
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            

            string token = userService.GetUserToken();
            // With an empty token no request is made; the user gets an alert and the page still
            // continues to the payment-methods section.
            if (token != "")
            {
                // Each element of the returned token is read by key below: folio_Pedido,
                // fecha_Pedido, fecha_Vence, por_pagar, esCredito, idPedido and orderToken. The
                // items must carry all of them.
                JToken pendings = userService.GetPendingsOrders(token);
                // Count() enumerates the token's children; zero children produces the centred "no
                // pending orders" label instead of cards.
                if (pendings.Count() != 0)
                {
                    foreach (var item in pendings)
                    {
                        
                        // One card per order: columns is the horizontal row, orderLayout wraps it
                        // for the frame, and column is the vertical stack currently being filled.
                        StackLayout columns = new StackLayout();
                        StackLayout orderLayout = new StackLayout();
                        StackLayout column = new StackLayout();
                        Button button = new Button();

                        Frame frame = new Frame();
                        frame.BackgroundColor = Colors.White;
                        column.Children.Add(new Label { Text = "No. Pedido:", FontSize = 14, TextColor = Colors.Black, Margin = new Thickness(0, 0, 15, 0), FontAttributes = FontAttributes.Bold });
                        column.Children.Add(new Label { Text = item["folio_Pedido"].ToString(), Margin = new Thickness(0, 0, 15, 0), TextColor = Colors.Black, FontSize = 14 });
                        column.Children.Add(new Label { Text = "Fecha", FontSize = 14, TextColor = Colors.Black, Margin = new Thickness(0, 0, 15, 0), FontAttributes = FontAttributes.Bold });
                        column.Children.Add(new Label { Text = item["fecha_Pedido"].ToString(), Margin = new Thickness(0, 0, 15, 0), TextColor = Colors.Black, FontSize = 14 });

                        columns.Children.Add(column);
                        // The column variable is reused. It is replaced after being added so
                        // that every column gets its own StackLayout.
                        column = new StackLayout();
                        column.Children.Add(new Label { Text = "Vence", TextColor = Colors.Black, Margin = new Thickness(0, 0, 15, 0), FontSize = 14, FontAttributes = FontAttributes.Bold });
                        column.Children.Add(new Label { Text = item["fecha_Vence"].ToString(), Margin = new Thickness(0, 0, 15, 0), TextColor = Colors.Black, FontSize = 14 });
                        column.Children.Add(new Label { Text = "Por pagar", TextColor = Colors.Black, Margin = new Thickness(0, 0, 15, 0), FontSize = 14, FontAttributes = FontAttributes.Bold });
                        // The amount is shown exactly as the server sends it, with only a dollar
                        // sign prefixed and no number formatting applied.
                        column.Children.Add(new Label { Text = "$" + item["por_pagar"].ToString(), TextColor = Colors.Black, Margin = new Thickness(0, 0, 15, 0), FontSize = 14 });

                        columns.Children.Add(column);
                        column = new StackLayout();
                        column.Children.Add(new Label { Text = "Crédito", TextColor = Colors.Black, FontSize = 14, FontAttributes = FontAttributes.Bold });
                        column.Children.Add(new Label { Text = item["esCredito"].ToString() == "true" ? "Sí" : "No", FontSize = 14 });
                            // Horizontal orientation puts the three columns (order and date, due
                            // date and balance, credit and button) side by side.
                            columns.Orientation = StackOrientation.Horizontal;

                        columns.HorizontalOptions = LayoutOptions.CenterAndExpand;

                        button.Text = "Paga ya";
                        // The lambda captures the loop variable item. Since C# 5 a foreach
                        // variable is fresh on each iteration, so every button confirms and pays
                        // its own order rather than the last one.
                        button.Clicked += async (s, e) =>
                        {
                            var confirmConfig = new ConfirmConfig
                            {
                                Title = "Pagar pedido: " + item["folio_Pedido"].ToString(),
                                Message = "¿Abrir navegador para pagar con tarjeta su pedido?",
                                OkText = "Sí",
                                CancelText = "No"
                            };

                            // ConfirmAsync yields true only when the user taps the OK text; "No"
                            // or dismissing the dialog leaves the page untouched.
                            var result = await UserDialogs.Instance.ConfirmAsync(confirmConfig);
                            if (result)
                            {
                                userService.GetUserToken();

                                // The payment itself happens in the external browser, at a path
                                // built from the order's idPedido and orderToken. Nothing here
                                // refreshes the list afterwards, so a paid order stays shown until
                                // the page is built again.
                                await Launcher.OpenAsync("https://raltezo.example/payment/" + item["idPedido"].ToString() + "/" + item["orderToken"].ToString());

                            }
                        };
                        button.WidthRequest = 100;
                        button.BackgroundColor = Colors.White;
                        button.BorderWidth = 2;
                        button.BorderColor = Colors.Black;
                        button.TextColor = Colors.Black;
                        button.CornerRadius = 0;
                        // The last column, which holds the credit flag and the pay button, expands
                        // to take the row's leftover width.
                        column.HorizontalOptions = LayoutOptions.StartAndExpand;
                        column.Children.Add(button);

                        columns.Children.Add(column);
                        // Nesting is row, then orderLayout, then frame, then the page stack. Cards
                        // therefore appear in the order the server returned the orders.
                        orderLayout.Children.Add(columns);
                        frame.Content = orderLayout;
                        layout.Children.Add(frame);
                    }

                    
                }
                else
                {
                    layout.Children.Add(new Label { Text = "No hay pedidos pendientes.", TextColor = Colors.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center });
                }
            }
            else
            {
                // The alert is only informational; the list area stays empty under the title.
                UserDialogs.Instance.Alert("Ocurrio un problema al cargar los pedidos, pruebe mas tarde.", null, null);

            }
        }
        else
        {
            // Offline panel: a message plus a retry button. A successful retry replaces the whole
            // page, including this panel, because GetPays assigns a new Content.
            StackLayout offlineLayout = new StackLayout();
            Button button = new Button();
            button.Text = "Reintentar";
            // Retry repeats the OnAppearing sequence (overlay, background GetPays, hide) but does
            // not touch the loaded flag, which is already set.
            button.Clicked += async (s, e) =>
            {
                UserDialogs.Instance.ShowLoading("Cargando pedidos");
                await Task.Run(() =>
                {
                    GetPays();
                });
                UserDialogs.Instance.HideHud();
            };
            // White text sits on the button's default background, since no background colour is
            // set here.
            button.TextColor = Colors.White;
            button.VerticalOptions = LayoutOptions.StartAndExpand;
            button.HorizontalOptions = LayoutOptions.Center;
            offlineLayout.Children.Add(new Label { Text = "Pedidos pendientes no disponibles sin internet.", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalTextAlignment = TextAlignment.Center, TextColor = Colors.Black });
            offlineLayout.Children.Add(button);
            layout.Children.Add(offlineLayout);
        }

        // The stored barcode value acts as the gate for all three payment cards. When it is
        // absent, only the hint to log out and in again is shown.
        if (settings.GetSettingText("codebar") != "")
        {
            layout.Children.Add(new Label { Text = "Métodos de pago", FontSize = 25, TextColor = Color.FromHex("7a2953"), Padding = 10 });
            
            // Holds three frames stacked in a fixed order: a reference and barcode store-payment
            // card, a bank deposit card and a bank transfer card.
            StackLayout layoutMetodosPago = new StackLayout();
            Frame framePaynet = new Frame();
            framePaynet.BackgroundColor = Colors.White;
            StackLayout layoutPaynet = new StackLayout();
            layoutPaynet.Padding = new Thickness(5, 5, 5, 5);
            layoutPaynet.Children.Add(new Label { Text = "PAYNET" , TextColor = Colors.Black, FontSize = 24 });
            layoutPaynet.Children.Add(new Image { Source = "paynet_logo.jpg" , WidthRequest = 100, HeightRequest = 50, HorizontalOptions = LayoutOptions.StartAndExpand });
            layoutPaynet.Children.Add(new Label { Text = "No. Afiliada(o):" , TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });

            // Account holder number and name are shown as stored, without checks; an unset key
            // just yields whatever GetSettingText returns for it.
            layoutPaynet.Children.Add(new Label { Text = settings.GetSettingText("user_ficha"),TextColor = Colors.Black, FontSize = 13 });
            layoutPaynet.Children.Add(new Label { Text = "Nombre:", FontSize = 13, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold });

            layoutPaynet.Children.Add(new Label { Text = settings.GetSettingText("name_ficha"), TextColor = Colors.Black, FontSize = 13 });
            layoutPaynet.Children.Add(new Label { Text = "Referencia:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutPaynet.Children.Add(new Label { Text = settings.GetSettingText("reference_paynet"), FontSize = 16, TextColor = Color.FromHex("7a2953"), FontAttributes = FontAttributes.Bold });
            layoutPaynet.Children.Add(new Label { Text = "Referencia en código de barras:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold , HorizontalTextAlignment = TextAlignment.Center});
            // Renders the stored code text in the font family registered as "barcode". The same
            // characters then appear as scannable bars at size 55.
            layoutPaynet.Children.Add(new Label { Text = settings.GetSettingText("codebar"), FontSize = 55, FontFamily = "barcode", HorizontalTextAlignment = TextAlignment.Center, TextColor = Colors.Black });
            layoutPaynet.Children.Add(new Label { Text = "Usa esta referencia y/o código de barras para todos tus pagos PAYNET. Conserva tu recibo" , FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Colors.Black, HorizontalTextAlignment = TextAlignment.Center , Margin = new Thickness(0, 4, 0, 0) });
            layoutPaynet.Children.Add(new Label { Text = "Pago con referencia o código de barras:", FontSize = 13, TextColor = Colors.Black , Margin = new Thickness(0, 10, 0, 0) , FontAttributes = FontAttributes.Bold });
            // The negative top and bottom margins of 35 pull neighbouring rows over the
            // 95-unit-high image, so it occupies roughly 95 - 70 = 25 units of vertical space.
            layoutPaynet.Children.Add(new Image { Source = "reference_code_pays.jpg" , WidthRequest = 170, Margin = new Thickness(0, -35, 0, -35), HeightRequest = 95 });
            layoutPaynet.Children.Add(new Label { Text = "Pago mostrando código de barras:", FontSize = 13, TextColor = Colors.Black, FontAttributes = FontAttributes.Bold });
            layoutPaynet.Children.Add(new Image { Source = "code_pays.jpg", WidthRequest = 170, Margin = new Thickness(0, -35, 0, -35), HeightRequest = 95 });
            layoutPaynet.Children.Add(new Label { Text = "Solicita pago TAR:" , TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutPaynet.Children.Add(new Image { Source = "farmacias_guadalajara_pay.jpg" , WidthRequest = 100, HeightRequest = 50, Margin = new Thickness(0, -10, 0, 0) });
            layoutPaynet.Children.Add(new Label { Text = "1. Indica al cajero que realizarás un pago PAYNET para Raltezo." , TextColor = Colors.Black, FontSize = 13, Margin = new Thickness(0, 4, 0, 0) });
            layoutPaynet.Children.Add(new Label { Text = "2. Da tu referencia o muestra el código de barras.", TextColor = Colors.Black, FontSize = 13, Margin = new Thickness(0, 4, 0, 10) });
            layoutPaynet.Children.Add(new Label { Text = "¿Necesitas ayuda?" , TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            StackLayout layoutPayNetTel = new StackLayout();
            layoutPayNetTel.Orientation = StackOrientation.Horizontal;
            layoutPayNetTel.Children.Add(new Image { Source = "ph_icon.png" , WidthRequest = 20 , HeightRequest = 20 });
            // Tapping the phone label asks the helper to place a call to a fixed number; the icon
            // beside it has no tap handler.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {


                await helperFunctions.PlacePhoneCallAsync("8100000000");
            };
            Label labelPhoneNumber = new Label { Text = "81-0000-0000", FontSize = 13 , TextColor = Colors.Blue };
            labelPhoneNumber.GestureRecognizers.Add(tapGestureRecognizer);
            layoutPayNetTel.Children.Add(labelPhoneNumber);
            layoutPaynet.Children.Add(layoutPayNetTel);
            StackLayout layoutPayNetWA = new StackLayout();
            layoutPayNetWA.Orientation = StackOrientation.Horizontal;
            layoutPayNetWA.Children.Add(new Image { Source = "wa_icon.png", WidthRequest = 20, HeightRequest = 20 });
            TapGestureRecognizer tapGestureWA = new TapGestureRecognizer();
            // The WhatsApp handler opens a chat with the tapped label's number.
            tapGestureWA.Tapped += helperFunctions.OpenWhatsApp;
            Label labelWhatsApp = new Label { Text = "33-0000-0000", FontSize = 13, TextColor = Colors.Blue };
            labelWhatsApp.GestureRecognizers.Add(tapGestureWA);
            layoutPayNetWA.Children.Add(labelWhatsApp);

            layoutPaynet.Children.Add(layoutPayNetWA);
            
            



            framePaynet.Content = layoutPaynet;
            // The bank card is a horizontal pair of columns. The left column holds customer name,
            // holder number, holder name and branch; the right holds account and reference.
            Frame frameBanamex = new Frame();
            frameBanamex.BackgroundColor = Colors.White;
            StackLayout layoutBanamex = new StackLayout();
            StackLayout layoutCuentaBanamexes = new StackLayout();
            StackLayout layoutCuentaBanamex = new StackLayout();
            StackLayout layoutCuentaBanamex2 = new StackLayout();
            // Indents only the left column by 7 units so its labels don't touch the frame edge;
            // the right column gets no margin.
            layoutCuentaBanamex.Margin = new Thickness(7, 0, 0, 0);
            layoutBanamex.Padding = new Thickness(5, 5, 5, 5);
            layoutBanamex.Children.Add(new Label { Text = "BANAMEX", TextColor = Colors.Black, FontSize = 24 });
            layoutBanamex.Children.Add(new Image { Source = "pay_banamex.jpg", WidthRequest = 100, HeightRequest = 50, HorizontalOptions = LayoutOptions.StartAndExpand });
            layoutCuentaBanamex.Children.Add(new Label { Text = "Nombre del Cliente:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex.Children.Add(new Label { Text = "CENTRO RALTEZO S.A. DE C.V.", TextColor = Colors.Black, FontSize = 13 });
            layoutCuentaBanamex.Children.Add(new Label { Text = "No. Afiliada(o):", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex.Children.Add(new Label { Text = settings.GetSettingText("user_ficha"), TextColor = Colors.Black, FontSize = 13 });
            layoutCuentaBanamex.Children.Add(new Label { Text = "Nombre:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex.Children.Add(new Label { Text = settings.GetSettingText("name_ficha"), TextColor = Colors.Black, FontSize = 13 });
            layoutCuentaBanamex.Children.Add(new Label { Text = "Sucursal:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex.Children.Add(new Label { Text = settings.GetSettingText("branch_office"), FontSize = 16, TextColor = Color.FromHex("7a2953"), FontAttributes = FontAttributes.Bold });

            layoutCuentaBanamex2.Children.Add(new Label { Text = "Cuenta:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex2.Children.Add(new Label { Text = settings.GetSettingText("account_number"), FontSize = 16, TextColor = Color.FromHex("7a2953"), FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex2.Children.Add(new Label { Text = "Referencia:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutCuentaBanamex2.Children.Add(new Label { Text = settings.GetSettingText("reference_banamex"), FontSize = 16, TextColor = Color.FromHex("7a2953"), FontAttributes = FontAttributes.Bold });

            // Horizontal orientation is what places the two account columns next to each other
            // instead of one under the other.
            layoutCuentaBanamexes.Orientation = StackOrientation.Horizontal;
            layoutCuentaBanamexes.Children.Add(layoutCuentaBanamex);
            layoutCuentaBanamexes.Children.Add(layoutCuentaBanamex2);


            layoutBanamex.Children.Add(layoutCuentaBanamexes);
            frameBanamex.Content = layoutBanamex;

            // The transfer card follows the bank card's layout but fills only its first column,
            // with the interbank account, name and reference.
            Frame frameTransfer = new Frame();
            frameTransfer.BackgroundColor = Colors.White;

            StackLayout layoutTransfer = new StackLayout();
            StackLayout layoutTransferCuenta = new StackLayout();
            StackLayout layoutTransferNombre = new StackLayout();
            StackLayout layoutTransferCuentaReferencia = new StackLayout();
            // The transfer section's first column and its padding, as the bank section sets its own.
            layoutTransferNombre.Margin = new Thickness(5, 0, 0, 0);
            layoutTransfer.Padding = new Thickness(5, 5, 5, 5);

            layoutTransfer.Children.Add(new Label { Text = "TRANSFERENCIA", TextColor = Colors.Black, FontSize = 24 });
            layoutTransfer.Children.Add(new Image { Source = "pay_banamex.jpg", WidthRequest = 100, HeightRequest = 50, HorizontalOptions = LayoutOptions.StartAndExpand });
            layoutTransferNombre.Children.Add(new Label { Text = "Clabe Interbancaria:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutTransferNombre.Children.Add(new Label { Text = settings.GetSettingText("ClabeInterbancaria"), TextColor = Color.FromHex("7a2953"), FontSize = 16, FontAttributes = FontAttributes.Bold });

            layoutTransferNombre.Children.Add(new Label { Text = "Nombre:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutTransferNombre.Children.Add(new Label { Text = settings.GetSettingText("name_transfer"), TextColor = Colors.Black, FontSize = 13 });
            layoutTransferNombre.Children.Add(new Label { Text = "Referencia:", TextColor = Colors.Black, FontSize = 13, FontAttributes = FontAttributes.Bold });
            layoutTransferNombre.Children.Add(new Label { Text = settings.GetSettingText("reference_transfer"), FontSize = 16, TextColor = Color.FromHex("7a2953"), FontAttributes = FontAttributes.Bold });
            layoutTransferCuenta.Orientation = StackOrientation.Horizontal;
            layoutTransferCuenta.Children.Add(layoutTransferNombre);
            layoutTransferCuenta.Children.Add(layoutTransferCuentaReferencia);
            

            layoutTransfer.Children.Add(layoutTransferCuenta);
            frameTransfer.Content = layoutTransfer;

            // Adding order fixes the on-screen order: store payment, then bank deposit, then
            // transfer, all below the order cards.
            layoutMetodosPago.Children.Add(framePaynet);
            layoutMetodosPago.Children.Add(frameBanamex);
            layoutMetodosPago.Children.Add(frameTransfer);
            layout.Children.Add(layoutMetodosPago);
        }
        else
        {
            layout.Children.Add(new Label { Text = "Fichas no disponibles, prueba cerrar e iniciar sesión de nuevo." });

        }

        // The views are created on the calling thread, often a pool thread, and only the final
        // Content assignment is marshalled to the main thread.
        scrollView.Content = layout;
        // BeginInvokeOnMainThread queues the assignment when called off the main thread. GetPays
        // can therefore return, and the caller hide the overlay, a moment before the new page
        // appears.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Content = scrollView;

        });
        

        

    }

}
