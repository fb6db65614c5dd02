/*
 * Shows a full-screen affiliate sign-up web view when the device is online, or an offline message
 * with a retry button. The page's navigation handlers then keep the browser on the base site and a
 * few allowed hosts, and let payment pages reach other hosts. On the affiliate address, a
 * logged-in user is redirected to a per-user URL. After each login page loads, hidden form fields
 * are set, and the user is offered a switch to the commerce tab. Every rule reads the stored login
 * setting and the shared base URL.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Networking;

using Raltezo.Views.WebViews;

using CatalogosMovil.Models;
using CatalogosMovil.Services.Sqlite;
using CatalogosMovil.Helpers;
using CatalogosMovil.Interfaces;

namespace CatalogosMovil.Views
{
    public class AfiliateWebViewPage : ContentPage
    {
        AfiliateWebView webView;
        bool goToApp = false, logout = false;
        string APP_KEY = new HelperFunctions().APP_KEY;
        Services.Sqlite.SqliteServiceSettings UserSettings = new SqliteServiceSettings();

        /// <summary>
        /// Root for every allowed, redirect and payment address compared in the navigation handler.
        /// </summary>
        string baseUrlSite = "https://raltezo.example";

        public AfiliateWebViewPage()
        {
            Visual = VisualMarker.Default;
            Shell.SetNavBarIsVisible(this, false);
            Paint();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears, the globally registered cookie service is asked to drop
            // cookies for the base site, so the web session starts fresh.
            DependencyService.Get<ICookie>(DependencyFetchTarget.GlobalInstance).RemoveCookie(baseUrlSite);
            Preferences.Set("NavAfiliate", true);
        }
        public void Paint()
        {

            Title = "Afíliate";

            Label labelError = new Label()
            {
                Text = "No hay conexion a inetrnet",
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // A new view and new handlers are built on every Paint call, including each retry, and
            // the old view is discarded with the old content.
            webView = new AfiliateWebView(typeWebView.Afiliate);
            webView.Navigating += WebView_NavigatingAsync;
            webView.Navigated += WebView_Navigated;


            // Connectivity is checked only when painting; losing the network later does not swap
            // in the offline layout.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                StackLayout stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                stackLayout.Children.Add(webView);

                // Content is assigned on the main thread, so Paint works the same whether it runs
                // from the constructor or from the retry button.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Content = stackLayout;
                });
            }
            else
            {
                StackLayout stackLayout = new StackLayout();

                Button buttonReintento = new Button
                {
                    Text = "Reintentar",
                    TextColor = Colors.White,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.Center,
                };
                buttonReintento.Clicked += (s, e) =>
                {
                    // Retrying repeats the connectivity check and rebuilds the whole layout.
                    Paint();
                };

                stackLayout.Children.Add(labelError);
                stackLayout.Children.Add(buttonReintento);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Content = stackLayout;
                });
            }
        }

        private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Any URL containing "login", in any letter case, runs this block.
            if (e.Url.ToLower().Contains("login2") || e.Url.ToLower().Contains("login"))
            {
                var jsCode = $"document.getElementById('IsOnlyPublic').value = '1';" +
                    "document.getElementById('IsInApp').value = '1';";

                // A script failure is logged rather than thrown, so the login prompt below still
                // runs and the async void handler does not raise an unhandled exception.
                try
                {
                    // Intentamos evaluar la expresión JavaScript en la WebView
                    await webView.EvaluateJavaScriptAsync(jsCode);
                }
                catch (Exception ex)
                {
                    // Captura y maneja cualquier excepción que pueda ocurrir durante la evaluación del JavaScript
                    Console.WriteLine("JavaScript execution failed: " + ex.Message);
                }

                Models.UserSetting login = UserSettings.GetSetting("Login");
                if (login != null)
                {
                    if (login.Status == 1)
                    {
                        // The sheet returns the tapped button's text; only "Comercio" moves to the
                        // commerce tab, while "Publico", Cancel or dismissal leave the user here.
                        string action = await DisplayActionSheet("Este inicio de sesion es para clientes publicos, deseas continuar?", "Cancelar", null,
                        "Comercio", "Publico");
                        switch (action)
                        {
                            case "Comercio":
                                await Shell.Current.GoToAsync("//tabbar/RaltezoWebViewPage");
                                break;
                            default:
                                break;
                        }
                    }

                }
            }
        }

        private async void WebView_NavigatingAsync(object sender, WebNavigatingEventArgs e)
        {
            goToApp = false;

            // While the current page is an order, 3D-Secure or bank payment step, navigations that
            // stay on the base site continue through the checks below. Any other target returns at
            // once without being cancelled, so the payment flow can reach outside hosts.
            if (webView.CurrentUrl.Contains($"{baseUrlSite}/orden") ||
                 webView.CurrentUrl.Contains($"{baseUrlSite}/comercio/credit_payment_3") ||
                 webView.CurrentUrl.Contains($"{baseUrlSite}/comercio/validando-pago-3D") ||
                 webView.CurrentUrl.Contains("via.banorte.com") || webView.CurrentUrl.Contains("Payment/ProcesingPay")
            )
            {
                if (e.Url.Contains(baseUrlSite)) { }
                else return;
            }
            string aboutBlank = "about:blank";

            // Fragment and blank-page loads return early and skip the allow-list, so they are
            // never cancelled.
            if (e.Url.Contains("#") || e.Url.StartsWith(aboutBlank, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }


            string logoutUrl = $"{baseUrlSite}/logout";
            string afiliateUrl = $"{baseUrlSite}/afiliate-a-raltezo";


            if (e.Url == logoutUrl)
            {
                goToApp = true;
                logout = true;
            }

            if (e.Url == afiliateUrl)
            {
                goToApp = true;
            }

            if (e.Url == afiliateUrl)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Models.UserSetting login = UserSettings.GetSetting("Login");
                    if (login != null)
                    {
                        if (login.Status == 1)
                        {
                            // Quotes in the stored user name are backslash-escaped before it
                            // becomes a path segment, for example "ana" gives the address ending
                            // in /afiliate-a-raltezo/ana.
                            string userName = UserSettings.GetSettingText("User")
                            .Replace("'", "\\'")
                            .Replace("\"", "\\\"");

                            // The original load is cancelled and replaced with the per-user
                            // address; CurrentUrl is updated too, so the payment check above sees
                            // the new page.
                            e.Cancel = true;
                            webView.Source = afiliateUrl + "/" + userName;
                            webView.CurrentUrl = afiliateUrl + "/" + userName;
                        }
                    }
                }
            }

            // Verifica si la URL comienza con "https://raltezo.example/"
            if (!e.Url.StartsWith(baseUrlSite, StringComparison.OrdinalIgnoreCase)
                    && !e.Url.StartsWith("https://www.youtube.com", StringComparison.OrdinalIgnoreCase)
                    && !e.Url.StartsWith("https://www.yumpu.com", StringComparison.OrdinalIgnoreCase)
                    && e.Url != "raltezo://com.catalogos.app"
                    && e.Url != $"{baseUrlSite}/afiliate-a-raltezo"
                )
            {
                // Anything outside the base site, the two media hosts and the app's custom scheme
                // is blocked. The per-user redirect still starts with the base URL, so it passes.
                e.Cancel = true;
            }
        }

    }
}
